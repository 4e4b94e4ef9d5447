/*
 * Binds one configured database command to its connector and runs it as a select that fills a
 * DataTable. SetAppManager must succeed first: it resolves Config and Connector, applies extended
 * properties, runs the access check and builds the parameter handlers from the command's
 * configured parameters. LoadDataTable then opens a fresh connection, builds an IDbCommand whose
 * type follows Config.Syntax, binds one value per parameter handler from a values context or the
 * field default, and loads the reader into the caller's table. Most failures are reported through
 * AppManager and come back as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;
namespace GingerCore.Data
{
    public class DBDataCommandHandler : IDBDataCommandHandler, IDataCommandHandler, IGingerComponent, IDisposable, IGingerElement
    {
        /// <summary>
        /// Holds one handler per configuration parameter that yielded a data field;
        /// resetParameterFields rebuilds it and Release empties it.
        /// </summary>
        protected List<IDBParameterHandler> _paramList = new List<IDBParameterHandler>();
        /// <summary>
        /// Rebuilds the handler list from the command configuration, so it must run after Config
        /// and AppManager are set. Parameters for which AppManager.CreateDataField returns null are
        /// skipped, so the list can be shorter than the configured one.
        /// </summary>
        protected virtual void resetParameterFields()
        {
            _paramList.Clear();
            foreach (ConfigParameter param in Config.GetConfigParametersList())
            {
                DataField f = AppManager.CreateDataField(param);
                if (f != null)
                {
                    // Any configured direction other than inputoutput or output falls back to
                    // Input.
                    ParameterDirection direction = ParameterDirection.Input;
                    if (param.Direction == ParameterDirectionConfig.inputoutput)
                        direction = ParameterDirection.InputOutput;
                    else if (param.Direction == ParameterDirectionConfig.output)
                        direction = ParameterDirection.Output;
                    DBParameterHandler p = new DBParameterHandler(f, direction);
                    _paramList.Add(p);
                }
            }
        }

        /// <summary>
        /// Access hook for subclasses; SetAppManager fails when it returns false, and the base
        /// version allows everything.
        /// </summary>
        protected virtual bool checkAccess()
        {
            return true;
        }

        /// <summary>
        /// Asks the connector for a provider command and sets its type from Config.Syntax:
        /// procedure maps to StoredProcedure, tableDirect to TableDirect, and every other syntax to
        /// Text. A null from the connector is returned unchanged, and LoadDataTable treats it as
        /// failure.
        /// </summary>
        protected virtual IDbCommand createCommand()
        {
            IDbCommand cmd = Connector.CreateCommand();
            if (cmd != null)
            {
                if (Config.Syntax == CommandSyntaxType.procedure)
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = Config.CommandText;
                }
                else if (Config.Syntax == CommandSyntaxType.tableDirect)
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.CommandText = Config.CommandText;
                }
                else
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = Config.CommandText;
                }
            }
            return cmd;
        }

        /// <summary>
        /// Returns true only when the connection is already open or opens now. A connection that is
        /// still connecting is reported as a warning instead of being waited on, and an exception
        /// from Open is reported as critical and turned into false.
        /// </summary>
        private bool tryConnectionOpen(IDbConnection connection)
        {
            if (connection.State == ConnectionState.Open)
                return true;
            if (connection.State == ConnectionState.Connecting)
            {
                AppManager.SendMessage("Соединение устанавливается. Попробуйте позднее", Connector.GetDisplayName(), MessageLevel.warning, false, false);
                return false;
            }
            if (connection.State == ConnectionState.Closed)
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, Connector.GetDisplayName(), MessageLevel.critical);
                    return false;
                }
                return true;
            }
            // Reached for any state other than Open, Connecting or Closed, such as Broken,
            // Executing or Fetching.
            AppManager.SendMessage("Неизвестный статус соединения", Connector.GetDisplayName(), MessageLevel.warning, false, false);
            return false;
        }

        public IDBDataConnector Connector { get; private set; }
        public ConfigCommand Config { get; private set; }
        /// <summary>
        /// Zero until a configuration has been assigned.
        /// </summary>
        public int ConfigID { get { return Config != null ? Config.ID : 0; } }
        public GingerAppManager AppManager { get; private set; }
        public bool CheckFailed { get; private set; }

        public IEnumerable<IDBParameterHandler> Parameters { get { return _paramList; } }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return Config != null ? Config.Description : string.Empty;
        }

        public string GetDisplayName()
        {
            return Config != null ? Config.DisplayName : string.Empty;
        }

        /// <summary>
        /// Drops the parameter handlers and the manager reference while keeping Config and
        /// Connector; Dispose calls it.
        /// </summary>
        public void Release()
        {
            _paramList.Clear();
            if (AppManager != null)
                AppManager = null;
        }

        /// <summary>
        /// The manager is stored first so later failures can be reported through it, and a null
        /// manager returns false at once. Each failed step returns false and leaves the handler
        /// partly set up; DataManager and DataConnectorBase register the handler only when this
        /// returns true.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            Config = config as ConfigCommand;
            if (Config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Extended configuration properties are applied to this handler before the connector
            // is looked up.
            Config.GetExtendedConfigProperties().Apply(this);
            // The connector is found by the configured DataConnectorID and must implement
            // IDBDataConnector; any other type counts as not found.
            Connector = AppManager.GetDataConnector(Config.DataConnectorID) as IDBDataConnector;
            if (Connector == null)
            {
                AppManager.SendConfigurationError(string.Format("Не найден коннектор с кодом {0}", Config.DataConnectorID), Config.DisplayName);
                return false;
            }
            // CheckFailed keeps the access result for callers, and parameters are built only once
            // access passes.
            CheckFailed = checkAccess() == false;
            if (!checkAccess())
                return false;
            resetParameterFields();
            return true;
        }

        /// <summary>
        /// Replaces every parameter on the command with one per handler, named by the field's
        /// ParameterName. Without a values context each parameter gets its field default; with one,
        /// the value stored under the field's ContextName is used when present, otherwise the
        /// default. Example: a context holding only CustomerId fills that parameter and leaves the
        /// rest at their defaults.
        /// </summary>
        public void ResetParameters(IDbCommand cmd, IGingerValuesContext parameterValues = null)
        {
            cmd.Parameters.Clear();
            foreach (IDBParameterHandler ph in _paramList)
            {
                if (parameterValues == null)
                    Connector.AddParameter(cmd, ph.Field.ParameterName, ph.Field.DefaultValue);
                else if (parameterValues.Contains(ph.Field.ContextName))
                    Connector.AddParameter(cmd, ph.Field.ParameterName, parameterValues[ph.Field.ContextName]);
                else
                    Connector.AddParameter(cmd, ph.Field.ParameterName, ph.Field.DefaultValue);
            }
        }

        /// <summary>
        /// Only commands configured with the select method are accepted; others report a
        /// configuration error and return false. A new connection is created and disposed on each
        /// call, and parameters are bound only when the configuration declares any. Returns false
        /// when the connection cannot be opened or no command is created; exceptions from executing
        /// the reader are not caught here.
        /// </summary>
        public bool LoadDataTable(DataTable table, IGingerValuesContext parameterValues = null)
        {
            if (Config.Method != CommandMethod.select)
            {
                AppManager.SendConfigurationError(string.Format("Команда {0} является {1}. Требуется select", Config.DisplayName, this.Config.Method));
                return false;
            }
            using (IDbConnection connection = Connector.CreateConnection())
            {
                if (!tryConnectionOpen(connection))
                    return false;
                using (IDbCommand command = createCommand())
                {
                    if (command == null)
                        return false;
                    command.Connection = connection;
                    if (Config.ParametersExists())
                        ResetParameters(command, parameterValues);
                    IDataReader sqlRes = command.ExecuteReader();
                    // Clearing the rows and accepting that change before loading leaves the table
                    // holding only the fetched rows, with no pending deletions.
                    table.Rows.Clear();
                    table.AcceptChanges();
                    table.Load(sqlRes, LoadOption.OverwriteChanges);
                    sqlRes.Close();
                }
            }
            return true;
        }
    }
}
