/*
 * Checks the SQLite database file behind a connector and builds it when it is missing. An existing
 * file is accepted without a structure check; a missing one goes to CreateDatabase, which runs an
 * optional script and then CheckStructure with repair enabled. CheckStructure compares the
 * connector's native table info with each configured table checker for that connector, joins the
 * repair fragments from failing checks into one script, and either runs it through ExecuteScript
 * or reports a critical message.
 */
using System.IO;
using System.Text;
using GingerCore;
using GingerCore.Config;

namespace DataConnectorFile
{
    /// <summary>
    /// Проверка файла БД SQLite: отсутствующий файл создается вместе с таблицами и колонками конфигурации
    /// </summary>
    public class TesterDatabaseLite : TesterDatabaseComponent
    {
        /// <summary>
        /// Sends a configuration error and returns null when the ID resolves to any other connector
        /// type, so callers only need a null check.
        /// </summary>
        private DataConnectorLite GetConnector(int connectorID)
        {
            DataConnectorLite connector = AppManager.GetDataConnector(connectorID) as DataConnectorLite;
            if (connector == null)
                AppManager.SendConfigurationError(string.Format("Коннектор с кодом {0} не является DataConnectorLite", connectorID), GetDisplayName());
            return connector;
        }

        protected override bool InitInstanceProperties()
        {
            return true;
        }

        public override bool CheckExistance(int connectorID)
        {
            DataConnectorLite connector = GetConnector(connectorID);
            if (connector == null)
                return false;
            if (File.Exists(connector.GetFileNameDB()))
                return true;
            // Passing an empty script makes CreateDatabase skip the script step and go straight to
            // the structure repair.
            return CreateDatabase(connectorID, string.Empty);
        }

        public override bool CreateDatabase(int connectorID, string createDatabaseScript)
        {
            DataConnectorLite connector = GetConnector(connectorID);
            if (connector == null)
                return false;
            if (!string.IsNullOrWhiteSpace(createDatabaseScript) && !ExecuteScript(connectorID, createDatabaseScript))
                return false;
            // the second pass adds the checked columns missing from the tables just created
            return CheckStructure(connector, true) && CheckStructure(connector, true);
        }

        public override bool CheckStructure(IDataConnector connector, bool repairAuto)
        {
            NativeInfoTable[] tables = connector.GetNativeInfoTables();
            StringBuilder script = new StringBuilder();
            bool result = true;
            foreach (ConfigTableCheck checker in AppManager.ConfigManager.TableCheckers)
            {
                string s;
                // Only checkers bound to this connector's ConfigID are checked, and the repair
                // text is read only for failing checks.
                if (checker.DataConnectorID == connector.ConfigID && !CheckTable(tables, checker, connector, out s))
                {
                    result = false;
                    // Fragments are joined with '; ', and the semicolon is added only when
                    // missing: 'ALTER TABLE a ADD b' and 'ALTER TABLE c ADD d;' become 'ALTER
                    // TABLE a ADD b; ALTER TABLE c ADD d; '.
                    if (!string.IsNullOrWhiteSpace(s))
                        script.Append(s.TrimEnd().EndsWith(";") ? s + " " : s + "; ");
                }
            }
            if (result)
                return true;
            // Without auto-repair, or when no failing check supplied any script, the mismatch is
            // reported with whatever script was collected and the call fails.
            if (!repairAuto || script.Length == 0)
            {
                AppManager.SendMessage("Структура БД не соответствует конфигурации: " + script, connector.GetDisplayName(), MessageLevel.critical);
                return false;
            }
            // The script goes through ExecuteScript by ConfigID, so it runs only when that ID
            // resolves to a DataConnectorLite.
            return ExecuteScript(connector.ConfigID, script.ToString());
        }

        public override bool ExecuteScript(int connectorID, string script)
        {
            DataConnectorLite connector = GetConnector(connectorID);
            return connector != null && connector.ExecuteSQLText(script);
        }
    }
}
