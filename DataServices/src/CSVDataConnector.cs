/*
 * Reads tables stored as delimited text files in a folder under the app's home path, one file per
 * table, named after the table with a .csv extension. The first line of a file gives the column
 * names and each later line gives one row. Lines and fields are cut by a configurable end-of-line
 * string and delimiter, both matched character by character, and double quotes let a field hold
 * the delimiter. Lookups by table name, select command text or controller table name all go
 * through GetTableFileName, read the header via ReadFirstLine and Split, and load rows via
 * ReadLines and Split. SetAppManager must succeed first, because paths, messages and names come
 * from the manager and config it stores.
 */
using GingerCore;
using GingerCore.Config;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System;
using System.Text;
using GingerCore.Data;

namespace DataServices
{
    public class CSVDataConnector : DataConnectorBase, IDataConnector
    {
        /// <summary>
        /// Set by SetAppManager. GetDescription, GetDisplayName and ConfigID dereference it, so
        /// they need that call to have succeeded.
        /// </summary>
        private ConfigDataConnector _config = null;

        /// <summary>
        /// Folder that holds the table files; Path.Combine returns DataPath alone when it is an
        /// absolute path.
        /// </summary>
        private string GetPath()
        {
            return Path.Combine(AppManager.HomePath, DataPath);
        }

        /// <summary>
        /// Returns whether the file exists; for example, table Orders maps to Orders.csv in the
        /// data folder. fileName is filled even when the file is missing, so callers can name it in
        /// their not-found message. Only an empty table name leaves it empty.
        /// </summary>
        private bool GetTableFileName(string tableName, out string fileName)
        {
            fileName = string.Empty;
            if (string.IsNullOrEmpty(tableName))
            {
                return false;
            }

            fileName = Path.Combine(GetPath(), tableName + ".csv");
            return File.Exists(fileName);
        }

        /// <summary>
        /// CR, CRLF and LF map to their characters. Any other setting uses EndOfLineCustom, or CRLF
        /// when that is empty.
        /// </summary>
        private string GetStringEol()
        {
            if (EndOfLine == UsingCharType.CR)
            {
                return "\r";
            }
            else if (EndOfLine == UsingCharType.CRLF)
            {
                return "\r\n";
            }
            else if (EndOfLine == UsingCharType.LF)
            {
                return "\n";
            }
            else if (string.IsNullOrEmpty(EndOfLineCustom))
            {
                return "\r\n";
            }
            else
            {
                return EndOfLineCustom;
            }
        }

        /// <summary>
        /// Apart from the two named settings, any other value uses DelimeterCustom, falling back to
        /// a tab when it is empty.
        /// </summary>
        private string GetStringDelimeter()
        {
            if (Delimeter == UsingCharType.COMA)
            {
                return ";";
            }
            else if (Delimeter == UsingCharType.TAB)
            {
                return "\t";
            }
            else if (string.IsNullOrEmpty(DelimeterCustom))
            {
                return "\t";
            }
            else
            {
                return DelimeterCustom;
            }
        }

        /// <summary>
        /// Incremental matcher: currentBuilder holds how much of eol the preceding characters have
        /// matched. A matching character extends it and a mismatch clears it; true comes once the
        /// whole eol has been seen. For eol "\r\n", '\r' gives length 1 and false, then '\n' gives
        /// length 2 and true. After true the caller must clear currentBuilder, since the next call
        /// would index eol past its end.
        /// </summary>
        private bool IsEndOfLine(char c, string eol, StringBuilder currentBuilder)
        {
            if (c.Equals(eol[currentBuilder.Length]))
            {
                currentBuilder.Append(c);
            }
            else
            {
                currentBuilder.Clear();
                return false;
            }

            if (currentBuilder.Length.Equals(eol.Length))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same matcher as IsEndOfLine, applied to the delimiter string. Split clears the builder
        /// after each match and while inside quotes.
        /// </summary>
        private bool IsDelimeter(char c, string delim, StringBuilder currentBuilder)
        {
            if (c.Equals(delim[currentBuilder.Length]))
            {
                currentBuilder.Append(c);
            }
            else
            {
                currentBuilder.Clear();
                return false;
            }

            if (currentBuilder.Length.Equals(delim.Length))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the text before the first end-of-line without its characters, or the whole file
        /// when none occurs; an empty file gives an empty string. Reading stops at the first match,
        /// so only the header part of the file is read.
        /// </summary>
        protected string ReadFirstLine(string fileName)
        {
            string eol = GetStringEol();
            StringBuilder eolBuilder = new StringBuilder();
            StringBuilder accumBuilder = new StringBuilder();
            using (StreamReader reader = new StreamReader(fileName))
            {
                // Peek returns -1 at the end of the stream.
                while (reader.Peek() >= 0)
                {
                    char c = (char)reader.Read();
                    accumBuilder.Append(c);
                    if (IsEndOfLine(c, eol, eolBuilder))
                    {
                        string fileData = accumBuilder.ToString();
                        // The matched end-of-line characters are the last ones appended, so
                        // cutting eolBuilder.Length of them leaves the line text.
                        return fileData.Substring(0, fileData.Length - eolBuilder.Length);
                    }
                }
            }

            return accumBuilder.ToString();
        }

        /// <summary>
        /// Breaks the whole file into lines on the configured end-of-line, with the header as
        /// element 0. A file ending with the end-of-line yields no trailing empty line, while text
        /// after the last end-of-line becomes a final line.
        /// </summary>
        protected string[] ReadLines(string fileName)
        {
            List<string> lines = new List<string>();
            string eol = GetStringEol();
            StringBuilder eolBuilder = new StringBuilder();
            StringBuilder accumBuilder = new StringBuilder();
            using (StreamReader reader = new StreamReader(fileName))
            {
                while (reader.Peek() >= 0)
                {
                    char c = (char)reader.Read();
                    accumBuilder.Append(c);
                    if (IsEndOfLine(c, eol, eolBuilder))
                    {
                        string fileData = accumBuilder.ToString();
                        lines.Add(fileData.Substring(0, fileData.Length - eolBuilder.Length));
                        // Both builders are reset so the next line starts fresh and IsEndOfLine
                        // never indexes past the end-of-line string.
                        accumBuilder.Clear();
                        eolBuilder.Clear();
                    }
                }

                if (accumBuilder.Length > 0)
                {
                    lines.Add(accumBuilder.ToString());
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Cuts a row into fields. Each double quote toggles a quoted state in which delimiter
        /// matching is suspended, and each field keeps its characters minus the delimiter. One
        /// leading and one trailing quote are then stripped. For example, with ';' the row "x;y";z
        /// gives x;y and z. A row ending with the delimiter gets no empty last field, so a;b; gives
        /// two fields, and an empty row gives none.
        /// </summary>
        protected string[] Split(string row)
        {
            string delimeter = GetStringDelimeter();
            List<string> result = new List<string>();
            StringBuilder valueBuilder = new StringBuilder();
            StringBuilder delimBuilder = new StringBuilder();
            bool waitEndStringValue = false;
            for (int i = 0; i < row.Length; i++)
            {
                // The character is appended before testing, so a completed delimiter sits at the
                // end of valueBuilder and is cut off by its length.
                valueBuilder.Append(row[i]);

                if (row[i].Equals('\"'))
                {
                    waitEndStringValue = !waitEndStringValue;
                }

                if (waitEndStringValue)
                {
                    // Drops any partial delimiter match while quoted, so a match cannot span a
                    // quote.
                    delimBuilder.Clear();
                }

                if (!waitEndStringValue && IsDelimeter(row[i], delimeter, delimBuilder))
                {
                    string data = valueBuilder.ToString();
                    result.Add(data.Substring(0, data.Length - delimBuilder.Length));
                    delimBuilder.Clear();
                    valueBuilder.Clear();
                }
                else if (i == row.Length - 1)
                {
                    // Last character of the row, not ending a delimiter: the rest becomes the
                    // final field.
                    result.Add(valueBuilder.ToString());
                }
            }

            // Each end is stripped on its own, so "a with only a leading quote also becomes a.
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].StartsWith("\""))
                {
                    result[i] = result[i].Substring(1);
                }

                if (result[i].EndsWith("\""))
                {
                    result[i] = result[i].Substring(0, result[i].Length - 1);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Replaces the table's rows with the file's data. Header names missing from the table are
        /// added as columns first and existing rows are removed. Each line after the header then
        /// becomes a row whose values go to the column with the matching header name. Fields beyond
        /// the header's width are ignored, and missing ones stay DBNull.
        /// </summary>
        protected void ReadTable(string fileName, DataTable table)
        {
            NativeInfoColumn[] columns = GetNativeInfoColumns(fileName);
            UpdateTableColumns(table, columns);
            if (table.Rows.Count > 0)
            {
                table.Rows.Clear();
                // Commits the cleared state before the new rows are added.
                table.AcceptChanges();
            }

            string[] lines = ReadLines(fileName);
            // Starts at 1 to skip the header line.
            for (int i = 1; i < lines.Length; i++)
            {
                string[] rowValues = Split(lines[i]);
                DataRow row = table.NewRow();
                for (int j = 0; j < rowValues.Length; j++)
                {
                    // Stops at the header's width, so extra fields in a line cannot index past
                    // columns.
                    if (columns.Length == j)
                    {
                        break;
                    }

                    int index = table.Columns.IndexOf(columns[j].ColumnName);
                    if (index >= 0)
                    {
                        row[index] = rowValues[j];
                    }
                }

                table.Rows.Add(row);
            }

            // Marks the loaded rows as unchanged, so they do not show as pending additions.
            table.AcceptChanges();
        }

        protected void UpdateTableColumns(string fileName, DataTable table)
        {
            UpdateTableColumns(table, GetNativeInfoColumns(fileName));
        }

        /// <summary>
        /// Adds only the header names the table lacks, each as a string column. Existing columns
        /// keep their types, and a name repeated in the header is added once.
        /// </summary>
        private void UpdateTableColumns(DataTable table, NativeInfoColumn[] columns)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                if (table.Columns.IndexOf(columns[i].ColumnName) < 0)
                {
                    table.Columns.Add(columns[i].ColumnName);
                }
            }
        }

        /// <summary>
        /// Folder for the table files, relative to the app home path unless absolute.
        /// </summary>
        [Configurable]
        public string DataPath { get; set; }
        
        [Configurable]
        public UsingCharType Delimeter { get; set; }

        [Configurable]
        public string DelimeterCustom { get; set; }

        [Configurable]
        public UsingCharType EndOfLine { get; set; }

        [Configurable]
        public string EndOfLineCustom { get; set; }        

        public bool QuickLoadSupported
        {
            get
            {
                return false;
            }
        }

        public string DataSourceName
        {
            get
            {
                return DataPath;
            }
        }

        public int ConfigID => _config.ID;

        public GingerAppManager AppManager { get; private set; }

        public bool IsDatabaseConnector { get { return false; } }

        public bool OutputParametersSupported { get { return false; } }
        
        public bool TransactionSupported { get { return false; } }

        public DataRow AddData(IDataTableController controller, GingerContext context)
        {
            throw new System.NotImplementedException();
        }

        public DataTable AddData(ConfigCommandSet cmdSet, GingerContext context)
        {
            throw new System.NotImplementedException();
        }

        public ValueControllerSet CreateInputParamValuesController(ConfigCommand cmdInfo)
        {
            throw new System.NotImplementedException();
        }

        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext)
        {
            throw new System.NotImplementedException();
        }

        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteBulkPost(DataTable sourceTable, string targetTableName, bool identityInsert = false, bool clearBefore = false)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, GingerContext context, bool wasChecked = false)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, GingerContext[] contextArray)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, DataTable sourceParamTable, bool sendAppProgress = false)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, ConfigCommand refillContextCommand, GingerContext context)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, object keyValue, object changeValue, out string outputMacros)
        {
            throw new System.NotImplementedException();
        }

        public object ExecuteScalar(ConfigCommand command, GingerContext context)
        {
            throw new System.NotImplementedException();
        }

        public bool Fill(IDataSingleController controller)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Loads the file named after controller.Table.TableName into that table through ReadTable.
        /// A missing file or a read exception is reported through the app manager and gives false.
        /// </summary>
        public virtual bool Fill(IDataTableController controller)
        {
            string fileName;
            if (GetTableFileName(controller.Table.TableName, out fileName))
            {
                try
                {
                    ReadTable(fileName, controller.Table);
                }
                catch (Exception ex)
                {
                    this.AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }

                return true;
            }

            this.AppManager.SendMessage("Not found " + fileName, GetDisplayName(), MessageLevel.Error);
            return false;
        }

        /// <summary>
        /// The command's CommandText is the table name, that is, the file name without .csv;
        /// context is not read.
        /// </summary>
        public virtual bool FillTable(GingerCore.Config.ConfigCommand selectCommand, DataTable table, GingerCore.GingerContext context)
        {
            string fileName;
            if (GetTableFileName(selectCommand.CommandText, out fileName))
            {
                try
                {
                    ReadTable(fileName, table);
                }
                catch (Exception ex)
                {
                    this.AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }

                return true;
            }

            this.AppManager.SendMessage("Not found " + fileName, GetDisplayName(), MessageLevel.Error);
            return false;
        }

        public bool FillTable(string tableName, DataTable table)
        {
            throw new System.NotImplementedException();
        }

        public bool FillTable(DataTable table, string sql)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Header fields of the table's file, or an empty array when the file is missing.
        /// </summary>
        public string[] GetColumnNames(string tableName)
        {
            string fileName;
            if (GetTableFileName(tableName, out fileName))
            {
                string headerLine = ReadFirstLine(fileName);
                return Split(headerLine);
            }

            return new string[] { };
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Takes a full file path, unlike the other overloads, which take a table name. Each header
        /// field becomes one column.
        /// </summary>
        public NativeInfoColumn[] GetNativeInfoColumns(string fileName)
        {
            var line = ReadFirstLine(fileName);
            string[] lines = Split(line);
            NativeInfoColumn[] columns = new NativeInfoColumn[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                columns[i] = new NativeInfoColumn(lines[i]);
            }

            return columns;
        }

        public virtual NativeInfoColumn[] GetNativeInfoColumns(NativeInfoTable infoTable)
        {
            string fileName;
            if (GetTableFileName(infoTable.TableName, out fileName))
            {
                var line = ReadFirstLine(fileName);
                string[] lines = Split(line);
                NativeInfoColumn[] columns = new NativeInfoColumn[lines.Length];
                for (int i = 0; i < lines.Length; i++)
                {
                    columns[i] = new NativeInfoColumn(lines[i]);
                }

                return columns;
            }

            return new NativeInfoColumn[] { };
        }

        /// <summary>
        /// Only Direct commands with CommandText syntax name a file; any other command yields no
        /// columns.
        /// </summary>
        public virtual NativeInfoColumn[] GetNativeInfoColumns(ConfigCommand command)
        {
            if (command.Method != CommandMethod.Direct)
            {
                return new NativeInfoColumn[] { };
            }

            if (command.Syntax != CommandSyntaxType.CommandText)
            {
                return new NativeInfoColumn[] { };
            }

            string fileName;
            if (GetTableFileName(command.CommandText, out fileName))
            {
                var line = ReadFirstLine(fileName);
                string[] lines = Split(line);
                NativeInfoColumn[] columns = new NativeInfoColumn[lines.Length];
                for (int i = 0; i < lines.Length; i++)
                {
                    columns[i] = new NativeInfoColumn(lines[i]);
                }

                return columns;
            }

            return new NativeInfoColumn[] { };
        }

        public NativeInfoParameter[] GetNativeInfoParameters(ConfigCommand command)
        {
            return new NativeInfoParameter[] { };
        }

        /// <summary>
        /// One table per .csv file in the data folder, named by the file name without extension.
        /// </summary>
        public virtual NativeInfoTable[] GetNativeInfoTables()
        {
            var fileNames = Directory.GetFiles(GetPath(), "*.csv");
            NativeInfoTable[] tables = new NativeInfoTable[fileNames.Length];
            for (int i = 0; i < fileNames.Length; i++)
            {
                tables[i] = new NativeInfoTable(Path.GetFileNameWithoutExtension(Path.GetFileName(fileNames[i])));
            }

            return tables;
        }

        public string GetProcedureDefinition(string procedureName)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// A table is readable when its file exists; insert, update and delete are reported as not
        /// allowed in every case.
        /// </summary>
        public bool GetTableAccess(string tableName, out bool allowSelect, out bool allowInsert, out bool allowUpdate, out bool allowDelete)
        {
            string fileName;
            if (GetTableFileName(tableName, out fileName))
            {
                allowSelect = true;
                allowInsert = false;
                allowUpdate = false;
                allowDelete = false;
                return true;
            }

            allowSelect = false;
            allowInsert = false;
            allowUpdate = false;
            allowDelete = false;
            return false;
        }

        public bool GetTableAccess(string tableName, out DataPermissionSet permissions)
        {
            string fileName;
            if (GetTableFileName(tableName, out fileName))
            {
                permissions = new DataPermissionSet();
                permissions.AllowSelect = true;
                permissions.AllowInsert = false;
                permissions.AllowUpdate = false;
                permissions.AllowDelete = false;
                return true;
            }

            permissions = new DataPermissionSet();
            permissions.AllowSelect = false;
            permissions.AllowInsert = false;
            permissions.AllowUpdate = false;
            permissions.AllowDelete = false;
            return false;
        }

        public string[] GetTableNames()
        {
            throw new System.NotImplementedException();
        }

        public void InitConnectionString()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Appends the file's data lines to table without adding columns or clearing rows, and
        /// drops fields whose header name has no matching table column. Column names come from
        /// GetNativeInfoColumns(selectCommand), so a command that is not Direct CommandText yields
        /// no columns and each line adds an empty row. Rows stay in the Added state, and read
        /// exceptions are not caught here.
        /// </summary>
        public bool LoadTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            string fileName;
            if (GetTableFileName(selectCommand.CommandText, out fileName))
            {
                NativeInfoColumn[] columns = GetNativeInfoColumns(selectCommand);
                string[] lines = ReadLines(fileName);
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] columnValues = Split(lines[i]);
                    DataRow coppyRow = table.NewRow();
                    for (int j = 0; j < columnValues.Length; j++)
                    {
                        if (columns.Length == j)
                        {
                            break;
                        }

                        int index = table.Columns.IndexOf(columns[j].ColumnName);
                        if (index >= 0)
                        {
                            coppyRow[index] = columnValues[j];
                        }
                    }

                    table.Rows.Add(coppyRow);
                }

                return true;
            }

            return false;
        }

        public bool Post(IDataSingleController controller)
        {
            throw new System.NotImplementedException();
        }

        public bool Post(IDataTableController controller)
        {
            throw new System.NotImplementedException();
        }

        public bool PostTable(ConfigCommandSet cmdSet, DataTable table, GingerContext selectContext)
        {
            throw new System.NotImplementedException();
        }

        public bool PostTable(string tableName, DataTable table, bool refill = true)
        {
            throw new System.NotImplementedException();
        }

        public bool QuickLoad(DataTable table, string targetTableName, ConfigCommand commandBefore, ConfigCommand commandAfter, GingerContext commandsParametersContext, bool identityInsert = false, int countSize = 0)
        {
            throw new System.NotImplementedException();
        }

        public bool RefreshRow(DataRow row, ConfigCommand commnad)
        {
            throw new System.NotImplementedException();
        }

        public void Release()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns a new table loaded through FillTable, or null after disposing it when the file
        /// is missing or cannot be read.
        /// </summary>
        public virtual DataTable SelectTable(ConfigCommand selectCommand, GingerContext selectContext)
        {
            var res = new DataTable();
            if (FillTable(selectCommand, res, new GingerContext()))
            {
                return res;
            }
            else
            {
                res.Dispose();
            }

            return null;
        }

        public DataTable SelectTableEmpty(ConfigCommand selectCommand)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Stores the manager and config, applies the config's extended properties to this
        /// instance, then creates the data folder if it is missing. GetPath reads DataPath and
        /// AppManager, so the folder step must come last. Returns false for a null manager, a
        /// config that is not a ConfigDataConnector, or a folder that cannot be created.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null)
            {
                return false;
            }

            if (config is ConfigDataConnector)
            {
                _config = (ConfigDataConnector)config;
            }
            else
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);
            if (!Directory.Exists(GetPath()))
            {
                try
                {
                    Directory.CreateDirectory(GetPath());
                }
                catch (Exception ex)
                {
                    this.AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// There is no connection to open, so the result is always true.
        /// </summary>
        public virtual bool TestConnection()
        {
            return true;
        }

        public virtual bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }

        public bool ValidateConfigCommand(ConfigCommand cmdInfo)
        {
            throw new System.NotImplementedException();
        }

        public System.Data.IDbConnection GetConnection()
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteScalar(ConfigCommand command, GingerContext context, IDbConnection connection, out object result)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, IDbConnection connection, GingerContext context)
        {
            throw new System.NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, IDbTransaction transaction, GingerContext context)
        {
            throw new System.NotImplementedException();
        }

        public void ExecuteSQLText(string sql, IDbConnection connection)
        {
            throw new System.NotImplementedException();
        }

        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext, IDbConnection connection)
        {
            throw new System.NotImplementedException();
        }

        public void AddParameterWithValue(System.Data.IDbCommand cmd, Dictionary<string, object> paramDict)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Exposes the base class's command handlers through the interface.
        /// </summary>
        DataCommandHandlersManager IDataConnector.CommandHandlers => this.CommandHandlers;
    }
}
