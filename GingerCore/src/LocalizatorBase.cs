/*
 * Translates strings through a vocabulary of source-to-value pairs whose keys match
 * case-insensitively under the invariant culture. Add fills or overwrites entries and Clear
 * empties them. Translate returns the input unchanged when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GingerCore
{

    public class LocalizatorBase : ILocalizator
    {
        public string Translate(string source, bool byWords = false)
        {
            if (source.Contains(" "))
            {
                if (byWords)
                {
                    // Word mode splits only on spaces, drops empty tokens and joins with a single
                    // space, so "red  box" becomes "red box" even when neither word has an entry.
                    // Each token is looked up as a whole word by the recursive call with byWords
                    // false.
                    string[] tokens = source.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    int cnt = tokens.Length;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < cnt; i++)
                    {
                        if (i > 0) sb.Append(" ");
                        sb.Append(Translate(tokens[i], false));
                    }
                    return sb.ToString();
                }
            }
            // A phrase with spaces that arrives with byWords false is looked up as one key.
            if (_vocabulary.ContainsKey(source))
            {
                return _vocabulary[source];
            }
            return source;
        }

        public void Add(string source, string value)
        {
            // A duplicate key, including one that differs only in case, replaces the earlier value
            // instead of throwing.
            if (_vocabulary.ContainsKey(source))
            {
                _vocabulary[source] = value;
                return;
            }
            _vocabulary.Add(source, value);
        }

        public void Clear()
        {
            _vocabulary.Clear();
       }

        private readonly Dictionary<string, string> _vocabulary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
    }

}
