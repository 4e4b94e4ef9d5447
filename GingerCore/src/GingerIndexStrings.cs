/*
 * Keeps a set of values together with an inverted index from case-insensitive string keys to the
 * values filed under each key, used to look values up by lexemes. Add(key, value) records the
 * value under the key and in the base set, and one value may sit under many keys. Remove takes the
 * value out of every key and deletes keys left empty. The Select methods combine per-key sets as a
 * union, an intersection, or an intersection of unions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore
{
    #region Коллекции

    public class GingerIndexStrings<T> : HashSet<T>
    {
        /// <summary>
        /// CurrentCultureIgnoreCase makes "Cat" and "cat" the same key.
        /// </summary>
        Dictionary<string, HashSet<T>> _dict = new Dictionary<string, HashSet<T>>(StringComparer.CurrentCultureIgnoreCase);

        public void Add(string key, T value)
        {
            if (_dict.ContainsKey(key))
            {
                _dict[key].Add(value);
            }
            else
            {
                HashSet<T> newSet = new HashSet<T>();
                newSet.Add(value);

                _dict.Add(key, newSet);
            }

            base.Add(value);
        }

        public void Remove(T value)
        {
            var keyForRemove = new List<string>();

            // Empty keys are collected and removed after the loop because the dictionary cannot
            // change while its keys are enumerated.
            foreach (var kv in _dict.Keys)
            {
                if (_dict[kv].Contains(value))
                {
                    _dict[kv].Remove(value);

                    if (_dict[kv].Count == 0)
                    {
                        keyForRemove.Add(kv);
                    }
                }
            }

            foreach (var key in keyForRemove)
            {
                _dict.Remove(key);
            }

            if (base.Contains(value))
            {
                base.Remove(value);
            }
        }

        public bool ContainsKey(string key)
        {
            return _dict.ContainsKey(key);
        }

        public bool ContainsAnyKey(string[] keys)
        {
            foreach (var key in keys)
            {
                if (_dict.ContainsKey(key))
                {
                    return true;
                }
            }

            return false;
        }

        public void Clear()
        {
            _dict.Clear();
            base.Clear();
        }

        //Найти любой из ключей
        public T[] SelectUnion(string[] selectLexems)
        {
            // Keys that are absent are ignored, so an empty or fully unknown key list gives an
            // empty array.
            var firstValue = new HashSet<T>();

            foreach(var key in selectLexems)
            {
                if (_dict.ContainsKey(key))
                {
                    firstValue.UnionWith(_dict[key]);
                }
            }

            return firstValue.ToArray();
        }

        //Найти все ключи
        public T[] SelectIntersection(string[] selectLexems, bool ignoreMissingLexem = true)
        {
            var firstValue = new HashSet<T>();

            foreach(var key in selectLexems)
            {
                if (!_dict.ContainsKey(key))
                {
                    if (ignoreMissingLexem == false)
                    {
                        return new T[0];
                    }
                }
                else
                {
                    if (firstValue.Count == 0)
                    {
                        firstValue.UnionWith(_dict[key]);
                    }
                    else
                    {
                        firstValue.IntersectWith(_dict[key]);
                    }

                    if (firstValue.Count == 0)
                    {
                        return new T[0];
                    }
                }
            }

            return firstValue.ToArray();
        }

        public T[] SelectIntersectionOfAny(List<string[]> selectLexemsList, bool ignoreMissingLexem = true)
        {
            // Each inner array is unioned and the unions are intersected. Example: a→{1}, b→{2},
            // c→{2,3}; [[a,b],[c]] gives {2}. A group with no known key counts as missing.
            var firstValue = new HashSet<T>();

            for (int i = 0; i < selectLexemsList.Count; i++)
            {
                if (!ContainsAnyKey(selectLexemsList[i]))
                {
                    if (ignoreMissingLexem == false)
                    {
                        return new T[0];
                    }
                }
                else
                {
                    if (firstValue.Count == 0)
                    {
                        firstValue.UnionWith(SelectUnion(selectLexemsList[i]));
                    }
                    else
                    {
                        firstValue.IntersectWith(SelectUnion(selectLexemsList[i]));
                    }

                    if (firstValue.Count == 0)
                    {
                        return new T[0];
                    }
                }
            }

            return firstValue.ToArray();
        }
    }

    #endregion
}
