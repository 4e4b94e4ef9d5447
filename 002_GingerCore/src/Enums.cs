namespace GingerCore
{
    // Режим доступа к панели вода значения полей ввода
    public enum AccessMode
    {
        editable,
        readOnly,
        hidden
    }


    public enum CommandSyntaxType
    {
        text,
        procedure,
        tableDirect,
        webXML,
        fileName,
        webCSV
    }

    public enum CommandMethod
    {
        select,
        insert,
        update,
        delete,
        execute,
        selectRow,
        inplaceEdit,
        scalar,
        builkPost
    }
}
