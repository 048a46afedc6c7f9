using System;
using System.Collections;
using System.Text;

namespace UtilsCommon
{
    /// <summary>
    /// Header list stored flat as name, value, name, value; even index is a name, the next index
    /// its value, so the count is always even.
    /// </summary>
    public class WebRequestToolHeader
    {
        private ArrayList _namesAndValues = new ArrayList();

        public WebRequestToolHeader()
        {
        }

        private string checkValue(string str, string str2)
        {
            if (str2 != null)
            {
                return str2;
            }
            return "";
        }

        public ArrayList all()
        {
            return this._namesAndValues;
        }

        public string get(string str)
        {
            // Scans from the last pair backwards, so with duplicate names the most recently added
            // value wins; names compare case-insensitively. Throws on a null name.
            for (int a = this._namesAndValues.Count - 2; a >= 0; a -= 2)
            {
                if (str.Equals(this._namesAndValues[a].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return this._namesAndValues[a + 1].ToString();
                }
            }
            return null;
        }

        public WebRequestToolHeader add(string str, string str2)
        {
            // A null value is stored as an empty string; the name is kept as given, the value
            // trimmed.
            string a = this.checkValue(str, str2);
            this._namesAndValues.Add(str);
            this._namesAndValues.Add(a.Trim());
            return this;
        }

        public WebRequestToolHeader set(string str, string str2)
        {
            this.removeAll(str);
            this.add(str, str2);
            return this;
        }

        public WebRequestToolHeader removeAll(string str)
        {
            // Removing a pair shifts later entries down by two, so the index steps back to recheck
            // the same slot.
            for (int a = 0; a < this._namesAndValues.Count; a += 2)
            {
                if (str.Equals(this._namesAndValues[a].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this._namesAndValues.RemoveAt(a);
                    this._namesAndValues.RemoveAt(a);
                    a -= 2;
                }
            }
            return this;
        }

        public override string ToString()
        {
            // Pairs count is zero only for an empty list, printed as "[]".
            if (this._namesAndValues.Count / 2 == 0)
            {
                return "[]";
            }
            StringBuilder a = new StringBuilder();
            a.Append("[\n ");
            for (int b = 0; b < this._namesAndValues.Count; b += 2)
            {
                if (b > 0)
                {
                    a.Append(",\n ");
                }
                a.Append(this._namesAndValues[b]);
                a.Append(':');
                a.Append(this._namesAndValues[b + 1]);
            }
            a.Append("\n]");
            return a.ToString();
        }
    }
}
