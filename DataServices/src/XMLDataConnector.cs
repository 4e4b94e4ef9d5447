/*
 * Data connector that keeps each table as one XML file in a folder named by DataPath under the
 * application home path. The file name comes from the table name or from a select command's text,
 * with ".xml" added when missing. SetAppManager must be called before any file operation: it
 * stores the manager, requires a ConfigDataConnector whose extended properties set DataPath, and
 * creates the folder, while GetPath reads _appManager and so fails before that call or after
 * Release. Reads load files with DataTable.ReadXml, and writes save the whole table with WriteXml
 * and its embedded schema, so later reads can rebuild the columns. File errors are reported
 * through SendMessage and returned as false or null; only query commands with file-execution
 * syntax are accepted, and many interface members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;

namespace DataServices
{
    public class XMLDataConnector : DataConnectorBase, IDataConnector
    {
        /// <summary>
        /// Set by SetAppManager or SetConfig and cleared by Release; it supplies ConfigID, the
        /// display name and the description.
        /// </summary>
        ConfigDataConnector _config;
        /// <summary>
        /// Set by SetAppManager and cleared by Release; GetPath and both message helpers depend on
        /// it.
        /// </summary>
        GingerAppManager _appManager;

        /// <summary>
        /// Drops the message silently when no manager is set. The source name is the config's
        /// display name, or DataPath when no config is held.
        /// </summary>
        private void SendMessage(String message, MessageLevel level)
        {
            if (this._appManager != null)
            {
                string objName = DataPath;
                if (_config != null)
                    objName = _config.DisplayName;
                _appManager.SendMessage(message, objName, level, false, false);
            }
        }

        /// <summary>
        /// Uses the same source-name rule as SendMessage but shows a popup.
        /// </summary>
        private void SendPopupMessage(string message, MessageLevel level)
        {
            if (_appManager != null)
            {
                string objName = DataPath;
                if (_config != null)
                    objName = _config.DisplayName;
                _appManager.SendPopupMessage(message, objName, level);
            }
        }

        /// <summary>
        /// Gets full data path
        /// </summary>
        /// <returns>String value with full path</returns>
        private String GetPath()
        {
            // Throws NullReferenceException when no manager is set. If DataPath is an absolute
            // path, Path.Combine returns it unchanged and the home path is ignored.
            return Path.Combine(this._appManager.HomePath, DataPath);
        }

        /// <summary>
        /// Gets data table file name with absolute path
        /// </summary>
        /// <param name="table">Data table from which is taken name</param>
        /// <returns>Full file name to XML data table</returns>
        private String GetTableFileName(DataTable table)
        {
            return GetTableFileName(table.TableName);
        }

        /// <summary>
        /// Gets data table file name with absolute path
        /// </summary>
        /// <param name="cmd">Command configuration from where command text is taken as table name</param>
        /// <returns>Full file name to XML data table</returns>
        private String GetTableFileName(ConfigCommand cmd)
        {
            return GetTableFileName(cmd.CommandText);
        }

        /// <summary>
        /// Gets data table file name with absolute path
        /// </summary>
        /// <param name="tableName">Name of the table. If the formatting ".xml" is at the end it is considered as file name</param>
        /// <returns>Full file name to XML data table</returns>
        private String GetTableFileName(String tableName)
        {
            // Example: "Prices" resolves to <data folder>\Prices.xml, while "Prices.XML" is used
            // as it stands because the suffix check ignores case.
            if (tableName.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                return Path.Combine(GetPath(), tableName);
            else
            {
                String name = tableName + ".xml";
                return Path.Combine(GetPath(), name);
            }
        }

        /// <summary>
        /// Gets table name from command's configuration
        /// </summary>
        /// <param name="cmd">Command configuration</param>
        /// <returns>String value with table name</returns>
        private String GetTableName(ConfigCommand cmd)
        {
            // Strips the four-character ".xml" suffix, so "Prices.xml" gives "Prices". Passing the
            // result to GetTableFileName leads back to the same file.
            if (cmd.CommandText.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                return cmd.CommandText.Substring(0, cmd.CommandText.Length - 4);
            else
                return cmd.CommandText;
        }

        /// <summary>
        /// Folder under the home path, or an absolute path. It is also reported as DataSourceName
        /// and used as the message source when no config is held.
        /// </summary>
        [Configurable]
        public String DataPath { get; set; }

        public bool QuickLoadSupported 
        { 
            get { return false; }
        }

        public int ConfigID
        {
            get
            {
                // Throws NullReferenceException until a config has been set.
                return _config.ID;
            }
        }

        public GingerAppManager AppManager
        {
            get
            {
                return this._appManager;
            }
        }

        public string DataSourceName
        {
            get
            {
                return DataPath;
            }
        }

        public bool IsDatabaseConnector
        {
            get
            {
                return false;
            }
        }

        public bool OutputParametersSupported
        {
            get
            {
                return false;
            }
        }

        public bool TransactionSupported
        {
            get
            {
               return false;
            }
        }

        public DataTable AddData(ConfigCommandSet cmdSet, GingerContext context)
        {
            throw new NotImplementedException();
         }

        public void Dispose()
        { 
            throw new NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, GingerContext context, bool wasChecked = false)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, GingerContext[] contextArray)
        {
            throw new NotImplementedException();
        }

        public object ExecuteScalar(ConfigCommand command, GingerContext context)
        {
            throw new NotImplementedException();
        }

        public bool Fill(IDataSingleController controller)
        {
            throw new NotImplementedException();
        }

        public bool Fill(IDataTableController controller)
        {
            // If table name is empty it take it from command
            if (string.IsNullOrEmpty(controller.Table.TableName))
                controller.Table.TableName = GetTableName(controller.CommandsSet.SelectCommand);
                
            // Getting table file name
            var fileName = GetTableFileName(controller.Table);

            // If data file (table) does not exists
            if (File.Exists(fileName) == false)
                return true;

            // Reads xml file
            try
            {
                // Rows are cleared first so the file's rows replace the old ones rather than join
                // them. AcceptChanges then marks the loaded rows unchanged, so they do not look
                // like pending additions.
                controller.Table.Rows.Clear();
                controller.Table.ReadXml(fileName);
                controller.Table.AcceptChanges();
            }
            catch (Exception ex)
            {
                SendMessage(ex.Message, MessageLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes one of three paths. With no command it reads the file named after the table. With
        /// a file-execution command it reads the file named by the command text. Any other command
        /// syntax is reported and returns false. A missing file returns true without loading
        /// anything. Unlike Fill, existing rows are not cleared first and the context is not used.
        /// </summary>
        public bool FillTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            if (selectCommand == null)
            {
                String fileName = GetTableFileName(table);
                if (File.Exists(fileName))
                {
                    try
                    {
                        table.ReadXml(fileName);
                    }
                    catch (Exception e)
                    {
                        SendMessage(e.Message, MessageLevel.Error);
                        return false;
                    }
                }
            }
            else
            {
                if (selectCommand.Syntax == CommandSyntaxType.ExecuteToFile)
                {
                    String fileName = GetTableFileName(selectCommand);
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            table.ReadXml(fileName);
                        }
                        catch (Exception ex)
                        {
                            SendMessage(ex.Message, MessageLevel.Error);
                            return false;
                        }
                    }
                }
                else
                {
                    // Only the file-execution syntax is accepted here, matching
                    // ValidateConfigCommand.
                    SendMessage("Incorrect command type " + selectCommand.DisplayName, MessageLevel.Error);
                    return false;
                }
            }
            return true;
        }

        public string GetDescription()
        {
            if (_config == null)
                return String.Empty;
            else
                return _config.Description;
        }

        public string GetDisplayName()
        {
            if (_config == null)
                return String.Empty;
            else
                return _config.DisplayName;
        }

        public NativeInfoColumn[] GetNativeInfoColumns(ConfigCommand command)
        {
            // The command text is used directly, so it resolves to the same file with or without
            // the ".xml" suffix.
            String fileName = GetTableFileName(command.CommandText);
            if (File.Exists(fileName))
            {
                var dtSchema = new DataTable();

                try
                {
                    // The whole file, rows included, is loaded only to learn its columns.
                    dtSchema.ReadXml(fileName);
                }
                catch (Exception ex)
                {
                    SendMessage(ex.Message, MessageLevel.Error);
                    dtSchema.Dispose();
                    // A read error gives an empty array, the same as a missing file, once the
                    // message has been sent.
                    return new NativeInfoColumn[] { };
                }

                var infoColumns = new List<NativeInfoColumn>();

                // One NativeInfoColumn per column, in the table's column order.
                for (int i = 0; i < dtSchema.Columns.Count; i++)
                    infoColumns.Add(new NativeInfoColumn(dtSchema.Columns[i]));

                dtSchema.Clear();
                dtSchema.Dispose();
                return infoColumns.ToArray();
            }

            return new NativeInfoColumn[] { };
        }

        public NativeInfoParameter[] GetNativeInfoParameters(ConfigCommand command)
        {
            return new NativeInfoParameter[] { };
        }

        /// <summary>
        /// Grants select, insert, update and delete for any name, including names with no file.
        /// </summary>
        public bool GetTableAccess(string tableName, out bool allowSelect, out bool allowInsert, out bool allowUpdate, out bool allowDelete)
        {
            allowSelect = true;
            allowInsert = true;
            allowUpdate = true;
            allowDelete = true;

            return true;
        }

        /// <summary>
        /// Copies the four flags from the other overload into a new DataPermissionSet. Because that
        /// overload returns true, this one does too.
        /// </summary>
        public bool GetTableAccess(string tableName, out DataPermissionSet permissions)
        {
            permissions = new DataPermissionSet();

            bool allowSelect, allowInsert, allowUpdate, allowDelete;
            if (GetTableAccess(tableName, out allowSelect, out allowInsert, out allowUpdate, out allowDelete))
            {
                permissions.AllowSelect = allowSelect;
                permissions.AllowInsert = allowInsert;
                permissions.AllowUpdate = allowUpdate;
                permissions.AllowDelete = allowDelete;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets list of the tables in repository
        /// </summary>
        /// <returns>Array of strings representing table names</returns>
        public String[] GetTableNames()
        {
            // Returns file names with their extension, such as "Prices.xml", not full paths;
            // GetTableFileName accepts these unchanged. The folder is created by SetAppManager,
            // and Directory.GetFiles throws if it is missing.
            var path = GetPath();

            var names = Directory.GetFiles(path, "*.xml");
            var list = new List<String>();
            for (int i = 0; i < names.Length; i++)
            {
                FileInfo info = new FileInfo(names[i]);
                list.Add(info.Name);
            }
            return list.ToArray();
        }

        public void InitConnectionString()
        {
        }

        /// <summary>
        /// Unlike FillTable, it does not check that the file exists, so a missing file surfaces as
        /// a ReadXml exception and returns false.
        /// </summary>
        public bool LoadTable(ConfigCommand selectCommand, System.Data.DataTable table, GingerContext context)
        {
            if (selectCommand.Syntax == CommandSyntaxType.ExecuteToFile)
            {
                try
                {
                    table.ReadXml(GetTableFileName(selectCommand.CommandText));
                }
                catch (Exception ex)
                {
                    SendMessage(ex.Message, MessageLevel.Error);
                    return false;
                }
            }
            else
            {
                // Sent straight through _appManager under a fixed source name instead of through
                // SendMessage, so a null manager throws here.
                _appManager.SendMessage("Configuration command is not file", "Error configuration", MessageLevel.Error, false, false);
                return false;
            }
            return true;
        }

        public bool Post(IDataSingleController controller)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The file name comes from Table.TableName alone; unlike Fill and PostTable, an empty name
        /// is not taken from a command. The whole table is rewritten with its schema, and
        /// AcceptChanges runs only after a successful write, so a failed write leaves the row
        /// changes pending.
        /// </summary>
        public bool Post(IDataTableController controller)
        {
            try
            {
                controller.Table.WriteXml(GetTableFileName(controller.Table), XmlWriteMode.WriteSchema);
                controller.Table.AcceptChanges();
            }
            catch (Exception ex)
            {
                SendMessage(ex.Message, MessageLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills an empty table name from the select command, as Fill does, so the file written
        /// matches the one Fill would read. The select context is not used.
        /// </summary>
        public bool PostTable(ConfigCommandSet cmdSet, DataTable table, GingerContext selectContext)
        {
            if (String.IsNullOrEmpty(table.TableName))
                table.TableName = GetTableName(cmdSet.SelectCommand);

            String fileName = GetTableFileName(table.TableName);

            try
            {
                table.WriteXml(fileName, XmlWriteMode.WriteSchema);
                // Runs only after WriteXml succeeds, so on failure the table still holds its
                // unsaved changes.
                table.AcceptChanges();
            }
            catch (Exception e)
            {
                SendMessage(e.Message, MessageLevel.Error);
                return false;
            }

            return true;
        }

        public bool QuickLoad(DataTable table, string targetTableName, ConfigCommand commandBefore, ConfigCommand commandAfter, GingerContext commandsParametersContext, bool identityInsert = false, int countSize = 0)
        {
            throw new NotImplementedException();
        }

        public bool RefreshRow(DataRow row, ConfigCommand commnad)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Afterwards messages are dropped, and GetPath and ConfigID throw until SetAppManager runs
        /// again.
        /// </summary>
        public void Release()
        {
            _appManager = null;
            _config = null;
        }

        /// <summary>
        /// The table is named by stripping ".xml" from the command text, and that name resolves
        /// back to the same file. The context is ignored, and a missing or unreadable file gives
        /// null after a message.
        /// </summary>
        public DataTable SelectTable(ConfigCommand selectCommand, GingerContext selectContext)
        {
            String fileName = GetTableFileName(selectCommand.CommandText);

            try
            {
                DataTable table = new DataTable(GetTableName(selectCommand));
                table.ReadXml(GetTableFileName(table));
                return table;
            }
            catch (Exception ex)
            {
                SendMessage(ex.Message, MessageLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads the stored file to get its columns, then removes every row, so the caller gets the
        /// table's structure with no data. Errors give null after a message.
        /// </summary>
        public DataTable SelectTableEmpty(ConfigCommand selectCommand)
        {
            String fileName = GetTableFileName(selectCommand.CommandText);
            try
            {
                DataTable table = new DataTable(GetTableName(selectCommand));
                table.ReadXml(GetTableFileName(table));
                table.Rows.Clear();
                table.AcceptChanges();
                return table;
            }
            catch (Exception e)
            {
                SendMessage(e.Message, MessageLevel.Error);
                return null;
            }
        }
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            // The manager is stored before the config check, so it remains set even when the
            // config is rejected.
            _appManager = value;

            // If there is no application manager
            if (_appManager == null)
                return false;

            if (configItem is ConfigDataConnector)
            {
                _config = configItem as ConfigDataConnector;

                // DataPath is applied from the config here, before GetPath uses it to create the
                // folder.
                _config.GetExtendedConfigProperties().Apply(this);
            }
            else
            {
                // Any config type other than ConfigDataConnector is reported and rejected.
                _appManager.SendConfigurationError(this, configItem);
                return false;
            }

            // Creating directory for data
            if (Directory.Exists(GetPath()) == false)
            {
                try
                {
                    Directory.CreateDirectory(GetPath());
                }
                catch (Exception ex)
                {
                    SendMessage(ex.Message, MessageLevel.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike SetAppManager, it ignores other config types silently and does not create the
        /// folder.
        /// </summary>
        public void SetConfig(ConfigItem configItem)
        {
            if (configItem is ConfigDataConnector)
            {
                _config = configItem as ConfigDataConnector;

                _config.GetExtendedConfigProperties().Apply(this);
            }
        }

        /// <summary>
        /// Testing creates the folder as a side effect; any failure returns false with no message.
        /// </summary>
        public bool TestConnection()
        {
            // Creating directory for data
            if (Directory.Exists(GetPath()) == false)
            {
                try
                {
                    Directory.CreateDirectory(GetPath());
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same rules as the overload above but returns the exception text through
        /// errorMessage.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;

            // Creating directory for data
            if (Directory.Exists(GetPath()) == false)
            {
                try
                {
                    Directory.CreateDirectory(GetPath());
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    return false;
                }
            }

            return true;
        }

        public bool ValidateConfigCommand(ConfigCommand cmdInfo)
        {
            // Accepts only query commands with file-execution syntax, the one combination
            // FillTable and LoadTable read.
            if (cmdInfo.Method == CommandMethod.Query && cmdInfo.Syntax == CommandSyntaxType.ExecuteToFile)
                return true;

            return false;
        }

        public string GetProcedureDefinition(string procedureName)
        {
            return string.Empty;
        }


        #region Not Implemented

        public DataRow AddData(IDataTableController controller, GingerContext context)
        {
            throw new NotImplementedException();
        }

        public bool FillTable(string tableName, DataTable table)
        {
            throw new NotImplementedException();
        }

        public bool PostTable(string tableName, DataTable table, bool refill = true)
        {
            throw new NotImplementedException();
        }

        public ValueControllerSet CreateInputParamValuesController(ConfigCommand cmdInfo)
        {
            throw new NotImplementedException();
        }

        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, System.Data.DataTable sourceParamTable, bool sendAppProgress = false)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteBulkPost(DataTable sourceTable, string targetTableName, bool identityInsert = false, bool clearBefore = false)
        {
            // Reports a configuration error and returns false instead of throwing like the members
            // around it. It uses the AppManager property, so it throws when no manager is set.
            AppManager.SendConfigurationError("Not supported");
            return false;
        }

        public bool ExecuteCommand(ConfigCommand command, object keyValue, object changeValue, out string outputMacros)
        {
            throw new NotImplementedException();
        }

        public NativeInfoTable[] GetNativeInfoTables()
        {
            throw new NotImplementedException();
        }

        public NativeInfoColumn[] GetNativeInfoColumns(NativeInfoTable infoTable)
        {
            throw new NotImplementedException();
        }

        #endregion Not Implemented

        #region Transaction
        public bool ExecuteCommand(ConfigCommand command, ConfigCommand refillContextCommand, GingerContext context)
        {
            throw new NotImplementedException();
        }

        public bool FillTable(DataTable table, string sql)
        {
            throw new NotImplementedException();
        }

        public System.Data.IDbConnection GetConnection()
        {
            throw new NotImplementedException();
        }

        public bool ExecuteScalar(ConfigCommand command, GingerContext context, System.Data.IDbConnection connection, out object result)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, System.Data.IDbConnection connection, GingerContext context)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteCommand(ConfigCommand command, IDbTransaction transaction, GingerContext context)
        {
            throw new NotImplementedException();
        }

        public void ExecuteSQLText(string sql, IDbConnection connection)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Query On Connection

        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext, IDbConnection connection)
        {
            throw new NotImplementedException();
        }

        public void AddParameterWithValue(IDbCommand cmd, Dictionary<string, object> paramDict)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
