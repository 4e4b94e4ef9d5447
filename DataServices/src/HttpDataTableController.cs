/*
 * Loads a read-only table from an HTTP response and parses it as XML or as delimited text,
 * depending on the syntax of the select command. SetAppManager must run first. It copies the
 * configured properties onto this object, builds the field set and the empty DataTable, and picks
 * the select command. LoadData then fetches the text through an HttpDataConnector and fills Table
 * through LoadXML or LoadCSV. Add, Delete, Update and AddRow only raise their events and report
 * failure, while SetValue, Import, SaveData and the dialog methods write nothing, so Table changes
 * only by loading. Views from CreateView are kept in a listen list, and Release empties and
 * disposes the table.
 */
using GingerCore;
using ConfigTable = GingerCore.Config.ConfigDataTableController;
using System;
using System.Data;
using System.Xml;
using GingerCore.Config;
using System.Collections.Generic;
using GingerCore.Data;

namespace DataServices
{
    /// <summary>
    /// Таблица, возвращаемая на HTTP запрос.
    /// Может быть XML или CSV.
    /// </summary>
    [ConfigDisplayName("Контроллер таблицы из web"), ConfigDescription("Получение табличных данных по http. Только чтение.")]
    public class HttpDataTableController : IDataTableController
    {
        /// <summary>
        /// Set only by SetAppManager. Until then ConfigID, KeyFieldName, LoadModel, GetDescription
        /// and GetDisplayName dereference null and throw.
        /// </summary>
        ConfigTable _config;
        public ConfigTable Configuration { 
            get { 
                return this._config;  
            } 
        }

        /// <summary>
        /// LoadXML looks up this name with XMLUtils.FindFirstChild, and each child of the node it
        /// finds becomes one table row.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Корневой узел")]
        [PropertyDescription("Корневой узел XML документа в ответе сервера")]
        public string XMLRootNode { get; set; }

        /// <summary>
        /// LoadCSV matches the three keywords ignoring case and uses any other text literally as
        /// the row separator; an empty value makes LoadCSV report a configuration error and fail.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("CSV - конец строки"), 
        PropertyDescription("Для конца строки 'return_new' (возврат каретки + новая строка), 'return' (возврат каретки), 'new' (новая строка) или произвольный набор символов"),
        PropertyDefaultValue("return_new")]
        public string CSVEndLine { get; set; }

        /// <summary>
        /// "{TAB}", matched ignoring case, becomes a tab character; any other text splits values
        /// literally, and an empty value makes LoadCSV fail with a configuration error.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("CSV - разделитель"), 
        PropertyDescription("Для табуляции - '{TAB}' или произвольный набор символов"),
        PropertyDefaultValue("{TAB}")]
        public string CSVDelimeter { get; set; }

        /// <summary>
        /// When true, the header names of the first row are matched against DataFields and
        /// unmatched columns are dropped. When false, values map to DataFields by position.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("CSV - есть заголовки"), PropertyDescription("Первая строка - это заголовки колонок")]
        public bool CSVFirstRowIsCaption { get; set; }

        /// <summary>
        /// Read only inside SetAppManager when the field set is built, so a change takes effect on
        /// the next SetAppManager call.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Тип поля конфигурации"), PropertyDefaultValue(true), PropertyDescription("Использовать типы полей определенные в конфигурации. (Тип данных используется всегда)")]
        public bool UseConfiguratedFieldTypes { get; set; }

        /// <summary>
        /// Created once in SetAppManager from the configured table name, fields and primary key;
        /// LoadData clears and refills this same instance.
        /// </summary>
        public DataTable Table { get; private set; }
        public DataExchangeMode ExchangeMode { get { return DataExchangeMode.OutcomeOnly; } }

        public bool AutoSave { get { return true; } }

        public int Count { get { return Table.Rows.Count; } }

        public string KeyFieldName { get { return _config.PrimaryKey; } }

        public DataLoadModel LoadModel { get { return _config.LoadModel; } }

        /// <summary>
        /// The context handed to the connector's GetResponseString on every load.
        /// </summary>
        GingerContext _selectContext = new GingerContext();
        public GingerContext SelectContext { get { return _selectContext; } }

        /// <summary>
        /// Built in SetAppManager; AllowAdd, AllowUpdate, AllowDelete and RefreshRow read its flags
        /// and so need SetAppManager to have run.
        /// </summary>
        public ConfigCommandSet CommandsSet { get; private set; }

        /// <summary>
        /// Reset to false at the start of each LoadData; it stays false when the connector is
        /// missing, the request or parsing fails, or the syntax is neither Xml nor CSV.
        /// </summary>
        public bool DataLoaded { get; private set; }

        public  bool AllowAdd { get { return CommandsSet.AllowInsert; } }

        public bool AllowUpdate { get { return CommandsSet.AllowUpdate; } }

        public bool AllowDelete { get { return CommandsSet.AllowDelete; } }

        public DataFieldSet DataFields { get; private set; }

        public event EventHandler<DataControllerEventArgs> AddData;
        public event EventHandler<DataControllerEventArgs> UpdateData;
        public event EventHandler<DataControllerEventArgs> DeleteData;
        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;

        public bool ListenMapped { get; private set; }

        public int ConfigID { get { return _config.ID; } }

        /// <summary>
        /// Registered views. Add and Remove check Contains first, so a collection is stored once
        /// and the listen events fire only on a real change.
        /// </summary>
        List<IGingerDataRowsCollection> _collectionsList = new List<IGingerDataRowsCollection>();
        public GingerAppManager AppManager { get; private set; }

        public bool AllowImport => false;

        public bool PrimaryKeyAuto => false;

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Only notifies AddData subscribers; returns false because the controller itself inserts
        /// nothing.
        /// </summary>
        public virtual bool Add(GingerContext context)
        {
            AddData?.Invoke(this, new DataControllerEventArgs(this));
            return false;
        }
        
        public void AddListenCollection(IGingerDataRowsCollection collection)
        {
            if (!_collectionsList.Contains(collection))
            {
                _collectionsList.Add(collection);
                ListenCollectionAdd?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises AddData like Add, but creates no row and returns null.
        /// </summary>
        public virtual DataRow AddRow(GingerCore.IGingerValuesContext context)
        {
            AddData?.Invoke(this, new DataControllerEventArgs(this));
            return null;
        }

        /// <summary>
        /// Each load ends with AcceptChanges and SetValue never writes, so no pending changes are
        /// counted.
        /// </summary>
        public int ChangesCount()
        {
            return 0;
        }

        /// <summary>
        /// The view is registered before it is returned, so GetListenCollectionCount includes it
        /// until RemoveListenCollection is called with it.
        /// </summary>
        public IGingerDataObjectsCollection CreateView()
        {
            GingerDataRowsView view = new GingerDataRowsView(this);
            AddListenCollection(view);
            return view;
        }

        public virtual bool Delete(GingerContext context)
        {
            DeleteData?.Invoke(this, new DataControllerEventArgs(this));
            return false;
        }

        public void Dispose()
        {
            this.Release();
        }


        public virtual DataRow ExecuteDialogAdd()
        {
            return null;
        }

        public virtual DataRow ExecuteDialogAdd(GingerContext context)
        {
            return null;
        }

        public virtual void ExecuteDialogDelete(DataRow[] rows)
        {
        }

        public virtual void ExecuteDialogEdit(DataRow row)
        {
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
            return _collectionsList.Count;
        }

        /// <summary>
        /// The value comes from the field's own GetValue on the row.
        /// </summary>
        public object GetValue(DataRow row, DataField df)
        {
            row.Table.Columns.IndexOf(df.FieldName);
            return df.GetValue(row);
        }

        public void Import(DataTable sourceTable)
        {
        }

        /// <summary>
        /// Accepts any key value without checking the table.
        /// </summary>
        public bool InsureKey(object keyValue)
        {
            return true;
        }

        public virtual bool IsReadOnly()
        {
            return true;
        }

        /// <summary>
        /// Returns false with an error message when the root node is missing. Example: root
        /// &lt;r&gt;&lt;i&gt;&lt;a&gt;1&lt;/a&gt;&lt;b&gt;2&lt;/b&gt;&lt;/i&gt;&lt;/r&gt; adds
        /// missing columns a and b, then one row with a="1", b="2", with values taken as InnerText
        /// strings.
        /// </summary>
        private bool LoadXML(XmlDocument doc)
        { 
            XmlNode rootNode = XMLUtils.FindFirstChild(doc, XMLRootNode);
            if (rootNode != null)
            {
                foreach (XmlNode node in rootNode)
                {
                    // Missing columns are added before the row is filled, so assigning by
                    // entryNode.Name finds its column.
                    ModifyNodeInTable(Table, node);
                    DataRow row = Table.NewRow();
                    foreach (XmlNode entryNode in node)
                    {
                        row[entryNode.Name] = entryNode.InnerText;
                    }
                    Table.Rows.Add(row);
                }
                // Marks the loaded rows as unchanged, so they do not count as pending edits.
                Table.AcceptChanges();
                return true;
            }
            else
            {
                AppManager.SendMessage("Не найден корневой узел '" + XMLRootNode+ "'", GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }
        }

        /// <summary>
        /// Example: with CSVEndLine "new", delimiter ";", a header row and fields x and y, the text
        /// "x;y\n1;2\n" splits into "x;y" and "1;2". The header maps 0→x and 1→y, and one row with
        /// x="1", y="2" is added.
        /// </summary>
        private bool LoadCSV(string strData)
        {
            string endLineString = null;
            if (CSVEndLine.Equals("return_new", StringComparison.CurrentCultureIgnoreCase))
            {
                endLineString = "\r\n";
            }
            else if (CSVEndLine.Equals("return", StringComparison.CurrentCultureIgnoreCase))
            {
                endLineString = "\r";
            }
            else if (CSVEndLine.Equals("new", StringComparison.CurrentCultureIgnoreCase))
            {
                endLineString = "\n";
            }
            else
            {
                endLineString = CSVEndLine;
            }

            if (string.IsNullOrEmpty(endLineString))
            {
                AppManager.SendConfigurationError( "Не задан разделитель строк!");
                return false;
            }

            string delimeterString = null;
            if (CSVDelimeter.Equals("{TAB}", StringComparison.CurrentCultureIgnoreCase))
            {
                delimeterString = "\t";
            }
            else
            {
                delimeterString = CSVDelimeter;
            }

            if (string.IsNullOrEmpty(delimeterString))
            {
                AppManager.SendConfigurationError("Не задан разделитель значений");
                return false;
            }

            // RemoveEmptyEntries drops blank lines, including the one after a trailing separator;
            // lines holding only whitespace are skipped below.
            string[] rows = strData.Split(new string[] { endLineString }, StringSplitOptions.RemoveEmptyEntries);
           
            int startList = 0;

            Dictionary<int, DataField> rowFields = new Dictionary<int, DataField>();
            // The length check keeps an empty response from indexing rows[0]; the header row is
            // consumed by starting data rows at index 1.
            if (CSVFirstRowIsCaption && rows.Length > 0)
            {
                startList = 1;

                string[] values = rows[0].Split(new string[] { delimeterString }, StringSplitOptions.None);

                for (int i = 0; i < values.Length; i ++)
                {
                    // A header that names no field gets no entry, so that column's values are
                    // ignored in every row.
                    var field = DataFields.Find(values[i]);
                    if (field != null)
                    {
                        rowFields.Add(i, field);
                    }
                }
            }
            else
            {
                // Positional mapping: value i goes to DataFields[i], and values past the field
                // count find no key and are ignored.
                for (int i = 0; i < DataFields.Count; i++)
                {
                    rowFields.Add(i, DataFields[i]);
                }
            }

            for (int r = startList; r < rows.Length; r++)
            {
                if (string.IsNullOrWhiteSpace(rows[r]))
                    continue;
                string[] values = rows[r].Split(new string[] { delimeterString }, StringSplitOptions.None);
                var newRow = Table.NewRow();
                for (int i = 0; i < values.Length; i++)
                {
                    // Fields with no value in this line keep the column's default in the new row.
                    if (rowFields.ContainsKey(i))
                        newRow[rowFields[i].FieldName] = values[i];
                }
                Table.Rows.Add(newRow);
            }

            Table.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Columns added here have the default string type; columns that already exist keep the
        /// type from the configuration.
        /// </summary>
        private void ModifyNodeInTable(DataTable table, XmlNode node)
        {
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                string colName = node.ChildNodes[i].Name;
                if (!table.Columns.Contains(colName))
                {
                    table.Columns.Add(colName);
                }
            }
        }

        /// <summary>
        /// Returns the same instance as SelectContext.
        /// </summary>
        protected virtual GingerContext GetSelectContext()
        {
            return SelectContext;
        }

        /// <summary>
        /// Rows are cleared and accepted before DataSourceChanged fires, so subscribers see an
        /// empty table. Request failures return false without a message here, while XML parse
        /// errors are reported through SendMessage.
        /// </summary>
        public bool LoadData()
        {
            DataLoaded = false;
            Table.Rows.Clear();
            Table.AcceptChanges();

            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));

            // A connector of any other type gives null through the as cast, and loading stops with
            // false.
            var connector = AppManager.GetDataConnector(CommandsSet.SelectCommand) as HttpDataConnector;

            if (connector == null)
                return false;

            if (CommandsSet.SelectCommand.Syntax == CommandSyntaxType.Xml)
            {
                string resultString;

                if (!connector.GetResponseString(CommandsSet.SelectCommand, out resultString, SelectContext))
                    return false;

                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(resultString);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
                DataLoaded = LoadXML(doc);
            }
            else if (CommandsSet.SelectCommand.Syntax == CommandSyntaxType.CSV)
            {
                string resultString = null;
                if (!connector.GetResponseString(CommandsSet.SelectCommand, out resultString, SelectContext))
                    return false;

                DataLoaded = LoadCSV(resultString);
            }

            return DataLoaded;
        }

        public DataViewTotalCalculator ProduceTotalCalculator()
        {
            return new DataViewTotalCalculator();
        }

        /// <summary>
        /// Touches no row: it returns true when row refresh is not allowed and false when it is.
        /// </summary>
        public bool RefreshRow(DataRow row)
        {
            if (!CommandsSet.AllowRefreshRow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empties and disposes Table, asks for the large object heap to be compacted on the next
        /// collection, and forces that collection; then the manager reference is dropped.
        /// </summary>
        public void Release()
        {
            if (Table != null)
            {
                DataUtils.EmptyDataTable(Table);
                Table.Dispose();
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
            }

            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public void RemoveListenCollection(IGingerDataRowsCollection collection)
        {
            if (_collectionsList.Contains(collection))
            {
                _collectionsList.Remove(collection);
                ListenCollectionRemoved?.Invoke(this, new EventArgs());
            }
        }
        
        public virtual bool SaveData()
        {
            return true;
        }

 

        /// <summary>
        /// Properties from the config are applied before DataFields is built, because building it
        /// reads UseConfiguratedFieldTypes. It returns false for a null manager, for a config that
        /// is not a table config (with an error reported), or when select is not allowed. In that
        /// last case the table and fields already exist.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigTable;

            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            DataFields = new DataFieldSet(AppManager);
            DataFields.UpdateFromConfigDataFieldSet(_config.ConfigFieldSet, UseConfiguratedFieldTypes);
            Table = DataUtils.CreateTable(_config.TableName, DataFields, _config.PrimaryKey);

            CommandsSet = new ConfigCommandSet(this);
            CommandsSet.SelectCommand = this._config.DetectSelectCommand();

            if (!CommandsSet.AllowSelect)
            {
                return false;
            }

         

            return true;
        }

        public void SetListenMapped(bool value)
        {
            this.ListenMapped = value;
        }

        public void SetReadOnly()
        {
        }

        /// <summary>
        /// Writes nothing and always reports failure.
        /// </summary>
        public bool SetValue(DataRow row, DataField df, object val)
        {
            return false;
        }

        /// <summary>
        /// Like Add, it only notifies subscribers and returns false.
        /// </summary>
        public bool Update(GingerContext context)
        {
            UpdateData?.Invoke(this, new DataControllerEventArgs(this));
            return false;
        }
    }
}
