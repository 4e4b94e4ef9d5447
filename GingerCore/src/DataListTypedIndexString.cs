/*
 * Groups items under text keys in the same way as the integer variant, but key comparison ignores
 * case under the current culture, so "Abc" and "ABC" share one group. An item is never added twice
 * to the same key, and RemoveItem drops keys left empty. Select and FindFirst return an empty list
 * or default(T) for unknown keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore {
    public class DataListTypedIndexString<T>
         where T : IGingerData {
        private Dictionary<string, List<T>> _dict = new Dictionary<string, List<T>>(StringComparer.CurrentCultureIgnoreCase);

        public void Add(string key, T item) {
            if (_dict.ContainsKey(key)) {
                if (!_dict[key].Contains(item))
                    _dict[key].Add(item);
            } else
                _dict.Add(key, new List<T>(new T[] { item }));
        }

        public void Remove(string key) {
            if (_dict.ContainsKey(key))
                _dict.Remove(key);

        }

        public void RemoveItem(T item) {
            List<string> toRemove = new List<string>();

            // Empty keys are collected first and removed after the loop, because removing entries
            // during enumeration throws.
            foreach (string key in _dict.Keys) {
                if (_dict[key].Contains(item)) {
                    _dict[key].Remove(item);
                    if (_dict[key].Count == 0)
                        toRemove.Add(key);
                }
            }

            foreach (string k in toRemove)
                _dict.Remove(k);
        }

        public void Clear() {
            _dict.Clear();
        }

        /// <summary>
        /// False as soon as any key holds two or more items; an empty index counts as unique.
        /// </summary>
        public bool IsUnique() {
            foreach (string key in _dict.Keys) {
                if (_dict[key].Count > 1)
                    return false;
            }
            return true;
        }

        public IEnumerable<T> Select(string key) {
            if (_dict.ContainsKey(key))
                return _dict[key];
            return new List<T>();
        }

        public T FindFirst(string key) {
            if (_dict.ContainsKey(key) && _dict[key].Count > 0)
                return _dict[key][0];
            return default(T);
        }
    }
}
