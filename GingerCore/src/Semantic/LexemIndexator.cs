/*
 * Keeps an inverted index from each lexem, compared case-insensitively in the current culture, to
 * the set of items registered under it. Add files an item under every lexem given. SelectInner
 * intersects and SelectAny unites the item sets of the queried lexems, and Except removes items
 * indexed by given lexems from a source array. Result order is not defined, as results come from
 * hash sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.Semantic
{
    public class LexemIndexator<T>
    {
        private Dictionary<string, HashSet<T>> _dict = new Dictionary<string, HashSet<T>>(StringComparer.CurrentCultureIgnoreCase);

        public T[] SelectInner(string[] lexems)
        {
            HashSet<T> rslt = null;
            foreach (string s in lexems)
            {
                // Lexems absent from the index are skipped rather than emptying the result: after
                // Add({"red","car"}, 1) and Add({"red","bike"}, 2), SelectInner({"red","boat"})
                // returns 1 and 2.
                if (_dict.ContainsKey(s))
                {
                    if (rslt == null)
                    {
                        // Copying the first set keeps the intersection from changing the stored
                        // index.
                        rslt = new HashSet<T>(_dict[s]);
                    }
                    else
                    {
                        rslt.IntersectWith(_dict[s]);
                    }
                }
            }
            // An empty query, or one with no known lexem, gives an empty array.
            if (rslt == null)
            {
                return new T[0];
            }
            else
            {
                return rslt.ToArray();
            }
        }

        /// <summary>
        /// Ищет любое вхождение лексем независимо от порядка (OR)
        /// </summary>
        /// <param name="lexems"></param>
        /// <returns></returns>
        public T[] SelectAny(string[] lexems)
        {
            HashSet<T> rslt = null;
            foreach (string s in lexems)
            {
                if (_dict.ContainsKey(s))
                {
                    if (rslt == null)
                    {
                        rslt = new HashSet<T>(_dict[s]);
                    }
                    else
                    {
                        rslt.UnionWith(_dict[s]);
                    }
                }
            }
            if (rslt == null)
            {
                return new T[0];
            }
            else
            {
                return rslt.ToArray();
            }
        }

        public T[] Except(T[] source, string[] lexems)
        {
            HashSet<T> hs = new HashSet<T>(source);
            foreach (string lexem in lexems)
            {
                if (_dict.ContainsKey(lexem))
                {
                    hs.ExceptWith(_dict[lexem]);
                }
            }
            return hs.ToArray();
        }

        public void Clear()
        {
            _dict.Clear();
        }

        /// <summary>
        /// An item listed under the same lexem twice is stored once, since each entry is a set.
        /// </summary>
        public void Add(string[] lexems, T item)
        {
            foreach (string s in lexems)
            {
                if (_dict.ContainsKey(s))
                {
                    _dict[s].Add(item);
                }
                else
                {
                    _dict.Add(s, new HashSet<T>(new T[] { item }));
                }
            }
        }

        public bool Exists(string lexem)
        {
            return _dict.ContainsKey(lexem);
        }
    }
}
