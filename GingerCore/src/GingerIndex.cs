/*
 * A case-insensitive inverted index that maps string keys to lists of values. Keys within one
 * group combine by union, groups combine by intersection, and exclusion groups are subtracted
 * last. Keys compare with the current culture, ignoring case. Every query returns a new list, so
 * callers can change results without affecting the index. Queries that go through a hash set
 * return values in no defined order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore
{
    public class GingerIndex<T>
    {
        private bool GetIndexCreated()
        {
            // The index counts as created as soon as any key is present, even if that key's list
            // is empty.
            if (_indexDict.Count == 0) return false;
            return true;
        }

        /// <summary>
        /// Returns the union of the lists for every known key in one group. Unknown keys are
        /// skipped, so an empty or all-unknown group yields an empty set. For example, keys {a, b}
        /// with a→[1,2] and b→[2,3] give {1,2,3}.
        /// </summary>
        private HashSet<T> SelectHash(string[] keys)
        {
            HashSet<T> resultSet = null;
            for (int i = 0; i < keys.Length; i++)
            {
                if (_indexDict.ContainsKey(keys[i]))
                {
                    if (resultSet == null)
                        resultSet = new HashSet<T>(_indexDict[keys[i]]);
                    else
                        resultSet.UnionWith(_indexDict[keys[i]]);
                }
            }
            if (resultSet == null)
                return new HashSet<T>();
            return resultSet;
        }

        /// <summary>
        /// Intersects the unions of all groups, so a value must match at least one key in every
        /// group, and no groups gives an empty result. For example, [[a],[b]] with a→[1,2] and
        /// b→[2,3] gives {2}.
        /// </summary>
        private HashSet<T> SelectHash(string[][] keys)
        {
            if (keys.Length == 0)
                return new HashSet<T>();
            HashSet<T> resultSet = SelectHash(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                resultSet.IntersectWith(SelectHash(keys[i]));
            return resultSet;
        }

        /// <summary>
        /// Subtracts the union of each exclusion group, stopping early once nothing is left. A null
        /// exceptKeys means no exclusion. For example, selecting [[a,b]] except [[c]], with c→[3],
        /// gives {1,2}.
        /// </summary>
        private HashSet<T> SelectHash(string[][] selectKeys, string[][] exceptKeys)
        {
            HashSet<T> resultSet = SelectHash(selectKeys);
            if (exceptKeys != null)
            {
                for (int i = 0; i < exceptKeys.Length; i++)
                {
                    if (resultSet.Count == 0) break;
                    HashSet<T> exceptSet = SelectHash(exceptKeys[i]);
                    if (exceptSet.Count > 0)
                        resultSet.ExceptWith(exceptSet);
                }
            }
            return resultSet;
        }

        private Dictionary<string, List<T>> _indexDict = new Dictionary<string, List<T>>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Appends without checking for duplicates, so the same value can appear twice under one
        /// key.
        /// </summary>
        internal void Add(string key, T value)
        {
            if (_indexDict.ContainsKey(key))
            {
                _indexDict[key].Add(value);
            }
            else
            {
                List<T> lst = new List<T>();
                lst.Add(value);
                _indexDict.Add(key, lst);
            }
        }

        /// <summary>
        /// Skips keys repeated within the array, comparing their ToUpper forms, so a value is added
        /// once per distinct key. For example, Red, RED and blue add the value under two keys.
        /// </summary>
        internal void Add(string[] keys, T value)
        {
            List<string> keyList = new List<string>();
            for (int i = 0; i < keys.Length; i++)
                if (keyList.Contains(keys[i].ToUpper()) == false)
                {
                    Add(keys[i], value);
                    keyList.Add(keys[i].ToUpper());
                }
        }

        public bool IndexCreated { get { return GetIndexCreated(); } }

        public void Clear()
        {
            if (_indexDict.Count > 0)
                _indexDict.Clear();
        }

        public bool Contains(string key)
        {
            return _indexDict.ContainsKey(key);
        }

        public List<T> Select(string key)
        {
            if (Contains(key))
            {
                // Returns a copy in insertion order, including any duplicates stored under the
                // key.
                return new List<T>(_indexDict[key]);
            }
            return new List<T>();
        }

        public List<T> Select(string[] lexems)
        {
            List<T> resultList = new List<T>();
            resultList.AddRange(SelectHash(lexems));
            return resultList;
        }

        public List<T> Select(string[][] keys)
        {
            List<T> resultList = new List<T>();
            resultList.AddRange(SelectHash(keys));
            return resultList;
        }

        public List<T> Select(string[][] selectKeys, string[][] exceptKeys)
        {
            HashSet<T> resultSet = SelectHash(selectKeys, exceptKeys);
            int capacity = resultSet.Count;
            // Presizes the list to the result count, with a floor of 16.
            if (capacity < 16) capacity = 16;
            List<T> resultList = new List<T>(capacity);
            resultList.AddRange(resultSet.ToArray());
            return resultList;
        }

        public void RemoveIndex(string key)
        {
            // Unknown keys are ignored. The stored list is emptied before its key is removed.
            if (_indexDict.ContainsKey(key))
            {
                _indexDict[key].Clear();
                _indexDict.Remove(key);
            }
        }
        
        public void AddIndex(string key, List<T> valuesList)
        {
            // For an existing key, old and new values are merged as a set union, which drops
            // duplicates and loses insertion order. A new key gets a copy of the given list with
            // duplicates kept. For example, an existing [1,1,2] plus [2,3] becomes the three
            // values 1, 2 and 3.
            if (_indexDict.ContainsKey(key))
            {
                HashSet<T> hset = new HashSet<T>(_indexDict[key]);
                hset.UnionWith(valuesList);
                _indexDict[key] = new List<T>(hset);
                return;
            }
            _indexDict.Add(key, new List<T>(valuesList));
        }
    }
}
