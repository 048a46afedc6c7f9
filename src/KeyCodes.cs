/*
 * Maps key names to one-character strings and back through one static dictionary. It also exposes
 * one read-only property per key, each looking up its own name. Forward lookups use the
 * dictionary's default, case-sensitive comparer, so "enter" returns null while "ENTER" finds its
 * entry. Reverse lookups scan the values linearly instead of hashing.
 */
using System.Collections.Generic;
using System.Linq;

namespace UtilsCommon {
    public class KeyCodes {

        /// <summary>
        /// Returns null for a name that is not in the table; a null name throws from ContainsKey.
        /// </summary>
        static public string keynameToUnicode(string keyName) {
            if (_keyUnicodeTable.ContainsKey(keyName)) {
                return _keyUnicodeTable[keyName];
            }
            return null;
        }
        
        /// <summary>
        /// Scans the values twice, once to test and once to fetch. The table's values are distinct,
        /// so the first match is the only one. A string that is not a table value, null included,
        /// returns null. A round trip works: unicodeToKeyname(ENTER) gives "ENTER".
        /// </summary>
        static public string unicodeToKeyname(string keyCode) {
            if (_keyUnicodeTable.ContainsValue(keyCode)) {
                return _keyUnicodeTable
                .FirstOrDefault(x => x.Value == keyCode)
                .Key;
            }
            return null;
        }
        
        /// <summary>
        /// Wraps the char into a one-character string, the form in which the table stores its
        /// values.
        /// </summary>
        static public string unicodeToKeyname(char keyCode) {
            return unicodeToKeyname(keyCode.ToString());   
        }

        /// <summary>
        /// A static field initializer, so the table is filled before any static member reads it;
        /// every value is a one-character string.
        /// </summary>
        static private Dictionary<string, string> _keyUnicodeTable 
                                            = new Dictionary<string, string> {
            {"BACK", "\uE001"},
            {"BACKSPACE", "\uE002"},
            {"TAB", "\uE003"},
            {"ENTER", "\uE004"},
            {"SHIFT", "\uE005"},
            {"CTRL", "\uE006"},
            {"ALT", "\uE007"},
            {"PAUSE", "\uE008"},
            {"CAPSLOCK", "\uE009"},
            {"ESC", "\uE010"},
            {"PAGE_UP", "\uE011"},
            {"SPACE", "\uE012"},
            {"PAGE_DOWN", "\uE013"},
            {"END", "\uE014"},
            {"HOME", "\uE015"},
            {"ARROW_LEFT", "\uE016"},
            {"ARROW_UP", "\uE017"},
            {"ARROW_RIGHT", "\uE018"},
            {"ARROW_DOWN", "\uE019"},
            {"PRINTSCREEN", "\uE020"},
            {"INSERT", "\uE021"},
            {"DELETE", "\uE022"},
        };

        
        /// <summary>
        /// Each property repeats the dictionary lookup on every read. Each passes a key that is
        /// present in the table, so none returns null.
        /// </summary>
        public static string BACK {
            get{return keynameToUnicode("BACK");}
        }
        public static string BACKSPACE {
            get{return keynameToUnicode("BACKSPACE");}
        }
        public static string TAB {
            get{return keynameToUnicode("TAB");}
        }
        public static string ENTER {
            get{return keynameToUnicode("ENTER");}
        }
        public static string SHIFT {
            get{return keynameToUnicode("SHIFT");}
        }
        public static string CTRL {
            get{return keynameToUnicode("CTRL");}
        }
        public static string ALT {
            get{return keynameToUnicode("ALT");}
        }
        public static string PAUSE {
            get{return keynameToUnicode("PAUSE");}
        }
        public static string CAPSLOCK {
            get{return keynameToUnicode("CAPSLOCK");}
        }
        public static string ESC {
            get{return keynameToUnicode("ESC");}
        }
        public static string PAGE_UP {
            get{return keynameToUnicode("PAGE_UP");}
        }
        public static string SPACE {
            get{return keynameToUnicode("SPACE");}
        }
        public static string PAGE_DOWN {
            get{return keynameToUnicode("PAGE_DOWN");}
        }
        public static string END {
            get{return keynameToUnicode("END");}
        }
        public static string HOME {
            get{return keynameToUnicode("HOME");}
        }
        public static string ARROW_LEFT {
            get{return keynameToUnicode("ARROW_LEFT");}
        }
        public static string ARROW_UP {
            get{return keynameToUnicode("ARROW_UP");}
        }
        public static string ARROW_RIGHT {
            get{return keynameToUnicode("ARROW_RIGHT");}
        }
        public static string ARROW_DOWN {
            get{return keynameToUnicode("ARROW_DOWN");}
        }
        public static string PRINTSCREEN {
            get{return keynameToUnicode("PRINTSCREEN");}
        }
        public static string INSERT {
            get{return keynameToUnicode("INSERT");}
        }
        public static string DELETE {
            get{return keynameToUnicode("DELETE");}
        }
    }
}
