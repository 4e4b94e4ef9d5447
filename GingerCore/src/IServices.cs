/*
 * Small service contracts used across the application. They cover journals, localization, key
 * location, naming, periods, price markups, registration, SQL generation, key sets, sorting, table
 * import, status, string splitting, config testing, totals, updates, validation and value
 * conversion. Most are independent single-purpose interfaces. Several take GingerAppManager or a
 * ValueController, tying them to the application manager and to value editing.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GingerCore
{
    /// <summary>
    /// Read-only description of a document journal: which fields hold the document and type IDs,
    /// which document actions are allowed, and whether commands are used.
    /// </summary>
    public interface IJournal
    {
        string FieldDocumentID { get; }
        string FieldDocumentTypeID { get; }
        int DocumentTypeID { get; }
        bool AllowCreateDocument { get; }
        bool AllowDeleteDocument { get; }
        bool AllowRegisterDocument { get; }
        bool UseCommands { get; }
    }

    public interface ILocalizator
    {
        string Translate(string value, bool byWords = false);
    }

    public interface ILocatable
    {
        void LocateKeyValue(object keyValue);
    }

    public interface IMailPriceListImporter
    {
        /// <summary>
        /// The message info is read-write so an importer can be pointed at a message, and the title
        /// and table steps each report success as a bool.
        /// </summary>
        Mail.MailMessageInfo MailInfo { get; set; }
        bool CreateTitle();
        bool UploadTable();
    }

    public interface INameService
    {
        string GetName(object key);
    }

    public interface IParameterHandler
    {
        DataField Field { get; }
    }

    public interface IParentContextRequiedList
    {
        IGingerValuesContext GetParentContext();
        event EventHandler ParentContextChanged;
    }

    public interface IParentItemCollection
    {
        IList<IGingerItem> OutputList { get; }
        event EventHandler OutputBeginUpdate;
        event EventHandler OutputEndUpdate;
        void Collapse(long id);
        void Expand(long id);
        bool IsExpanded(long id);
        bool IsParent(long id);
        void ResetOutput(string filter);
    }

    public interface IPeriodical
    {
        /// <summary>
        /// Two overloads set the period either as a day count or as explicit begin and end dates,
        /// and Begin and End expose the resulting range.
        /// </summary>
        void SetPeriod(int daysCount);
        void SetPeriod(DateTime begin, DateTime end);
        DateTime Begin { get; }
        DateTime End { get; }
        int GetCurrentPeriod();
    }

    public interface IPriceMarkupCalculator
    {
        /// <summary>
        /// The flag defaults to false when omitted, so a caller passes true explicitly to choose
        /// the returnPriceIfNotExists behaviour.
        /// </summary>
        decimal GetPrice(int ruleID, decimal price, bool returnPriceIfNotExists = false);
    }

    /// <summary>
    /// Register and unregister each have an action returning a bool, a Can check and a caption, and
    /// IsRegistered reports the current state.
    /// </summary>
    public interface IRegisterable
    {
        bool IsRegistered();
        bool Register();
        bool Unregister();
        bool CanRegister();
        bool CanUnregister();
        string RegisterCaption();
        string UnregisterCaption();
    }

    public interface ISQLGenerator
    {
        string GetCreateSQL(DataTable template);
        bool ExecuteSQLText(string text);
    }

    /// <summary>
    /// A set of keys that can also be read and written as one string through StringValue, alongside
    /// add, remove, membership and count.
    /// </summary>
    public interface ISelectedKeysSet
    {
        void Add(object value);
        void Remove(object value);
        bool Contains(object value);
        string StringValue { get; set; }
        int Count { get; }
    }

    /// <summary>
    /// ApplySort takes a data property name and returns a bool, SortFieldName and SortDescendant
    /// report the current sort, and DisallowSort flags sorting as not allowed.
    /// </summary>
    public interface ISortable
    {
        bool DisallowSort { get; }
        bool ApplySort(string dataPropertyName);
        bool SortDescendant { get; }
        string SortFieldName { get; }
    }

    /// <summary>
    /// Import takes a DataTable, GetDataFieldsForImport describes the fields involved, and
    /// AllowImport reports whether import is offered.
    /// </summary>
    public interface ISourceTableImportable
    {
        bool AllowImport { get; }
        DataFieldSet GetDataFieldsForImport();
        void Import(DataTable table);
    }

    public interface IStatusClient
    {
        StatusClient Status { get; }
        string Description { get; }
        /// <summary>
        /// description is optional and defaults to null when omitted.
        /// </summary>
        void SetStatus(StatusClient status, string description = null);
    }

    public interface IStringSplitter
    {
        string[] Split(string value, bool leaveCombinedLexems);
    }

    public interface ITableControllerBased
    {
        IDataTableController TableController { get; }
    }

    public interface ITestable
    {
        /// <summary>
        /// Testing takes the app manager and a ConfigItem and returns an array of
        /// ConfigTestingResult.
        /// </summary>
        ConfigTestingResult[] TestConfig(GingerAppManager appManager, Config.ConfigItem config);
    }

    /// <summary>
    /// Totals are computed by Calculate, read back as strings with a Count, and announced through
    /// the Calculated event, while Enable switches the calculator on or off.
    /// </summary>
    public interface ITotalCalculator
    {
        void Calculate();
        string[] GetTotalStrings();
        int Count { get; }
        bool Enable { get; set; }
        event EventHandler Calculated;
    }

    /// <summary>
    /// Lists update items from a repository, fills the source of one item, and posts a file to an
    /// output folder with an optional description, each action reporting a bool.
    /// </summary>
    public interface IUpdatesAdapter
    {
        GingerAppManager AppManager { get; set; }
        GinModUpdateInfo[] GetRepositoryItems();
        bool FillSource(GinModUpdateInfo info);
        bool PostSource(string fileName, string outputFolder, string description = null);
    }

    public interface IValidator
    {
        /// <summary>
        /// Returns whether newValue passes for the given controller, with the message text in
        /// erroMessage.
        /// </summary>
        bool Validate(ValueController controller, object newValue, out string erroMessage);
    }

    public interface IValueControllerListener
    {
        void ResetValue();
        void PushValue();
    }

    public interface IValueConverter
    {
        Type OutputValueType { get; }
        string OutputValueName { get; }
        /// <summary>
        /// The bool says whether conversion succeeded and outputValue holds the result, whose type
        /// and name OutputValueType and OutputValueName describe.
        /// </summary>
        bool TryConvert(object inputValue, out object outputValue);
    }

    public interface IValuesControllerEditor
    {
        ValueControllerSet ValuesController { get; }
        void RefreshView();
    }
}
