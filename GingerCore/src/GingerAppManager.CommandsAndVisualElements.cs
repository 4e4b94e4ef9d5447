/*
 * Runs configured commands through data connectors, reads scalar, string, object and key-and-name
 * results from them, edits single values through dialogs, and shows visual components and
 * documents. The ID-based overloads first look up the ConfigCommand in ConfigManager.Commands and
 * resolve its IDataConnector. Some of them then pass the lock and check commands in
 * ExecutingCommandCheck before delegating to the connector. A missing command or connector gives
 * false, null or an empty array, usually after a message from SendConfigurationError or
 * SendMessage. SelectStrings caches results per command ID in _autoCompleteCasheDict. The editing
 * methods write to a ValueController only when the chosen dialog or selector reports success.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;

using System.Text;
using GingerCore.Config;

namespace GingerCore
{
    public partial class GingerAppManager
    {
        /// <summary>
        /// InsertDataReturnID is looked up by name and called through reflection rather than
        /// through IDataConnector. The new ID comes back in the argument array, and true is
        /// returned only when the method's result text parses as a boolean that is true.
        /// </summary>
        public bool ExecuteInsertCommandReturnID(ConfigCommand cmdInfo, GingerContext context, out object id)
        {
            id = null;


            IDataConnector dataConnector = GetDataConnector(cmdInfo.DataConnectorID);

            MethodInfo m = dataConnector.GetType().GetMethod("InsertDataReturnID");
            if (m == null)
            {
                SendConfigurationError("Method 'InsertDataReturnID' not found in " + dataConnector.GetDisplayName());
                return false;
            }
            
            object[] values = new object[3];            
            values[0] = cmdInfo;
            values[1] = context;
            // The third slot starts as null and is where Invoke writes back an out or ref argument
            // after the call.
            values[2] = id;

            string res = m.Invoke(dataConnector, values).ToString();
            bool r;
            // A result whose text does not parse as a boolean gives false and leaves id null, even
            // if the call wrote something into values[2].
            if (bool.TryParse(res, out r))
            {
                // The ID is read from the argument array, not from a variable, because Invoke only
                // writes back into the array it was given.
                id = values[2];
                return r;
            }

            return false;            
        }


        /// <summary>
        /// Calls the connector's UpsetData method by reflection with the insert, update and
        /// existence-check commands, the key field name and the source table, in that order.
        /// Success is the boolean parsed from the method's result text; any other text counts as
        /// failure.
        /// </summary>
        public bool ExecuteUpset(ConfigCommand cmdInsert, ConfigCommand cmdUpdate, ConfigCommand cmdExist, string keyField, DataTable sourceTable)
        {


            IDataConnector dataConnector = GetDataConnector(cmdInsert.DataConnectorID);

            MethodInfo m = dataConnector.GetType().GetMethod("UpsetData");
            if (m == null)
            {
                SendConfigurationError("Method 'UpsetData' not found in " + dataConnector.GetDisplayName());
                return false;
            }

            object[] values = new object[5];
            values[0] = cmdInsert;
            values[1] = cmdUpdate;
            values[2] = cmdExist;
            values[3] = keyField;
            values[4] = sourceTable;


       string res = m.Invoke(dataConnector, values).ToString();
        bool r;
            if (bool.TryParse(res, out r))
            {
                return r;
            }

            return false;            
        }

        /// <summary>
        /// Runs each check command as a scalar, in order, and collects every failed one rather than
        /// stopping at the first. Any failure produces a single critical message for the named
        /// command and a false result; an empty array passes.
        /// </summary>
        public bool ExecutingCommandCheck(ConfigCommand[] checks, string commandDisplayName, GingerContext context)           
        {
            List<ConfigCommand> errors = new List<ConfigCommand>(checks.Length);
            foreach (ConfigCommand check in checks)
            {
                // A check passes only when its scalar converts to 0. A count such as 2 marks it
                // failed, and so does the -1 given as the second argument to ValueAsInteger.
                int errorCount = ValueUtils.ValueAsInteger(ExecuteScalar(check.ID, context), -1);
                if (errorCount != 0)
                {
                    errors.Add(check);
                }
            }

            if (errors.Count >0)
            {
                // The message is a header line followed by one line per failed check, "DisplayName
                // (Description)", with the parenthesis left out when the description is blank.
                // Lines are joined with CRLF and there is no trailing break; two failures give
                // three lines.
                StringBuilder errorMsg = new StringBuilder();
                errorMsg.Append("Команда не прошла проверку:");
                errorMsg.Append("\r\n");
                for (int i = 0; i < errors.Count; i++)
                {
                    errorMsg.Append(errors[i].DisplayName);
                    if (!string.IsNullOrWhiteSpace(errors[i].Description))
                    {
                        errorMsg.Append(" (");
                        errorMsg.Append(errors[i].Description);
                        errorMsg.Append(")");
                    }
                    if (i < errors.Count - 1)
                    {
                        errorMsg.Append("\r\n");
                    }
                }

                SendMessage(errorMsg.ToString(), commandDisplayName, MessageLevel.critical, false);
                return false;
            }

            return true;
        }

        public bool ExecutingCommandCheck(ConfigCommand cmdInfo, GingerContext context)
        {
            // A locked command is refused with a rights message before any of its check commands
            // runs.
            if (cmdInfo.Locked)
            {
                SendMessage("Нет достаточных прав для выполнения команды '" + cmdInfo.DisplayName + "'", "Недостаточно прав", MessageLevel.critical, false);
                return false;
            }

            // A command without check commands passes once the lock test is through.
            if (!cmdInfo.CheckCommandsExists())
            {
                return true;
            }

            var checks = cmdInfo.GetCheckCommands();
            return ExecutingCommandCheck(checks, cmdInfo.DisplayName, context);
        }


        public bool ExecutingCommandCheck(int configCommandID, GingerContext context)
        {
            // A missing ID is reported as a configuration error and counts as a failed check.
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);

            if (cmdInfo == null)
            {
                SendConfigurationError("Команда не найдена");
                return false;
            }

            return ExecutingCommandCheck(cmdInfo, context);
        }


        /// <summary>
        /// The order is: look up the command, resolve the connector, run the lock and check
        /// commands, then execute. A missing connector returns false without a message from this
        /// method. After a successful run, a macro named in the context is also run, and its
        /// outcome never changes the returned result.
        /// </summary>
        public bool ExecuteCommand(int configCommandID, GingerContext context, IDbConnection connection = null)
        {

            //проверяем процедуру которую надо выполнить
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Configuration for command with ID #" + configCommandID + " not found!");
                return false;
            }

            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null)
            {
                return false;
            }

            if (!ExecutingCommandCheck(cmdInfo, context))
            {
                return false;
            }

            bool result;
            // Without a caller connection, the connector's own connection overload is used and
            // true is passed as its third argument; otherwise the command runs on the given
            // connection.
            if (connection == null)
            {
                result = connector.ExecuteCommand(cmdInfo, context, true);
            }
            else
            {
                result = connector.ExecuteCommand(cmdInfo, connection, context);
            }


            if (result)
            {
                // The macro is a method name taken from the context entry MACROS_PARAMETER_NAME
                // and run on this manager through ExecuteMethod. A blank name is ignored. A
                // failure or an exception is only shown as a warning.
                if (context.Contains(MACROS_PARAMETER_NAME))
                {
                    string macrosName = context[MACROS_PARAMETER_NAME].ToString();

                    if (!string.IsNullOrWhiteSpace(macrosName))
                    {
                        try
                        {
                            string error;
                            if (!ExecuteMethod(this,macrosName,  context, out error))
                            {
                                SendMessage(error, cmdInfo.DisplayName, MessageLevel.warning, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            SendMessage(ex, "Application", MessageLevel.warning);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the connection overload, this runs no lock or check commands; it only resolves
        /// the connector and executes the command inside the given transaction.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand cmd, GingerContext context, IDbTransaction transaction)
        {
            IDataConnector connector = GetDataConnector(cmd);
            if (connector == null)
            {
                SendConfigurationError("Не указан коннектор для команды " + cmd.DisplayName);
                return false;
            }

            return connector.ExecuteCommand(cmd, transaction, context);
        }

        /// <summary>
        /// Resolves the connector through GetDataConnectorOfCommand by ID rather than from the
        /// command object, and, like the other transaction overload, skips the lock and check
        /// commands.
        /// </summary>
        public bool ExecuteCommand(int configCommandID, GingerContext context, IDbTransaction transaction)
        {
            //проверяем процедуру которую надо выполнить
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Configuration for command with ID #" + configCommandID + " not found!");
                return false;
            }

            IDataConnector connector = GetDataConnectorOfCommand(configCommandID);
            if (connector == null)
            {
                SendConfigurationError("Не указан коннектор для команды " + configCommandID);
                return false;
            }

            return connector.ExecuteCommand(cmdInfo, transaction, context);
        }

        /// <summary>
        /// Checks are run before executing, as in the ID-based connection overload, but without the
        /// macro step afterwards. A missing connector returns false with no message here.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand cmdInfo, GingerContext context)
        {
            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null) return false;
            if (!ExecutingCommandCheck(cmdInfo, context))
            {
                return false;
            }

            return connector.ExecuteCommand(cmdInfo, context, true);
        }

        /// <summary>
        /// Parameters come from sourceParametersTable rather than from a context, and this overload
        /// runs no lock or check commands before executing; false is passed as the connector's
        /// third argument.
        /// </summary>
        public bool ExecuteCommand(int configCommandID, DataTable sourceParametersTable)
        {
            //проверяем процедуру которую надо выполнить
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Configuration for command with ID #" + configCommandID.ToString() + " not found!");
                return false;
            }

            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null) return false;
            return connector.ExecuteCommand(cmdInfo, sourceParametersTable, false);
        }

        /// <summary>
        /// The whole context array is handed to the connector in one call, with no lock or check
        /// commands.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand cmdInfo, GingerContext[] contextArray)
        {
            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null) return false;
            return connector.ExecuteCommand(cmdInfo, contextArray);
        }

        public bool ExecuteCommand(int configCommandID, GingerContext[] contextArray)
        {
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Configuration for command with ID #" + configCommandID + " not found!");
                return false;
            }
            return ExecuteCommand(cmdInfo, contextArray);
        }

        public bool ExecuteInplaceEdit(int configCommandID, object keyValue, object changeValue)
        {
            // Looks the command up by ID and delegates to the ConfigCommand overload, reporting a
            // missing ID as a configuration error.
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Configuration for command with ID #" + configCommandID + " not found!");
                return false;
            }
            return ExecuteInplaceEdit(cmdInfo, keyValue, changeValue);
        }

        public bool ExecuteInplaceEdit(ConfigCommand cmd, object keyValue, object changeValue)
        {
            IDataConnector connector = GetDataConnector(cmd);
            if (connector == null)
            {
                return false;
            }

            // A CompaundItem is reduced to its Key, so the connector receives the stored key
            // rather than the display item. The connector's error text in exMsg is not used, and
            // false is returned on any failure.
            if (changeValue is CompaundItem)
            {
                string exMsg;
                if (connector.ExecuteCommand(cmd, keyValue, ((CompaundItem)changeValue).Key, out exMsg))
                {
                    return true;
                }
            }
            else
            {
                string exMsg;
                if (connector.ExecuteCommand(cmd, keyValue, changeValue, out exMsg))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a context with RecID as the key and RecVal as the new value (a CompaundItem's
        /// Key), then goes through ExecuteCommand. As a result, unlike the other in-place
        /// overloads, the lock and check commands and the macro step apply here.
        /// </summary>
        public bool ExecuteInplaceEdit(int commandID, object keyValue, object changeValue, IDbConnection connection)
        {
            GingerContext context = new GingerContext();
            if (changeValue is CompaundItem)
            {
                context.Add("RecID", keyValue);
                context.Add("RecVal", ((CompaundItem)changeValue).Key);
            }
            else
            {
                context.Add("RecID", keyValue);
                context.Add("RecVal", changeValue);
            }
            return ExecuteCommand(commandID, context, connection);
        }

        public bool ExecuteInplaceEdit(ConfigInEditItem config, GingerContext context)
        {
            // The editor is created from the configured type name. If the object is not an
            // IInplaceEditor, or if SetAppManager refuses the configuration, nothing is executed.
            var editor = this.Factory.CreateObject(config.EditorTypeName) as IInplaceEditor;

            if (editor == null)
            {
                return false;                
            }

            if (!editor.SetAppManager(this, config))
            {
                return false;
            }

            return editor.Execute(context);

        }

        //получить данные

        public bool ExecuteRefresh(ConfigCommand selectRowCommand, DataRow row)
        {
            // Reloads the given row through the connector with selectRowCommand; false when no
            // connector resolves.
            IDataConnector connector = GetDataConnector(selectRowCommand);

            if (connector == null)
            {
                return false;
            }

            return connector.RefreshRow(row, selectRowCommand);
        }

        //выполнение в виде скаляра

        public object ExecuteScalar(int configCommandID, GingerContext context)
        {
            // Returns null for a missing command, a command that is not a scalar, a missing
            // connector, or a genuine null result, so callers cannot tell these apart. The out
            // overload below separates them.
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                this.SendConfigurationCommandMissingError(configCommandID, "get a scalar value");
                return null;
            }

            // Only commands whose Method is scalar, or one of its aliases such as ExecuteScalar,
            // are run here.
            if (cmdInfo.Method != CommandMethod.scalar)
            {
                SendConfigurationError(cmdInfo.DisplayName + " is not a scalar command! ");
                return null;
            }

            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null)
            {
                return null;
            }

            return connector.ExecuteScalar(cmdInfo, context);
        }

        /// <summary>
        /// Returns false only for a missing command, a wrong method or a missing connector. A
        /// successful call returns true even when the scalar itself is null.
        /// </summary>
        public bool ExecuteScalar(int configCommandID, GingerContext context, out object result)
        {
            result = null;

            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                this.SendConfigurationCommandMissingError(configCommandID, "get a scalar value");
                return false;
            }

            if (cmdInfo.Method != CommandMethod.scalar)
            {
                SendConfigurationError(cmdInfo.DisplayName + " is not a scalar command! ");
                return false;
            }

            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null)
            {
                return false;
            }

            result = connector.ExecuteScalar(cmdInfo, context);
            return true;
        }

        /// <summary>
        /// Takes the command object directly, so there is no scalar-method check; the connector's
        /// own result decides the return value.
        /// </summary>
        public bool ExecuteScalar(ConfigCommand cmd, GingerContext context, IDbConnection connection, out object result)
        {
            result = null;
            IDataConnector connector = GetDataConnector(cmd);
            if (connector == null) return false;
            return connector.ExecuteScalar(cmd, context, connection, out result);
        }

        /// <summary>
        /// Same lookups and scalar check as the overload without a connection, but the connector's
        /// success flag is returned instead of true.
        /// </summary>
        public bool ExecuteScalar(int configCommandID, GingerContext context, IDbConnection connection, out object result)
        {
            result = null;

            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                this.SendConfigurationCommandMissingError(configCommandID, "get a scalar value");
                return false;
            }

            if (cmdInfo.Method != CommandMethod.scalar)
            {
                SendConfigurationError(cmdInfo.DisplayName + " is not a scalar command! ");
                return false;
            }

            IDataConnector connector = GetDataConnector(cmdInfo);
            if (connector == null)
            {
                return false;
            }
            return connector.ExecuteScalar(cmdInfo, context, connection, out result);
        }

        //выбор определенного контекста


        public GingerContext ExecuteContext(int configCommandID, GingerContext selectContext)
        {
            // Returns a context built from the first row the command selects, and an empty context
            // for a missing command or connector, a null table or no rows, so callers never get
            // null. A missing command is reported only in DevelopeMode.
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                if (DevelopeMode)
                {
                    SendConfigurationError("Command with ID #" + configCommandID.ToString() + " not found for select context");
                }
                return new GingerContext();
            }

            IDataConnector connector = GetDataConnector(cmdInfo.DataConnectorID);
            if (connector == null)
            {
                return new GingerContext();
            }

            DataTable table = connector.SelectTable(cmdInfo, selectContext);
            if (table == null)
            {
                return new GingerContext();
            }

            if (table.Rows.Count == 0)
            {
                table.Dispose();
                return new GingerContext();
            }


            // Rows after the first are ignored, and the table is disposed once the context has
            // been built from its first row.
            GingerContext result = new GingerContext(table.Rows[0]);
            table.Dispose();
            return result;
        }


        /// <summary>
        /// Only database connectors can produce a reader; others are reported and give null. The
        /// reader is not closed here. SelectStrings, for example, closes its own reader after
        /// reading.
        /// </summary>
        public IDataReader ExecuteReader(int configCommandID, GingerContext context)
        {
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Unable to find command with ID #" + configCommandID + " in configuration");
                return null;
            }

            IDataConnector connector = GetDataConnector(cmdInfo.DataConnectorID);
            if (connector == null)
            {
                SendMessage("Data connector not found for command ", cmdInfo.DisplayName, MessageLevel.critical);
                return null;
            }

            if (!connector.IsDatabaseConnector)
            {
                SendConfigurationError("Data connector for command " + cmdInfo.DisplayName + " is not db connector");
                return null;
            }


            return connector.CreateReader(cmdInfo, context);
        }

        /// <summary>
        /// Same checks as the overload without a connection, with the reader created on the
        /// caller's connection.
        /// </summary>
        public IDataReader ExecuteReader(int configCommandID, GingerContext context, IDbConnection connection)
        {
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendConfigurationError("Unable to find command with ID #" + configCommandID + " in configuration");
                return null;
            }

            IDataConnector connector = GetDataConnector(cmdInfo.DataConnectorID);
            if (connector == null)
            {
                SendMessage("Data connector not found for command ", cmdInfo.DisplayName, MessageLevel.critical);
                return null;
            }

            if (!connector.IsDatabaseConnector)
            {
                SendConfigurationError("Data connector for command " + cmdInfo.DisplayName + " is not db connector");
                return null;
            }

            return connector.CreateReader(cmdInfo, context, connection);
        }

        /// <summary>
        /// Returns true exactly when the reader was created, so a false result means the out reader
        /// is null.
        /// </summary>
        public bool ExecuteReader(out IDataReader result, int configCommandID, GingerContext context)
        {

            result = this.ExecuteReader(configCommandID, context);
            if (result == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool ExecuteReader(out IDataReader result, int configCommandID, GingerContext context, IDbConnection connection)
        {

            result = this.ExecuteReader(configCommandID, context, connection);
            if (result == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //NATIVE
        public NativeInfoParameter[] GetNativeInfoParameters(ConfigCommand cmd)
        {
            // A command whose connector cannot be resolved yields an empty parameter array rather
            // than null.
            IDataConnector connector = GetDataConnector(cmd.DataConnectorID);
            if (connector == null)
            {
                SendConfigurationError(cmd.DisplayName + " - connector not exists");
                return new NativeInfoParameter[0];
            }
            return connector.GetNativeInfoParameters(cmd);
        }

        /// <summary>
        /// Looks the command up by ID, reporting a missing one and returning an empty array.
        /// </summary>
        public NativeInfoParameter[] GetNativeInfoParameters(int commandID)
        {
            ConfigCommand cmd = ConfigManager.Commands.Find(commandID);
            if (cmd == null)
            {
                SendConfigurationError("Command with ID #" + commandID.ToString() + " not found");
                return new NativeInfoParameter[0];
            }
            return GetNativeInfoParameters(cmd);
        }

        //Select STRINGS


        public string[] SelectStrings(ConfigCommand cmd, GingerContext context, bool useCashe = true)
        {
            // Reads the first column of each row as text, either through a reader for database
            // connectors or from a selected table for other connectors. With useCashe set, results
            // are kept per command ID. The cache key ignores the context, so a second call with a
            // different context gets the first call's strings.
            if (cmd == null)
            {
                return new string[0];
            }

            //get из кэша
            if (useCashe && _autoCompleteCasheDict.ContainsKey(cmd.ID) && _autoCompleteCasheDict[cmd.ID].Length > 0)
            {
                return _autoCompleteCasheDict[cmd.ID];
            }

            //создание объектов
            IDataConnector connector = GetDataConnector(cmd.DataConnectorID);

            string[] result = null;

            //выборка данных
            if (connector.IsDatabaseConnector)
            {

                List<string> strList = new List<string>();

                IDataReader reader = connector.CreateReader(cmd, context);
                if (reader == null)
                {
                    // A reader that cannot be created gives an empty array and a critical message,
                    // and nothing is written to the cache.
                    SendMessage("Неудача при создании считывателя данных. Строки не были прочитаны. Команда: " + cmd.DisplayName, connector.GetDisplayName(), MessageLevel.critical);
                    return new string[0];
                }

                try
                {
                    while (reader.Read())
                    {
                        // A DBNull cell becomes an empty string here, because DBNull.ToString
                        // returns one.
                        strList.Add(reader[0].ToString());
                    }
                }
                finally
                {
                    reader.Close();
                }
                result = strList.ToArray();
            }
            else
            {
                DataTable source = connector.SelectTable(cmd, context);
                if (source == null)
                {
                    return new string[0];
                }
                result = new string[source.Rows.Count];
                for (int i = 0; i < source.Rows.Count; i++)
                {
                    result[i] = source.Rows[i][0].ToString();
                }

                // The source table is emptied and disposed once its first column has been copied
                // out.
                DataUtils.EmptyDataTable(source);
                source.Dispose();
            }

            // Both branches always leave result non-null at this point, so empty arrays are stored
            // too, even though the cache lookup above skips them.
            if (result != null)
            {
                if (useCashe)
                {
                    if (_autoCompleteCasheDict.ContainsKey(cmd.ID))
                    {
                        _autoCompleteCasheDict[cmd.ID] = result;
                    }
                    else
                    {
                        _autoCompleteCasheDict.Add(cmd.ID, result);
                    }
                }
                return result;
            }

            return new string[0];
        }

        public string[] SelectStrings(int configCommandID, GingerContext context, bool useCashe = true)
        {
            ConfigCommand cmd = ConfigManager.Commands.Find(configCommandID);
            if (cmd == null)
            {
                return new string[0];
            }
            return SelectStrings(cmd, context, useCashe);
        }

        /// <summary>
        /// Suggestions for a field come from its ValuesCommandID, run with an empty context and
        /// with caching on.
        /// </summary>
        public string[] SelectStrings(DataFieldStringSuggestCommand df)
        {
            ConfigCommand cmd = ConfigManager.Commands.Find(df.ValuesCommandID);
            if (cmd == null)
            {
                return new string[0];
            }

            return SelectStrings(cmd, new GingerContext(), true);
        }

        //Select OBJECTS

        public object[] SelectObjects(ConfigCommand cmd, GingerContext context)
        {
            // Works like SelectStrings but keeps the raw first-column values, DBNull included, and
            // does not cache them.
            if (cmd == null)
            {
                return new object[0];
            }

            //получение нужных объектов Connectors
            IDataConnector connector = GetDataConnector(cmd.DataConnectorID);
            object[] result = null;

            if (connector.IsDatabaseConnector)
            {
                List<Object> objectList = new List<Object>();

                IDataReader reader = connector.CreateReader(cmd, context);
                if (reader == null)
                {
                    return new object[0];
                }
                try
                {
                    while (reader.Read())
                    {
                        objectList.Add(reader[0]);
                    }
                    result = objectList.ToArray();
                }
                finally
                {
                    reader.Close();
                }
            }
            else
            {
                DataTable source = connector.SelectTable(cmd, context);
                if (source == null)
                {
                    return new object[0];
                }
                result = new object[source.Rows.Count];
                for (int i = 0; i < source.Rows.Count; i++)
                {
                    result[i] = source.Rows[i][0];
                }

                DataUtils.EmptyDataTable(source);
                source.Dispose();
            }

            return result;
        }

        public object[] SelectObjects(int configCommandID, GingerContext context)
        {
            // A missing command is shown as a critical message and gives an empty array.
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(configCommandID);
            if (cmdInfo == null)
            {
                SendMessage("Command with ID #" + configCommandID + " not found!", "Error", MessageLevel.critical);
                return new object[0];
            }

            return SelectObjects(cmdInfo, context);
        }

        public CompaundItem[] SelectCompaundItems(ConfigCommand selectCommand, GingerContext context)
        {
            List<CompaundItem> resultList = new List<CompaundItem>();

            // Reads column 0 as the key and column 1 as the name. Rows whose key is null or DBNull
            // are skipped, and a row without a name becomes an item built from its key alone. The
            // result is sorted by CompaundItemNameCompare.
            IDataConnector connector = GetDataConnector(selectCommand);
            if (connector == null)
            {
                return new CompaundItem[0];
            }
            IDataReader reader = connector.CreateReader(selectCommand, context);
            if (reader == null)
            {
                return new CompaundItem[0];
            }
            while (reader.Read())
            {
                if (!ValueUtils.IsNullOrDBNull(reader[0]))
                {
                    if (!ValueUtils.IsNullOrDBNull(reader[1]))
                    {
                        resultList.Add(new CompaundItem(reader[0], reader[1].ToString()));
                    }
                    else
                    {
                        resultList.Add(new CompaundItem(reader[0]));
                    }
                }
            }
            reader.Close();
            resultList.Sort(new CompaundItemNameCompare());
            return resultList.ToArray();

        }

        public CompaundItem[] SelectCompaundItems(int selectCommandID, GingerContext context)
        {
            // A missing command gives an empty array without any message.
            ConfigCommand cmdInfo = ConfigManager.Commands.Find(selectCommandID);
            if (cmdInfo == null)
            {
                return new CompaundItem[0];
            }

            return SelectCompaundItems(cmdInfo, context);
        }
        /// <summary>
        /// A controller is editable only in the editable state. For gCompaund fields it must also
        /// report IsCompaund, be a DataFieldCompaund, and have a SelectType other than none; every
        /// other value type passes after the state test.
        /// </summary>
        private bool CheckEditableValueController(ValueController vc)
        {
            if (vc.State != ValueControllerState.editable)
            {
                return false;
            }
            if (vc.Field.ValueType == GingerValueType.gCompaund)
            {
                if (!vc.Field.IsCompaund)
                {
                    return false;
                }
                if (vc.Field is DataFieldCompaund)
                {
                    if (((DataFieldCompaund)vc.Field).SelectType == CompaundSelectType.none)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks a dialog by the controller's value type and writes the value back only when the
        /// dialog reports success. gBytes, gImage, gLink, gEnum and custom types have no branch and
        /// return false.
        /// </summary>
        private bool EditValueControllerByValueType(ValueController vc)
        {
            if (vc.ValueType == GingerValueType.gBool)
            {
                bool result;
                if (VisualComponentsManager.EditBool(vc.ValueAsBoolean(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.ValueType == GingerValueType.gDateTime)
            {
                DateTime result;
                if (VisualComponentsManager.EditDateTime(vc.ValueAsDateTime(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.ValueType == GingerValueType.gDecimal)
            {
                decimal result;
                if (VisualComponentsManager.EditDecimal(vc.ValueAsDecimal(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }

            }
            else if (vc.ValueType == GingerValueType.gInt)
            {
                int result;
                if (VisualComponentsManager.EditInteger(vc.ValueAsInteger(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.ValueType == GingerValueType.gString)
            {
                string result;
                string[] values = null;
                // Fields that implement IDataFieldSuggestable add their suggestion values to the
                // short-string editor; for other fields the list stays null.
                if (ReflectionUtils.InterfaceImplemented(vc.Field.GetType(), typeof(IDataFieldSuggestable)))
                {
                    values = ((IDataFieldSuggestable)vc.Field).GetSuggestValues();
                }

                if (VisualComponentsManager.EditStringShort(vc.ValueAsString(), vc.Caption, vc.Description, out result, values))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.ValueType == GingerValueType.gCompaund)
            {
                CompaundItem result;
                // Compound values are picked from the field's reference selector, with the current
                // key preselected and no context.
                if (SelectCompaundItem(vc.Field.GetSelectorReferenceID(), out result, vc.KeyValue, null))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.ValueType == GingerValueType.gEntity)
            {

                CompaundItem result;
                if (SelectEntity(vc.Field.GetSelectorEntityID(), out result, vc.KeyValue))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.ValueType == GingerValueType.gSerial)
            {
                // The serial object is edited in place by the dialog, and its new serialized
                // string becomes the value.
                IGingerSerialObject source = vc.Field.GetObject(vc.Value) as IGingerSerialObject;

                if (this.EditSerialDialog(source, vc.Field.Caption, vc.Field.Description))
                {
                    vc.Value = source.GetSerializeString();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// First refuses read-only fields with a warning, then applies
        /// CheckEditableValueController, then branches on the field's EditRule. The isIdent,
        /// configItemSelect and tableRow rules have no branch and return false. Only the _default
        /// rule falls back to the value-type dialogs in EditValueControllerByValueType.
        /// </summary>
        public bool EditValueController(ValueController vc, IGingerValuesContext supplyContext = null)
        {
            if (!vc.Field.Editable)
            {
                SendMessage(vc.Field.FieldName + " is read only", "Configuration error", MessageLevel.warning, false);
                return false;
            }
            if (!CheckEditableValueController(vc))
            {
                return false;
            }

            if (vc.Field.EditRule == DataFieldEditRule.custom)
            {
                // DataFieldWithCustomEditor is tested before DataFieldEntity. A custom-rule field
                // of any other class gets no editor and returns false.
                if (vc.Field is DataFieldWithCustomEditor)
                {
                    object result;
                    if (this.EditCustomDataField((DataFieldWithCustomEditor)vc.Field, vc.Value, out result, vc.ValueControllers?.GetContext()))
                    {
                        vc.Value = result;
                        return true;
                    }
                }
                else if (vc.Field is DataFieldEntity)
                {
                    object result;
                    if (this.EditEntityDataFieldWithCustomEditor((DataFieldEntity)vc.Field, vc.Value, out result, vc.ValueControllers?.GetContext()))
                    {
                        vc.Value = result;
                        return true;
                    }
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule.referenceItemsCollection)
            {
                object result;
                // Both collection rules use the same editor, and the cast requires the field to be
                // a DataFieldStringEntityIDCollection.
                if (this.EditEntityCollectionDataField((DataFieldStringEntityIDCollection)vc.Field, vc.Value, out result, null))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule.notionItemsCollection)
            {
                object result;
                if (this.EditEntityCollectionDataField((DataFieldStringEntityIDCollection)vc.Field, vc.Value, out result, null))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule.date)
            {
                DateTime result;
                if (VisualComponentsManager.EditDate(vc.ValueAsDateTime(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }

            }
            else if (vc.Field.EditRule == DataFieldEditRule.datetime)
            {
                DateTime result;
                if (VisualComponentsManager.EditDateTime(vc.ValueAsDateTime(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }

            }
            else if (vc.Field.EditRule == DataFieldEditRule.integer)
            {
                int result;
                if (VisualComponentsManager.EditInteger(vc.ValueAsInteger(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule.decim)
            {
                decimal result;
                if (VisualComponentsManager.EditDecimal(vc.ValueAsDecimal(), vc.Caption, vc.Description, out result))
                {
                    vc.Value = result;
                    return true;
                }

            }
            else if (vc.Field.EditRule == DataFieldEditRule.referenceSelect)
            {
                // When a supply context is given it alone is joined into a fresh context.
                // Otherwise the controller set's context is used, or an empty one if the
                // controller has no set.
                GingerContext context = new GingerContext();
                if (supplyContext == null)
                {
                    if (vc.ValueControllers != null)
                    {
                        context = vc.ValueControllers.GetContext();
                    }
                }
                else
                {
                    context.Join(supplyContext);
                }

                CompaundItem result;
                if (SelectCompaundItem(vc.Field.GetSelectorReferenceID(), out result, vc.KeyValue, context))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule.notionSelect)
            {

                CompaundItem result;
                if (SelectEntity(vc.Field.GetSelectorEntityID(), out result, vc.KeyValue))
                {
                    vc.Value = result;
                    return true;
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule.presentationContext)
            {
                GingerContext context = new GingerContext();
                if (supplyContext == null)
                {
                    if (vc.ValueControllers != null)
                    {
                        context = vc.ValueControllers.GetContext();
                    }
                }
                else
                {
                    context.Join(supplyContext);
                }

                GingerContext presentationContext;
                if (SelectPresentationContext(vc.Field.GetSelectorPresentationID(), out presentationContext, context))
                {
                    // Only the entry named by the field's ContextName is taken from the selected
                    // presentation context. If that entry is absent, nothing is written and the
                    // result is false.
                    if (presentationContext.Contains(vc.Field.ContextName))
                    {
                        vc.Value = presentationContext[vc.Field.ContextName];
                        return true;
                    }
                }
            }
            else if (vc.Field.EditRule == DataFieldEditRule._default)
            {
                return EditValueControllerByValueType(vc);
            }

            return false;
        }



        /// <summary>
        /// Loads the whole row into a ValueControllerSet so that the editor sees the row's other
        /// fields as context, edits the one field, and stores the result only through
        /// controller.SetValue. A field without a field set returns false.
        /// </summary>
        public bool EditDataRow(IDataTableController controller, DataField df, DataRow row)
        {
            if (df.FieldSet != null)
            {
                ValueControllerSet vcs = new ValueControllerSet(df.FieldSet);
                vcs.SetRowValues(row);
                ValueController vc = vcs[df];

                if (EditValueController(vc))
                {
                    return controller.SetValue(row, df, vc.Value);
                }

            }
            return false;
        }

        public IGingerDataObjectsCollection CreateViewListFromReference(IReferenceBook book)
        {
            if (book == null)
            {
                return null;
            }

            // A child reference book is shown through a view that pairs it with its parent, and an
            // empty parent is refreshed first so the view has parent rows. A book that is not a
            // child is returned as it is.
            if (book.IsChild)
            {
                IReferenceBookChild child = (IReferenceBookChild)book;
                var parent = child.GetParent();
                if (parent.Count == 0)
                {
                    parent.ExecuteRefresh(null);
                }
                ParentChildReferenceDataRowView view = new ParentChildReferenceDataRowView();
                view.SetReference(parent, child);

                return view;
            }
            else
            {
                return book;
            }
        }


        /// <summary>
        /// Активация компонента
        /// </summary>
        /// <returns></returns>
        public bool ShowWelcome()
        {
            // An existing welcome component in the main area is activated instead of being created
            // a second time.
            if (VisualComponentExists(ConfigManager.WelcomeComponentID, VisualElementLocation.main))
            {
                return VisualComponentActivate(ConfigManager.WelcomeComponentID, VisualElementLocation.main);
            }
            return this.ShowVisualComponent(ConfigManager.WelcomeComponentID, VisualElementLocation.main);
        }

        public bool ShowVisualElement(IVisualGingerElement inst, VisualElementLocation container = VisualElementLocation.main)
        {
            VisualElementLocation loc = container;
            if (inst is IVisualToolWindow)
            {
                // Tool windows may choose their own location, given the requested container.
                loc = ((IVisualToolWindow)inst).GetLocation(container);
            }

            if (this.VisualComponentsManager.Show(inst, loc))
            {
                return true;
            }

            return false;
        }
        public bool ShowVisualComponent(int componentID, VisualElementLocation container)
        {
            // A new component instance is created on every call. A component that is not visual is
            // reported as a critical message and gives false.
            IGingerComponent comp = this.CreateComponent(componentID);
            if (comp == null)
            {
                return false;
            }

            bool shown = false;
            if (ReflectionUtils.InterfaceImplemented(comp.GetType(), typeof(IVisualGingerElement)))
            {
                shown = this.VisualComponentsManager.Show((IVisualGingerElement)comp, container);
            }
            else
            {
                this.SendMessage("Component is not visual", "Error type", MessageLevel.critical);
            }

            return shown;
        }
        public bool ShowHelperComponent(int componentID)
        {
            // A missing component configuration is reported and the helper window is not opened.
            var conf = ConfigManager.Components.Find(componentID);
            if (conf == null)
            {
                this.SendConfigurationError("Component with ID " + componentID + " not found");
                return false;
            }

            return this.VisualComponentsManager.ShowHelperWindow(conf);
        }

        /// <summary>
        /// Показать документ в рамках специализированного окна поддерживающего отображение документов. Предварительно проверяет есть ли он уже показан
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns></returns>
        public bool ShowDocument(IGingerDocument doc)
        {
            //Пробуем активировать уже используемый док
            if (this.VisualComponentsManager.ActivateDocument(doc.ConfigID, doc.DocumentID))
            {
                // A document already open with the same ConfigID and DocumentID is brought forward
                // instead of being opened in a second view.
                return true;
            }

            //если нет вызываем портсмотр
            return this.VisualComponentsManager.ShowDocument(doc);
        }

        /// <summary>
        /// Проверка существует ли уже (Запущен ли) компонент заданного типа
        /// </summary>
        /// <param name="componentID">ID компонента в конфигурации</param>
        /// <param name="location">Конкретный контейнер</param>
        /// <returns></returns>
        public bool VisualComponentExists(int componentID, VisualElementLocation location)
        {
            var conf = ConfigManager.Components.Find(componentID);
            if (conf == null)
            {
                return false;
            }

            // Existence is decided by the component's resolved type, so any element of that type
            // in the location counts, whichever configuration created it.
            Type t = this.Factory.CreateType(conf.ComponentTypeName, conf.AssemblyName);
            if (t == null)
            {
                return false;
            }

            if (this.VisualComponentsManager.FindVisualElement(t, location) is null)
            {
                return false;
            }

            return true;
        }
        public bool VisualComponentActivate(int componentID, VisualElementLocation location)
        {
            // Activation is attempted only for component IDs present in the configuration.
            if (ConfigManager.Components.Find(componentID) == null)
            {
                return false;
            }

            return this.VisualComponentsManager.Activate(componentID, location);
        }
        /// <summary>
        /// Passes straight through to the boolean edit dialog; the result is meaningful only when
        /// true is returned.
        /// </summary>
        public bool ExecuteEditDialog(bool value, string caption, string description, out bool result)
        {
            return this.VisualComponentsManager.EditBool(value, caption, description, out result);
        }

        /// <summary>
        /// Passes straight through to the integer edit dialog, with the same success contract as
        /// the boolean overload.
        /// </summary>
        public bool ExecuteEditDialog(int value, string caption, string description, out int result)
        {
            return this.VisualComponentsManager.EditInteger(value, caption, description, out result);
        }
    }
}
