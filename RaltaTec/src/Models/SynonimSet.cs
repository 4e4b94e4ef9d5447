/*
 * Case-insensitive set of synonyms, compared in the current culture, that round-trips through
 * CommaString. The getter joins the entries with newline characters, and the setter clears the set
 * and reloads it from text in that form.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Text;

namespace RaltaTec.Models {
    public class SynonimSet : HashSet<string> {

        private static char[] delimeter = new char[] { '\n' };

        private string getCommaString() {
            StringBuilder sb = new StringBuilder();
            // The output order follows HashSet enumeration, which is not guaranteed to match
            // insertion order.
            foreach(string s in this) {
                if(sb.Length > 0) {
                    sb.Append(SynonimSet.delimeter);
                }
                sb.Append(s);
            }
            return sb.ToString();
        }

        private void setCommaString(string value) {
            this.Clear();
            // Null, empty or whitespace-only input leaves the set empty.
            if(string.IsNullOrWhiteSpace(value)) {
                return;
            }
            // Empty lines are dropped and case variants collapse: "Rose\nrose\n\nMusk" yields two
            // entries.
            string[] arr = value.Split(delimeter, StringSplitOptions.RemoveEmptyEntries);
            foreach(string s in arr) {
                this.Add(s);
            }
        }



        public SynonimSet() : base(StringComparer.CurrentCultureIgnoreCase) {
        }

        public SynonimSet(IEnumerable<string> collection) : base(collection, StringComparer.CurrentCultureIgnoreCase) {
        }

        public SynonimSet(string commaString) : base(StringComparer.CurrentCultureIgnoreCase) {
            this.CommaString = commaString;
        }

        public string CommaString { get { return getCommaString(); } set { setCommaString(value); } }
    }
}
