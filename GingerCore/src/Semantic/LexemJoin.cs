/*
 * Holds an ordered sequence of at least two words and treats two sequences as equal when they have
 * the same length and the same words in the same order, ignoring case under the current culture.
 * GetHashCode follows the same rule, so equal joins hash alike and can serve as dictionary or set
 * keys. ToString joins the words with single spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GingerCore.Semantic
{
    public class LexemJoin
    {
        /// <summary>
        /// Filled only by the constructor; no member changes it afterwards.
        /// </summary>
        private List<string> _lst = new List<string>();

        public LexemJoin(string[] lexems)
        {
            // Both a null array and one with fewer than two elements are rejected, so FirstLexem
            // and index 0 always exist.
            if (lexems == null) { throw new Exception("Combination must have 2 lexems as least"); }
            if (lexems.Length < 2) { throw new Exception("Combination must have 2 lexems as least"); }
            _lst.AddRange(lexems);
        }

        public string FirstLexem { get { return _lst[0]; } }
        public int Count { get { return _lst.Count; } }
        public string this[int value] { get { return _lst[value]; } }

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so an instance of a derived class never compares
            // equal.
            if (obj.GetType().Equals(typeof(LexemJoin)))
            {
                LexemJoin comp = (LexemJoin)obj;
                if (comp.Count.Equals(this.Count))
                {
                    // For example, "Open File" equals "open file", but not "file open" or "open
                    // file now".
                    for (int i = 0; i < comp.Count; i++)
                    {
                        if (!comp[i].Equals(this[i], StringComparison.CurrentCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Seeded with the count, then each word's case-insensitive hash is folded in with
                // a factor of 31. Unchecked lets overflow wrap instead of throwing.
                int hash = _lst.Count;
                foreach (string s in _lst)
                {
                    hash = hash * 31 + (s == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(s));
                }
                return hash;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                // For example, ["open", "file"] becomes "open file".
                if (i > 0) { sb.Append(" "); }
                sb.Append(this[i]);
            }
            return sb.ToString();
        }

        public string[] ToArray()
        {
            return _lst.ToArray();
        }
    }
}
