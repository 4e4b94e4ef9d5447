/*
 * Declares the enumerations for how a field's input panel may be accessed, how a command's text is
 * interpreted, and which kind of operation a command performs. CommandSyntaxType and CommandMethod
 * add many alias names; each alias equals one of the base members, so Enum.Parse accepts any of
 * them and yields that base value.
 */
namespace GingerCore
{
    // Режим доступа к панели вода значения полей ввода
    public enum AccessMode
    {
        /// <summary>
        /// editable is 0 and therefore the default value.
        /// </summary>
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
        webCSV,
        // процедура с типизированной таблицей (имя типа таблицы - текст команды)
        MethodWithTypedTable,
        // команда с кодом документа
        CommandWithDocID,
        // команда с кодом документа и таблицей
        CommandWithDocIDandTable,
        /// <summary>
        /// The base members run from 0 to 8, with text at 0 and CommandWithDocIDandTable at 8. Each
        /// alias reuses one of them; for example, CSV equals webCSV (5) and CommandText equals text
        /// (0).
        /// </summary>
        XMLGenericFileSource = webXML, Xml = webXML, XML = webXML, CSV = webCSV, ExecuteToFile = fileName, CommandText = text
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
        builkPost,
        /// <summary>
        /// The base operations take 0 to 8, with builkPost at 8. All the alias lines map onto those
        /// nine values; for example, ExecuteNonQuery is execute (4), StoredProcedureExecuteScalar
        /// is scalar (7), and Pack and DataRow are both update (2).
        /// </summary>
        Select = select, SelectCommand = select, SelectData = select, SelectDataTable = select, ExecuteSelect = select,
        ExecuteSelectCommand = select, ExecuteSelectData = select, ExecuteQueryDataSet = select, get = select,
        Insert = insert, ExecuteInsert = insert, ExecuteInsertCommand = insert,
        Update = update, ExecuteUpdate = update, put = update, Edit = update, DataRow = update,
        Delete = delete, DeleteAll = delete,
        Execute = execute, ExecuteCommand = execute, ExecuteMethod = execute, ExecuteMethodWithRecIDAndMarkField = execute,
        NonQuery = execute, runCmd = execute, DoCommand = execute, CommandService = execute, ExecuteUnSelectData = execute,
        GetSingleRow = selectRow, SelectSingle = selectRow,
        InplaceEdit = inplaceEdit, InplaceEditCommand = inplaceEdit, ExecuteInplaceEditCommand = inplaceEdit,
        Scalar = scalar, ScalarValue = scalar, ExecuteScalar = scalar, ExecuteScalarCommand = scalar, SelectScalarCommand = scalar,
        GetSingleField = scalar, Value = scalar, Exists = scalar,
        // запись таблицы целиком в таблицу с именем из текста команды
        ExecuteMethodWithTypedTable = builkPost,
        Query = select, Direct = select, SELECT = select, Read = select, GetData = select, SelectRows = select, ExecuteCommentedSQL = select, ExecuteNonQuery = execute, StoredProcedureDialog = execute, ImportTable = execute, StoredProcedureExecuteScalar = scalar, Pack = update
    }
}
