/*
 * Keeps request headers as one flat list in which each name is followed by its value, so names sit
 * at even indexes and their values at the next odd index. Names match without regard to case, and
 * a name may appear more than once. set replaces every earlier entry for a name with one new
 * entry.
 */
using System;
using System.Collections;
using System.Text;

namespace UtilsCommon
{
    public class WebRequestToolHeader
    {
        private ArrayList _namesAndValues = new ArrayList();

        public WebRequestToolHeader()
        {
        }

        /// <summary>
        /// Turns a null value into an empty string so that add can trim it without throwing; the
        /// name is not used.
        /// </summary>
        private string checkValue(string name, string value)
        {
            if (value != null)
            {
                return value;
            }
            return "";
        }

        /// <summary>
        /// Returns the live list, so changes to it change the header too.
        /// </summary>
        public ArrayList all()
        {
            return this._namesAndValues;
        }

        public string get(string name)
        {
            // Scans from the last name backward, so when a name was added more than once the most
            // recent value wins; gives null if none match.
            for (int i = this._namesAndValues.Count - 2; i >= 0; i -= 2)
            {
                if (name.Equals(this._namesAndValues[i].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return this._namesAndValues[i + 1].ToString();
                }
            }
            return null;
        }

        public WebRequestToolHeader add(string name, string value)
        {
            string checkedValue = this.checkValue(name, value);
            this._namesAndValues.Add(name);
            this._namesAndValues.Add(checkedValue.Trim());
            return this;
        }

        public WebRequestToolHeader set(string name, string value)
        {
            this.removeAll(name);
            this.add(name, value);
            return this;
        }

        public WebRequestToolHeader removeAll(string name)
        {
            for (int i = 0; i < this._namesAndValues.Count; i += 2)
            {
                if (name.Equals(this._namesAndValues[i].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this._namesAndValues.RemoveAt(i);
                    this._namesAndValues.RemoveAt(i);
                    // Steps back after removing a pair so the loop's i += 2 lands on the same
                    // index, which now holds the next pair; with A,1,B,2,A,3 and name "a" both A
                    // pairs are removed, leaving B,2.
                    i -= 2;
                }
            }
            return this;
        }

        public override string ToString()
        {
            if (this._namesAndValues.Count / 2 == 0)
            {
                return "[]";
            }
            StringBuilder builder = new StringBuilder();
            builder.Append("[\n ");
            for (int i = 0; i < this._namesAndValues.Count; i += 2)
            {
                if (i > 0)
                {
                    builder.Append(",\n ");
                }
                builder.Append(this._namesAndValues[i]);
                builder.Append(':');
                builder.Append(this._namesAndValues[i + 1]);
            }
            builder.Append("\n]");
            return builder.ToString();
        }
    }
}
