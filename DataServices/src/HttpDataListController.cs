/*
 * Loads a read-only list of rows from an HTTP select command and parses the response text as XML
 * or as delimited lines, storing the rows in the controller itself, since it derives from a List.
 * SetAppManager must run first: it binds the configuration, applies the configurable properties,
 * builds DataFields and resolves the select command into CommandsSet. LoadData then clears the
 * list, fetches the response through the HttpDataConnector, parses it according to the command's
 * syntax, and raises DataSourceChanged and ObjectsListChanged before and after parsing. The
 * editing members return null, false or -1, so only loading, sorting, key lookup and value reads
 * have behaviour. The child subclass sets a query parameter from a parent controller's value and
 * reloads when SetParent joins a new context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Runtime;
using System.IO.Compression;


using GingerCore;
using GingerCore.Config;
using System.Xml;

namespace DataServices
{
    /// <summary>
    /// Acts as both the data controller and its own view: CreateView returns this object, so every
    /// view shares the same rows, sort order and events.
    /// </summary>
    [ConfigDisplayName("Запрос HTTP")]
    public class HttpDataListController : List<GingerDataObjectBase>, IDataListController, IGingerDataObjectsCollection
    {

        #region DataController members

        /// <summary>
        /// Holds the request parameters passed to the connector. It is created once per controller,
        /// so values joined into it (as SetParent does in the child class) persist across later
        /// loads.
        /// </summary>
        GingerContext _selectContext = new GingerContext();
        public GingerContext SelectContext { get { return _selectContext; } }

        ConfigDataListController _config;
        public ConfigDataListController Configuration { get { return _config; } }
        /// <summary>
        /// Forwards to the bound configuration, so this can be read only after SetAppManager has
        /// assigned _config.
        /// </summary>
        public string KeyFieldName
        {
            get { return _config.KeyFieldName; }
        }

        #endregion

        #region IDataController members

        public DataLoadModel LoadModel
        {
            get { return _config.LoadModel; }
        }

        #endregion

        public ConfigCommandSet CommandsSet
        {
            get;
            private set;
        }

        public bool DataLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// SetAppManager resolves this ID through the config manager's command list into
        /// CommandsSet.SelectCommand, and LoadData sends that command.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Select)]
        public int SelectCommandID { get; set; }

        /// <summary>
        /// Passed to XMLUtils.FindFirstChild. Each child of the found node becomes one row, and
        /// each element inside that child supplies a field value, matched to a DataField by element
        /// name.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("XML - корневой узел")]
        [PropertyDescription("Корневой узел XML документа в ответе сервера")]
        public string XMLRootNode { get; set; }

        /// <summary>
        /// Matched ignoring case. "return_new" becomes "\r\n", "return" becomes "\r" and "new"
        /// becomes "\n"; any other text is used literally as the line separator.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("CSV - конец строки")]
        [PropertyDescription("Для конца строки 'return_new' (возврат каретки + новая строка), 'return' (возврат каретки), 'new' (новая строка) или произвольный набор символов")]
        [PropertyDefaultValue("return_new")]
        public string CSVEndLine { get; set; }

        /// <summary>
        /// "{TAB}", in any case, becomes a tab character; any other text is used literally.
        /// Separators of several characters work because the lines are split on a string, not on a
        /// char.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("CSV - разделитель")]
        [PropertyDescription("Для табуляции - '{TAB}' или произвольный набор символов")]
        [PropertyDefaultValue("{TAB}")]
        public string CSVDelimeter { get; set; }

        /// <summary>
        /// When true, the header names decide which field each column fills. When false, column n
        /// fills DataFields[n].
        /// </summary>
        [Configurable]
        [PropertyDisplayName("CSV - есть заголовки")]
        [PropertyDescription("Первая строка - это заголовки колонок")]
        public bool CSVFirstRowIsCaption { get; set; }

        #region IDataArrayController members

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IVisualGingerDataBrowserHelper))]
        public string TableHelpers { get; set; }
        #endregion
        
        /// <summary>
        /// AllowAdd, AllowUpdate, AllowDelete and AllowRemove all read CommandsSet, which is null
        /// until SetAppManager assigns it.
        /// </summary>
        public bool AllowAdd
        {
            get { return CommandsSet.AllowInsert; }
        }

        public bool AllowUpdate
        {
            get { return CommandsSet.AllowUpdate; }
        }

        public bool AllowDelete
        {
            get { return CommandsSet.AllowDelete; }
        }

        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        public bool ListenMapped
        {
            get;
            private set;
        }
        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Collections registered through AddListenCollection. Duplicates are ignored, and
        /// GetListenCollectionCount reports its size.
        /// </summary>
        private List<IGingerDataObjectsCollection> _collectionList = new List<IGingerDataObjectsCollection>();

        public bool AllowRemove
        {
            get { return CommandsSet.AllowDelete; }
        }

        /// <summary>
        /// ApplySort flips this on a repeated sort by the current field and resets it to false when
        /// it sorts by a different field.
        /// </summary>
        public bool SortDescendant
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns an empty string instead of null when no sort field is set, so the
        /// case-insensitive comparison in ApplySort can run without a null check.
        /// </summary>
        private string GetSortFieldName()
        {
            if (_sortField == null)
            {
                return string.Empty;
            }
            else
            {
                return _sortField.FieldName;
            }
        }

        public string SortFieldName
        {
            get { return GetSortFieldName(); }
        }

        public event EventHandler ListenCollectionAdd;

        public event EventHandler ListenCollectionRemoved;

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Rows are not created from a context here. The list is filled only by LoadXML and LoadCSV
        /// through List.Add.
        /// </summary>
        public virtual IGingerData Add(GingerContext context)
        {
            return null;
        }

        /// <summary>
        /// The ListenCollectionAdd event fires only when the collection was not already registered,
        /// so a repeated registration is silent.
        /// </summary>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_collectionList.Contains(collection))
                return;

            _collectionList.Add(collection);

            ListenCollectionAdd?.Invoke(this, new EventArgs());
        }

        public IGingerDataObjectsCollection CreateView()
        {
            return this;
        }

        public virtual bool Delete(GingerContext context)
        {
            return false;
        }

        /// <summary>
        /// Delegates to Release, which clears the rows and drops AppManager.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        public virtual DataFieldSet GetDataFieldsForAdd()
        {
            return null;
        }

        public virtual DataFieldSet GetDataFieldsForEdit()
        {
            return null;
        }

        public virtual DataFieldSet GetDataFieldsForImport()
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
            return _collectionList.Count;
        }

        public virtual void Import(DataTable sourceTable)
        {
        }

        /// <summary>
        /// IsEditable is derived from this value, so a subclass that overrides it changes both.
        /// </summary>
        public virtual bool IsReadOnly()
        {
            return true;
        }

        /// <summary>
        /// Returns false and reports an error when the root node is missing. Element names that
        /// match no DataField are skipped, and a row is still appended even if none of its elements
        /// matched. Values are stored as the elements' InnerText strings.
        /// </summary>
        private bool LoadXML(XmlDocument doc)
        {
            XmlNode rootNode = XMLUtils.FindFirstChild(doc, XMLRootNode);
            if (rootNode != null)
            {
                foreach (XmlNode rowNode in rootNode)
                {
                    GingerDataObjectControlled newRow = new GingerDataObjectControlled(this);

                    foreach (XmlNode colNode in rowNode)
                    {
                        DataField df = DataFields.Find(colNode.Name);
                        if (df != null)
                            newRow.SetValue(df, colNode.InnerText);
                    }

                    Add(newRow);
                }
                return true;
            }
            else
            {
                AppManager.SendMessage("Не найден корневой узел '" + XMLRootNode + "'",
                    GetDisplayName(),
                    MessageLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Resolves the line and value separators, splits the text into lines, builds a map from
        /// column index to DataField, and then appends one row for each non-blank data line. It
        /// returns false only when a separator resolves to an empty string.
        /// </summary>
        private bool LoadCSV(string strData)
        {
            string strEndL = null;
            string strDelim = null;

            if (CSVEndLine.Equals("return_new", StringComparison.CurrentCultureIgnoreCase))
                strEndL = "\r\n";
            else
            if (CSVEndLine.Equals("return", StringComparison.CurrentCultureIgnoreCase))
                strEndL = "\r";
            else
            if (CSVEndLine.Equals("new", StringComparison.CurrentCultureIgnoreCase))
                strEndL = "\n";
            else
                strEndL = CSVEndLine;

            // An empty CSVEndLine resolves to an empty separator here, and loading stops before
            // anything is split.
            if (String.IsNullOrEmpty(strEndL))
            {
                AppManager.SendConfigurationError("Не задан разделитель строк!");
                return false;
            }

            if (CSVDelimeter.Equals("{TAB}", StringComparison.CurrentCultureIgnoreCase))
                strDelim = "\t";
            else
                strDelim = CSVDelimeter;

            if (String.IsNullOrEmpty(strDelim))
            {
                AppManager.SendConfigurationError("Не задан разделитель значений");
                return false;
            }

            // RemoveEmptyEntries drops blank lines, including the piece after a trailing
            // separator. For example, "a\tb\r\n\r\nc\td\r\n" split on "\r\n" gives two lines.
            string[] lines = strData.Split(new string[] { strEndL }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;

            Dictionary<int, DataField> parsedFields = new Dictionary<int, DataField>();

            if (CSVFirstRowIsCaption && lines.Length > 0)
            {
                i = 1;
                string[] flds = lines[0].Split(new string[] { strDelim }, StringSplitOptions.None);
                for (int index = 0; index < flds.Length; index++)
                {
                    DataField df = DataFields.Find(flds[index]);
                    if (df != null)
                        parsedFields.Add(index, df);
                }
            }
            else
            {
                // Without a header, columns map to DataFields by position. Columns past the field
                // count have no key and are ignored.
                for (int index = 0; index < DataFields.Count; index++)
                    parsedFields.Add(index, DataFields[index]);
            }

            for (int lineIndex = i; lineIndex < lines.Length; lineIndex++)
            {
                // Lines made only of spaces or tabs survive RemoveEmptyEntries, so they are
                // skipped here instead of producing empty rows.
                if (!String.IsNullOrWhiteSpace(lines[lineIndex]))
                {
                    // StringSplitOptions.None keeps empty values, so column positions stay
                    // aligned: "1\t\tx" yields three values with an empty middle.
                    string[] flds = lines[lineIndex].Split(new string[] { strDelim }, StringSplitOptions.None);
                    GingerDataObjectControlled newRow = new GingerDataObjectControlled(this);

                    for (int fieldIndex = 0; fieldIndex < flds.Length; fieldIndex++)
                    {
                        if (parsedFields.ContainsKey(fieldIndex))
                        {
                            newRow.SetValue(parsedFields[fieldIndex], flds[fieldIndex]);
                        }
                    }
                    Add(newRow);
                }
            }
            // Returns true even when no rows were produced, for example when there is only a
            // header line.
            return true;
        }

        /// <summary>
        /// Hook for subclasses that need to add request parameters. The base returns the shared
        /// SelectContext object itself, not a copy.
        /// </summary>
        protected virtual GingerContext GetSelectContext()
        {
            return SelectContext;
        }

        /// <summary>
        /// Second hook, checked before any request is sent. The base accepts every context.
        /// </summary>
        protected virtual bool SelectContextIsValid(GingerContext checkedContext)
        {
            return true;
        }

        /// <summary>
        /// Clears the list and notifies listeners first, so bound views show an empty list while
        /// loading and stay empty if any later step fails. DataLoaded becomes true only when the
        /// parser succeeds.
        /// </summary>
        public bool LoadData()
        {
            DataLoaded = false;

            Clear();

            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));

            RaiseListChanged();

            // Returns false if the command's connector is missing or is not an HttpDataConnector.
            // The early notifications have already fired, so listeners see the empty list.
            HttpDataConnector connector = (AppManager.GetDataConnector(CommandsSet.SelectCommand) as HttpDataConnector);
            if (connector == null)
            {
                return false;
            }

            GingerContext selectContext = GetSelectContext();

            if (!SelectContextIsValid(selectContext))
                return false;

            // Only the XML and CSV syntaxes are parsed. For any other syntax, DataLoaded stays
            // false but the closing notifications are still raised.
            if (CommandsSet.SelectCommand.Syntax == CommandSyntaxType.XML)
            {
                string str;
                if (!connector.GetResponseString(CommandsSet.SelectCommand, out str, selectContext))
                    return false;

                XmlDocument xdoc = new XmlDocument();
                // Malformed XML is reported through SendMessage. The method then returns false
                // without the second round of notifications.
                try
                {
                    xdoc.LoadXml(str);
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }

                DataLoaded = LoadXML(xdoc);
            }
            else
            if (CommandsSet.SelectCommand.Syntax == CommandSyntaxType.CSV)
            {
                string str;
                if (!connector.GetResponseString(CommandsSet.SelectCommand, out str, selectContext))
                    return false;

                DataLoaded = LoadCSV(str);
            }

            // Raised again after parsing, even when the parser returned false, so views refresh to
            // whatever rows were appended.
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));

            RaiseListChanged();

            return DataLoaded;
        }

        /// <summary>
        /// Clears the rows, asks the runtime to compact the large object heap on the next full
        /// collection, and forces that collection. Because AppManager becomes null, SetAppManager
        /// must run again before LoadData.
        /// </summary>
        public void Release()
        {
            Clear();

            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

            GC.Collect();

            AppManager = null;
        }

        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_collectionList.Contains(collection))
                return;

            _collectionList.Remove(collection);

            ListenCollectionRemoved?.Invoke(this, new EventArgs());
        }

        public virtual bool SaveData()
        {
            return true;
        }
        /// <summary>
        /// Binds the configuration, then applies the extended properties to this object's
        /// Configurable members. That step must come before SelectCommandID is read below. It
        /// returns false when the manager is null, the config has the wrong type, or select is not
        /// allowed.
        /// </summary>
        public virtual bool SetAppManager(GingerAppManager value, ConfigItem config)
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

            DataFields = new DataFieldSet(AppManager);
            DataFields.UpdateFromConfigDataFieldSet(_config.GetConfigDataFieldSet(), true);
            
            CommandsSet = new ConfigCommandSet(this);
            CommandsSet.SelectCommand = AppManager.ConfigManager.Commands.Find(SelectCommandID);
            // When the resolved command set does not permit select, the method returns before
            // ConditionManager is assigned.
            if (!CommandsSet.AllowSelect) return false;

            ConditionManager = new ConditionCheckerSet();

            return true;
        }
        public void SetListenMapped(bool value)
        {
            ListenMapped = value;
        }
        public virtual void SetReadOnly()
        {
        }

        public virtual bool Update(GingerContext context)
        {
            return false;
        }

        /// <summary>
        /// Returns null for an unknown field name or a row index outside 0..Count-1.
        /// </summary>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            if (DataFields.Contains(dataPropertyName) && rowIndex >= 0 && rowIndex < Count)
                return this[rowIndex].GetValue(DataFields.Find(dataPropertyName));
            return null;
        }

        public virtual bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        DataField _sortField;

        /// <summary>
        /// When the name equals SortFieldName, ignoring case, the rows are reversed in place and
        /// the direction flips. When the name is a different known field, the rows are sorted by
        /// that field in ascending order. It returns false for a blank or unknown name. Both
        /// sorting branches raise ObjectsListChanged.
        /// </summary>
        public bool ApplySort(string dataPropertyName)
        {
            if (String.IsNullOrWhiteSpace(dataPropertyName))
                return false;
            
            if (dataPropertyName.Equals(SortFieldName, StringComparison.CurrentCultureIgnoreCase))
            {
                Reverse();
                SortDescendant = !SortDescendant;

                ObjectsListChanged?.Invoke(this, new EventArgs());

                return true;
            }
            
            if (DataFields.Contains(dataPropertyName))
            {
                Sort(DataFields.Find (dataPropertyName));
                SortDescendant = false;
                
                ObjectsListChanged?.Invoke(this, new EventArgs());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Filtering is not supported. The setter ignores its value, and Filter and TotalCalculator
        /// return null.
        /// </summary>
        public bool Filtered
        {
            get { return false; }

            set {}
        }

        public IGingerFilterEngine Filter
        {
            get { return null; }
        }

        public ITotalCalculator TotalCalculator
        {
            get { return null; }
        }

        public ConditionCheckerSet ConditionManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Indexes the list directly, so an out-of-range index throws from List rather than
        /// returning null.
        /// </summary>
        public GingerContext GetGlobalContext(int index)
        {
            return this[index].GetGlobalContext();
        }

        public bool GlobalContextExists
        {
            get { return DataFields.HasGlobalContext; }
        }


        public bool IsEditable => !IsReadOnly();
        public bool IsRefreshable => true;

        public bool AllowFilter => false;

        public virtual ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        public virtual ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        public virtual int ExecuteAppend(IGingerValuesContext context)
        {
            return -1;
        }

        public virtual bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }

        public virtual bool ExecuteRemove(int rowIndex)
        {
            return false;
        }

        public virtual bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }
        public virtual bool ExecuteRefresh(int rowIndex = -1)
        {
            return LoadData();
        }

        /// <summary>
        /// Returns null when no key field is configured; otherwise it reads the key value from the
        /// row at rowIndex.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            if (!String.IsNullOrWhiteSpace(_config.KeyFieldName))
                return this[rowIndex].GetValue(_config.KeyFieldName);
            return null;
        }

        /// <summary>
        /// Returns -1 when no key field is configured or no row has the key.
        /// </summary>
        public int IndexOf(object key)
        {
            int index;
            TryToFindIndexOfKey(key, out index);
            return index;
        }

        public DataField[] GetFormatConditionFields()
        {
            return DataFields.GetConditionFields();
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        /// <summary>
        /// Returns null for an index past the end of the list.
        /// </summary>
        public object GetValue(DataField df, int rowIndex)
        {
            if (rowIndex >= Count)
                return null;
            return this[rowIndex].GetValue(df);
        }
        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Count)
                return null;
            return this[rowIndex];
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            return this[rowIndex].GetContext();
        }

        public void RaiseListChanged()
        {
            this.ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[] { };
        }

        public IGingerData GetItem(int index)
        {
            return this[index];
        }

        public IGingerData[] GetItems()
        {
            return ToArray();
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// Throws InvalidCastException for an IGingerData that is not a GingerDataObjectBase,
        /// instead of returning -1.
        /// </summary>
        public int IndexOf(IGingerData item)
        {
            if(item is GingerDataObjectBase)
            {
                return base.IndexOf((GingerDataObjectBase)item);
            }
            throw new InvalidCastException("Элемент не является GingerDataObjectBase");
        }

        /// <summary>
        /// Linear scan using object.Equals, so the key must match the stored value's type: a boxed
        /// int 5 does not equal the string "5". With duplicate keys, the first match wins.
        /// </summary>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            index = -1;
            if (String.IsNullOrWhiteSpace(KeyFieldName))
                return false;
             
            for (int i = 0; i < Count; i++)
            {
                if (object.Equals(this[i].GetValue(KeyFieldName), key))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a CLR property of the row object by reflection, not a DataField value. It yields
        /// null when the row is null or has no property with that name.
        /// </summary>
        public object GetValue(int index, string dataProperty)
        {
            return GetItem(index)?.GetType().GetProperty(dataProperty)?.GetValue(GetItem(index));
        }
    }

    /// <summary>
    /// Child list whose request carries a parameter taken from a row of a parent table controller.
    /// SetParent feeds that row's values in and reloads.
    /// </summary>
    [ConfigDisplayName("Запрос HTTP подчиненный")]
    public class HttpDataListControllerTableChild : HttpDataListController, IGingerChildDataObjectsCollection
    {
        /// <summary>
        /// Writes ChildFieldName into the shared context. For example, with ParentFieldName
        /// "ParentId" = 12 and ChildFieldName "pid", it adds pid = 12; if ParentId is null, it adds
        /// ChildFieldDefaultValue ("0" by default). With neither name present, pid gets the
        /// default. With only pid present, the context is unchanged.
        /// </summary>
        protected override GingerContext GetSelectContext()
        {
            GingerContext ctx = base.GetSelectContext();

            if (ctx.Contains(ChildFieldName) && ctx.Contains(ParentFieldName))
                ctx.Add(ChildFieldName, ctx[ParentFieldName] ?? ChildFieldDefaultValue);
            else
            if(ctx.Contains(ParentFieldName))
                ctx.Add(ChildFieldName, ctx[ParentFieldName] ?? ChildFieldDefaultValue);
            else 
            if (!ctx.Contains(ChildFieldName))
                ctx.Add(ChildFieldName, ChildFieldDefaultValue);
            
            return ctx;
        }
        /// <summary>
        /// The request is sent only when the child parameter is present in the context.
        /// </summary>
        protected override bool SelectContextIsValid(GingerContext checkedContext)
        {
            if (checkedContext.Contains(ChildFieldName))
                return true;
            return false;
        }

        /// <summary>
        /// SetAppManager resolves this ID through GetDataController, and the result must be an
        /// IDataTableController.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int ParentTableControllerID { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - родитель")]
        [PropertyDescription("Значение передается в параметр запроса")]
        public string ParentFieldName { get; set; }

        [Configurable]
        [PropertyDisplayName("Имя для выборки")]
        [PropertyDescription("Имя передается в параметр запроса")]
        public string ChildFieldName { get; set; }

        [Configurable]
        [PropertyDisplayName("Выборка по умолчанию")]
        [PropertyDescription("Значение для 'Имя по умолчанию'")]
        [PropertyDefaultValue ("0")]
        public string ChildFieldDefaultValue { get; set; }

        public IDataTableController ParentController
        {
            get;
            private set;
        }

        public bool AllowSelectAll
        {
            get { return false; }
        }

        /// <summary>
        /// When set, GetParentCollection sorts the parent view by this property, provided the view
        /// implements ISortable.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле в родителе")]
        [PropertyDescription("Необязательный параметр. Если задан - отображается только это поле, иначе все - доступные")]
        public string ParentDisplayDataProperty { get; set; }

        /// <summary>
        /// Returns the parent's view. The sort is applied only for a non-blank
        /// ParentDisplayDataProperty and an ISortable view; otherwise the view is returned
        /// unchanged.
        /// </summary>
        public IGingerDataObjectsCollection GetParentCollection()
        {
            IGingerDataObjectsCollection parentCollection = ParentController.CreateView();
            if (parentCollection != null)
            {
                if (!String.IsNullOrWhiteSpace(ParentDisplayDataProperty))
                    if(parentCollection is ISortable)
                        ((ISortable)parentCollection).ApplySort(ParentDisplayDataProperty);
            }
            return parentCollection;
        }

        public void SelectAll()
        {
        }

        /// <summary>
        /// Runs the base binding first, then checks that the parent controller exists, that it has
        /// ParentFieldName and that ChildFieldName is set. Each failure reports a configuration
        /// error and returns false.
        /// </summary>
        public override bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            bool result = base.SetAppManager(value, config);

            if (result == false)
                return false;

            ParentController = AppManager.GetDataController(ParentTableControllerID, null) as IDataTableController;
            if (ParentController == null)
            {
                AppManager.SendConfigurationError("Не удалось получть родительский контроллер");
                return false;
            }
            
            if (!ParentController.DataFields.Contains(ParentFieldName))
            {
                AppManager.SendConfigurationError("В контроллере родителя отсустствует поле " + ParentFieldName);
                return false;
            }

            if (String.IsNullOrWhiteSpace(ChildFieldName))
            {
                AppManager.SendConfigurationError("Не указан параметр для выборки данных");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges the given values into the shared SelectContext (the second argument of Join is
        /// true) and reloads. The result of LoadData is not returned to the caller.
        /// </summary>
        public void SetParent(IGingerValuesContext context)
        {
            SelectContext.Join(context, true);
            LoadData();
        }
    }

}
