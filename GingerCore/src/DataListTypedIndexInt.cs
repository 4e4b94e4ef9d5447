/*
 * Groups items under integer keys, allowing several items per key but never the same item twice.
 * Add appends to the key's list, or starts a new list. RemoveItem takes the item out of every list
 * and drops keys left empty, while Remove(key) drops the whole group. IsUnique reports whether no
 * key holds more than one item. Select and FindFirst return an empty list or default(T) for
 * unknown keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore {
    public class DataListTypedIndexInt<T>
         where T : IGingerData {
        private Dictionary<int, List<T>> _dict = new Dictionary<int, List<T>>();

        public void Add(int key, T item) {
            if (_dict.ContainsKey(key)) {
                if (!_dict[key].Contains(item))
                    _dict[key].Add(item);
            } else
                _dict.Add(key, new List<T>(new T[] { item }));
        }

        public void Remove(int key) {
            if (_dict.ContainsKey(key))
                _dict.Remove(key);

        }

        public void RemoveItem(T item) {
            List<int> toRemove = new List<int>();

            // Empty keys are collected and removed after the loop, because removing dictionary
            // entries while enumerating its keys throws.
            foreach (int key in _dict.Keys) {
                if (_dict[key].Contains(item)) {
                    _dict[key].Remove(item);
                    if (_dict[key].Count == 0)
                        toRemove.Add(key);
                }
            }
            foreach (int k in toRemove)
                _dict.Remove(k);
        }

        public void Clear() {
            _dict.Clear();
        }

        public bool IsUnique() {
            foreach (int key in _dict.Keys) {
                if (_dict[key].Count > 1)
                    return false;
            }
            return true;
        }

        public IEnumerable<T> Select(int key) {
            if (_dict.ContainsKey(key))
                return _dict[key];
            return new List<T>();
        }

        public T FindFirst(int key) {
            if (_dict.ContainsKey(key) && _dict[key].Count > 0)
                return _dict[key][0];
            return default(T);
        }
    }
}
