/*
 * Declares the contracts for the data layer. Connectors run ConfigCommand objects against ADO.NET
 * connections. Controllers own loaded data and expose add, update and delete. Presentations and
 * object collections show rows or objects, and documents, entities, filters, exporters and readers
 * sit around them. Most contracts extend IGingerComponent, which binds an implementer to a
 * GingerAppManager and a ConfigItem through SetAppManager and brings in IDisposable and Release.
 * Presentations expose their controller (ListController, TableController), controllers carry a
 * ConfigCommandSet and a SelectContext, and connector calls take a ConfigCommand with a
 * GingerContext. Only interfaces are declared, so no state is held and no code runs here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;
using System.Data.Common;

namespace GingerCore
{
    /// <summary>
    /// Because it combines IFormatProvider and ICustomFormatter, an implementer can be passed to
    /// String.Format, which gets the ICustomFormatter from GetFormat and then calls Format.
    /// GetDisplayValue is a separate entry point that takes the raw value with no format string.
    /// </summary>
    public interface IGingerFormatter : IFormatProvider, ICustomFormatter
    {
        string GetDisplayValue(Object value);
        bool AllowCreate { get; }
        bool AllowDismiss { get; }
    }

    /// <summary>
    /// CheckDatabase accepts the same DataSet type that CreateInformationSchema returns, so that
    /// result can be passed straight back in. CheckDatabase returns both a bool and a script
    /// through its out parameter.
    /// </summary>
    public interface IDataSchemaInvoker
    {
        String DataBase { get; }
        DataSet CreateInformationSchema();
        bool CheckDatabase(DataSet ds, out String modifyScript);
    }

    /// <summary>
    /// Pairs a ConfigCommand with a CheckFailed flag. IDataConnector.CreateCommandHandler builds
    /// objects of this type from a ConfigCommand.
    /// </summary>
    public interface IDataCommandHandler : IGingerComponent
    {
        ConfigCommand Config { get; }
        bool CheckFailed { get; }
    }

    public interface IDBDataCommandHandler : IDataCommandHandler
    {
        IDBDataConnector Connector { get; }
        IEnumerable<IDBParameterHandler> Parameters { get; }
        /// <summary>
        /// The values context is optional and defaults to null, so callers can pass only the
        /// command.
        /// </summary>
        void ResetParameters(IDbCommand cmd, IGingerValuesContext parameterValues = null);
    }

    /// <summary>
    /// Adds ADO.NET factory methods to IDataConnector. AddParameter attaches one name and value to
    /// a command, while IDataConnector.AddParameterWithValue takes a whole dictionary.
    /// </summary>
    public interface IDBDataConnector : IDataConnector
    {
        IDbConnection CreateConnection();
        IDbCommand CreateCommand();
        void AddParameter(IDbCommand cmd, String parameterName, Object parameterValue);
    }

    public interface IDBParameterHandler : IParameterHandler
    {
        /// <summary>
        /// Uses System.Data.ParameterDirection (Input, Output, InputOutput, ReturnValue), the same
        /// enum that ADO.NET parameters expose.
        /// </summary>
        ParameterDirection Direction { get; }
    }

    /// <summary>
    /// CreateView hands the controller's data out as an IGingerDataObjectsCollection, the type that
    /// list controllers also take in AddListenCollection.
    /// </summary>
    public interface IDataArrayController : IDataController
    {
        IGingerDataObjectsCollection CreateView();
        Int32 Count { get; }
    }

    public interface IDataArrayPresentation : IDataPresentation
    {
        ValueControllerSet GetValuesControllerForSelect(IGingerValuesContext defaultValuesContext);
    }

    /// <summary>
    /// This is the widest contract in the data layer: connection setup and testing, command
    /// execution, table fill and post, schema inspection and capability flags. The ExecuteCommand
    /// overloads differ in where the command runs: with a context only, on a given IDbConnection,
    /// inside a given IDbTransaction, with an array of contexts, or with a DataTable source.
    /// </summary>
    public interface IDataConnector : IGingerComponent
    {
        void InitConnectionString();
        bool TestConnection();
        /// <summary>
        /// The overload without an out parameter gives only the bool. This one also returns the
        /// message text.
        /// </summary>
        bool TestConnection(out string errorMessage);
        IDbConnection GetConnection();
        bool ValidateConfigCommand(ConfigCommand cmdInfo);
        DataTable AddData(ConfigCommandSet cmdSet, GingerContext context);
        /// <summary>
        /// wasChecked defaults to false, so callers that omit it get the unchecked path's flag
        /// value.
        /// </summary>
        bool ExecuteCommand(ConfigCommand command, GingerContext context, bool wasChecked = false);
        bool ExecuteCommand(ConfigCommand command, IDbConnection connection, GingerContext context);
        bool ExecuteCommand(ConfigCommand command, IDbTransaction transaction, GingerContext context);
        bool ExecuteCommand(ConfigCommand command, GingerContext[] contextArray);
        bool ExecuteCommand(ConfigCommand command, DataTable sourceParamTable, bool sendAppProgress = false);
        /// <summary>
        /// Besides the bool, this overload returns text through outputMacros, so callers must
        /// declare a string to receive it.
        /// </summary>
        bool ExecuteCommand(ConfigCommand command, object keyValue, object changeValue, out string outputMacros);
        /// <summary>
        /// identityInsert and clearBefore both default to false. A call with only a table and a
        /// target name passes false for both.
        /// </summary>
        bool ExecuteBulkPost(DataTable sourceTable, string targetTableName, bool identityInsert = false, bool clearBefore = false);
        object ExecuteScalar(ConfigCommand command, GingerContext context);
        /// <summary>
        /// Unlike the overload above, which returns the value as object, this form runs on a
        /// caller-supplied connection and reports success as a bool, with the value in result.
        /// </summary>
        bool ExecuteScalar(ConfigCommand command, GingerContext context, IDbConnection connection, out object result);
        bool RefreshRow(DataRow row, ConfigCommand commnad);
        bool LoadTable(ConfigCommand selectCommand, DataTable table, GingerContext context);
        bool FillTable(ConfigCommand selectCommand, DataTable table, GingerContext context);
        /// <summary>
        /// This overload and the next both take a string and a DataTable, in opposite order.
        /// Overload resolution picks by argument order, so FillTable("X", t) treats "X" as a table
        /// name, while FillTable(t, "X") treats it as SQL text.
        /// </summary>
        bool FillTable(string tableName, DataTable table);
        bool FillTable(DataTable table, string sql);
        bool PostTable(ConfigCommandSet cmdSet, DataTable table, GingerContext selectContext);
        /// <summary>
        /// refill defaults to true, so leaving it out passes true.
        /// </summary>
        bool PostTable(string tableName, DataTable table, bool refill = true);
        DataTable SelectTable(ConfigCommand selectCommand, GingerContext selectContext);
        DataTable SelectTableEmpty(ConfigCommand selectCommand);
        /// <summary>
        /// Two forms of the same query: four separate out bools here, or one DataPermissionSet in
        /// the next overload.
        /// </summary>
        bool GetTableAccess(string tableName, out bool allowSelect, out bool allowInsert, out bool allowUpdate, out bool allowDelete);
        bool GetTableAccess(string tableName, out DataPermissionSet permissions);
        /// <summary>
        /// Fill and Post are overloaded on the controller type, and the compile-time type picks the
        /// overload. A class implementing both IDataSingleController and IDataTableController makes
        /// the call ambiguous unless the argument is cast to one of them.
        /// </summary>
        bool Fill(IDataSingleController controller);
        bool Post(IDataSingleController controller);
        bool Fill(IDataTableController controller);
        bool Post(IDataTableController controller);
        /// <summary>
        /// Column info can come from a NativeInfoTable returned here or from a ConfigCommand.
        /// Parameter info comes only from a command.
        /// </summary>
        NativeInfoTable[] GetNativeInfoTables();
        NativeInfoColumn[] GetNativeInfoColumns(NativeInfoTable infoTable);
        NativeInfoColumn[] GetNativeInfoColumns(ConfigCommand command);
        NativeInfoParameter[] GetNativeInfoParameters(ConfigCommand command);
        /// <summary>
        /// Takes two commands named before and after, plus one context for their parameters.
        /// identityInsert defaults to false and countSize to 0. QuickLoadSupported is declared on
        /// the same interface.
        /// </summary>
        bool QuickLoad(DataTable table, String targetTableName, ConfigCommand commandBefore, ConfigCommand commandAfter, GingerContext commandsParametersContext, bool identityInsert = false, int countSize = 0);
        string GetProcedureDefinition(string procedureName);
        ValueControllerSet CreateInputParamValuesController(ConfigCommand cmdInfo);
        /// <summary>
        /// Per ADO.NET, an open IDataReader keeps its connection busy until it is closed or
        /// disposed. Callers should dispose it, especially with the overload that shares a
        /// caller-supplied connection.
        /// </summary>
        IDataReader CreateReader(ConfigCommand command, GingerContext selectContext);
        IDataReader CreateReader(ConfigCommand command, GingerContext selectContext, IDbConnection connection);
        String DataSourceName { get; }
        /// <summary>
        /// These capability flags sit beside the methods they describe: QuickLoad, transaction
        /// overloads and output parameters.
        /// </summary>
        bool IsDatabaseConnector { get; }
        bool QuickLoadSupported { get; }
        bool TransactionSupported { get; }
        bool OutputParametersSupported { get; }
        bool IsInformationSchemaSupported();
        string GetSQLName(NativeInfoTable infoTable);
        string GetSQLName(NativeInfoColumn infoColumn);
        void ExecuteSQLText(string sql, IDbConnection connection);
        GingerCore.Data.DataCommandHandlersManager CommandHandlers { get; }
        IDataCommandHandler CreateCommandHandler(ConfigCommand config);
        /// <summary>
        /// Because a Dictionary has unique keys, each parameter name can appear only once per call.
        /// </summary>
        void AddParameterWithValue(IDbCommand cmd, Dictionary<string, object> paramDict);
    }

    public interface IDataConnectorDataSets : IGingerComponent
    {
        DataSet SelectDataSet();
    }

    /// <summary>
    /// Joins a component with IDataOwner's LoadData and SaveData. It also exposes what a load
    /// needs: the key field, load model, select context, command set, permission flags and field
    /// set.
    /// </summary>
    public interface IDataController : IGingerComponent, IDataOwner
    {
        String KeyFieldName { get; }
        DataLoadModel LoadModel { get; }
        GingerContext SelectContext { get; }
        ConfigCommandSet CommandsSet { get; }
        Boolean AllowAdd { get; }
        Boolean AllowUpdate { get; }
        Boolean AllowDelete { get; }
        DataFieldSet DataFields { get; }

        /// <summary>
        /// Raised before data reload
        /// </summary>
        event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Read-only on the interface. It changes only through SetListenMapped.
        /// </summary>
        bool ListenMapped { get; }
        void SetListenMapped(bool value);
    }

    /// <summary>
    /// Each callback receives the controller, so one listener can serve several controllers.
    /// ResetData takes no key, while the other three name a single record by keyValue.
    /// </summary>
    public interface IDataControllerListener
    {
        void ResetData(IDataController controller);
        void LocateData(object keyValue, IDataController controller);
        void RemoveData(object keyValue, IDataController controller);
        void RefreshData(object keyValue, IDataController controller);
    }

    /// <summary>
    /// A field is itself an IComparer for both DataRow and IGingerData, so it can be passed
    /// directly to List&lt;DataRow&gt;.Sort or Array.Sort. Those methods expect a negative, zero or
    /// positive result from Compare.
    /// </summary>
    public interface IDataField : IComparer<DataRow>, IComparer<IGingerData>
    {
        String FieldName { get; }
        String Caption { get; }
        Boolean Visible { get; }
        Boolean Editable { get; }
        DataFieldSet FieldSet { get; }
    }

    /// <summary>
    /// A value goes in through SetInitialValue, whose context defaults to null, and comes out
    /// through GetOutputValue. Apply and Cancel are plain EventHandler events that carry no value,
    /// so a handler reads the result with GetOutputValue.
    /// </summary>
    public interface IDataFieldEditorComponent : IGingerComponent
    {
        DataField Field { get; set; }

        void SetInitialValue(Object value, IGingerValuesContext context = null);

        Object GetOutputValue();

        event EventHandler Apply;
        event EventHandler Cancel;
    }

    public interface IDataFieldEntity : IDataField, IComparer<DataRow>, IComparer<IGingerData>
    {
        /// <summary>
        /// The only member this adds to IDataField.
        /// </summary>
        int EntityID { get; }
    }

    /// <summary>
    /// Resolves a row image as an integer resource ID per value. The next interface resolves it as
    /// a ConfigImageResource item instead.
    /// </summary>
    public interface IDataFieldRowImage
    {
        int GetConfigImageResourceID(object value);
        string FieldName { get; }
    }

    public interface IDataFieldRowImageConfigurated
    {
        ConfigImageResource GetImageResourceConfigItem(object value);
    }

    public interface IDataFieldSuggestable
    {
        string[] GetSuggestValues();
    }

    public interface IDataListColorFormatter
    {
        Boolean IsFieldColorFormating(DataField df);
        /// <summary>
        /// Takes the default colors and returns the chosen colors through formatColors, alongside a
        /// bool.
        /// </summary>
        Boolean CheckColors(DataField field, int rowIndex, ColorsValue defaultColors, out ColorsValue formatColors);
    }

    /// <summary>
    /// List counterpart of IDataTableController. Add returns the created IGingerData, while Update
    /// and Delete return only a bool. Listen collections are tracked with a count and add/remove
    /// events.
    /// </summary>
    public interface IDataListController : IDataArrayController
    {
        ConfigDataListController Configuration { get; }

        DataFieldSet GetDataFieldsForAdd();
        DataFieldSet GetDataFieldsForEdit();
        DataFieldSet GetDataFieldsForImport();

        IGingerData Add(GingerContext context);
        bool Update(GingerContext context);
        bool Delete(GingerContext context);

        void Import(DataTable sourceTable);

        void Clear();
        bool IsReadOnly();
        void SetReadOnly();

        void AddListenCollection(IGingerDataObjectsCollection collection);
        void RemoveListenCollection(IGingerDataObjectsCollection collection);
        int GetListenCollectionCount();
        event EventHandler ListenCollectionAdd;
        event EventHandler ListenCollectionRemoved;

        IGingerData GetItem(int index);
        IGingerData[] GetItems();
        int IndexOf(IGingerData item);
        object GetValue(int index, string dataProperty);
        bool SetValue(object value, int rowIndex, string dataProperty);
        /// <summary>
        /// Try pattern: the bool says whether the key was found, and index carries the position.
        /// </summary>
        bool TryToFindIndexOfKey(Object key, out int index);
    }

    /// <summary>
    /// The new() constraint requires T to have a public parameterless constructor, so an
    /// implementation can create items with new T(). T must also be an IGingerDataObject.
    /// </summary>
    public interface IDataListController<T> : IDataListController where T : IGingerDataObject, new()
    {
        object GetProperty(int index, string propertyName);
        string GetDisplayProperty(int index, string propertyName);

        void ExecuteManualAdd();
        void ExecuteManualEdit(string keyValue);
        /// <summary>
        /// Edit takes a single string key, while delete takes an array, so one call can name
        /// several records.
        /// </summary>
        void ExecuteManualDelete(String[] keyValue);
    }

    public interface IDataListErrorProducer
    {
        /// <summary>
        /// Errors are checked per row by index. Text is then fetched per row and field name.
        /// </summary>
        Boolean HasError(Int32 rowIndex);
        String GetErrorText(Int32 rowIndex, String fieldName);
    }

    public interface IDataListPresentation : IDataArrayPresentation
    {
        IDataListController ListController { get; }
    }

    public interface IDataOwner
    {
        /// <summary>
        /// LoadData and SaveData report success as a bool. DataLoaded exposes whether data is
        /// present.
        /// </summary>
        bool LoadData();
        bool SaveData();
        bool DataLoaded { get; }
    }

    /// <summary>
    /// A presentation is both a component and an object collection, so rows are read through the
    /// collection members it inherits.
    /// </summary>
    public interface IDataPresentation : IGingerComponent, IGingerDataObjectsCollection
    {
        Boolean ContextRequied { get; }
        void SetSelectContext(IGingerValuesContext context);
        int GetSelectCommandID();
        ConfigItem GetControllerConfig();
    }

    public interface IDataSetConverter
    {
        bool LoadDataSet(string fileName);
        bool RunImportTable(string script);
        int TitleID { get; set; }
    }

    /// <summary>
    /// Three methods address the database by integer connector ID, while CheckStructure takes an
    /// IDataConnector instance and a repairAuto flag.
    /// </summary>
    public interface IDatabaseTester : IGingerComponent
    {
        bool CheckExistance(int connectorID);
        bool CreateDatabase(int connectorID, string createDatabaseScript);
        bool CheckStructure(IDataConnector connector, bool repairAuto);

        bool ExecuteScript(int connectorID, string script);
    }

    /// <summary>
    /// Controller for one record, identified by PrimaryKeyValue and edited through
    /// ValuesController. New takes an input context, while Delete takes no arguments.
    /// </summary>
    public interface IDataSingleController : IDataController
    {
        object PrimaryKeyValue { get; }
        ValueControllerSet ValuesController { get; }
        bool NotSaved { get; }
        bool New(GingerContext inputContext);
        bool Delete();
    }

    /// <summary>
    /// DataTable-backed controller. Add, Update and Delete take a GingerContext and return bool.
    /// AddRow and ExecuteDialogAdd return the new DataRow.
    /// </summary>
    public interface IDataTableController : IDataArrayController, ISourceTableImportable
    {
        ConfigDataTableController Configuration { get; }
        DataTable Table { get; }

        DataExchangeMode ExchangeMode { get; }
        Boolean AutoSave { get; }

        int ChangesCount();

        bool Add(GingerContext context);
        bool Update(GingerContext context);
        bool Delete(GingerContext context);
        DataRow AddRow(IGingerValuesContext context);
        bool RefreshRow(DataRow row);

        DataRow ExecuteDialogAdd();
        DataRow ExecuteDialogAdd(GingerContext context);
        void ExecuteDialogEdit(DataRow row);
        void ExecuteDialogDelete(DataRow[] rows);

        /// <summary>
        /// Raised before execution of AddData
        /// </summary>
        event EventHandler<DataControllerEventArgs> AddData;

        /// <summary>
        /// Raised before execution of UpdateData
        /// </summary>
        event EventHandler<DataControllerEventArgs> UpdateData;

        /// <summary>
        /// Raised before execution of DeleteData
        /// </summary>
        event EventHandler<DataControllerEventArgs> DeleteData;

        /// <summary>
        /// Row values are read and written through a DataRow and DataField pair rather than column
        /// names.
        /// </summary>
        bool SetValue(DataRow row, DataField df, object val);
        object GetValue(DataRow row, DataField df);

        DataFieldSet GetDataFieldsForAdd();
        DataFieldSet GetDataFieldsForEdit();

        GingerCore.Data.DataViewTotalCalculator ProduceTotalCalculator();

        Boolean IsReadOnly();

        void SetReadOnly();

        /// <summary>
        /// Takes IGingerDataRowsCollection, whereas IDataListController takes the broader
        /// IGingerDataObjectsCollection it derives from.
        /// </summary>
        void AddListenCollection(IGingerDataRowsCollection collection);
        void RemoveListenCollection(IGingerDataRowsCollection collection);
        int GetListenCollectionCount();
        event EventHandler ListenCollectionAdd;
        event EventHandler ListenCollectionRemoved;
        /// <summary>
        /// Returns a bool for the given key. PrimaryKeyAuto is declared next to it.
        /// </summary>
        bool InsureKey(object keyValue);
        bool PrimaryKeyAuto { get; }
    }

    public interface IDataTableControllerPartial : IDataTableController
    {
        /// <summary>
        /// Refreshes using a values context, in addition to the full load inherited from
        /// IDataOwner.
        /// </summary>
        bool RefreshPart(IGingerValuesContext context);
    }

    public interface IDataTablePresentation : IDataArrayPresentation, IDataPresentation
    {
        IDataTableController TableController { get; }
        /// <summary>
        /// Edit state and rejection work per row by index, not by DataRow.
        /// </summary>
        bool IsEdited(int rowIndex);
        void RejectChanges(int rowIndex);
    }

    /// <summary>
    /// SourceFilter, CanRead and Read describe one readable source. SourceString and CodePage are
    /// settable, so they can be assigned before Read is called.
    /// </summary>
    public interface IDataSetReader
    {
        DataSetReaderSourceType SourceType { get; }
        String SourceFilter { get; }
        String SourceString { get; set; }
        int CodePage { get; set; }
        Boolean CanRead(String fileName);
        DataSet Read();
    }

    public interface IDocumentChildPresentation
    {
        void SetDocument(IGingerDocument doc);
    }

    public interface IDocumentsManager
    {
        IGingerDocument GetDocument(object documentID);
    }

    /// <summary>
    /// Resolves entities by key: display name, property values and compound items.
    /// FindEntityObjectIDWithDisplayValue goes the other way, from display text back to an ID.
    /// </summary>
    public interface IEntityManager : IGingerComponent
    {
        IGingerFormatter Formatter { get; }
        string GetEntityDisplayName(object keyValue);
        ConfigEntityInfo Config { get; }
        CompaundItem ProduceCompaundItem(GingerContext context);
        object GetItemPropertyValue(object keyValue, string propertyName);
        CompaundItem[] GetItems();
        bool IsSimpleList { get; }
        /// <summary>
        /// ignoreCase defaults to true, so callers must pass false to get a case-sensitive match.
        /// </summary>
        object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true);
    }

    /// <summary>
    /// Item-level maintenance on top of IEntityManager. Each method takes an IGingerItem, and Exist
    /// reports presence as a bool.
    /// </summary>
    public interface IEntityManagerGingerItem : IEntityManager, IGingerComponent
    {
        void Append(IGingerItem item);
        void Update(IGingerItem item);
        void Delete(IGingerItem item);
        void Reset(IGingerItem item);
        bool Exist(IGingerItem item);
    }

    public interface IExporter
    {
        string DisplayName { get; }
        ExportType TypeExport { get; }
        string ExportFilter { get; }
        string ExportString { get; }
        string SourceExtensionString { get; }

        /// <summary>
        /// itemsArray is jagged, so inner arrays need not share a length.
        /// </summary>
        void WriteArray(object[][] itemsArray, string workSheetName, string fileName);
        /// <summary>
        /// This overload names a worksheet by index. The next one omits the index. Both write to
        /// newFileName and read from existFileName.
        /// </summary>
        void UpdateFile(CellValuesCollection cellValues, int workSheetIndex, string existFileName, string newFileName);
        void UpdateFile(CellValuesCollection cellValues, string existFileName, string newFileName);
        void Export(CellValuesCollection cellValues, byte[] sourceBytes, string outputFileName);
    }

    /// <summary>
    /// Filtered is settable here, and FilteredChange is its event. The engine itself is reached
    /// through Filter.
    /// </summary>
    public interface IFilterable
    {
        bool AllowFilter { get; }
        bool Filtered { get; set; }
        IGingerFilterEngine Filter { get; }
        event EventHandler FilteredChange;
    }

    public interface IGingerChildDataObjectsCollection
    {
        IGingerDataObjectsCollection GetParentCollection();
        bool AllowSelectAll { get; }
        void SelectAll();
        String ParentDisplayDataProperty { get; }
    }

    /// <summary>
    /// Every component carries a ConfigID and an AppManager, and SetAppManager binds both with a
    /// ConfigItem, returning bool. Through IGingerElement and IDisposable it also has Release and
    /// Dispose.
    /// </summary>
    public interface IGingerComponent : IDisposable, IGingerElement
    {
        int ConfigID { get; }
        bool SetAppManager(GingerAppManager value, ConfigItem config);
        string GetDisplayName();
        string GetDescription();
        GingerAppManager AppManager { get; }
    }

    /// <summary>
    /// Minimal read contract: one value per DataField. IGingerItem adds lookup by property name.
    /// </summary>
    public interface IGingerData
    {
        Object GetValue(DataField df);
    }

    /// <summary>
    /// Selection is set and tested by index. GetSelectionIndex maps an object back to its position.
    /// </summary>
    public interface IGingerDataArraySelector
    {
        void AddSelection(int index);
        void RemoveSelection(int index);
        bool IsSelected(int index);
        event EventHandler SelectionArrayChanged;
        object[] GetSelectionArray();
        int GetSelectionCount();
        int GetSelectionIndex(object item);
        IGingerDataObjectsCollection OwnerDataList { get; }
    }

    /// <summary>
    /// IEnumerable&lt;IGingerData&gt; already extends the non-generic IEnumerable. Implementers
    /// provide both GetEnumerator methods, usually with the non-generic one written explicitly.
    /// </summary>
    public interface IGingerDataList : IEnumerable<IGingerData>, System.Collections.IEnumerable
    {
        Type GetItemsType();
        DataFieldSet DataFields { get; }
    }

    /// <summary>
    /// Adds writes and a get/set values context to the read-only IGingerData.
    /// </summary>
    public interface IGingerDataObject : IGingerData
    {
        DataFieldSet DataFields { get; }
        void SetValue(DataField df, object value);
        IGingerValuesContext GetContext();
        void SetContext(IGingerValuesContext context);
    }

    /// <summary>
    /// GetValue takes the property name first and the row second, while SetValue takes the row
    /// before the name. Swapping them compiles only where the types still match, so mind the order.
    /// IGingerObjectList adds a third GetValue form keyed by DataField.
    /// </summary>
    public interface IGingerDataObjectsCollection : IGingerObjectList
    {
        bool AllowAdd { get; }
        bool AllowUpdate { get; }
        bool AllowRemove { get; }

        object GetValue(string dataPropertyName, int rowIndex);
        bool SetValue(object value, int rowIndex, string dataProperty);

        DataFieldSet DataFields { get; }
        ITotalCalculator TotalCalculator { get; }
        ConditionCheckerSet ConditionManager { get; }

        bool GlobalContextExists { get; }
        GingerEntityContext GetGlobalEntityContext(int index);

        bool IsEditable { get; }
        bool IsRefreshable { get; }

        ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context);
        ValueControllerSet GetValuesControllerUpdate(int rowIndex);

        /// <summary>
        /// Append returns an int, while update, remove and refresh return bool. ExecuteRefresh
        /// defaults rowIndex to -1.
        /// </summary>
        int ExecuteAppend(IGingerValuesContext context);
        bool ExecuteUpdate(int rowIndex, IGingerValuesContext context);
        bool ExecuteRemove(int rowIndex);
        bool ExecuteRemove(IGingerValuesContext context);
        bool ExecuteRefresh(int rowIndex = -1);

        /// <summary>
        /// GetKey and IndexOf(object) map between row position and key in opposite directions.
        /// </summary>
        object GetKey(int rowIndex);
        int IndexOf(object key);

        DataField[] GetFormatConditionFields();
        int[] GetAcceptableReferenceBooksID();

        ConfigItem GetOwnerConfiguration();
    }

    public interface IGingerDataRowsArraySelector : IGingerDataArraySelector
    {
        /// <summary>
        /// Selection exposed as one string, with its separator held in Delimeter.
        /// </summary>
        String SelectionString { get; set; }
        String Delimeter { get; set; }
        DataRow[] GetRowsSelection();
    }

    public interface IGingerDataRowsCollection : IGingerDataObjectsCollection
    {
        void ReloadSource(GingerContext parametersContext = null);
        DataRow GetRow(int index);
        /// <summary>
        /// Overloads the inherited IndexOf(object key). A DataRow argument picks this overload,
        /// while a DataRow held in an object-typed variable picks the key overload.
        /// </summary>
        int IndexOf(DataRow row);
        Boolean DelayedSave { get; }
        void ResetList();
    }

    /// <summary>
    /// A document is a single-record controller with an ID, date, title and child controllers.
    /// DocumentID is read-only, so it changes only through SetDocumentID, which returns bool.
    /// </summary>
    public interface IGingerDocument : IDataSingleController
    {
        Int32 DocumentTypeID { get; }

        object DocumentID { get; }

        DateTime DocumentDate { get; set; }
        bool SetDocumentID(object value);

        string GetTitleString();

        ValueControllerSet GetNewTitleValuesController();
        bool EqualDocumentID(Object value);
        bool CheckBeforeDelete();
        bool HasDocumentID();
        bool IsReadOnly();

        /// <summary>
        /// If document not saved should response
        /// </summary>
        event EventHandler DocumentContentChanged;

        IChildDataController[] GetChildDataControllers();
        ConfigDataPresentation[] GetChildTablePresentations();
        ConfigDocument Configuration { get; }
        void Reload();
        void Refresh();
    }

    public interface IGingerDocumentComponent : IGingerComponent
    {
        IGingerDocument Document { get; }
        void SetDocument(IGingerDocument value);
    }

    /// <summary>
    /// Combines document binding with Execute and adds LockOnRegistered.
    /// </summary>
    public interface IGingerDocumentExecutableComponent : IGingerDocumentComponent, IGingerExecutableComponent
    {
        bool LockOnRegistered { get; }
    }

    public interface IGingerDocumentVisualComponent : IGingerDocumentComponent
    {
        void Refresh();
    }

    /// <summary>
    /// Base of every component and object list. Release is declared separately from
    /// IDisposable.Dispose.
    /// </summary>
    public interface IGingerElement
    {
        void Release();
    }

    /// <summary>
    /// Execute returns nothing, so the outcome and context are read afterwards from ExecuteResult
    /// and ExecuteContext.
    /// </summary>
    public interface IGingerExecutableComponent : IGingerComponent
    {
        void Execute();
        GingerContext ExecuteContext { get; }
        bool ExecuteResult { get; }
    }

    public interface IGingerExecutableDataRowComponent : IGingerExecutableComponent
    {
        /// <summary>
        /// Both properties are settable and supply the row and its controller.
        /// </summary>
        IDataTableController TableController { get; set; }
        DataRow Row { get; set; }
    }

    public interface IGingerExecutableDataRowsFromCollectionComponent : IGingerExecutableComponent
    {
        IGingerDataRowsCollection Collection { get; set; }
        DataRow[] Rows { get; set; }
    }

    /// <summary>
    /// GetSerializeString and SetSerializeString form a text round trip of the filter. Clear's
    /// noChangeEvent defaults to false. Errors surface through ErrorOccured with StringEventArgs
    /// rather than return values.
    /// </summary>
    public interface IGingerFilterEngine
    {
        event EventHandler FilterChanged;
        event EventHandler<StringEventArgs> ErrorOccured;

        String GetSerializeString();
        void SetSerializeString(String ser);
        void Clear(bool noChangeEvent = false);
        /// <summary>
        /// One QuickFilter overload targets a single DataField. The other takes conditions with no
        /// field.
        /// </summary>
        void QuickFilter(DataField df, string[] conditions);
        void QuickFilter(String[] conditions);
        void AddEqualityToken(DataField df, Object value);
        void RemoveEqualityToken(DataField df);
        DataField[] GetAvailableFields();
        DataField[] GetFilteredFields();
        Boolean FilterExists { get; }
        Boolean FilterIsQuick { get; }
        String FilterQuickString { get; }
        String CurrentFilterDescription { get; }
        /// <summary>
        /// Profiles are looked up by app manager and integer config ID, then applied with
        /// SetProfile.
        /// </summary>
        IEnumerable<IGingerFilterProfile> GetProfiles(GingerAppManager appManager, int configID);
        void SetProfile(IGingerFilterProfile profile);
        IFilterable FilterableData { get; }
    }

    public interface IGingerFilterProfile
    {
        string DisplayName { get; }
        bool Editable { get; }
    }

    public interface IGingerInEditComponent : IGingerComponent
    {
        /// <summary>
        /// Takes the new value and a context and returns a Boolean. Available and
        /// AllowInReadOnlyMode accompany it.
        /// </summary>
        Boolean Execute(Object newValue, IGingerValuesContext context);
        Boolean Available { get; }
        Boolean AllowInReadOnlyMode { get; }
    }

    public interface IGingerIdentedElement
    {
        Int32 ID { get; set; }
    }

    public interface IGingerItem : IGingerData
    {
        /// <summary>
        /// ItemID is Int64, wider than the Int32 IDs used elsewhere.
        /// </summary>
        Int64 ItemID { get; }
        String ItemName { get; }
        Object GetValue(String propertyName);
    }

    public interface IGingerItemChild : IGingerItem, IGingerData
    {
        /// <summary>
        /// Parent is typed object, so callers cast it to use it.
        /// </summary>
        Object Parent { get; }
    }

    public interface IGingerItemParent : IGingerItem, IGingerData
    {
        IEnumerable<IGingerItemChild> Childs { get; }
    }

    public interface IGingerItemValueInEditComponent : IGingerInEditComponent
    {
        IEntityManagerGingerItem Entity { get; set; }
    }

    public interface IGingerItemsCollection
    {
        List<IGingerItem> GetList();
    }

    /// <summary>
    /// Base list contract. Besides Count and values, it exposes the object and the values context
    /// per row index.
    /// </summary>
    public interface IGingerObjectList : IGingerElement
    {
        DataFieldSet GetDataFieldSet(GingerAppManager appManager);

        /// <summary>
        /// Количество элементов в списке
        /// </summary>
        int Count { get; }

        object GetValue(DataField df, int rowIndex);
        object GetObject(int rowIndex);
        IGingerValuesContext GetContext(int rowIndex);

        /// <summary>
        /// Raised if Add, Update or Delete
        /// </summary>
        event EventHandler ObjectsListChanged;

        /// <summary>
        /// C# events can be invoked only inside their declaring class, so this method lets outside
        /// code raise ObjectsListChanged.
        /// </summary>
        void RaiseListChanged();
    }

    public interface IGingerParentKeyFinder
    {
        Object GetParentKey(object childKey);
    }

    /// <summary>
    /// Links a child collection to a parent through a parent/child field-name pair. SetParent
    /// supplies the parent context.
    /// </summary>
    public interface IGingerRelatedDataObjectsCollection : IGingerDataObjectsCollection, IGingerObjectList
    {
        string ParentFieldName { get; set; }
        string ChildFieldName { get; set; }
        void SetParent(IGingerValuesContext context);
    }

    public interface IGingerService : IGingerComponent, ITestable
    {
        void RunStartWorkMethods();
        void RunEndWorkMethods();
    }

    /// <summary>
    /// Text form via GetSerializeString and SetSerializeString, which returns bool. Edit form via
    /// CreateEditController, whose ValueControllerSet is applied back with SetValues.
    /// </summary>
    public interface IGingerSerialObject
    {
        bool Changed { get; }
        bool Validate();
        string GetSerializeString();
        bool SetSerializeString(string value);
        string ToDisplayString();

        object GetPropertyValue(string propertyName);
        bool SetPropertyValue(string propertyName, object propertyValue);

        GingerContext GetContext();
        ValueControllerSet CreateEditController(GingerAppManager appManager);

        void SetValues(ValueControllerSet vcs);
    }

    public interface IGingerStringEditor
    {
        String Caption { get; set; }
        String Description { get; set; }
        void SetValue(String val);
        String GetValue();
        GingerContext Context { get; }
    }


    /// <summary>
    /// Partner IDs are untyped object. CreatePartner returns its new ID through an out parameter
    /// next to the bool.
    /// </summary>
    public interface IAdressBook
    {
        String GetDisplayName();
        object SelectPartnerID();
        bool AllowNewPartner();
        bool CreatePartner(out object partnerID);
        String GetPartnerOrderMail(object key);
        object GetPartnerIDByEMail(string adress);
        object GetPartnerNameByID(object key);
        bool RemoveEmailFromPartner(object partnerID, string adress);
        bool AddEmailForPartner(object partnerID, string adress);
    }

    public interface IColorFormatEditable
    {
        GingerCore.Data.DataFieldsColorFormatBuilder ColorFormatBuilder { get; set; }
    }

    public interface ICommandEditor : IVisualGingerElement
    {
        GingerAppManager ApplicationManager { get; set; }

        string CommandText { get; set; }
        event EventHandler Apply;
        event EventHandler Reject;
    }

    /// <summary>
    /// The class constraint makes P a reference type, so Parent can hold null.
    /// </summary>
    public interface IChildItem<P>
        where P : class
    {
        P Parent { get; set; }
    }

    public interface IControllable
    {
        IDataController Controller { get; set; }
    }

    public interface IConfigurableObject
    {
        string SerializeString { get; set; }
    }

    public interface IConfigItemCollection
    {
        Type StoredType { get; }
    }

    public interface IChildData
    {
        IDataSingleController ParentController { get; set; }

        bool Visible { get; }
    }

    /// <summary>
    /// Child controllers point to their parent through ParentController from IChildData.
    /// ReloadOnParentContentChanged is exposed alongside it.
    /// </summary>
    public interface IChildDataController : IChildData, IGingerComponent, IDataController
    {
        bool ReloadOnParentContentChanged { get; }
        ConfigItem GetConfiguration();
    }

    public interface IChildDataListController : IDataListController, IChildDataController
    {
    }

    public interface IChildTableController : IDataTableController, IChildDataController, ISourceTableImportable
    {
        /// <summary>
        /// Both methods return strings naming the parent link for inserts and for the field.
        /// </summary>
        string GetParentParameterForInsert();
        string GetParentField();
    }

    /// <summary>
    /// Receives an app manager and a selected config source, then raw bytes through Load, which
    /// returns bool.
    /// </summary>
    public interface IConfigurationLoader
    {
        void SetAppManager(GingerAppManager appManager, ConfigSourceItem selectedConfig);
        bool Load(byte[] bytes);
        void SetLocalizationStrings(string[] values);
        void SetDevelopmentAdress(string adress);
    }

    /// <summary>
    /// DocumentTypeID, Mail, Account and ImportControllerID are all settable. CheckMailInfos takes
    /// an array of MailMessageInfo.
    /// </summary>
    public interface IDocumentMailDetector
    {
        string GetDisplayName();
        int DocumentTypeID { get; set; }
        void CheckMailInfos(GingerCore.Mail.MailMessageInfo[] infos);

        GingerCore.Mail.MailService Mail { get; set; }
        GingerCore.Mail.MailAccount Account { get; set; }
        int ImportControllerID { get; set; }
    }
}
