/*
 * Keeps a list of items pulled from a subclass-supplied source and indexes them by ItemID for
 * lookup and naming. LoadData clears the list, the ID dictionary and any subclass extensions
 * before calling GetSource. It then sets each item's Controller to this list and registers the
 * item. DataLoaded becomes true only when a source was returned and every item registered. Find,
 * TryFindByKey and GetName all look in the ID dictionary first and fall back to a linear scan.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore {
    public class DataListItems<T> : DataListTyped<T>, INameService, IGingerItemsCollection
         where T : IGingerItem, IControllable {

        protected virtual IEnumerable<T> GetSource() {
            return null;
        }

        Dictionary<long, T> _keyDict = new Dictionary<long, T>();

        protected virtual void ClearExtended() { }

        protected virtual void AddToExtended(T item) { }

        public override bool LoadData() {
            DataLoaded = false;
            _keyDict.Clear();
            ClearExtended();
            this.Clear();
            IEnumerable<T> source = GetSource();
            if (source == null)
                return false;
            this.AddRange(source);
            foreach (T item in this) {
                item.Controller = this;
                // Dictionary.Add throws on a duplicate ItemID, which stops loading with DataLoaded
                // still false.
                _keyDict.Add(item.ItemID, item);
                AddToExtended(item);
            }
            DataLoaded = true;
            return true;
        }

        public T Find(long key) {
            // The scan also finds items added after LoadData, because Add does not put them in
            // this dictionary.
            if (_keyDict.ContainsKey(key))
                return _keyDict[key];
            foreach (T item in this) {
                if (item.ItemID == key)
                    return item;
            }
            return default(T);
        }

        /// <summary>
        /// Any key that Convert.ToInt64 rejects, such as non-numeric text, yields false instead of
        /// an exception.
        /// </summary>
        public override bool TryFindByKey(object key, out T result) {
            try {
                long k = Convert.ToInt64(key);
                result = Find(k);
                return result != null;
            } catch {
                result = default(T);
                return false;
            }


        }

        public string GetName(object key) {
            long k;

            if (ValueUtils.TryObjectToLong(key, out k)) {
                T item = Find(k);
                // Falls back to the key's own text when no item has that ID or the item's name is
                // null.
                return item?.ItemName ?? ValueUtils.ValueToString(key);
            } else
                return ValueUtils.ValueToString(key);
        }

        public Dictionary<long, T> IndexDictionary {
            get { return _keyDict; }
        }

        public List<IGingerItem> GetList() {
            List<IGingerItem> list = new List<IGingerItem>(this.Count);
            foreach (T item in this) {
                list.Add(item);
            }
            return list;
        }
    }
}
