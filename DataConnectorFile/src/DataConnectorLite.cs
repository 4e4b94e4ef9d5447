/*
 * Connects the host application to a local SQLite database file through Mono.Data.Sqlite, and
 * offers command execution, table loading and saving, bulk inserts and schema lookups through the
 * host's data connector interfaces. SetAppManager must run first: it stores the app manager and
 * configuration, applies the configured FileName and TimeOut, and builds the connection string
 * from the app manager's home path. Nearly every public method opens its own short-lived
 * connection from that string. Configured commands become IDbCommand objects through a handler
 * found by command ID, and the handler binds parameter values from a context. Most failures are
 * caught, reported to the app manager as critical messages and returned as false or null, and
 * multi-row work runs in one transaction that rolls back at the first failing row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using Mono.Data.Sqlite;

namespace DataConnectorFile
{
    /// <summary>
    /// Коннектор к локальному файлу базы данных SQLite
    /// </summary>
    public class DataConnectorLite : DataConnectorBase, IDBDataConnector, ISQLGenerator
    {
        /// <summary>
        /// Set by SetAppManager. ConfigID reads it without a null check, so ConfigID throws until a
        /// successful SetAppManager call, while GetDescription and GetDisplayName fall back to an
        /// empty string.
        /// </summary>
        ConfigDataConnector _config;
        /// <summary>
        /// Null before SetAppManager and after Release. SendMessage checks for null, but
        /// GetFileNameDB and the checked ExecuteCommand overload read it directly and would throw.
        /// </summary>
        GingerAppManager _appManager;
        /// <summary>
        /// Built by InitConnectionString and ends with a semicolon, so TestConnection can append
        /// another key directly.
        /// </summary>
        string _connectionString;

        /// <summary>
        /// Reports the exception as critical, tagged with the display name. With no app manager the
        /// report is dropped and only the false or null result shows the failure.
        /// </summary>
        private void SendMessage(Exception ex)
        {
            if (_appManager != null)
                _appManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
        }

        /// <summary>
        /// Returns an open connection or null. On failure the connection is disposed here and the
        /// error reported, so callers only check for null. A using block over a null value is legal
        /// in C#, which lets callers wrap the result before that check.
        /// </summary>
        private IDbConnection OpenConnection()
        {
            IDbConnection connection = GetConnection();
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                connection.Dispose();
                SendMessage(ex);
                return null;
            }
            return connection;
        }

        /// <summary>
        /// Handlers are cached by command ID in CommandHandlers. Otherwise one is created, and the
        /// as-cast yields null if the created handler is not an IDBDataCommandHandler.
        /// </summary>
        private IDBDataCommandHandler GetCommandHandler(ConfigCommand command)
        {
            if (CommandHandlers.ContainsKey(command.ID))
                return CommandHandlers[command.ID];
            return CreateCommandHandler(command) as IDBDataCommandHandler;
        }

        /// <summary>
        /// Creates the command on the connection with the parameters of its handler
        /// </summary>
        private IDbCommand CreateCommand(ConfigCommand command, IDbConnection connection, IGingerValuesContext context)
        {
            // A missing handler makes this return null, and every caller treats a null command as
            // failure.
            IDBDataCommandHandler handler = GetCommandHandler(command);
            if (handler == null)
                return null;
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = command.CommandText;
            // The command's own positive timeout wins, then a positive connector TimeOut, else the
            // provider default. For example, a command timeout of 0 with a connector TimeOut of 30
            // gives 30, and a command timeout of 10 gives 10.
            if (command.TimeOut > 0)
                cmd.CommandTimeout = command.TimeOut;
            else if (TimeOut > 0)
                cmd.CommandTimeout = TimeOut;
            // The handler binds values from the context only when the command declares parameters.
            // The context can be null here, since SelectTableEmpty passes null.
            if (command.ParametersExists())
                handler.ResetParameters(cmd, context);
            return cmd;
        }

        /// <summary>
        /// Maps a CLR column type to the SQLite declared type used by CreateTableScript. bool is
        /// stored as INTEGER, and any type not listed, such as string, Guid or char, becomes TEXT.
        /// For example, float maps to REAL and byte[] maps to BLOB.
        /// </summary>
        private static string GetSQLiteType(Type type)
        {
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type == typeof(bool))
                return "INTEGER";
            if (type == typeof(decimal))
                return "NUMERIC";
            if (type == typeof(double) || type == typeof(float))
                return "REAL";
            if (type == typeof(DateTime))
                return "DATETIME";
            if (type == typeof(byte[]))
                return "BLOB";
            return "TEXT";
        }

        /// <summary>
        /// Builds a CREATE TABLE statement with double-quoted names in column order. For example,
        /// table T with Id (int) and Name (string) and primary key Id gives CREATE TABLE "T" ("Id"
        /// INTEGER, "Name" TEXT, PRIMARY KEY ("Id"));
        /// </summary>
        private static string CreateTableScript(DataTable template)
        {
            StringBuilder sql = new StringBuilder("CREATE TABLE \"" + template.TableName + "\" (");
            for (int i = 0; i < template.Columns.Count; i++)
            {
                if (i > 0)
                    sql.Append(", ");
                sql.Append("\"" + template.Columns[i].ColumnName + "\" " + GetSQLiteType(template.Columns[i].DataType));
            }
            // The table-level key clause is added only when the DataTable defines a primary key.
            // Composite keys are listed in the order of the PrimaryKey array.
            if (template.PrimaryKey.Length > 0)
            {
                sql.Append(", PRIMARY KEY (");
                for (int i = 0; i < template.PrimaryKey.Length; i++)
                    sql.Append((i > 0 ? ", \"" : "\"") + template.PrimaryKey[i].ColumnName + "\"");
                sql.Append(")");
            }
            sql.Append(");");
            return sql.ToString();
        }

        private static void InsertRows(IDbConnection connection, string tableName, DataTable table, List<DataColumn> columns)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                StringBuilder names = new StringBuilder();
                StringBuilder pars = new StringBuilder();
                for (int i = 0; i < columns.Count; i++)
                {
                    names.Append((i > 0 ? ", \"" : "\"") + columns[i].ColumnName + "\"");
                    pars.Append((i > 0 ? ", @p" : "@p") + i);
                    IDbDataParameter p = cmd.CreateParameter();
                    p.ParameterName = "@p" + i;
                    cmd.Parameters.Add(p);
                }
                cmd.CommandText = "INSERT INTO \"" + tableName + "\" (" + names + ") VALUES (" + pars + ")";
                foreach (DataRow row in table.Rows)
                {
                    // Reading the current values of a deleted DataRow throws, so such rows are
                    // skipped. Added, modified and unchanged rows are all inserted.
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    for (int i = 0; i < columns.Count; i++)
                        ((IDbDataParameter)cmd.Parameters[i]).Value = row[columns[i]];
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Combined with the app manager's home path by Path.Combine, so an absolute path here
        /// replaces the home path.
        /// </summary>
        [Configurable]
        [PropertyDescription("Файл базы данных относительно домашней папки")]
        public string FileName { get; set; }

        /// <summary>
        /// Given in seconds, as IDbCommand.CommandTimeout expects. It applies only to commands with
        /// no positive timeout of their own, and 0 or less leaves the provider default.
        /// </summary>
        [Configurable]
        [PropertyDescription("Максимальное время выполнения команды, если у команды не указано")]
        public int TimeOut { get; set; }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager
        {
            get { return _appManager; }
        }

        public string DataSourceName
        {
            get { return FileName; }
        }

        /// <summary>
        /// Capability flags read by the host. Quick load and transactions are backed by QuickLoad,
        /// ExecuteBulkPost and BeginTransaction below, and output parameters are not supported.
        /// </summary>
        public bool IsDatabaseConnector
        {
            get { return true; }
        }

        public bool QuickLoadSupported
        {
            get { return true; }
        }

        public bool TransactionSupported
        {
            get { return true; }
        }

        public bool OutputParametersSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Requires a non-null app manager, so it throws after Release.
        /// </summary>
        public string GetFileNameDB()
        {
            return Path.Combine(_appManager.HomePath, FileName);
        }

        /// <summary>
        /// Properties are applied before InitConnectionString so that the connection string uses
        /// the configured FileName. A null manager returns false, and a configuration item of the
        /// wrong type is reported as a configuration error and also returns false.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            _appManager = value;
            if (_appManager == null)
                return false;
            _config = configItem as ConfigDataConnector;
            if (_config == null)
            {
                _appManager.SendConfigurationError(this, configItem);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            InitConnectionString();
            return true;
        }

        public string GetDescription()
        {
            return _config == null ? string.Empty : _config.Description;
        }

        public string GetDisplayName()
        {
            return _config == null ? string.Empty : _config.DisplayName;
        }

        /// <summary>
        /// Clears cached handlers and drops the app manager, but keeps the configuration and
        /// connection string. Methods that need the app manager fail until SetAppManager runs
        /// again.
        /// </summary>
        public void Release()
        {
            CommandHandlers.Clear();
            _appManager = null;
        }

        public void Dispose()
        {
            Release();
        }

        public void InitConnectionString()
        {
            // Must be called again if FileName changes after SetAppManager, because connections
            // are built only from this stored string.
            _connectionString = "Data Source=" + GetFileNameDB() + ";Version=3;";
        }

        public bool TestConnection()
        {
            string errorMessage;
            return TestConnection(out errorMessage);
        }

        /// <summary>
        /// The error text is returned to the caller rather than sent to the app manager.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // the test must not create a missing file
                using (IDbConnection connection = new SqliteConnection(_connectionString + "FailIfMissing=True;"))
                    connection.Open();
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an unopened connection. The caller opens and disposes it.
        /// </summary>
        public IDbConnection GetConnection()
        {
            return new SqliteConnection(_connectionString);
        }

        public IDbConnection CreateConnection()
        {
            return GetConnection();
        }

        /// <summary>
        /// The new command is not bound to any connection.
        /// </summary>
        public IDbCommand CreateCommand()
        {
            return new SqliteCommand();
        }

        /// <summary>
        /// Null values become DBNull.Value, which ADO.NET providers use for SQL NULL.
        /// </summary>
        public void AddParameter(IDbCommand cmd, string parameterName, object parameterValue)
        {
            IDbDataParameter p = cmd.CreateParameter();
            p.ParameterName = parameterName;
            p.Value = parameterValue ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        public void AddParameterWithValue(IDbCommand cmd, Dictionary<string, object> paramDict)
        {
            foreach (KeyValuePair<string, object> pair in paramDict)
                AddParameter(cmd, pair.Key, pair.Value);
        }

        /// <summary>
        /// Only commands whose syntax is plain text are accepted by this connector.
        /// </summary>
        public bool ValidateConfigCommand(ConfigCommand cmdInfo)
        {
            return cmdInfo.Syntax == CommandSyntaxType.text;
        }

        #region Commands

        /// <summary>
        /// Unless wasChecked is true, the app manager's ExecutingCommandCheck can refuse the
        /// command before any connection is opened. This requires a non-null app manager.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, GingerContext context, bool wasChecked = false)
        {
            if (!wasChecked && !_appManager.ExecutingCommandCheck(command, context))
                return false;
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                return ExecuteCommand(command, connection, context);
            }
        }

        /// <summary>
        /// Runs on the caller's connection and neither opens nor closes it. Errors are reported and
        /// returned as false, which makes this the building block for the transactional loops
        /// below.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, IDbConnection connection, GingerContext context)
        {
            try
            {
                using (IDbCommand cmd = CreateCommand(command, connection, context))
                {
                    if (cmd == null)
                        return false;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delegates using transaction.Connection.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, IDbTransaction transaction, GingerContext context)
        {
            return ExecuteCommand(command, transaction.Connection, context);
        }

        /// <summary>
        /// One execution per context, all inside a single transaction, and the first failure rolls
        /// back every earlier execution. No ExecutingCommandCheck is made here. An empty array
        /// commits nothing and returns true.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, GingerContext[] contextArray)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    foreach (GingerContext context in contextArray)
                    {
                        if (!ExecuteCommand(command, connection, context))
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                    transaction.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Each row becomes a context. Progress steps report the zero-based row index: 3 rows give
        /// SendProgressStart(name, 3), then steps 0, 1 and 2, then SendProgressEnd. On failure
        /// progress is ended before returning.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, DataTable sourceParamTable, bool sendAppProgress = false)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                if (sendAppProgress)
                    _appManager.SendProgressStart(command.DisplayName, sourceParamTable.Rows.Count);
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    for (int i = 0; i < sourceParamTable.Rows.Count; i++)
                    {
                        if (!ExecuteCommand(command, connection, new GingerContext(sourceParamTable.Rows[i])))
                        {
                            transaction.Rollback();
                            if (sendAppProgress)
                                _appManager.SendProgressEnd();
                            return false;
                        }
                        if (sendAppProgress)
                            _appManager.SendProgressStep(i);
                    }
                    transaction.Commit();
                }
                if (sendAppProgress)
                    _appManager.SendProgressEnd();
            }
            return true;
        }

        /// <summary>
        /// The key and new value are passed under the names RecID and RecVal. outputMacros is
        /// always empty because output parameters are not supported. This path goes through the app
        /// manager's check.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, object keyValue, object changeValue, out string outputMacros)
        {
            outputMacros = string.Empty;
            GingerContext context = new GingerContext("RecID", keyValue);
            context.Add("RecVal", changeValue);
            return ExecuteCommand(command, context, false);
        }

        /// <summary>
        /// Executes the insert command and returns the rowid of the added row
        /// </summary>
        public bool InsertDataReturnID(ConfigCommand command, GingerContext context, out object id)
        {
            // last_insert_rowid() is scoped to a connection in SQLite, so the insert and the query
            // must share the connection opened here. If the command inserted nothing, the query
            // returns an earlier rowid on this connection, or 0 for a fresh one.
            id = null;
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null || !ExecuteCommand(command, connection, context))
                    return false;
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT last_insert_rowid()";
                    id = cmd.ExecuteScalar();
                }
            }
            return true;
        }

        /// <summary>
        /// Updates the rows found by the check command, inserts the others
        /// </summary>
        public bool UpsetData(ConfigCommand cmdInsert, ConfigCommand cmdUpdate, ConfigCommand cmdExist, string keyField, DataTable sourceTable)
        {
            // For each row, cmdExist's scalar serves both as the existence test and as the key. A
            // value that ValueAsInteger reads as 0 means insert. Any other value, for example 17,
            // is added to the context under keyField and the update runs. All rows share one
            // transaction, and the first failure rolls back every row.
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    foreach (DataRow row in sourceTable.Rows)
                    {
                        GingerContext context = new GingerContext(row);
                        object key;
                        bool result = ExecuteScalar(cmdExist, context, connection, out key);
                        // When cmdExist itself fails, result stays false and the row falls through
                        // to the rollback below.
                        if (result && ValueUtils.ValueAsInteger(key, 0) == 0)
                            result = ExecuteCommand(cmdInsert, connection, context);
                        else if (result)
                        {
                            context.Add(keyField, key);
                            result = ExecuteCommand(cmdUpdate, connection, context);
                        }
                        if (!result)
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                    transaction.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Null here means either failure or a NULL or empty result. Use the overload that returns
        /// bool when the difference matters.
        /// </summary>
        public object ExecuteScalar(ConfigCommand command, GingerContext context)
        {
            object result = null;
            using (IDbConnection connection = OpenConnection())
            {
                if (connection != null)
                    ExecuteScalar(command, context, connection, out result);
            }
            return result;
        }

        /// <summary>
        /// Runs on the caller's connection. The bool separates failure from a null scalar value.
        /// </summary>
        public bool ExecuteScalar(ConfigCommand command, GingerContext context, IDbConnection connection, out object result)
        {
            result = null;
            try
            {
                using (IDbCommand cmd = CreateCommand(command, connection, context))
                {
                    if (cmd == null)
                        return false;
                    result = cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The caller owns the returned reader. CloseConnection makes disposing the reader close
        /// this connection. On any failure the connection is disposed here and null is returned.
        /// </summary>
        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext)
        {
            IDbConnection connection = OpenConnection();
            if (connection == null)
                return null;
            try
            {
                IDbCommand cmd = CreateCommand(command, connection, selectContext);
                if (cmd != null)
                    return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                SendMessage(ex);
            }
            connection.Dispose();
            return null;
        }

        /// <summary>
        /// The reader does not close the caller's connection, so the caller closes it after
        /// disposing the reader.
        /// </summary>
        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext, IDbConnection connection)
        {
            try
            {
                IDbCommand cmd = CreateCommand(command, connection, selectContext);
                if (cmd != null)
                    return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                SendMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// Catches nothing: exceptions go to the caller, and ExecuteBulkPost relies on this to
        /// abandon its transaction.
        /// </summary>
        public void ExecuteSQLText(string sql, IDbConnection connection)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public bool ExecuteSQLText(string text)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                try
                {
                    ExecuteSQLText(text, connection);
                }
                catch (Exception ex)
                {
                    SendMessage(ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds value controllers from the parameter names parsed out of the command text,
        /// matched against the command's configured parameter list.
        /// </summary>
        public ValueControllerSet CreateInputParamValuesController(ConfigCommand cmdInfo)
        {
            ValueControllerSet vcs = new ValueControllerSet(_appManager);
            DataUtils.RetriveValuesController(vcs, GetNativeInfoParameters(cmdInfo), cmdInfo.GetConfigParametersList());
            return vcs;
        }

        #endregion

        #region Tables

        /// <summary>
        /// Delegates to the handler's LoadDataTable without opening a connection here. A handler
        /// that is not the concrete DBDataCommandHandler gives false.
        /// </summary>
        public bool LoadTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            DBDataCommandHandler handler = GetCommandHandler(selectCommand) as DBDataCommandHandler;
            if (handler == null)
                return false;
            try
            {
                return handler.LoadDataTable(table, context);
            }
            catch (Exception ex)
            {
                SendMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// The cast is needed because SqliteDataAdapter takes a SqliteCommand, which is what a
        /// SqliteConnection creates. Fill adds rows to the table's existing contents and merges
        /// rows by primary key if one is defined.
        /// </summary>
        public bool FillTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                try
                {
                    using (IDbCommand cmd = CreateCommand(selectCommand, connection, context))
                    {
                        if (cmd == null)
                            return false;
                        new SqliteDataAdapter((SqliteCommand)cmd).Fill(table);
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The table name is inserted unquoted into the SELECT.
        /// </summary>
        public bool FillTable(string tableName, DataTable table)
        {
            return FillTable(table, "SELECT * FROM " + tableName);
        }

        /// <summary>
        /// The connection is left closed: DataAdapter.Fill opens a closed connection and closes it
        /// again afterwards.
        /// </summary>
        public bool FillTable(DataTable table, string sql)
        {
            try
            {
                using (SqliteConnection connection = (SqliteConnection)GetConnection())
                    new SqliteDataAdapter(sql, connection).Fill(table);
            }
            catch (Exception ex)
            {
                SendMessage(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null on failure and disposes the unused table.
        /// </summary>
        public DataTable SelectTable(ConfigCommand selectCommand, GingerContext selectContext)
        {
            DataTable table = new DataTable();
            if (FillTable(selectCommand, table, selectContext))
                return table;
            table.Dispose();
            return null;
        }

        /// <summary>
        /// SchemaOnly returns column definitions and no rows, giving an empty table shaped like the
        /// command's result. No context is passed, so parameters are bound from a null context.
        /// </summary>
        public DataTable SelectTableEmpty(ConfigCommand selectCommand)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return null;
                try
                {
                    using (IDbCommand cmd = CreateCommand(selectCommand, connection, null))
                    {
                        if (cmd == null)
                            return null;
                        DataTable table = new DataTable();
                        using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                            table.Load(reader);
                        return table;
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the command returns exactly one row. Zero or several rows give false
        /// and leave the row unchanged.
        /// </summary>
        public bool RefreshRow(DataRow row, ConfigCommand commnad)
        {
            DataTable table = SelectTable(commnad, new GingerContext(row));
            if (table == null || table.Rows.Count != 1)
                return false;
            DataUtils.UpdateRowValues(row, new GingerContext(table.Rows[0]), true);
            table.Dispose();
            return true;
        }

        /// <summary>
        /// Stores the new rowid in the context under the owner's key field name, for example 42,
        /// then reads the row back with SelectRowCommand. Failure gives an empty DataTable rather
        /// than null.
        /// </summary>
        public DataTable AddData(ConfigCommandSet cmdSet, GingerContext context)
        {
            object id;
            if (!InsertDataReturnID(cmdSet.InsertCommand, context, out id))
                return new DataTable();
            context.Add(cmdSet.Owner.KeyFieldName, id);
            return SelectTable(cmdSet.SelectRowCommand, context) ?? new DataTable();
        }

        /// <summary>
        /// Posts only added, modified and deleted rows, all in one transaction. Each row's context
        /// holds every column value joined with selectContext, and the command is chosen by row
        /// state. AcceptChanges runs only after the commit, so a failed post keeps the row states
        /// for another attempt.
        /// </summary>
        public bool PostTable(ConfigCommandSet cmdSet, DataTable table, GingerContext selectContext)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    foreach (DataRow row in table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
                    {
                        GingerContext context = new GingerContext();
                        // Deleted rows expose only their Original version; reading Current would
                        // throw.
                        DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                        foreach (DataColumn col in table.Columns)
                            context.Add(col.ColumnName, row[col, version]);
                        if (selectContext != null)
                            context.Join(selectContext, false);
                        ConfigCommand command = row.RowState == DataRowState.Added ? cmdSet.InsertCommand
                            : row.RowState == DataRowState.Deleted ? cmdSet.DeleteCommand : cmdSet.UpdateCommand;
                        if (!ExecuteCommand(command, connection, context))
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                    transaction.Commit();
                }
            }
            table.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Creating the command builder on the adapter lets it generate the insert, update and
        /// delete commands from SELECT *, so it need not be stored. Generated update and delete
        /// commands need a primary key on the table. refill clears and reloads the table to pick up
        /// values assigned by the database.
        /// </summary>
        public bool PostTable(string tableName, DataTable table, bool refill = true)
        {
            try
            {
                using (SqliteConnection connection = (SqliteConnection)GetConnection())
                {
                    SqliteDataAdapter adapter = new SqliteDataAdapter("SELECT * FROM " + tableName, connection);
                    new SqliteCommandBuilder(adapter);
                    adapter.Update(table);
                    if (refill)
                    {
                        table.Clear();
                        adapter.Fill(table);
                    }
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the target table's columns in their catalogue order and keeps those that also
        /// exist in the source. Extra source columns are ignored. For example, a target (Id INTEGER
        /// PK, Name TEXT) with a source holding Id, Name and Extra inserts only Name, or Id and
        /// Name when identityInsert is true.
        /// </summary>
        public bool ExecuteBulkPost(DataTable sourceTable, string targetTableName, bool identityInsert = false, bool clearBefore = false)
        {
            NativeInfoColumn[] targetColumns = GetNativeInfoColumns(new NativeInfoTable(targetTableName));
            int keys = Array.FindAll(targetColumns, c => c.IsPrimaryKey).Length;
            List<DataColumn> columns = new List<DataColumn>();
            foreach (NativeInfoColumn nc in targetColumns)
            {
                // A single INTEGER primary key is SQLite's rowid alias, so it is skipped to let
                // SQLite assign values unless identityInsert is set. The type comparison ignores
                // case, and composite keys are always copied.
                if (!identityInsert && keys == 1 && nc.IsPrimaryKey && "INTEGER".Equals(nc.DataType, StringComparison.OrdinalIgnoreCase))
                    continue;
                int index = sourceTable.Columns.IndexOf(nc.ColumnName);
                if (index >= 0)
                    columns.Add(sourceTable.Columns[index]);
            }
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                try
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        // The clear and the inserts share one transaction. An exception leaves the
                        // block before Commit, so neither takes effect, and the catch reports it.
                        if (clearBefore)
                            ExecuteSQLText("DELETE FROM \"" + targetTableName + "\"", connection);
                        InsertRows(connection, targetTableName, sourceTable, columns);
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the before command, the bulk post and the after command, each on its own
        /// connection, so they do not commit together. The before and after commands go through the
        /// app manager's check, and the bulk post never clears the target first.
        /// </summary>
        public bool QuickLoad(DataTable table, string targetTableName, ConfigCommand commandBefore, ConfigCommand commandAfter, GingerContext commandsParametersContext, bool identityInsert = false, int countSize = 0)
        {
            if (commandBefore != null && !ExecuteCommand(commandBefore, commandsParametersContext, false))
                return false;
            if (!ExecuteBulkPost(table, targetTableName, identityInsert, false))
                return false;
            return commandAfter == null || ExecuteCommand(commandAfter, commandsParametersContext, false);
        }

        /// <summary>
        /// Reads the object type from sqlite_master. A table allows all four operations, a view
        /// allows only select, and a missing name allows none but still returns true. Only a failed
        /// connection returns false, and query exceptions propagate.
        /// </summary>
        public bool GetTableAccess(string tableName, out bool allowSelect, out bool allowInsert, out bool allowUpdate, out bool allowDelete)
        {
            allowSelect = allowInsert = allowUpdate = allowDelete = false;
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return false;
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT type FROM sqlite_master WHERE name = @name";
                    AddParameter(cmd, "@name", tableName);
                    object type = cmd.ExecuteScalar();
                    allowSelect = type != null;
                    allowInsert = allowUpdate = allowDelete = "table".Equals(type);
                }
            }
            return true;
        }

        public bool GetTableAccess(string tableName, out DataPermissionSet permissions)
        {
            permissions = new DataPermissionSet();
            bool allowSelect, allowInsert, allowUpdate, allowDelete;
            if (!GetTableAccess(tableName, out allowSelect, out allowInsert, out allowUpdate, out allowDelete))
                return false;
            permissions.AllowSelect = allowSelect;
            permissions.AllowInsert = allowInsert;
            permissions.AllowUpdate = allowUpdate;
            permissions.AllowDelete = allowDelete;
            return true;
        }

        /// <summary>
        /// Reads the row by the controller's key and requires exactly one match before copying
        /// values into the controller.
        /// </summary>
        public bool Fill(IDataSingleController controller)
        {
            DataTable table = SelectTable(controller.CommandsSet.SelectRowCommand, new GingerContext(controller.KeyFieldName, controller.PrimaryKeyValue));
            if (table == null || table.Rows.Count != 1)
                return false;
            controller.ValuesController.SetRowValues(table.Rows[0]);
            table.Dispose();
            return true;
        }

        /// <summary>
        /// Saves through the update command, and goes through the app manager's check.
        /// </summary>
        public bool Post(IDataSingleController controller)
        {
            return ExecuteCommand(controller.CommandsSet.UpdateCommand, controller.ValuesController.GetContext(), false);
        }

        public bool Fill(IDataTableController controller)
        {
            return FillTable(controller.CommandsSet.SelectCommand, controller.Table, controller.SelectContext);
        }

        public bool Post(IDataTableController controller)
        {
            return PostTable(controller.CommandsSet, controller.Table, controller.SelectContext);
        }

        #endregion

        #region SQLite catalogue

        /// <summary>
        /// Lists tables and views in name order, excluding SQLite's internal sqlite_ objects. A
        /// failed connection gives an empty array.
        /// </summary>
        public NativeInfoTable[] GetNativeInfoTables()
        {
            List<NativeInfoTable> tables = new List<NativeInfoTable>();
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return tables.ToArray();
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT name, type FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' ORDER BY name";
                    using (IDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                            tables.Add(new NativeInfoTable(reader.GetString(0)) { TableType = reader.GetString(1), Catalog = "main" });
                }
            }
            return tables.ToArray();
        }

        public NativeInfoColumn[] GetNativeInfoColumns(NativeInfoTable infoTable)
        {
            List<NativeInfoColumn> columns = new List<NativeInfoColumn>();
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return columns.ToArray();
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(@table)";
                    AddParameter(cmd, "@table", infoTable.TableName);
                    using (IDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                            columns.Add(new NativeInfoColumn(reader.GetString(1))
                            {
                                TableInfo = infoTable,
                                OrdinalPosition = Convert.ToInt32(reader[0]),
                                DataType = reader.GetString(2),
                                IsNullable = Convert.ToInt32(reader[3]) == 0 ? "YES" : "NO",
                                ColumnDefault = reader[4] as string,
                                IsPrimaryKey = Convert.ToInt32(reader[5]) > 0
                            });
                }
            }
            return columns.ToArray();
        }

        /// <summary>
        /// Derives column info from the shape of the command's result set. Failure gives an empty
        /// array.
        /// </summary>
        public NativeInfoColumn[] GetNativeInfoColumns(ConfigCommand command)
        {
            DataTable table = SelectTableEmpty(command);
            if (table == null)
                return new NativeInfoColumn[0];
            List<NativeInfoColumn> columns = new List<NativeInfoColumn>();
            foreach (DataColumn col in table.Columns)
                columns.Add(new NativeInfoColumn(col));
            table.Dispose();
            return columns.ToArray();
        }

        /// <summary>
        /// SQLite keeps no parameter catalogue: the parameters are the names in the command text
        /// </summary>
        public NativeInfoParameter[] GetNativeInfoParameters(ConfigCommand command)
        {
            List<NativeInfoParameter> parameters = new List<NativeInfoParameter>();
            // Single-quoted literals, including ones with '' escapes, are removed first so that
            // names inside strings are not matched. For example, WHERE a=@Id AND b=':x' OR c=@id
            // gives one parameter, @Id, at position 1: ':x' is removed, and @id duplicates @Id
            // when case is ignored. The first spelling is kept, and positions count from 1 in
            // order of first appearance.
            string text = Regex.Replace(command.CommandText ?? string.Empty, "'([^']|'')*'", string.Empty);
            foreach (Match m in Regex.Matches(text, @"[@:$][A-Za-z_]\w*"))
            {
                if (!parameters.Exists(p => p.ParameterName.Equals(m.Value, StringComparison.OrdinalIgnoreCase)))
                    parameters.Add(new NativeInfoParameter { ParameterName = m.Value, OrdinalPosition = parameters.Count + 1 });
            }
            return parameters.ToArray();
        }

        /// <summary>
        /// Returns the stored CREATE statement for any sqlite_master object with this name, or an
        /// empty string if none exists.
        /// </summary>
        public string GetProcedureDefinition(string procedureName)
        {
            using (IDbConnection connection = OpenConnection())
            {
                if (connection == null)
                    return string.Empty;
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT sql FROM sqlite_master WHERE name = @name";
                    AddParameter(cmd, "@name", procedureName);
                    return cmd.ExecuteScalar() as string ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Script for ConfigColumnCheck (GingerAppManager.FillTableCheckers)
        /// </summary>
        public string GenerateAddColumnScript(NativeInfoTable nt, NativeInfoColumn nc)
        {
            // The column name and type are inserted unquoted, while the table name comes from
            // GetSQLName.
            return "ALTER TABLE " + GetSQLName(nt) + " ADD COLUMN " + nc.ColumnName + " " + nc.DataType + ";";
        }

        public string GetCreateSQL(DataTable template)
        {
            return CreateTableScript(template);
        }

        #endregion

        /// <summary>
        /// Writes the tables of the data set with their rows into a new database file
        /// </summary>
        public static bool CreatDB(string fileName, DataSet data, ErrorMessageHandler handler)
        {
            // Any existing file is deleted first, so the result always starts empty. Every table
            // is created and filled in one transaction with all its columns, keys included, in
            // DataTable order. Errors go to the handler as critical with false returned, and a
            // failure after Open can leave the new file on disk without the tables.
            try
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + fileName + ";Version=3;"))
                {
                    connection.Open();
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        foreach (DataTable table in data.Tables)
                        {
                            using (IDbCommand cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = CreateTableScript(table);
                                cmd.ExecuteNonQuery();
                            }
                            List<DataColumn> columns = new List<DataColumn>();
                            foreach (DataColumn col in table.Columns)
                                columns.Add(col);
                            InsertRows(connection, table.TableName, table, columns);
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                handler.SetError(ex.Message, MessageLevel.critical);
                return false;
            }
            return true;
        }
    }
}
