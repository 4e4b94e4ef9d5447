/*
 * Holds offer rows loaded from a configured data source and exposes them as a data-list
 * controller. SetAppManager must run first: it reads the configuration, resolves the four required
 * source fields, adds two computed price fields and prepares the select command, and until it
 * succeeds CommandsSet is null, so the Allow properties and loading cannot work. LoadData then
 * empties the list and fills it either by streaming an IDataReader or from a DataTable, keeping
 * only rows that pass IsValid. Add and Update run insert or update commands and then refresh
 * either one row or the whole list. Two dictionaries index the rows by RowID and by ProductID; Add
 * fills them and Clear empties them.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime;

namespace GingerCore.ZenlaTo
{
    public class GingerOfferDataList : List<GingerOfferRow>, IDataListController, IGingerOfferRowsCollection
    {
        /// <summary>
        /// Name given to the computed base-price field that CheckRequiedDataFields creates; it is
        /// not read from the source.
        /// </summary>
        private static string FIELD_BASE_PRICE_NAME = "BasePrice";
        private static string FIELD_SALE_PRICE_NAME = "SalePrice";


        #region Configuration
        /// <summary>
        /// Typed configuration set by SetAppManager; KeyFieldName, LoadModel, ConfigID,
        /// GetDescription and GetDisplayName all read it, so they need SetAppManager to have
        /// succeeded first.
        /// </summary>
        ConfigDataListController _config;

        /// <summary>
        /// The FieldName* properties hold the source field names that CheckRequiedDataFields looks
        /// up in DataFields; SetAppManager copies them from configuration through Apply before that
        /// check runs.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - код записи")]
        [PropertyDescription("Название идентификатора строки в источнике")]
        [PropertyDefaultValue("RowID")]
        public string FieldNameRowID
        {
            get; set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - название в прайс-листе")]
        [PropertyDescription("Название товара  в источнике")]
        [PropertyDefaultValue("NativeName")]
        public string FieldNameNativeName
        {
            get; set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - цена в прайс-листе")]
        [PropertyDescription("Цена товара в источнике")]
        [PropertyDefaultValue("NativePrice")]
        public string FieldNameNativePrice
        {
            get; set;
        }


        [Configurable]
        [PropertyDisplayName("Поле - код номенклатуры")]
        [PropertyDescription("Код номенклатуры в источнике")]
        [PropertyDefaultValue("ProductID")]
        public string FieldNameProductID
        {
            get; set;
        }

        /// <summary>
        /// Caption given to the computed BasePrice field when CheckRequiedDataFields creates it.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Заголовок цены учета")]
        [PropertyDescription("Отображаемое для пользователя название расчетной базовой цены предложения")]
        [PropertyDefaultValue("Цена")]
        public string CaptionFieldBasePrice
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Заголовок цены продажи")]
        [PropertyDescription("Отображаемое для пользователя название расчетной цены продажи предложения")]
        [PropertyDefaultValue("Цена")]
        public string CaptionFieldSalePrice
        {
            get;
            set;
        }


        /// <summary>
        /// When true, Clear requests one compaction of the large object heap and forces a full
        /// collection after emptying the list.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Вызывать GC")]
        [PropertyDescription("Принудительно вызывать сборщик мусора при очистке списка (метод Clear()).")]
        [PropertyDefaultValue(false)]
        public bool CallGCCollectOnClear
        {
            get;
            set;
        }

        /// <summary>
        /// Optional configured command IDs for insert, update and delete.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [ConfigOptional]
        [PropertyDisplayName("Команда добавления")]
        public int InsertCommandID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.update)]
        [ConfigOptional]
        [PropertyDisplayName("Команда изменения")]
        public int UpdateCommandID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.delete)]
        [ConfigOptional]
        [PropertyDisplayName("Команда удаления")]
        public int DeleteCommandID
        {
            get;
            set;
        }


        #endregion Configuration


        /// <summary>
        /// Resolves the four source fields in the order RowID, NativeName, NativePrice, ProductID.
        /// Each must exist in DataFields under its configured name and have the expected field type
        /// (integer, string, decimal, entity); the first miss returns false, leaving the Field*
        /// properties resolved before it already set. Only after all four pass are the computed
        /// decimal fields BasePrice and SalePrice created and appended to DataFields, so
        /// GingerOfferRow can tell them apart by reference.
        /// </summary>
        bool CheckRequiedDataFields()
        {
            if (!DataFields.Contains(this.FieldNameRowID))
            {
                return false;
            }
            // The as-cast gives null when the field exists but has another type, which fails the
            // check just like a missing field.
            FieldRowID = DataFields.Find(this.FieldNameRowID) as DataFieldInteger;
            if (FieldRowID == null)
            {
                return false;
            }

            if (!DataFields.Contains(FieldNameNativeName))
            {
                return false;
            }
            FieldNativeName = DataFields.Find(FieldNameNativeName) as DataFieldString;
            if (FieldNativeName == null)
            {
                return false;
            }
            
            if (!DataFields.Contains(FieldNameNativePrice))
            {
                return false;
            }
            FieldNativePrice = DataFields.Find(FieldNameNativePrice) as DataFieldDecimal;
            if (FieldNativePrice == null)
            {
                return false;
            }
            
            if (!DataFields.Contains(FieldNameProductID))
            {
                return false;
            }
            FieldProductID = DataFields.Find(FieldNameProductID) as DataFieldEntity;
            if (FieldProductID == null)
            {
                return false;
            }

            //Специальное поле, которое не считывается из БД, но создается в коллекции как расчетное поле:
            FieldBasePrice = new DataFieldDecimal();
            FieldBasePrice.FieldName = GingerOfferDataList.FIELD_BASE_PRICE_NAME;
            FieldBasePrice.Caption = this.CaptionFieldBasePrice;
            DataFields.Add(FieldBasePrice);

            //Специальное поле, которое не считывается из БД, но создается в коллекции как расчетное поле:
            FieldSalePrice = new DataFieldDecimal();
            FieldSalePrice.FieldName = GingerOfferDataList.FIELD_SALE_PRICE_NAME;
            FieldSalePrice.Caption = this.CaptionFieldSalePrice;
            DataFields.Add(FieldSalePrice);

            return true;
        }


        /// <summary>
        /// Resolved field objects; GingerOfferRow compares incoming fields against these with
        /// Equals to route values into its typed properties.
        /// </summary>
        public DataFieldInteger FieldRowID
        {
            get;
            private set;
        }

        public DataFieldString FieldNativeName
        {
            get;
            private set;
        }
        
        public DataFieldDecimal FieldNativePrice
        {
            get;
            private set;
        }

        public DataFieldEntity FieldProductID
        {
            get;
            private set;
        }

        public DataFieldDecimal FieldBasePrice
        {
            get;
            private set;
        }

        public DataFieldDecimal FieldSalePrice
        {
            get;
            private set;
        }


        /// <summary>
        /// Empty context passed to the full select command in both load paths.
        /// </summary>
        GingerContext _selectContext = new GingerContext();
        
        public GingerCore.Config.ConfigDataListController Configuration
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// Read by GingerOfferRow to compute Price and SalePrice; only this class can assign it.
        /// </summary>
        public GingerOfferDocument Document
        {
            get;
            private set;
        }

        /// <summary>
        /// Ключевое поле
        /// </summary>
        public string KeyFieldName
        {
            get
            {
                return _config.KeyFieldName;
            }
        }

        /// <summary>
        /// Модель загрузки
        /// </summary>
        public DataLoadModel LoadModel
        {
            get
            {
                return _config.LoadModel;
            }
          
        }

        public GingerContext SelectContext
        {
            get
            {
                return _selectContext;
            }
        }

        /// <summary>
        /// Команды, переданные объекту в конфигурации
        /// </summary>
        public ConfigCommandSet CommandsSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Содержит признак, что данные загружены
        /// </summary>
        public bool DataLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Разрешена вставка новых строк
        /// </summary>
        public bool AllowAdd
        {
            // The three Allow properties forward to CommandsSet, which is null until SetAppManager
            // succeeds.
            get
            {
                return CommandsSet.AllowInsert;
            }
        

        }
        /// <summary>
        /// Разрешено редактирование
        /// </summary>
        public bool AllowUpdate
        {
            get
            {
                return CommandsSet.AllowUpdate;
            }
           
        }

        /// <summary>
        /// Разрешено удаление
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return CommandsSet.AllowDelete;
            }
        }
        
       

        DataFieldSet _dataFields;
        public DataFieldSet DataFields
        {
            get
            {
                return _dataFields;
            }
        }
        
        /// <summary>
        /// Always false; SetListenMapped does not change it.
        /// </summary>
        public bool ListenMapped
        {
            get
            {
                return false;
            }
        }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }


        public event EventHandler ListenCollectionAdd;

        public event EventHandler ListenCollectionRemoved;

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Each new row is bound to this list, so its typed fields and prices resolve through it.
        /// </summary>
        private GingerOfferRow NewOffer()
        {
            return new GingerOfferRow(this);
        }

        /// <summary>
        /// _dictionaryID maps RowID to its row for Update; _dictionaryProductID groups the rows
        /// that share a ProductID.
        /// </summary>
        Dictionary<int, GingerOfferRow> _dictionaryID = new Dictionary<int, GingerOfferRow>();
        Dictionary<int, List<GingerOfferRow>> _dictionaryProductID = new Dictionary<int, List<GingerOfferRow>>();

        /// <summary>
        /// Appends the row and indexes it; a second row whose RowID is already present makes
        /// Dictionary.Add throw.
        /// </summary>
        public new void Add(GingerOfferRow row)
        {
            base.Add(row);
            _dictionaryID.Add(row.RowID, row);
            AddToDictionaryProductID(row);
        }

        /// <summary>
        /// Empties both indexes and the list. With CallGCCollectOnClear, the large object heap is
        /// marked for a one-time compaction, which the following full GC.Collect performs, so large
        /// row arrays are released at once.
        /// </summary>
        public new void Clear()
        {
            _dictionaryID.Clear();
            _dictionaryProductID.Clear();
            base.Clear();
            if (CallGCCollectOnClear)
            {
                GCSettings.LargeObjectHeapCompactionMode= GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
            }
        }

        /// <summary>
        /// Used for text and procedure select commands. DataSourceChanged fires once after the list
        /// is emptied and again after loading; if ExecuteReader fails, only the first event fires
        /// and DataLoaded stays false with the list empty.
        /// </summary>
        private void LoadViaDataReader()
        {
            DataLoaded = false;
            this.Clear();
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this, new DataControllerEventArgs(this));
            }
            IDataReader dr;
            if (AppManager.ExecuteReader(out dr, this.CommandsSet.SelectCommand.ID, this.SelectContext))
            {
                try
                {
                // Column positions are resolved once per field before reading, so each row only
                // copies by index. Fields with no matching column (index below zero) are left out,
                // and SetValue discards the computed price fields in any case.
                Dictionary<DataField, int> dict = new Dictionary<DataField, int>();
                foreach (DataField df in DataFields)
                {
                    int i = DataUtils.IndexOfFieldInReader(df, dr);
                    if (i >= 0)
                    {
                        dict.Add(df, i);
                    }
                }
                while (dr.Read())
                {
                    GingerOfferRow row = NewOffer();
                    foreach (DataField df in dict.Keys)
                    {
                        row.SetValue(df, dr.GetValue(dict[df]));
                    }
                    // Rows whose NativeName is blank are dropped.
                    if (row.IsValid())
                    {
                        this.Add(row);
                    }
                }
                }
                finally
                {
                // The reader is closed and disposed even when reading throws; in that case the
                // exception propagates, so DataLoaded stays false and no second event fires.
                dr.Close();
                dr.Dispose();
                }
                DataLoaded = true;
                if (DataSourceChanged != null)
                {
                    DataSourceChanged(this, new DataControllerEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Used for tableDirect selects. When the select returns null, the method stops after the
        /// first DataSourceChanged, with DataLoaded false and the list empty.
        /// </summary>
        private void LoadViaDataTable()
        {
            DataLoaded = false;
            this.Clear();
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this, new DataControllerEventArgs(this));
            }
            
            DataTable dt = AppManager.ExecuteSelectCommand(this.CommandsSet.SelectCommand, this.SelectContext);
            if (dt == null)
            {
                return;
            }

            this.AppendRows(dt);

            // The values are already copied into GingerOfferRow objects, so the table is emptied
            // and disposed before the completion event.
            DataUtils.EmptyDataTable(dt);
            dt.Dispose();
            DataLoaded = true;
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this, new DataControllerEventArgs(this));
            }
        }

        /// <summary>
        /// Copies every table row into a new offer row by matching each data field's FieldName to a
        /// column name. Unmatched fields stay unset, and rows failing IsValid are skipped.
        /// </summary>
        private void AppendRows(DataTable table)
        {
            for (int row = 0; row < table.Rows.Count; row++)
            {
                GingerOfferRow item = NewOffer();
                foreach (DataField df in DataFields)
                {
                    int i = table.Columns.IndexOf(df.FieldName);
                    if ((i >= 0))
                    {
                        item.SetValue(df, table.Rows[row][i]);
                    }
                }
                if (item.IsValid())
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>
        /// Same mapping as AppendRows, but for row zero only; returns the added row, or null when
        /// the table is empty or the row has a blank NativeName.
        /// </summary>
        private IGingerData AppendFirstow(DataTable table)
        {
            if (table.Rows.Count == 0)
            {
                return null;
            }

            GingerOfferRow item = NewOffer();
            foreach (DataField df in DataFields)
            {
                int i = table.Columns.IndexOf(df.FieldName);
                if ((i >= 0))
                {
                    item.SetValue(df, table.Rows[0][i]);
                }
            }
            if (item.IsValid())
            {
                this.Add(item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Refreshes one row in place when a single-row select is allowed. The select gets a
        /// context holding the row's RowID under KeyFieldName, and the first returned row
        /// overwrites the matching fields through SetContext; nothing changes when no row comes
        /// back.
        /// </summary>
        private void ReloadRow(int rowIndex)
        {
            if (!this.CommandsSet.AllowRefreshRow)
            {
                return;
            }
            DataTable dt = AppManager.ExecuteSelectCommand(this.CommandsSet.SelectRowCommand, new GingerContext(this.KeyFieldName, this[rowIndex].RowID));
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    this[rowIndex].SetContext(new GingerContext(dt.Rows[0]));
                }
                dt.Dispose();

            }
        }

        /// <summary>
        /// Runs the insert command with the given context and returns the resulting row, or null
        /// when inserting is not allowed or the command fails. With a single-row select, the new
        /// row is read back using the same context and appended; otherwise the whole list is
        /// reloaded and the row is looked up by the key value in the context.
        /// </summary>
        public IGingerData Add(GingerContext context)
        {

            if (!this.CommandsSet.AllowInsert)
            {
                return null;
            }
            IGingerData ret = null;
            if (AppManager.ExecuteInsertCommand(this.CommandsSet.InsertCommand, context, this.KeyFieldName, false))
            {
                if (this.CommandsSet.AllowRefreshRow)
                {
                    DataTable dt = AppManager.ExecuteSelectCommand(this.CommandsSet.SelectRowCommand, context);
                    if (dt != null)
                    {
                        ret = AppendFirstow(dt);
                        dt.Dispose();
                    }
                }
                else
                {
                    LoadData();
                    // A key that ValueAsInteger cannot read yields the -100 fallback, which is
                    // below zero and ends with null. For example, a key of 42 searches for RowID
                    // 42, and Find gives null if no such row was loaded.
                    int key = ValueUtils.ValueAsInteger(context[this.KeyFieldName], -100);
                    if (key < 0)
                    {
                        return null;
                    }
                    ret = this.Find(x => { return x.RowID == key; });
                }
                return ret;
            }
            return null;

        }


        /// <summary>
        /// Rows with ProductID 0 (never set, or the converter fallback used in SetValue) are not
        /// indexed. The first row of a product starts a list with capacity one, and later rows of
        /// the same product are appended to it.
        /// </summary>
        private void AddToDictionaryProductID(GingerOfferRow row)
        {
            if (row.ProductID == 0)
            {
                return;
            }
            if (_dictionaryProductID.ContainsKey(row.ProductID))
            {
                _dictionaryProductID[row.ProductID].Add(row);
            }
            else
            {
                List<GingerOfferRow> lst = new List<GingerOfferRow>();
                lst.Capacity = 1;
                lst.Add(row);
                _dictionaryProductID.Add(row.ProductID, lst);
            }
        }

        /// <summary>
        /// Registered view collections; adding a collection that is already present changes nothing
        /// and raises no event.
        /// </summary>
        List<IGingerDataObjectsCollection> _viewCollectionsList = new List<IGingerDataObjectsCollection>();
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_viewCollectionsList.Contains(collection))
            {
                _viewCollectionsList.Add(collection);
                if (ListenCollectionAdd != null)
                {
                    ListenCollectionAdd(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// CreateView, Delete, the GetDataFieldsFor methods, Import, IsReadOnly and SetReadOnly all
        /// throw NotSupportedException.
        /// </summary>
        public IGingerDataObjectsCollection CreateView()
        {
            throw new NotSupportedException();
        }

        public bool Delete(GingerContext context)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            this.Release();
        }

        public DataFieldSet GetDataFieldsForAdd()
        {
            throw new NotSupportedException();
        }

        public DataFieldSet GetDataFieldsForEdit()
        {
            throw new NotSupportedException();
        }

        public DataFieldSet GetDataFieldsForImport()
        {
            throw new NotSupportedException();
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
            return _viewCollectionsList.Count;
        }

        public void Import(DataTable sourceTable)
        {
            throw new NotSupportedException();
        }

        public bool IsReadOnly()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Chooses the loading path by the select command's syntax: text and procedure stream
        /// through a data reader, tableDirect reads a DataTable, and any other syntax throws
        /// NotSupportedException. Returns whether loading completed.
        /// </summary>
        public bool LoadData()
        {
            if (this.CommandsSet.SelectCommand.Syntax == CommandSyntaxType.text || this.CommandsSet.SelectCommand.Syntax == CommandSyntaxType.procedure)
            {
                this.LoadViaDataReader();
                return DataLoaded;
            }
            if (this.CommandsSet.SelectCommand.Syntax == CommandSyntaxType.tableDirect)
            {
                this.LoadViaDataTable();
                return DataLoaded;
            }
            throw new NotSupportedException();
        }

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Clears the rows and indexes and drops AppManager; Dispose calls this, and SetAppManager
        /// must run again before loading.
        /// </summary>
        public void Release()
        {
            this.Clear();
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Removes a registered view collection; ListenCollectionRemoved fires only when the
        /// collection was present.
        /// </summary>
        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_viewCollectionsList.Contains(collection))
            {
                _viewCollectionsList.Remove(collection);
                if (ListenCollectionRemoved != null)
                {
                    ListenCollectionRemoved(this, new EventArgs());
                }
            }
        }

        public bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Binds this list to its manager and configuration and returns false at the first failure.
        /// Order matters: Apply copies configured properties such as the FieldName* names onto this
        /// object before the field set is built and CheckRequiedDataFields reads them, and
        /// CommandsSet is created only after every check has passed.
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
                // A config of another type is reported to the manager as a configuration error.
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            this._config.GetExtendedConfigProperties().Apply(this);

            _dataFields = new DataFieldSet(AppManager);

            _dataFields.RetrieveConfig(_config.GetConfigDataFieldSet());

            if (!CheckRequiedDataFields())
            {
                AppManager.SendConfigurationError("Не указаны требуемые поля в конфигурации", GetDisplayName());
                return false;
            }

            // The select command must be available; on failure no command set is created.
            if (!AppManager.CheckCommandAvailable(this._config.CommandSelectID, true))
            {
                return false;
            }

            CommandsSet = new ConfigCommandSet(this);

            CommandsSet.SelectCommand = AppManager.ConfigManager.Commands.Find(_config.CommandSelectID);
            return true;
        }

        public void SetListenMapped(bool value)
        {
            
        }

        public void SetReadOnly()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs the update command and returns false when updating is not allowed or the command
        /// fails. On success, a key that is missing or unreadable (the -1 fallback) reloads the
        /// whole list, while a valid key reloads only that row through _dictionaryID and ReloadRow.
        /// </summary>
        public bool Update(GingerContext context)
        {
            if (!CommandsSet.AllowUpdate)
            {
                return false;
            }

            if (AppManager.ExecuteCommand(this.CommandsSet.UpdateCommand, context))
            {

                int key = ValueUtils.ValueAsInteger(context.GetValueOrDBNull(this.KeyFieldName), -1);
                if (key < 0)
                {
                    this.LoadData();
                    return true;
                }
                // Example: a key of 7 finds the row with RowID 7 in _dictionaryID, and that row's
                // position in the list is passed to ReloadRow.
                int rowIndex = IndexOf(this._dictionaryID[key]);
                ReloadRow(rowIndex);
                return true;
            }
            return false;

        }

        public IGingerData GetItem(int index)
        {
            return this[index];
        }

        public IGingerData[] GetItems()
        {
            return this.ToArray();
        }

        IEnumerator<IGingerOfferRow> IEnumerable<IGingerOfferRow>.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Always returns false; no value is written through this method.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        /// <summary>
        /// Only GingerOfferRow items are searched; any other implementation throws
        /// InvalidCastException.
        /// </summary>
        public int IndexOf(IGingerData item)
        {
            if(item is GingerOfferRow)
            {
                return base.IndexOf((GingerOfferRow)item);
            }
            throw new InvalidCastException("Элемент не является GingerOfferRow");
        }

        /// <summary>
        /// Linear search by RowID. Because int.Equals(object) matches only a boxed int, a key of
        /// any other numeric type never matches: a long 5 returns false with index -1 even when a
        /// row has RowID 5.
        /// </summary>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            index = -1;
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].RowID.Equals(key))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the public property named dataProperty from the row by reflection; for example,
        /// "NativePrice" gives that row's NativePrice. An unknown name gives null, while an
        /// out-of-range index throws from the list indexer.
        /// </summary>
        public object GetValue(int index, string dataProperty)
        {
            return this.GetItem(index)?.GetType().GetProperty(dataProperty)?.GetValue(this.GetItem(index));
        }
    }
}
