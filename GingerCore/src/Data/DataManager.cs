/*
 * Builds and looks up the application's database connectors and their command handlers from
 * configuration. LoadConnectors clears the manager's connector registry, creates each configured
 * connector and then attaches the commands whose DataConnectorID points at it. GetConnector and
 * GetCommand look in those registries first and create missing entries on demand only when the
 * manager is in development mode. Failures are reported through AppManager as messages or
 * configuration errors and returned as null or false.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using GingerCore.Config;
namespace GingerCore.Data
{
    public class DataManager
    {
        /// <summary>
        /// Format templates filled with a display name or kind word and an identifier or error
        /// text.
        /// </summary>
        private static string NO_ACCESS_TO_DATABASE = "Нет доступа к {0}. Ошибка: {1}";
        private static string NO_CONFIG_FOUND = "Не найдена конфигурация для {0} c идентификатором {1}";
        private static string NO_OBJECT_CREATED = "Не удалось создать {0} c идентификатором {1}";

        /// <summary>
        /// Opens a connection unless it is already open, reporting an open failure as critical and
        /// returning false.
        /// </summary>
        private bool tryConnectionOpen(IDbConnection connection)
        {
            if (connection.State == ConnectionState.Open)
                return true;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex, MessageLevel.critical);
                return false;
            }
            return true;
        }

        public DataManager(GingerAppManager app)
        {
            AppManager = app;
        }

        public GingerAppManager AppManager { get; }

        /// <summary>
        /// Returns false and posts a critical message with the connector's display name and error
        /// text when the connector's own test fails.
        /// </summary>
        public bool TestConnector(IDataConnector connector)
        {
            string errorMessage;
            if (!connector.TestConnection(out errorMessage))
            {
                AppManager.SendMessage(string.Format(NO_ACCESS_TO_DATABASE, connector.GetDisplayName(), errorMessage), MessageLevel.critical);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the connector through the factory; a result that is not an IDBDataConnector
        /// reports a configuration error. A connector that fails SetAppManager is disposed and
        /// never registered; on success it is stored under config.ID, replacing any previous entry.
        /// </summary>
        public IDBDataConnector AddDbDataConnector(ConfigDataConnector config)
        {
            IDBDataConnector connector = this.AppManager.Factory.CreateDataConnector(config) as IDBDataConnector;
            if (connector == null)
            {
                AppManager.SendConfigurationError(string.Format(NO_OBJECT_CREATED, config.DisplayName, config.ID));
                
                return null;
            }
            if (connector.SetAppManager(AppManager, config))
                AppManager.DataConnectors[config.ID] = connector;
            else
            {
                connector.Dispose();
                return null;
            }
            return connector;
        }

        /// <summary>
        /// A blank handler type name, or one the factory cannot turn into an IDBDataCommandHandler,
        /// falls back to the default DBDataCommandHandler. The handler is added to the connector
        /// under its ConfigID only after SetAppManager succeeds; otherwise the result is null.
        /// </summary>
        public IDBDataCommandHandler AddDbCommandHandler(ConfigCommand config, IDBDataConnector connector)
        {
            IDBDataCommandHandler handler;
            if (string.IsNullOrWhiteSpace(config.CommandHandlerTypeName))
                handler = new DBDataCommandHandler();
            else
            {
                handler = this.AppManager.Factory.CreateObject(config.CommandHandlerTypeName) as IDBDataCommandHandler;
                if (handler == null)
                    handler = new DBDataCommandHandler();
            }
            if (handler.SetAppManager(AppManager, config))
            {
                connector.CommandHandlers.Add(handler.ConfigID, handler);
                return handler;
            }
            return null;
        }

        public void LoadConnectors()
        {
            AppManager.DataConnectors.Clear();
            foreach (ConfigDataConnector config in AppManager.ConfigManager.DataConnectors)
            {
                IDBDataConnector connector = AddDbDataConnector(config);
                if (connector != null)
                    LoadDbCommandHandlers(connector);
            }
        }

        public void LoadDbCommandHandlers(IDBDataConnector connector)
        {
            // Clearing first leaves the connector with just the handlers built from the current
            // command configurations that reference it, minus any that failed setup.
            connector.CommandHandlers.Clear();
            foreach (ConfigCommand c in AppManager.ConfigManager.Commands)
            {
                if (c.DataConnectorID == connector.ConfigID)
                    AddDbCommandHandler(c, connector);
            }
        }

        /// <summary>
        /// Registry hits are returned directly, and a stored connector that is not an
        /// IDBDataConnector comes back as null. Outside development mode a missing connector is
        /// reported as an error; in development mode it is built from its configuration.
        /// </summary>
        public IDBDataConnector GetConnector(int connectorID)
        {
            if (AppManager.DataConnectors.ContainsKey(connectorID))
                return AppManager.DataConnectors[connectorID] as IDBDataConnector;

            if (!AppManager.DevelopeMode)
            {
                AppManager.SendMessage("Добавление новых коннекторов допускается только в режиме разработки", MessageLevel.critical);
                return null;
            }

            ConfigDataConnector config = AppManager.ConfigManager.DataConnectors.Find(connectorID);
            if (config == null)
            {
                AppManager.SendConfigurationError(string.Format(NO_CONFIG_FOUND,"коннектора", connectorID));
                return null;
            }
            return AddDbDataConnector(config);
        }

        public IDBDataConnector GetConnector(ConfigCommand config)
        {
            return GetConnector(config.DataConnectorID);
        }

        /// <summary>
        /// The connector is resolved first, so a missing connector ends the lookup; a handler
        /// missing from the connector is created only in development mode.
        /// </summary>
        public IDBDataCommandHandler GetCommand(ConfigCommand config)
        {
            IDBDataConnector connector = GetConnector(config.DataConnectorID);
            if (connector == null)
                return null;
            if (connector.CommandHandlers.ContainsKey(config.ID))
                return connector.CommandHandlers[config.ID];

            if (!AppManager.DevelopeMode)
            {
                AppManager.SendMessage("Добавление новых команд допускается только в режиме разаработки", MessageLevel.critical);
                return null;
            }
            return AddDbCommandHandler(config, connector);
        }

        /// <summary>
        /// Finds the configuration by ID and reports a configuration error when none exists.
        /// </summary>
        public IDataCommandHandler GetCommand(int configID)
        {
            ConfigCommand config = AppManager.ConfigManager.Commands.Find(configID);
            if (config == null)
            {
                AppManager.SendConfigurationError(string.Format(NO_CONFIG_FOUND, "команды", configID));
                return null;
            }
            return GetCommand(config);
        }

        /// <summary>
        /// Works like tryConnectionOpen but accepts null, returning false for it, and reports open
        /// failures as warnings instead of critical messages.
        /// </summary>
        public Boolean TryOpenConnection(IDbConnection connection)
        {
            if (connection != null)
            {
                if (connection.State == ConnectionState.Open)
                    return true;
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, MessageLevel.warning);
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
