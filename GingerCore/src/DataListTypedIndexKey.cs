/*
 * Maps one key property of T to items for fast lookup, and is built by DataListTyped.resetIndex.
 * The constructor decides once, from the property's type, whether keys go to a long dictionary or
 * a string one. Each key holds a single item: adding a second item with the same key replaces the
 * first. Removing either of those items drops the entry.
 */
using GingerCore.Utils;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GingerCore {
    internal class DataListTypedIndexKey<T> {

        private bool _isNumeric = false;
        private Dictionary<string, T> _stringKeyDict = new Dictionary<string, T>();
        private Dictionary<long, T> _longKeyDict = new Dictionary<long, T>();
        /// <summary>
        /// Reads the key property from each instance and stays fixed for the life of the index.
        /// </summary>
        CashedPropertyAccessor<T> Accessor { get; }

        public DataListTypedIndexKey(PropertyInfo info) {
            Accessor = new CashedPropertyAccessor<T>(info);
            if (ReflectionUtils.IsIntegerDataType(info.PropertyType))
                _isNumeric = true;
        }

        public void Add(T instance) {
            if (_isNumeric) {
                // A null numeric key value converts to 0, so such items land on key 0.
                long key = Convert.ToInt64(Accessor.Get(instance));
                _longKeyDict[key] = instance;
            } else {
                string key = Convert.ToString(Accessor.Get(instance));
                _stringKeyDict[key] = instance;
            }
        }

        public void Remove(T instance) {
            if (_isNumeric) {
                long key = Convert.ToInt64(Accessor.Get(instance));
                if (_longKeyDict.ContainsKey(key))
                    _longKeyDict.Remove(key);
            } else {
                string key = Convert.ToString(Accessor.Get(instance));
                if (_stringKeyDict.ContainsKey(key))
                    _stringKeyDict.Remove(key);
            }
        }

        /// <summary>
        /// Numeric lookups convert the key with Convert.ToInt64, so 42 and "42" both find key 42,
        /// and unconvertible or overflowing keys return false. String lookups match the exact text
        /// from Convert.ToString.
        /// </summary>
        public bool TryGetValue(object key, out T result) {
            if (key == null) {
                result = default(T);
                return false;
            }
            if (_isNumeric) {
                try {
                    long index = Convert.ToInt64(key);
                    return _longKeyDict.TryGetValue(index, out result);
                } catch {
                    result = default(T);
                    return false;
                }
            } else {
                string index = Convert.ToString(key);
                return _stringKeyDict.TryGetValue(index, out result);
            }
        }

        public void Clear() {
            _longKeyDict.Clear();
            _stringKeyDict.Clear();
        }
    }
}
