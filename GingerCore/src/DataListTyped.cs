/*
 * Provides a configurable, List-based data collection that feeds views and editors through
 * IDataListController. SetAppManager must run first, because it stores the manager and the
 * ConfigDataListController that getDataFields, getLoadModel and ConfigID read. The data field set
 * is built lazily on first access, from T's properties plus any configured fields. That same step
 * creates the property accessor and the optional key index, so GetValue, SetValue and indexed
 * lookups work only after DataFields has been read. The Add and Remove overloads keep the key
 * index in step with the list, and registered listener collections are told when the source is
 * reloaded.
 */
using GingerCore.Config;
using GingerCore.Data;
using GingerCore.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;

namespace GingerCore {
    public class DataListTyped<T> : List<T>, IDataListController
         where T : IGingerData {
        private bool _readOnly = false;
        /// <summary>
        /// View collections registered through AddListenCollection; each gets RaiseListChanged when
        /// the data source changes.
        /// </summary>
        private List<IGingerDataObjectsCollection> _listeners = new List<IGingerDataObjectsCollection>();
        private ConfigDataListController _config = null;
        private DataFieldSet _dataFields = null;
        private ConfigCommandSet _commandSet = null;
        /// <summary>
        /// Stays null until resetIndex finds T's key property; IsIndexed tests exactly this.
        /// </summary>
        private DataListTypedIndexKey<T> _keyIndex = null;
        private GingerContext _selectContext = new GingerContext();
        
        /// <summary>
        /// Created together with the data fields, so it stays null until DataFields is first read.
        /// </summary>
        private PropertiesAccessorSet<T> _accessor = null;

        #region Index

        protected virtual void addToIndex(T obj) {
            if (IsIndexed)
                _keyIndex.Add(obj);

        }

        protected virtual void addToIndex(IEnumerable<T> objs) {
            foreach (T o in objs)
                addToIndex(o);
        }

        protected virtual void removeFromIndex(T obj) {
            if (IsIndexed)
                _keyIndex.Remove(obj);
        }

        protected virtual void removeFromIndex(IEnumerable<T> objs) {
            foreach (T o in objs)
                removeFromIndex(o);
        }

        /// <summary>
        /// Callers check IsIndexed first, since _keyIndex can be null.
        /// </summary>
        protected virtual void clearIndex() {
            _keyIndex.Clear();
        }

        /// <summary>
        /// Drops any existing index, then rebuilds it from every current item when T has a public
        /// property matching the key field name, ignoring case. Otherwise the list stays unindexed.
        /// </summary>
        protected void resetIndex() {
            if (IsIndexed) {
                _keyIndex.Clear();
                _keyIndex = null;
            }

            string key = getKeyFieldName();
            if (string.IsNullOrWhiteSpace(key))
                return;
            PropertyInfo p = typeof(T).GetProperty(key, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
            if (p != null) {
                _keyIndex = new DataListTypedIndexKey<T>(p);
                foreach (T obj in this)
                    _keyIndex.Add(obj);
            }
        }

        #endregion

        #region Controller

        protected void noticeListenersCollectionChanged() {
            foreach (IGingerDataObjectsCollection coll in _listeners) {
                coll.RaiseListChanged();
            }
        }

        /// <summary>
        /// Notifies DataSourceChanged subscribers before the listener collections refresh.
        /// </summary>
        protected void RaiseDataSourceChanged() {
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            noticeListenersCollectionChanged();
        }

        /// <summary>
        /// Returns the first property that ReflectionUtils marks as a key, or an empty string,
        /// which leaves the list unindexed.
        /// </summary>
        protected virtual string getKeyFieldName() {
            foreach (PropertyInfo p in typeof(T).GetProperties()) {
                if (ReflectionUtils.PropertyIsKey(p))
                    return p.Name;
            }
            return string.Empty;
        }

        public ConfigDataListController Configuration {
            get { return _config; }
        }

        public bool IsIndexed {
            get { return _keyIndex != null; }
        }

        public string KeyFieldName {
            get { return getKeyFieldName(); }
        }

        protected virtual bool getAllowAdd() {
            // Permissions come from the command set, which defaults to ConfigCommandSetNoCommands.
            return CommandsSet?.AllowInsert ?? false;
        }

        protected virtual bool getAllowUpdate() {
            return CommandsSet?.AllowUpdate ?? false;
        }

        protected virtual bool getAllowDelete() {
            return CommandsSet?.AllowDelete ?? false;
        }

        /// <summary>
        /// Built once. T's properties come first, then the configured fields overlay them when the
        /// configuration names a field set. This needs _config, which SetAppManager sets.
        /// </summary>
        protected DataFieldSet getDataFields() {
            if (_dataFields == null) {
                _dataFields = new DataFieldSet(AppManager);
                _dataFields.RetrieveType(typeof(T));
                if (!string.IsNullOrWhiteSpace(_config.DataFieldsID)) {
                    ConfigDataFieldSet set = _config.GetConfigDataFieldSet();
                    _dataFields.UpdateFromConfigDataFieldSet(set, false);
                }
                // The accessor and the key index depend on the final field names, so both are
                // created only after the set is complete.
                _accessor = new PropertiesAccessorSet<T>(_dataFields.GetFieldNames());
                resetIndex();
            }
            return _dataFields;
        }

        protected virtual ConfigCommandSet getCommandSet() {
            if (_commandSet == null)
                _commandSet = new ConfigCommandSetNoCommands(this);
            return _commandSet;
        }

        protected virtual bool customInitialize() {
            return true;
        }

        public GingerContext SelectContext {
            get { return _selectContext; }
        }

        protected virtual DataLoadModel getLoadModel() {
            return _config.LoadModel;
        }

        public ConfigCommandSet CommandsSet {
            get { return getCommandSet(); }
        }

        public bool AllowAdd {
            get { return getAllowAdd(); }
        }

        public bool AllowUpdate {
            get { return getAllowUpdate(); }
        }

        public bool AllowDelete {
            get { return getAllowDelete(); }
        }

        public DataFieldSet DataFields {
            get { return getDataFields(); }
        }

        public DataLoadModel LoadModel => getLoadModel();

        #endregion

        #region IDataListController

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;

        public void Add(T obj) {
            base.Add(obj);
            if (IsIndexed)
                addToIndex(obj);
        }

        public void AddRange(IEnumerable<T> collection) {
            base.AddRange(collection);
            if (IsIndexed) {
                foreach (T obj in collection)
                    addToIndex(obj);
            }
        }

        public void Remove(T item) {
            base.Remove(item);
            if (IsIndexed)
                removeFromIndex(item);
        }


        /// <summary>
        /// Index entries are removed before the base call, because FindAll needs the matching items
        /// still in the list.
        /// </summary>
        public void RemoveAll(Predicate<T> match) {

            if (IsIndexed)
                removeFromIndex(FindAll(match));
            base.RemoveAll(match);
        }

        public void RemoveAt(int index) {
            // this[index] must be read before RemoveAt shifts the later items down.
            if (IsIndexed)
                removeFromIndex(this[index]);
            base.RemoveAt(index);

        }

        public void RemoveRange(int index, int count) {
            if (IsIndexed)
                removeFromIndex(GetRange(index, count));
            base.RemoveRange(index, count);
        }

        public virtual IGingerData Add(GingerContext context) {
            return null;
        }

        public void AddListenCollection(IGingerDataObjectsCollection collection) {
            if (!_listeners.Contains(collection)) {
                _listeners.Add(collection);
                ListenCollectionAdd?.Invoke(this, new EventArgs());
            }
        }

        public virtual IGingerDataObjectsCollection CreateView() {
            return new Data.GingerDataListView(this);
        }

        public virtual bool Delete(GingerContext context) {
            return false;
        }

        /// <summary>
        /// Empties the list and its index; listeners and configuration are kept.
        /// </summary>
        public void Dispose() {
            this.Clear();
            if (IsIndexed)
                clearIndex();
        }

        public virtual DataFieldSet GetDataFieldsForAdd() {
            return new DataFieldSet(AppManager);
        }

        public virtual DataFieldSet GetDataFieldsForEdit() {
            return new DataFieldSet(AppManager);
        }

        public virtual DataFieldSet GetDataFieldsForImport() {
            return new DataFieldSet(AppManager);
        }

        public string GetDescription() {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName() {
            return _config?.DisplayName ?? string.Empty;
        }

        public IGingerData GetItem(int index) {
            return this[index];
        }

        /// <summary>
        /// Returns null until reading DataFields has created the accessor.
        /// </summary>
        public object GetValue(int index, string dataProperty) {
            return _accessor?.Get(this[index], dataProperty);
        }

        public IGingerData[] GetItems() {
            IGingerData[] items = new IGingerData[this.Count];
            for (int i = 0; i < this.Count; i++)
                items[i] = GetItem(i);
            return items;
        }

        public int GetListenCollectionCount() {
            return _listeners.Count;
        }

        public virtual void Import(DataTable sourceTable) {

        }

        /// <summary>
        /// Compares with item.Equals, so the first equal item wins when equal items repeat.
        /// </summary>
        public int IndexOf(IGingerData item) {
            if (item == null)
                return -1;
            else {
                for (int i = 0; i < this.Count; i++) {
                    if (item.Equals(GetItem(i)))
                        return i;
                }
                return -1;
            }
        }

        public bool IsReadOnly() {
            // SetReadOnly forces read-only; otherwise the command set's IsEditable decides.
            if (!_readOnly)
                return !CommandsSet.IsEditable;
            return _readOnly;
        }

        public virtual bool LoadData() {
            return false;
        }

        /// <summary>
        /// Adds through base.AddRange and rebuilds the index once rather than per item, then
        /// notifies DataSourceChanged subscribers and listeners.
        /// </summary>
        public virtual void Load(IEnumerable<T> source) {
            this.Clear();
            base.AddRange(source);
            resetIndex();
            RaiseDataSourceChanged();
        }

        public void Release() {
            this.Clear();
            if (IsIndexed)
                clearIndex();
        }

        public void RemoveListenCollection(IGingerDataObjectsCollection collection) {
            if (_listeners.Contains(collection)) {
                _listeners.Remove(collection);
                ListenCollectionRemoved?.Invoke(this, new EventArgs());
            }
        }

        public virtual bool SaveData() {
            return false;
        }

        /// <summary>
        /// Returns false when there is no manager. When config is not a ConfigDataListController,
        /// it reports a configuration error and returns false. Otherwise it applies the configured
        /// extended properties to this list and returns the result of customInitialize.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config) {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigDataListController;
            if (_config == null) {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);


            return customInitialize();
        }

        public void SetReadOnly() {
            this._readOnly = true;
        }

        public virtual bool SetValue(object value, int rowIndex, string dataProperty) {
            // Writes only properties the accessor knows; returns false for unknown names or before
            // DataFields is built.
            if (_accessor != null && _accessor.Contains(dataProperty)) {
                _accessor.Set(this[rowIndex], dataProperty, value);
                return true;
            }
            return false;
        }

        public virtual bool Update(GingerContext context) {
            return false;
        }

        /// <summary>
        /// Uses the index when there is one. Otherwise it scans for the first item whose key
        /// property text equals key.ToString(), so key 5 matches a property holding 5 or "5".
        /// Reading DataFields here can build the index, but this call still takes the scan.
        /// </summary>
        public virtual bool TryFindByKey(object key, out T result) {
            if (key == null) {
                result = default(T);
                return false;
            }
            if (IsIndexed)
                return _keyIndex.TryGetValue(key, out result);

            string p = getKeyFieldName();

            if (DataFields.Find(p) != null) {
                foreach (T obj in this) {
                    if (_accessor != null) {
                        object val = _accessor.Get(obj, p);
                        if (val != null && key.ToString().Equals(val.ToString())) {
                            result = obj;
                            return true;
                        }
                    }
                }
            }

            result = default(T);
            return false;
        }


        #endregion

        #region "NativeUI"

        /// <summary>
        /// Builds one column for each public property of T.
        /// </summary>
        public NativeInfoColumn[] GetNativeInfoColumns() {
            List<NativeInfoColumn> columns = new List<NativeInfoColumn>();
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo p in properties) {
                columns.Add(new NativeInfoColumn(p));
            }
            return columns.ToArray();
        }

        /// <summary>
        /// index is -1 when no item matches the key.
        /// </summary>
        public bool TryToFindIndexOfKey(object key, out int index) {
            T item;
            bool result = TryFindByKey(key, out item);
            if (result) {
                index = IndexOf(item);
                return result;
            } else {
                index = -1;
                return result;
            }

        }

        #endregion

        #region Other

        /// <summary>
        /// Throws when SetAppManager has not stored a configuration.
        /// </summary>
        public int ConfigID {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        #endregion

        #region IDataVisualsController

        /// <summary>
        /// True while any listener collection is registered; SetListenMapped does not change it.
        /// </summary>
        public bool ListenMapped {
            get { return _listeners.Count > 0; }
        }

        public void SetListenMapped(bool value) {

        }

        #endregion

        #region IDataControl

        /// <summary>
        /// Set only by subclass loaders; the base LoadData never sets it to true.
        /// </summary>
        public bool DataLoaded { get; protected set; } = false;

        #endregion
    }
}
