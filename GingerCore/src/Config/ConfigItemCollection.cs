/*
 * Stores config items of one type T keyed by ID and manages their whole life: loading from and
 * writing to DataTable rows, creating, importing, copying, merging, editing and deleting.
 * Creation, update and deletion each ask the ConfigurationManager first through its Raise methods,
 * and the dictionary changes only when the manager agrees. A non-generic
 * ConfigItemCollectionWrapper is created with the collection and all of its events are answered
 * here, so code that does not know T can reach the same operations. Setting Manager registers that
 * wrapper with the manager under T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace GingerCore.Config
{
    public class ConfigItemCollection<T> : IConfigItemCollection, IEnumerable<T>
       where T : ConfigItem, new()
    {
        /// <summary>
        /// Each event raised by the wrapper is answered by a handler in this class, which fills in
        /// the event's argument object.
        /// </summary>
        readonly ConfigItemCollectionWrapper _wrapper;

        public ConfigItemCollection()
        {
            _wrapper = new ConfigItemCollectionWrapper();
            _wrapper.FindEvent += Wrapper_FindEvent;
            _wrapper.GetItemsEvent += Wrapper_GetItemsEvent;
            _wrapper.GetConfigTableEvent += Wrapper_GetConfigTableEvent;
            _wrapper.ReadConfigRowEvent += Wrapper_ReadConfigRowEvent;
            _wrapper.NewItemEvent += Wrapper_NewItemEvent;
            _wrapper.CloneEmptyEvent += Wrapper_CloneEmptyEvent;
            _wrapper.ClearEvent += Wrapper_ClearEvent;
            _wrapper.CheckItemEvent += Wrapper_CheckItemEvent;
            _wrapper.DeleteEvent += Wrapper_DeleteEvent;
            _wrapper.FillConfigTableEvent += Wrapper_FillConfigTableEvent;
            _wrapper.SelectEvent += Wrapper_SelectEvent;
            _wrapper.ImportItemEvent += _wrapper_ImportItemEvent;
        }

        private void _wrapper_ImportItemEvent(object sender, ConfigItemCollectionWrapperEventArgs e)
        {
            e.Item = ImportItem(e.Context);
        }

        /// <summary>
        /// Returns every item whose ContextMatch accepts the given context, in dictionary order
        /// rather than sorted.
        /// </summary>
        private void Wrapper_SelectEvent(object sender, ConfigItemCollectionWrapperArrayByContextEventArgs e)
        {
            List<T> lst = new List<T>();

            foreach (int ID in _dict.Keys)
            {
                if (_dict[ID].ContextMatch(e.Context))
                {
                    lst.Add(_dict[ID]);
                }
            }

            e.Items = lst.ToArray();
        }

        private void Wrapper_FillConfigTableEvent(object sender, ConfigItemCollectionWrapperTableEventArgs e)
        {
            WriteConfigTable(e.ConfigTable);
        }

        private void Wrapper_DeleteEvent(object sender, ConfigItemCollectionWrapperEventArgs e)
        {
            // The item must be in the collection, because the dictionary indexer throws for a
            // missing ID; the deletion itself still needs the manager's approval.
            DeleteItem(_dict[e.Item.ID]);
        }

        private void Wrapper_CheckItemEvent(object sender, ConfigItemCollectionWrapperCheckItemEventArgs e)
        {
            e.LinkedItems = GetReferenceItems(e.CheckItem);
        }

        private void Wrapper_ClearEvent(object sender, EventArgs e)
        {
            _dict.Clear();
        }

        /// <summary>
        /// Builds a fresh item from the row and submits it as an update. e.Item is set only when
        /// the manager accepts, and by then the new item has replaced the stored one with the same
        /// ID.
        /// </summary>
        private void Wrapper_CloneEmptyEvent(object sender, ConfigItemCollectionWrapperRowEventArgs e)
        {
            T tmpItem = new T
            {
                ConfigManager = Manager
            };

            ConfigurationDeveloper.FillProperties(tmpItem, e.ConfigRow);

            if (EditItem(tmpItem))
            {
                e.Item = tmpItem;
            }
        }

        #region ConfigItemCollectionWrapper Events

        private void Wrapper_NewItemEvent(object sender, ConfigItemCollectionWrapperEventArgs e)
        {
            e.Item = NewItem(e.Context);
        }

        private void Wrapper_ReadConfigRowEvent(object sender, ConfigItemCollectionWrapperRowEventArgs e)
        {
            ReadConfigRow(e.ConfigRow);
        }

        private void Wrapper_GetConfigTableEvent(object sender, ConfigItemCollectionWrapperTableEventArgs e)
        {
            e.ConfigTable = ProduceConfigTable();
        }

        private void Wrapper_GetItemsEvent(object sender, ConfigItemCollectionWrapperArrayEventArgs e)
        {
            e.Items = GetItems();
        }

        private void Wrapper_FindEvent(object sender, ConfigItemCollectionWrapperEventArgs e)
        {
            e.Item = Find(e.SearchID);
        }

        #endregion

        #region ConfigItemCollection

        private ConfigurationManager _manager;

        /// <summary>
        /// Registers this collection's wrapper under T in the manager's wrapper dictionary; a null
        /// manager is stored but not registered.
        /// </summary>
        private void SetManager(ConfigurationManager value)
        {
            _manager = value;
            if (_manager != null)
            {
                _manager.CollectionWrappersDict.Add(StoredType, Wrapper);
            }
        }

        #endregion

        #region Dict

        #region Comparators

        /// <summary>
        /// Compares by the property chosen in GetSortedItems. Integer-typed properties are compared
        /// numerically as long values, with 0 as the default passed to ValueAsLong; all other
        /// properties are compared as strings, so the string "10" sorts before "9".
        /// </summary>
        private int compareByPropertyInfo(T t1, T t2)
        {
            if (_sortingPropertyInfo == null)
            {
                return 0;
            }

            if (ReflectionUtils.IsIntegerDataType(_sortingPropertyInfo.PropertyType))
            {
                return ValueUtils.ValueAsLong(_sortingPropertyInfo.GetValue(t1), 0).CompareTo(ValueUtils.ValueAsLong(_sortingPropertyInfo.GetValue(t2), 0));
            }

            return ValueUtils.ValueToString(_sortingPropertyInfo.GetValue(t1)).CompareTo(ValueUtils.ValueToString(_sortingPropertyInfo.GetValue(t2)));
        }

        #endregion

        /// <summary>
        /// Shared between GetSortedItems and compareByPropertyInfo; it keeps the last chosen
        /// property after the sort.
        /// </summary>
        private PropertyInfo _sortingPropertyInfo;

        readonly Dictionary<int, T> _dict = new Dictionary<int, T>();

        readonly Type _storedType = typeof(T);

        public T Find(int id)
        {
            if (_dict.ContainsKey(id))
            {
                return _dict[id];
            }

            return default(T);
        }

        /// <summary>
        /// Inserts or overwrites: an item whose ID is already stored replaces the old one.
        /// </summary>
        public void Add(T value)
        {
            if (_dict.ContainsKey(value.ID))
            {
                _dict[value.ID] = value;
            }
            else
            {
                _dict.Add(value.ID, value);
            }
        }

        /// <summary>
        /// Sorted with ConfigurationManager.CompareItemsByDisplayName, so the order does not depend
        /// on the dictionary.
        /// </summary>
        public T[] GetItems()
        {
            List<T> lst = new List<T>();
            lst.AddRange(_dict.Values.ToArray());

            lst.Sort(ConfigurationManager.CompareItemsByDisplayName);

            return lst.ToArray();
        }

        /// <summary>
        /// Keeps the order of ids and quietly skips IDs with no stored item; an ID listed twice
        /// gives two entries.
        /// </summary>
        public T[] GetItems(int[] ids)
        {
            List<T> lst = new List<T>();

            for (int i = 0; i < ids.Length; i++)
            {
                T tmpT = Find(ids[i]);
                if (tmpT != null)
                {
                    lst.Add(tmpT);
                }
            }

            return lst.ToArray();
        }

        public T[] GetItems(string idCollectionString)
        {
            int[] ids = ConfigIDCollection.ParseSerializeString(idCollectionString);

            return GetItems(ids);
        }

        /// <summary>
        /// An unknown property name falls back to display-name order.
        /// </summary>
        public T[] GetSortedItems(string sortPropertyName)
        {
            _sortingPropertyInfo = typeof(T).GetProperty(sortPropertyName);

            if (_sortingPropertyInfo == null)
            {
                return GetItems();
            }
            else
            {
                List<T> lst = new List<T>();
                lst.AddRange(_dict.Values.ToArray());

                lst.Sort(compareByPropertyInfo);

                return lst.ToArray();
            }
        }

        public int[] GetKeys()
        {
            return _dict.Keys.ToArray();
        }

        public void Remove(int id)
        {
            if (_dict.ContainsKey(id))
            {
                _dict.Remove(id);
            }
        }

        /// <summary>
        /// Unlike Add, this only overwrites an existing ID and ignores an item that is not stored.
        /// </summary>
        public void Replace(T value)
        {
            if (_dict.ContainsKey(value.ID))
            {
                _dict[value.ID] = value;
            }
        }

        public bool Exists(int id)
        {
            return _dict.ContainsKey(id);
        }
        
        public ConfigurationManager Manager
        {
            get { return _manager; }
            set { SetManager(value); }
        }

        public ConfigItemCollectionWrapper Wrapper
        {
            get
            {
                return _wrapper;
            }
        }

        #endregion

        #region Config

        public void ReadConfigRow(DataRow configRow)
        {
            T tmpItem = new T
            {
                ConfigManager = Manager
            };

            ConfigurationDeveloper.FillProperties(tmpItem, configRow);

            Add(tmpItem);
        }

        /// <summary>
        /// Clears the collection first, so the table becomes the full contents; when rows share an
        /// ID, the last of them is kept.
        /// </summary>
        public void ReadConfigTable(DataTable configTable)
        {
            _dict.Clear();
            for (int i = 0; i < configTable.Rows.Count; i++)
            {
                ReadConfigRow(configTable.Rows[i]);
            }
        }

        /// <summary>
        /// The table's existing rows are dropped and rewritten in display-name order.
        /// </summary>
        public void WriteConfigTable(DataTable configTable)
        {
            configTable.Rows.Clear();

            T[] items = GetItems();
            for (int idx = 0; idx < items.Length; idx++)
            {
                ConfigurationDeveloper.WriteItemToTable(configTable, items[idx]);
            }
        }

        /// <summary>
        /// Builds the column layout for T and fills it with the current items.
        /// </summary>
        public DataTable ProduceConfigTable()
        {
            DataTable configTable = ConfigurationDeveloper.ProduceConfigTable(StoredType);
            WriteConfigTable(configTable);
            return configTable;
        }

        #endregion

        #region Dataset

        /// <summary>
        /// Manager must be set, because it supplies the new ID. Context values are applied after
        /// the ID is assigned. A clash with a stored ID throws, and a refusal from
        /// RaiseCreatingItem returns null without adding anything.
        /// </summary>
        public T NewItem(GingerContext context=null)
        {
            T tmpItem = new T
            {
                ConfigManager = Manager,
                ID = Manager.NewID()
            };

            if (context!=null)
            {
                ReflectionUtils.SetPropertiesFromContext(tmpItem, context);
            }
            

            if (_dict.ContainsKey(tmpItem.ID))
            {
                throw new Exception("ID #" + tmpItem.ID + " already exists!");
            }

            if (tmpItem.ConfigManager.RaiseCreatingItem(tmpItem))
            {
                Add(tmpItem);
            }
            else
            {
                return default(T);
            }

            return tmpItem;
        }


        /// <summary>
        /// Brings in an item under the ID given in the context. A missing ID, an ID read as 0, or
        /// an ID that is already stored returns null. The new item is added only when
        /// RaiseCreatingItem agrees.
        /// </summary>
        public T ImportItem(GingerContext context)
        {
            if (!context.Contains("ID"))
            {
                return default(T);
            }

            var tmpId = ValueUtils.ValueAsInteger(context["ID"], 0);

            if (tmpId == 0)
            {
                return default(T);
            }

            if (_dict.ContainsKey(tmpId))
            {
                return default(T);
            }

            T tmpItem = new T
            {
                ConfigManager = Manager,
                ID = tmpId
            };

            ReflectionUtils.SetPropertiesFromContext(tmpItem, context);

            if (tmpItem.ConfigManager.RaiseCreatingItem(tmpItem))
            {
                Add(tmpItem);
            }
            else
            {
                return default(T);
            }

            return tmpItem;
        }

        /// <summary>
        /// The copy keeps the original ID but belongs to newOwner, and only configurable properties
        /// are copied onto it; the copy is not added to any collection.
        /// </summary>
        public T GetItemCopy(T original, ConfigurationManager newOwner)
        {
            T tmpItem = new T
            {
                ConfigManager = newOwner,
                ID = original.ID
            };

            original.CopyToConfigurableProperties(tmpItem);

            return tmpItem;
        }

        public T[] GetItemCopies(ConfigurationManager newOwner)
        {
            List<T> lst = new List<T>();

            foreach (int ID in _dict.Keys)
            {
                lst.Add(GetItemCopy(_dict[ID], newOwner));
            }

            return lst.ToArray();
        }

        /// <summary>
        /// The incoming items themselves are reassigned to this Manager and stored, not copied.
        /// With replace false, an ID already present keeps its current item.
        /// </summary>
        public void Add(T[] values, bool replace = false)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (replace || !_dict.ContainsKey(values[i].ID))
                {
                    values[i].ConfigManager = Manager;
                    Add(values[i]);
                }
            }
        }

        /// <summary>
        /// Unlike Add(T[]), each accepted item is rebuilt as a new T owned by this Manager with its
        /// configurable properties copied, so the other collection's items are left untouched.
        /// </summary>
        public void Merge(ConfigItemCollection<T> collection, bool replace = false)
        {
            T[] items = collection.GetItems();

            for (int i = 0; i < items.Length; i++)
            {
                if (replace || !_dict.ContainsKey(items[i].ID))
                {
                    T tmpItem = new T
                    {
                        ID = items[i].ID,
                        ConfigManager = Manager
                    };

                    items[i].CopyToConfigurableProperties(tmpItem);

                    Add(tmpItem);
                }
            }
        }

        /// <summary>
        /// The clone replaces the stored item with its ID only after RaiseUpdateItem approves, and
        /// that check uses the clone's own ConfigManager.
        /// </summary>
        public bool EditItem(T cloneItem)
        {
            if (cloneItem.ConfigManager.RaiseUpdateItem(cloneItem))
            {
                Add(cloneItem);
                return true;
            }

            return false;
        }

        public bool DeleteItem(T item)
        {
            if (item.ConfigManager.RaiseDeleteItem(item))
            {
                Remove(item.ID);
                return true;
            }

            return false;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Finds the items of T that point at checkItem. Only configurable properties whose target
        /// type is checkItem's type are examined: an int property refers by a single ID, and a
        /// string property holds a comma-separated ID list. For example, with checkItem.ID 7, an
        /// item whose string property is "3,7" is included. Each item is added at most once,
        /// because the loop over properties stops at the first match.
        /// </summary>
        public T[] GetReferenceItems(ConfigItem checkItem)
        {
            PropertyInfo[] pis = ReflectionUtils.ExtractPropertiesByAttribute(typeof(T), typeof(ConfigurableAttribute));
            List<PropertyInfo> lst = new List<PropertyInfo>();

            for (int i = 0; i < pis.Length; i++)
            {
                if (ConfigurationManager.GetTargetPropertyType(pis[i]).Equals(checkItem.GetType()))
                {
                    lst.Add(pis[i]);
                }
            }

            if (lst.Count == 0)
            {
                return new T[0];
            }

            T[] all = GetItems();
            List<T> refList = new List<T>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = 0; j < lst.Count; j++)
                {
                    if (lst[j].PropertyType == typeof(int))
                    {
                        if ((int)(lst[j].GetValue(all[i], null)) != checkItem.ID) continue;
                        refList.Add(all[i]);
                        break;
                    }
                    if (lst[j].PropertyType == typeof(string))
                    {
                        int[] vals = ConfigIDCollection.ParseSerializeString(ValueUtils.ValueToString(lst[j].GetValue(all[i], null)));
                        bool addFlag = false;
                        for (int k = 0; k < vals.Length; k++)
                        {
                            if (vals[k] == checkItem.ID)
                            {
                                refList.Add(all[i]);
                                addFlag = true;
                                break;
                            }
                        }
                        if (addFlag)
                        {
                            break;
                        }
                    }
                }
            }

            return refList.ToArray();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Enumerates in dictionary order, not sorted.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _dict.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dict.Values.GetEnumerator();
        }

        #endregion

        public Type StoredType
        {
            get
            {
                return _storedType;
            }
        }
    }
}
