/*
 * Holds an ordered combination of at least two words that compares and hashes case-insensitively,
 * so it can serve as a dictionary or set key. Equality needs the exact LexemJoin type, the same
 * word count and matching words position by position.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RaltaTec.ZenlaToCore
{
    public class LexemJoin
    {
        #region Fields
        List<String> _lst = new List<string>();
        #endregion Fields

        #region Constructors
        public LexemJoin(String[] lexems)
        {
            // Null or fewer than two words throws, so FirstLexem and this[0] never fail on an
            // instance that was built successfully.
            if (lexems == null) { throw new Exception("Combination must have 2 lexems as least"); }
            if (lexems.Length < 2) { throw new Exception("Combination must have 2 lexems as least"); }
            _lst.AddRange(lexems);
        }
        #endregion Constructors

        #region Properties
        public String FirstLexem
        {
            get { return _lst[0]; }
        }
        public int Count
        {
            get { return _lst.Count; }
        }
        public string this[int value]
        {
            get { return _lst[value]; }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Word order matters: ["a","b"] does not equal ["b","a"], while ["A","b"] equals
        /// ["a","B"].
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(LexemJoin)))
            {
                LexemJoin lc = (LexemJoin)obj;
                if (lc.Count.Equals(this.Count))
                {
                    for (int i = 0; i < lc.Count; i++)
                    {
                        if (!lc[i].Equals(this[i], StringComparison.CurrentCultureIgnoreCase)) { return false; }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Starts from the word count and folds in each word's case-insensitive hash times 31,
        /// using the same comparer as Equals so equal joins hash alike. The unchecked block lets
        /// overflow wrap around.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = _lst.Count;
                foreach (string s in _lst)
                {
                    hash = hash * 31 + (s == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(s));
                }
                return hash;
            }
        }
        /// <summary>
        /// Joins the words with single spaces, so ["red","apple"] gives "red apple".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                if (i > 0) { builder.Append(" "); }
                builder.Append(this[i]);
            }
            return builder.ToString();
        }
        public String[] ToArray()
        {
            return _lst.ToArray();
        }
        #endregion Public methods
    }
}
