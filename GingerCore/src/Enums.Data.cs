/*
 * Declares the enumerations used for data handling: command sources, data-field definition and
 * edit rules, load models, value types and related modes. Several enums add extra names that carry
 * the same underlying value as an existing member, so those names are interchangeable with it in
 * comparisons and parsing. Two names with the same value cannot both appear as case labels in one
 * switch. When such a value is converted with ToString, .NET does not guarantee which of the names
 * it returns.
 */
namespace GingerCore
{
    public enum HelperSuggestListenMethod
    {
        none,
        ignore,
        confirm,
        accept
    }

    public enum CompaundSelectType
    {
        referenceBook,
        entityManager,
        keyValuePair,
        /// <summary>
        /// The first three members take 0 to 2, and none is set apart at 100.
        /// </summary>
        none = 100
    }

    public enum ConfigSourceType
    {
        file,
        fileProject,
        databaseMSSQL,
        /// <summary>
        /// Values have gaps: file, fileProject and databaseMSSQL are 0 to 2, web is 10,
        /// databasePostgres is 20 and the last member is 21.
        /// </summary>
        web = 10,
        databasePostgres = 20,
        zenlatoOnline = 21,
    }

    public enum ControllerType
    {
        single,
        list,
        table,
        unknown,
        /// <summary>
        /// undefined shares unknown's value 3, so the two are the same member.
        /// </summary>
        undefined = unknown
    }

    public enum DataActionType
    {
        none = 0,
        executeComponentOnContext = 1,
        /// <summary>
        /// The members are not in numeric order. executeCommand (9),
        /// executeComponentOnTableControllerRows (14) and openWebBrowser (16) have the same numbers
        /// as executeCommand, executeComponentOnRows and openWebBrowser in MenuActionType.
        /// </summary>
        executeComponentOnTableControllerRows = 14,
        executeCommand = 9,
        openWebBrowser = 16
    }

    public enum DataBrowserSelectionMode
    {
        none,
        single,
        multi
    }

    public enum DataExchangeMode
    {
        tableDirectCodeFirst,
        tableDirectDataFirst,
        commandsCodeFirst,
        commandsDataFirst,
        OutcomeOnly
    }

    public enum DataFieldDefineType
    {
        custom,
        byConfigDataField,
        byDataColumn,
        byConfigParameter,
        byPropertyInfo,
        /// <summary>
        /// byUnknown equals custom (0), and DataMatchesTypeSelectedField equals byPropertyInfo (4).
        /// </summary>
        byUnknown = custom,
        DataMatchesTypeSelectedField = byPropertyInfo
    }

    public enum DataFieldEditRule
    {
        valueDirect,// default
        /// <summary>
        /// _default is the same value, 0, as valueDirect, which makes it the default of a freshly
        /// created DataFieldEditRule. custom stands apart at 100.
        /// </summary>
        _default = valueDirect,
        isIdent,
        notionSelect,
        referenceSelect,
        date,
        datetime,
        integer,
        decim,
        referenceItemsCollection,
        notionItemsCollection,
        configItemSelect,
        tableRow,
        presentationContext,
        custom = 100
    }

    public enum DataFieldGetValueOutput
    {
        text,
        imageResource,
        image
    }

    public enum DataFieldSecondaryOrder
    {
        none,
        after,
        before
    }

    public enum DataLoadModel
    {
        onDemand,
        onStart,
        lazyLoad,
        /// <summary>
        /// No member has the value 3. onActivate is 4 and onRequest is 5, and every name on the
        /// lines that follow resolves to 0, 1, 2 or 5. For example, Async equals lazyLoad (2) and
        /// ByRequest equals onRequest (5).
        /// </summary>
        onActivate = 4,
        onRequest = 5,
        alwaysNew = onRequest,
        onSelect = onRequest,
        referenceback = onDemand,
        useStoredData = onDemand,
        Async = lazyLoad, Manual = onDemand, Managed = onDemand, AllDataModel = onStart, Full = onStart, Complete = onStart, Startup = onStart, Request = onRequest, ByRequest = onRequest
    }

    public enum DataSetReaderSourceType
    {
        fileSelect,
        fileFixed,
        urlFixed,
        File = fileSelect
    }

    public enum DataViewMode
    {
        single,
        list
    }

    public enum DefineState
    {
        notDefined,
        confirmed,
        suggest,
        suggestOther,
        /// <summary>
        /// Each alias maps onto one of the four values 0 to 3; for example, Rebuild equals
        /// suggestOther (3).
        /// </summary>
        None = notDefined, Determine = confirmed, Extend = suggest, Rebuild = suggestOther
    }

    public enum EntityAction
    {
        select,
        create,
        dismiss,
        undefined,
        /// <summary>
        /// New and Edit both have the value of select (0), and Reset and Dismiss both have the
        /// value of dismiss (2).
        /// </summary>
        New = select, Dismiss = dismiss, Reset = dismiss, Edit = select
    }

    public enum ExportType
    {
        fileExport,
        urlPost,
        File = fileExport
    }

    public enum GinModUpdatePath
    {
        app,
        /// <summary>
        /// app is 0, home is 2 and custom is 3; no member has the value 1.
        /// </summary>
        home = 2,
        custom = 3
    }

    public enum GingerObjectCategory
    {
        application,
        document,
        table,
        book,
        component,
        presentation,
        list
    }

    public enum GingerValueType
    {
        gString,
        gInt,
        gDecimal,
        gDateTime,
        gBool,
        gEntity,
        gCompaund,
        gBytes,
        gImage,
        gSerial,
        gLink,
        gEnum,
        /// <summary>
        /// The named types gString to gEnum take 0 to 11, while gCustom and gUnknown share 100. The
        /// aliases fold many names onto these values: Money and Decimal become gDecimal, FilePath
        /// and Mapping become gString, and Base64File becomes gBytes.
        /// </summary>
        gCustom = 100,
        gUnknown = gCustom,
        IntegerNumber = gInt, Compaund = gCompaund, GingerDateTimeValue = gDateTime, Link = gLink,
        String = gString, text = gString, Alphanumeric = gString, TextBox = gString, FilePath = gString, Mapping = gString, MappingList = gString, Decimal = gDecimal, Money = gDecimal, money = gDecimal, Integer = gInt, Int32 = gInt, Date = gDateTime, DateTime = gDateTime, Boolean = gBool, Base64File = gBytes
    }
}
