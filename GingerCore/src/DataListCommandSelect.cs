/*
 * Loads rows from a configured select command into an in-memory, read-only list and serves them by
 * row index or by key to list views. SetAppManager must run first: it stores the app manager and
 * configuration and builds DataFields and CommandsSet, and the later members read these. LoadData
 * then clears the list and the key index and reads each reader row into a
 * GingerDataObjectControlled whose values follow DataFields. When a key field is configured, it
 * also indexes each row by that key, and it raises DataSourceChanged before and after the read so
 * listeners can rebuild. Editing members return false, null or -1 and change no rows, and
 * DataFieldRowImageBool picks one of three image resources for a value.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore
{
    /// <summary>
    /// Derives from List, so the rows are the list itself: sorting, Release and row indexes all act
    /// on the same storage.
    /// </summary>
    [ConfigDisplayName("Запрос")]
    [ConfigDescription("Простой DataListController для загрузки данных. Может использоваться для просмотра без фильтрации. При отсутствии в конфигурации ключевого поля - только экспорт")]
    public class DataListCommandSelect : List<GingerDataObjectBase>, IDataListController, IGingerDataObjectsCollection
    {

        /// <summary>
        /// Returns an empty string rather than null until ApplySort has chosen a field.
        /// </summary>
        string GetSortedFieldName()
        {
            if (_sortedField == null)
            {
                return string.Empty;
            }
            return _sortedField.FieldName;
        }

        private ConfigDataListController _config;

        /// <summary>
        /// Key index used by Find; one of the two dictionaries is filled per load, chosen by
        /// _useKeyStr. Entries point at the same row objects as the list, so they stay valid after
        /// the list is sorted or reversed.
        /// </summary>
        private Dictionary<string, GingerDataObjectBase> _keyStrDict = new Dictionary<string, GingerDataObjectBase>();
        private Dictionary<int, GingerDataObjectBase> _keyIntDict = new Dictionary<int, GingerDataObjectBase>();

        GingerContext _selectContext = new GingerContext();

        private bool _listenMapped = false;

        /// <summary>
        /// Set by LoadData to whether the configured key field exists in DataFields; while false,
        /// no row is indexed.
        /// </summary>
        bool _keyFieldIndexEnable = false;

        /// <summary>
        /// True for any key field type other than DataFieldInteger; keys are then stored and looked
        /// up as strings.
        /// </summary>
        bool _useKeyStr = false;
        /// <summary>
        /// Called before each load and from Release, so Find cannot return rows from an earlier
        /// load.
        /// </summary>
        void ClearKeyIndex()
        {
            this._keyStrDict.Clear();
            this._keyIntDict.Clear();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when two rows share a key (in integer mode, two
        /// values that convert to the same integer); that exception leaves LoadData after its
        /// finally block, with DataLoaded still false.
        /// </summary>
        void AddIndex(GingerDataObjectBase gdo, DataField keyField)
        {
            if (!_useKeyStr)
            {
                _keyIntDict.Add(ValueUtils.ValueAsInteger(gdo.GetValue(keyField), 0), gdo);
                return;
            }
            _keyStrDict.Add(gdo.GetValue(keyField).ToString(), gdo);
        }

        /// <summary>
        /// Returns the row whose key equals key, or null when key is null, no key field has been
        /// resolved, or nothing matches.
        /// </summary>
        public GingerDataObjectBase Find(object key)
        {
            if (key == null)
            {
                return null;
            }
            if (_keyField == null)
            {
                return null;
            }

            if (!this._keyFieldIndexEnable)
            {
                foreach (GingerDataObjectBase gdo in this)
                {
                    if (gdo.GetValue(_keyField).Equals(key))
                    {
                        return gdo;
                    }
                }
            }
            else
            {
                if (_useKeyStr)
                {
                    // String mode matches by text, so an int key 5 finds the row whose key value
                    // prints as "5".
                    string stringKey = key.ToString();
                    if (this._keyStrDict.ContainsKey(stringKey))
                    {
                        return this._keyStrDict[stringKey];
                    }
                }
                else
                {
                    // The key is converted with the same ValueAsInteger call that AddIndex used
                    // for stored values, so lookups and entries agree.
                    int iKey = ValueUtils.ValueAsInteger(key, 0);
                    if (this._keyIntDict.ContainsKey(iKey))
                    {
                        return this._keyIntDict[iKey];
                    }
                }
            }
            return null;
        }

        #region Controller
        [Configurable]
        public bool UseApplicationWait { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IVisualGingerDataBrowserHelper))]
        [PropertyDisplayName("Компоненты таблицы")]
        [PropertyDescription("Визуальные компоненты вызываемые из панели инструментов таблицы в программе")]
        public string TableHelpers { get; set; }

        /// <summary>
        /// Permission flags come from CommandsSet, so they can only be read after SetAppManager has
        /// created it.
        /// </summary>
        public bool AllowAdd
        {
            get
            {
                return this.CommandsSet.AllowInsert;
            }
        }

        public bool AllowUpdate
        {
            get
            {
                return this.CommandsSet.AllowUpdate;
            }
        }

        public bool AllowRemove
        {
            get
            {
                return this.CommandsSet.AllowDelete;
            }
        }

        /// <summary>
        /// Flipped by ApplySort when the same field is sorted again; reset to false whenever a
        /// different field is sorted.
        /// </summary>
        public bool SortDescendant { get; private set; }

        public string SortFieldName
        {
            get
            {
                return GetSortedFieldName();
            }
        }

        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        /// <summary>
        /// This controller offers no totals, condition formatting, global context, editing, refresh
        /// or filtering; these members return fixed values.
        /// </summary>
        public ITotalCalculator TotalCalculator
        {
            get
            {
                return null;
            }
        }

        public ConditionCheckerSet ConditionManager
        {
            get
            {
                return null;
            }
        }

        public bool GlobalContextExists
        {
            get
            {
                return false;
            }
        }

        public bool IsEditable
        {
            get
            {
                return false;
            }
        }

        public bool IsRefreshable
        {
            get
            {
                return false;
            }
        }

        public bool AllowFilter
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IGingerComponent

        /// <summary>
        /// Reads the stored configuration, so it throws NullReferenceException until SetAppManager
        /// has succeeded.
        /// </summary>
        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }
        #endregion

        /// <summary>
        /// Raised only through RaiseListChanged; this class's own sorting and loading do not call
        /// it.
        /// </summary>
        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// LoadData raises this twice: once right after the list is emptied and once after the rows
        /// are read.
        /// </summary>
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Sorting the same field again reverses the list in place and flips SortDescendant: sort
        /// Name (ascending), Name again (descending), then Id (ascending, flag cleared). Returns
        /// false only when the name is not in DataFields. Row indexes change, but the key
        /// dictionaries hold row references and stay correct.
        /// </summary>
        public bool ApplySort(string dataPropertyName)
        {
            DataField ordF = DataFields.Find(dataPropertyName);
            if (ordF == null)
            {
                return false;
            }
            if (ordF.Equals(_sortedField))
            {
                this.Reverse();
                this.SortDescendant = !this.SortDescendant;
                return true;
            }
            _sortedField = ordF;
            Sort(ordF);
            this.SortDescendant = false;
            return true;
        }

        /// <summary>
        /// Empties the list and forces a collection through Release; configuration and event
        /// subscribers are kept.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Append, refresh, remove and update are not supported here; each returns a failure value
        /// and leaves the rows untouched.
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            return -1;
        }

        public bool ExecuteRefresh(int rowIndex = -1)
        {
            return false;
        }

        public bool ExecuteRemove(int rowIndex)
        {
            return false;
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }

        /// <summary>
        /// No range check: an invalid index throws ArgumentOutOfRangeException from the list
        /// indexer, unlike GetItem and GetObject.
        /// </summary>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            return this[rowIndex].GetContext();
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        public string GetDescription()
        {
            return this._config.Description;
        }

        public string GetDisplayName()
        {
            return this._config.DisplayName;
        }

        public DataField[] GetFormatConditionFields()
        {
            return new DataField[0];
        }

        public GingerContext GetGlobalContext(int index)
        {
            return new GingerContext();
        }

        /// <summary>
        /// Reads by key field name, which gives null when KeyFieldName is not among DataFields.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            return this[rowIndex].GetValue(this._config.KeyFieldName);
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            return this[rowIndex].GetValue(dataPropertyName);
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return this[rowIndex].GetValue(df);
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        /// <summary>
        /// Resolves the row through Find, then searches the list for its current position, so the
        /// result reflects the latest sort.
        /// </summary>
        public int IndexOf(object key)
        {
            if (key == null)
            {
                return -1;
            }
            GingerDataObjectBase gdo = this.Find(key);
            if (gdo == null)
            {
                return -1;
            }
            return base.IndexOf(gdo);
        }

        protected void RaiseDataSourceChanged()
        {
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this, new DataControllerEventArgs(this));
            }
        }

        public void RaiseListChanged()
        {
            if (ObjectsListChanged != null)
            {
                ObjectsListChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Drops the key index and all rows, then forces a blocking collection with one
        /// large-object-heap compaction; CompactOnce reverts to the default after that collection,
        /// so each call pays this cost once.
        /// </summary>
        public void Release()
        {
            ClearKeyIndex();
            this.Clear();
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
        }

        /// <summary>
        /// Rebuilds the rows from scratch and returns DataLoaded, which is true only when the read
        /// completed. An exception from the reader or from duplicate keys leaves it false and
        /// propagates after the finally block, without the second DataSourceChanged.
        /// </summary>
        public virtual bool LoadData()
        {
            DataLoaded = false;
            this.ClearKeyIndex();
            this.Clear();
            // Listeners are told before the read, so views that rebuild at this point see an empty
            // list.
            RaiseDataSourceChanged();

            Dictionary<DataField, int> dictionaryDataFieldsToOrd = new Dictionary<DataField, int>();
            // The key field is resolved on each load, so if its name is missing from DataFields,
            // the load simply runs without an index.
            _keyField = DataFields.Find(_config.KeyFieldName);
            _keyFieldIndexEnable = _keyField != null;
            if (_keyFieldIndexEnable)
            {
                if (_keyField.GetType().Equals(typeof(DataFieldInteger)))
                {
                    _useKeyStr = false;
                }
                else
                {
                    _useKeyStr = true;
                }
            }

            // The command is run with a fresh empty context; SelectContext is not passed to it.
            IDataReader  reader = AppManager.ExecuteReader(this._config.SelectCommandID, new GingerContext());
            try
            {

            // The wait display starts inside the try block, so the finally block ends it even when
            // reading fails.
            if (UseApplicationWait)
            {
                AppManager.WaitBegin("Загрузка " + this.GetDisplayName());
            }

            // Maps each configured field to its reader column once. Fields the result set lacks
            // make GetOrdinal throw IndexOutOfRangeException; they are skipped and stay null in
            // every row.
            foreach (DataField df in DataFields)
            {
                int iOrd = -1;
                try
                {
                    iOrd = reader.GetOrdinal(df.FieldName);

                }
                catch(IndexOutOfRangeException)
                {
                    iOrd = -1;
                }
                if (iOrd >= 0)
                {
                    dictionaryDataFieldsToOrd.Add(df, iOrd);
                }
            }

            int iCounter = 0;
            int iTotalCounter = 0;
            while (reader.Read())
            {
                // Each row sizes its Values array from DataFields, so a value is stored at its
                // field's position in DataFields, not at the reader ordinal.
                GingerDataObjectControlled gdobj = new GingerDataObjectControlled(this);
                foreach (DataField df in dictionaryDataFieldsToOrd.Keys)
                {
                    gdobj.SetValue(df, reader, dictionaryDataFieldsToOrd[df]);
                }
                this.Add(gdobj);
                if (_keyFieldIndexEnable)
                {
                    AddIndex(gdobj, _keyField);
                }
                // Progress is reported every 1000 rows: after 2500 rows the display has shown 1000
                // and 2000, and no update is sent for the last 500.
                if (UseApplicationWait)
                {
                    iCounter++;
                    iTotalCounter++;
                    if (iCounter >= 1000)
                    {
                        iCounter = 0;
                        AppManager.WaitUpdate(this.GetDisplayName() + " загружено записей: " + iTotalCounter.ToString());
                    }
                }

            }
            dictionaryDataFieldsToOrd.Clear();
            DataLoaded = true;
            }
            finally
            {
            // Runs on success and failure alike, so the reader is always closed and disposed.
            reader.Close();
            reader.Dispose();
            if (UseApplicationWait)
            {
                AppManager.WaitEnd();
            }
            }
            RaiseDataSourceChanged();
            return DataLoaded;
        }

        public GingerAppManager AppManager { get; private set; }

        public string KeyFieldName
        {
            get
            {
                return _config.KeyFieldName;
            }
        }

        public DataLoadModel LoadModel
        {
            get
            {
                return this._config.LoadModel;
            }
        }

        /// <summary>
        /// Must succeed before other members are used. Returns false when the app manager is null
        /// or the config is not a ConfigDataListController; the second case also reports a
        /// configuration error. Extended configuration properties are applied to this object first;
        /// then the field set is built from the config, and the command set gets the command found
        /// by SelectCommandID.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigDataListController;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            DataFields = new DataFieldSet(this.AppManager);
            DataFields.RetrieveConfig(_config.GetConfigDataFieldSet());
            CommandsSet = new ConfigCommandSet(this);
            CommandsSet.SelectCommand = AppManager.ConfigManager.Commands.Find(_config.SelectCommandID);

            return true;
        }

        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        public GingerContext SelectContext
        {
            get
            {
                return _selectContext;
            }
        }

        /// <summary>
        /// Returns the controller itself, so a caller's view shares rows, sort order and events
        /// with it.
        /// </summary>
        public IGingerDataObjectsCollection CreateView()
        {
            return this;
        }


        public ConfigCommandSet CommandsSet
        {
            get;
            private set;
        }

        public bool DataLoaded { get; private set; }

        public virtual bool SaveData()
        {
            return false;
        }

        /// <summary>
        /// Constant false, independent of the CommandsSet.AllowDelete value that AllowRemove
        /// reports; callers that read AllowDelete therefore never allow removal.
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return false;
            }
        }

        public bool ListenMapped
        {
            get
            {
                return _listenMapped;
            }
        }

        public void SetListenMapped(bool value)
        {
            _listenMapped = value;
        }

        public ConfigDataListController Configuration
        {
            get
            {
                return this._config;
            }
        }

        public virtual DataFieldSet GetDataFieldsForAdd()
        {
            return null;
        }

        public virtual DataFieldSet GetDataFieldsForEdit()
        {
            return null;
        }

        public DataFieldSet GetDataFieldsForImport()
        {
            return null;
        }

        public virtual IGingerData Add(GingerContext context)
        {
            return null;
        }

        public virtual bool Update(GingerContext context)
        {
            return false;
        }

        public virtual bool Delete(GingerContext context)
        {
            return false;
        }

        public void Import(System.Data.DataTable sourceTable)
        {
        }

        public bool DisallowSort
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsReadOnly()
        {
            return true;
        }
        public virtual void SetReadOnly()
        { }


        private List<IGingerDataObjectsCollection> _listenList = new List<IGingerDataObjectsCollection>();
        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;

        /// <summary>
        /// Registers a dependent collection once; a repeated registration is ignored and raises no
        /// event.
        /// </summary>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_listenList.Contains(collection))
            {
                return;
            }
            _listenList.Add(collection);
            if (ListenCollectionAdd != null)
            {
                ListenCollectionAdd(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises ListenCollectionRemoved only when the collection was registered.
        /// </summary>
        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_listenList.Contains(collection))
            {
                _listenList.Remove(collection);
                if (ListenCollectionRemoved != null)
                {
                    ListenCollectionRemoved(this, new EventArgs());
                }
            }
        }

        public int GetListenCollectionCount()
        {
            return this._listenList.Count;
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        /// <summary>
        /// Bounds-checked: an out-of-range index gives null instead of throwing.
        /// </summary>
        public IGingerData GetItem(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                return null;
            }
            return this[index];
        }

        /// <summary>
        /// Returns a new array, so later loads or sorts do not change it.
        /// </summary>
        public IGingerData[] GetItems()
        {
            return this.ToArray();
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return this._config;
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// Rows in this list are GingerDataObjectBase, so any other IGingerData is rejected with
        /// InvalidCastException instead of returning -1.
        /// </summary>
        public int IndexOf(IGingerData item)
        {
            if (item is GingerDataObjectBase)
            {
                return base.IndexOf((GingerDataObjectBase)item);
            }
            throw new InvalidCastException("Элемент не является GingerDataObjectBase");
        }

        private DataField _sortedField = null;
        private DataField _keyField = null;

        /// <summary>
        /// Linear scan in current order by key field name, comparing with the stored value's
        /// Equals. Returns the first match, or leaves index at -1 when none matches; the key
        /// dictionaries are not used.
        /// </summary>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            index = -1;
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].GetValue(this.KeyFieldName).Equals(key))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unknown field names give null; the index comes first here, unlike GetValue(string, int).
        /// </summary>
        public object GetValue(int index, string dataProperty)
        {
            DataField df = DataFields.Find(dataProperty);
            if (df == null)
            {
                return null;
            }
            return GetValue(df, index);
        }

        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return null;
            }
            return this[rowIndex];
        }

    }

    /// <summary>
    /// A data field whose GetAllowCreate and GetAllowDismiss return false, and which reports itself
    /// as a row image resource unless NotRowImage is true.
    /// </summary>
    [ConfigDisplayName("Значок строки с тремя изображениями")]
    [ConfigDescription("Привязанное к значению, которое переводится в True False или NotSet")]
    public class DataFieldRowImageBool : DataField, IDataFieldRowImage, IDataFieldRowImageConfigurated
    {
        protected override bool GetAllowCreate() { return false; }
        protected override bool GetAllowDismiss() { return false; }
        protected override bool GetIsRowImageResource() { return !this.NotRowImage; }

        /// <summary>
        /// Image resource IDs that GetImageResourceConfigItem looks up in
        /// ConfigManager.ImageResources.
        /// </summary>
        [Configurable(typeof(ConfigImageResource))]
        [ConfigDisposable(0)]
        public int FalseImage { get; set; }

        [Configurable(typeof(ConfigImageResource))]
        [ConfigDisposable(0)]
        public int TrueImage { get; set; }

        [Configurable(typeof(ConfigImageResource))]
        [ConfigDisposable(0)]
        public int NotSetImage { get; set; }

        [Configurable]
        [PropertyDisplayName("Не статус")]
        [PropertyDescription("По умолчанию (НЕТ) поле - статус строки в таблице для справочников и представлений. Если ДА то может быть где угодно")]
        [PropertyDefaultValue(false)]
        public bool NotRowImage { get; set; }

        /// <summary>
        /// Checks the value in this order: null or DBNull gives NotSetImage; a bool gives
        /// FalseImage or TrueImage; a numeric type is converted, with 0 giving FalseImage and 7
        /// TrueImage; anything else is parsed as integer text. So "0" gives FalseImage, "12"
        /// TrueImage, and "true" NotSetImage, because int.TryParse rejects it.
        /// </summary>
        public int GetConfigImageResourceID(object value)
        {
            if(ValueUtils.IsNullOrDBNull(value))
            {
                return NotSetImage;
            }
            if(value is bool)
            {
                if((bool)value==false)
                {
                    return FalseImage;
                }
                return TrueImage;
            }
            if(ReflectionUtils.IsNumericDataType(value.GetType()))
            {
                if(ValueUtils.ValueAsInteger(value,0)==0)
                {
                    return FalseImage;
                }
                return TrueImage;
            }
            int iVal;
            if(int.TryParse(value.ToString(), out iVal))
            {
                if(iVal==0)
                {
                    return FalseImage;
                }
                return TrueImage;
            }
            return NotSetImage;
        }
     
        /// <summary>
        /// Returns null when the field has no configuration; otherwise returns whatever
        /// ImageResources.Find gives for the chosen ID.
        /// </summary>
        public ConfigImageResource GetImageResourceConfigItem(object value)
        {
            if(this.Config==null)
            {
                return null;
            }
            int iConfId = this.GetConfigImageResourceID(value);
            return this.Config.ConfigManager.ImageResources.Find(iConfId);
        }
    }

}
