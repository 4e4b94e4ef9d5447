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
        none = 100
    }

    public enum ConfigSourceType
    {
        file,
        fileProject,
        databaseMSSQL,
        web = 10,
        databasePostgres = 20,
        zenlatoOnline = 21,
    }

    public enum ControllerType
    {
        single,
        list,
        table
    }

    public enum DataActionType
    {
        none = 0,
        executeComponentOnContext = 1,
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
        commandsDataFirst
    }

    public enum DataFieldDefineType
    {
        custom,
        byConfigDataField,
        byDataColumn,
        byConfigParameter,
        byPropertyInfo
    }

    public enum DataFieldEditRule
    {
        valueDirect,// default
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
        onActivate = 4,
        onRequest = 5
    }

    public enum DataSetReaderSourceType
    {
        fileSelect,
        fileFixed,
        urlFixed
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
        suggestOther
    }

    public enum EntityAction
    {
        select,
        create,
        dismiss,
        undefined
    }

    public enum ExportType
    {
        fileExport,
        urlPost
    }

    public enum GinModUpdatePath
    {
        app,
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
        gCustom = 100
    }
}
