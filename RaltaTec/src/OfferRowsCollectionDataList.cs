/*
 * Exposes the offer rows of one offer document as a read-only list that loads all of its rows at
 * once. SetAppManager has to run first. It stores the app manager and the list configuration,
 * applies the extended properties, builds the select command and fills the field set. LoadData,
 * ClearFields and most properties rely on that state. LoadData runs the select command against the
 * parent document's value context. It maps reader columns to fields and requires the three columns
 * named by the document's service. Each row that passes validation is added to the base
 * collection, and DataSourceChanged is raised before and after the read. Listening collections are
 * kept in a private list that has its own add and remove events. Add, update, delete, import and
 * edit requests are refused or return null.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace RaltaTec
{
    public partial class OfferRowsCollectionDataList : OfferRowsCollection, IChildDataListController, IGingerItemsCollection
    {
        #region - Поля класса -
        /// <summary>
        /// List configuration set by SetAppManager. It stays null until then, and KeyFieldName,
        /// ConfigID, GetDescription and GetDisplayName read it without a null check.
        /// </summary>
        private GingerCore.Config.ConfigDataListController _config;
        /// <summary>
        /// Collections registered through AddListenCollection. Both add and remove check Contains
        /// first, so a collection appears at most once and each event fires only on a real change.
        /// </summary>
        private List<IGingerDataObjectsCollection> _viewList = new List<IGingerDataObjectsCollection>();
        /// <summary>
        /// Context handed out by SelectContext. It is created here and is not replaced anywhere in
        /// this class.
        /// </summary>
        private GingerContext _selectContext = new GingerContext();
        /// <summary>
        /// Field set created in SetAppManager and refilled by DataFieldsSetInit. It is null before
        /// SetAppManager succeeds, which is why ClearFields uses a null-conditional clear.
        /// </summary>
        private DataFieldSet _dataFields;
        #endregion

        #region - Методы класса-
        #region - прявязка к конфигурации -
        /// <summary>
        /// Builds the field set from the configured columns and then decides which fields get an
        /// in-place editor. A column whose name is already in the inherited _fieldsDict reuses that
        /// field object. Any other column gets a field from the app manager, and a null result is
        /// skipped. The method only adds fields, so callers clear the set before calling it.
        /// </summary>
        private void DataFieldsSetInit()
        {
            foreach (ConfigDataField item in _config.GetConfigDataFieldSet())
            {
                if (_fieldsDict.ContainsKey(item.ColumnName))
                {
                    _dataFields.Add(_fieldsDict[item.ColumnName]);
                    continue;
                }
                DataField df = AppManager.CreateDataField(item);
                if (df != null)
                {
                    _dataFields.Add(df);
                }
            }
            // The in-place editor configuration is selected by InEditsID and is looked up by field
            // name in the loop below.
            ConfigInEditItemSet comps = new ConfigInEditItemSet(InEditsID, nameof(InEditsID), _config);
            foreach (DataField df in DataFields)
            {
                // Every field is reset to read-only first. Field objects from _fieldsDict are
                // reused between rebuilds, so without this reset a field dropped from the editor
                // configuration would stay editable.
                df.Editable = false;
                df.EditableInList = false;
                if (comps.Contains(df.FieldName))
                {
                    ConfigInEditItem item = comps.GetConfig(df.FieldName);
                    // The editor is attached only when the field named by FieldNameKey is also in
                    // the set. Otherwise the field stays read-only in both the form and the list.
                    if (DataFields.Contains(item.FieldNameKey))
                    {
                        df.Editor = AppManager.GetInplaceEditor(item.ID);
                        df.Editable = true;
                        df.EditableInList = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Empties this class's field set and lets the base class clear its own state. If a
        /// configuration is bound, the field set is then rebuilt. Before SetAppManager has run, it
        /// only clears.
        /// </summary>
        internal override void ClearFields()
        {
            _dataFields?.Clear();
            base.ClearFields();
            if (_config != null)
            {
                DataFieldsSetInit();
            }
        }
        #endregion

        #region - данные из бд -
        #region - свойства -
        
        /// <summary>
        /// Configuration ID of the in-place editor set read by DataFieldsSetInit. SetAppManager
        /// applies the extended properties before building the fields, so this value is in place
        /// when the fields are built.
        /// </summary>
        [Configurable(typeof(ConfigInEdit))]
        public string InEditsID { get; set; }
        /// <summary>
        /// Set to false at the start of LoadData and stays false if the required columns are
        /// missing. It becomes true only after all reader rows have been read.
        /// </summary>
        public bool DataLoaded { get; private set; }
        #endregion
        #endregion


        #region - IDataListController -
        #region - свойства -
        public GingerCore.Config.ConfigDataListController Configuration
        {
            get
            {
                return _config;
            }
        }

        public string KeyFieldName
        {
            get
            {
                return _config.KeyFieldName;
            }
        }

        /// <summary>
        /// Always Full: LoadData reads every row of the select result in one pass.
        /// </summary>
        public DataLoadModel LoadModel
        {
            get
            {
                return DataLoadModel.Full;
            }
        }

        public GingerContext SelectContext
        {
            get
            {
                return _selectContext;
            }
        }
        #endregion
        #endregion

        #region - IDataController -
        #region - свойства -

        /// <summary>
        /// Editing is disabled at the controller level. The matching Add, Update and Delete methods
        /// below return null or false.
        /// </summary>
        public bool AllowAdd
        {
            get { return false; }
        }

        public bool AllowUpdate
        {
            get { return false; }
        }

        public bool AllowDelete
        {
            get { return false; }
        }

        public bool ListenMapped
        {
            get { return false; }
        }

        /// <summary>
        /// Created in SetAppManager. Its SelectCommand is the command that LoadData executes.
        /// </summary>
        public ConfigCommandSet CommandsSet { get; private set; }
        #endregion
        #endregion

        #region - IGingerComponent -

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }
        public GingerAppManager AppManager { get; private set; }
        #endregion

        #region - IChildDataController -
        public bool ReloadOnParentContentChanged
        {
            get { return false; }
        }

        /// <summary>
        /// The parent is the offer document itself. Assigning a controller that is not an
        /// IOfferDocument leaves Document null, because of the as-cast.
        /// </summary>
        public IDataSingleController ParentController
        {
            get
            {
                return Document;
            }
            set
            {
                Document = value as IOfferDocument;
            }
        }

        public bool Visible
        {
            get { return true; }
        }

        public DataFieldSet DataFields
        {
            get
            {
                return _dataFields;
            }
        }
        #endregion

        #region - события -
        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;
        #endregion

        #region - методы -
        #region - IDataController -

        /// <summary>
        /// Clears the collection and raises DataSourceChanged so listeners drop the old rows, then
        /// executes the select command with the document's value context. For example, if the
        /// reader has no product ID column, productIndex stays -1. A configuration error listing
        /// the three required column names is then sent, and the method returns false with
        /// DataLoaded still false. After a full read, DataLoaded becomes true and DataSourceChanged
        /// fires a second time.
        /// </summary>
        public bool LoadData()
        {
            DataLoaded = false;
            Clear();
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            using (IDataReader reader = AppManager.ExecuteReader(CommandsSet.SelectCommand.ID, Document.ValuesController.GetContext()))
            {
                Dictionary<DataField, int> fields = new Dictionary<DataField, int>();  // key- DataField, value - index of reader.Ordinal

                int nativeNameIndex = -1; //индекс столбца для чтения названия в прайсе
                int nativePriceIndex = -1; //индекс столбца для чтения цены в прайсе
                int productIndex = -1; //индекс столбца для чтения идентификатора товара

                int ind;
                foreach (var field in DataFields)
                {
                    ind = -1;
                    try
                    {
                        // IDataReader.GetOrdinal throws IndexOutOfRangeException for an unknown
                        // name. The catch turns that into "column absent", and the field is left
                        // out of the load.
                        ind = reader.GetOrdinal(field.FieldName);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        //field not exits
                        continue;
                    }
                    if (ind >= 0)
                    {
                        // The three columns named by the service are read through dedicated
                        // setters. That is why they are kept out of the generic fields map.
                        if (field.FieldName.Equals(Document.Service.FieldNameNativeName))
                        {
                            nativeNameIndex = ind;
                        }
                        else if (field.FieldName.Equals(Document.Service.FieldNameNativePrice))
                        {
                            nativePriceIndex = ind;
                        }
                        else if (field.FieldName.Equals(Document.Service.FieldNameProductID))
                        {
                            productIndex = ind;
                        }
                        else
                        {
                            fields.Add(field, ind);
                        }
                    }
                }
                // All three columns must be present. If any one is missing, nothing is read.
                if (nativeNameIndex < 0 || nativePriceIndex < 0 || productIndex < 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Источник данных должен иметь обязательные поля:\r\n");
                    sb.Append("'");
                    sb.Append(Document.Service.FieldNameNativeName);
                    sb.Append("'\r\n");
                    sb.Append("'");
                    sb.Append(Document.Service.FieldNameNativePrice);
                    sb.Append("'\r\n");
                    sb.Append("'");
                    sb.Append(Document.Service.FieldNameProductID);
                    sb.Append("'\r\n");
                    sb.Append("Загрузка невозможна");
                    AppManager.SendConfigurationError(sb.ToString());
                    reader.Close();
                    reader.Dispose();
                    return false;
                }
                // The typed getters expect a string name, a decimal price and a 32-bit product ID
                // in those columns. Every other mapped column is copied as a raw value, and rows
                // that fail IsValid are dropped without notice.
                while (reader.Read())
                {
                    GingerOfferRowDataObject row = new GingerOfferRowDataObject(this);
                    row.SetNativeName(reader.GetString(nativeNameIndex));
                    row.SetNativePrice(reader.GetDecimal(nativePriceIndex));
                    row.SetProductID(reader.GetInt32(productIndex));
                    foreach (DataField df in fields.Keys)
                    {
                        row.SetReadingValue(df, reader.GetValue(fields[df]));
                    }
                    if (row.IsValid())
                    {
                        this.Add(row);
                    }
                }
                reader.Close();
                reader.Dispose();
            }
            DataLoaded = true;
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            return DataLoaded;
        }
        #endregion

        #region - IGingerDataObjectsCollection -
        /// <summary>
        /// Registers a listening collection once and raises ListenCollectionAdd only when it was
        /// not already present.
        /// </summary>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_viewList.Contains(collection))
            {
                _viewList.Add(collection);
                ListenCollectionAdd?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns a new collection bound to the same document. It is not added to _viewList, so it
        /// does not count toward GetListenCollectionCount.
        /// </summary>
        public IGingerDataObjectsCollection CreateView()
        {
            OfferRowsDataCollectionDocument collection = new OfferRowsDataCollectionDocument();
            collection.SetDocument(this.Document);
            return collection;
        }

        /// <summary>
        /// Dispose only delegates to Release.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        public GingerCore.Config.ConfigItem GetConfiguration()
        {
            return _config;
        }

        public DataFieldSet GetDataFieldsForAdd()
        {
            //не обрабатывается
            return null;
        }

        public DataFieldSet GetDataFieldsForEdit()
        {
            //не обрабатывается
            return null;
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public int GetListenCollectionCount()
        {
            return _viewList.Count;
        }

        public bool IsReadOnly()
        {
            return true;
        }

        public void SetReadOnly()
        {
            //не обрабатывается
        }

        public void SetListenMapped(bool value)
        {
            //не обрабатывается
        }

        public IGingerData Add(GingerContext context)
        {
            //не обрабатывается
            return null;
        }

        public bool Update(GingerContext context)
        {
            //не обрабатывается
            return false;
        }

        public bool Delete(GingerContext context)
        {
            //не обрабатывается
            return false;
        }

        public DataFieldSet GetDataFieldsForImport()
        {
            //не обрабатывается
            return null;
        }

        public void Import(DataTable sourceTable)
        {
            //не обрабатывается
        }

        /// <summary>
        /// Nothing is ever pending, so saving always reports success.
        /// </summary>
        public bool SaveData()
        {
            //только чтение - сохранять нечего
            return true;
        }

        /// <summary>
        /// Removes all rows and drops the app manager. The configuration and fields are kept, but
        /// LoadData uses AppManager, so SetAppManager has to run again before the next load.
        /// </summary>
        public void Release()
        {
            this.Clear();
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_viewList.Contains(collection))
            {
                _viewList.Remove(collection);
                ListenCollectionRemoved?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Binding sequence: app manager, configuration, extended properties, select command, then
        /// fields. It returns false when the manager is null, leaving AppManager null. It also
        /// returns false when the configuration is not a list configuration; in that case an error
        /// is sent but the manager stays assigned. The extended properties are applied before
        /// DataFieldsSetInit because that method reads InEditsID.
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

            CommandsSet = new ConfigCommandSet(this);
            // The select command is looked up by the configured SelectCommandID. LoadData executes
            // whatever this lookup returns.
            CommandsSet.SelectCommand = AppManager.ConfigManager.Commands.Find(_config.SelectCommandID);
            // A new field set is created on every bind, so binding twice does not accumulate
            // fields.
            _dataFields = new DataFieldSet(AppManager);
            DataFieldsSetInit();
            return true;
        }
        #endregion

        #region - IDataArrayController -
        public IGingerData GetItem(int index)
        {
            return this[index];
        }

        public IGingerData[] GetItems()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Values cannot be written into this read-only list, so this always returns false.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        /// <summary>
        /// Получить индекс элемента в коллекции
        /// </summary>
        /// <param name="item">объект с интерфейсом <see cref="IGingerData"/>, <see cref="IGingerItem"/> </param>
        /// <returns>Индекс элемента </returns>
        public int IndexOf(IGingerData item)
        {
            // An item that is not an offer row raises an exception instead of returning -1.
            if (item is IOfferRow)
            {
                IOfferRow row = (IOfferRow)item;
                return base.IndexOf(row);
            }

            throw new Exception("Элемент не реализует интерфейс IOfferRow");
        }

        /// <summary>
        /// Получить индекс элемента в коллекции по ключу идентификации
        /// </summary>
        /// <param name="key">Ключ идентификации - <see cref="IGingerData.ItemID"/></param>
        /// <param name="index">индекс, если найден</param>
        /// <returns>Индекс элемента в коллекции</returns>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            // Linear scan that returns the first match. It uses ItemID.Equals, so the key's
            // runtime type must match: a boxed int 5 does not equal a boxed long 5, and that
            // search returns false with index -1.
            index = -1;
            for (int i=0; i<Count; i++)
            {
                if (this[i].ItemID.Equals(key))
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Получить значение свойства индексированного элемента
        /// </summary>
        /// <param name="index"></param>
        /// <param name="dataProperty"></param>
        /// <returns></returns>
        public object GetValue(int index, string dataProperty)
        {
            // Reads a public property by name through reflection. An unknown property name gives
            // null rather than an exception.
            object obj = GetItem(index);
            if (obj == null)
            {
                return null;
            }

            return obj.GetType().GetProperty(dataProperty)?.GetValue(GetItem(index));
        }

        public List<IGingerItem> GetList()
        {
            // Returns a snapshot copy, so later additions to or removals from this collection do
            // not show up in it.
            List<IGingerItem> result = new List<IGingerItem>(Count);
            result.AddRange(this);
            return result;
        }
        #endregion


        #endregion
    }
}
