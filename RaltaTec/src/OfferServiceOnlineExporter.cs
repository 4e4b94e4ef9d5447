/*
 * Exports offer data from an offer service into a database through a configured data connector.
 * SetAppManager must succeed first, because it binds the configuration, applies the configured
 * properties and resolves the service and connector that ExecuteExport uses. ExecuteExport tests
 * the connection and runs the "before" commands. It then builds the export dataset, flags locked
 * offers, bulk-posts every table, runs the "after" commands and reports success. The dataset stays
 * in a field between runs and is emptied and disposed by the next run or by Release.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace RaltaTec
{
    public class OfferServiceOnlineExporter : IGingerComponent
    {

        #region Configuration
        /// <summary>
        /// Resolved in SetAppManager through AppManager.GetService, and must name a service
        /// implementing IOfferService.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(OfferService))]
        public int OfferServiceID { get; set; }
        [Configurable(typeof(ConfigDataConnector))]
        public int MySQLDataConnectorID { get; set; }
        [Configurable(typeof(ConfigCommand))]
        public string CommandsBefore { get; set; }
        [Configurable(typeof(ConfigCommand))]
        public string CommandsAfter { get; set; }
        #endregion

        /// <summary>
        /// Set by SetAppManager; ConfigID, GetDescription and GetDisplayName read from it, so they
        /// rely on that cast having succeeded.
        /// </summary>
        ConfigGingerComponent _config;
        /// <summary>
        /// Holds the dataset built by the last export after ExecuteExport returns.
        /// </summary>
        DataSet _exportDataSet;
        IOfferService _service;
        IDataConnector _connector;

        #region IGingerComponent
        public int ConfigID { get { return _config.ID; } }
        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void Release()
        {
            if (_exportDataSet != null)
            {
                _exportDataSet.EmptyDataSet();
                _exportDataSet.Dispose();
            }
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Returns false at the first failed step, leaving later fields unresolved. The configured
        /// properties are applied before OfferServiceID and MySQLDataConnectorID are read, so the
        /// lookups use the applied values.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            _service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_service == null)
            {
                AppManager.SendConfigurationError("Not found OfferService by " + OfferServiceID.ToString());
                return false;
            }
            _connector = AppManager.GetDataConnector(MySQLDataConnectorID);
            if (_connector == null)
            {
                AppManager.SendConfigurationError("Not found MySQL Data Connector by " + MySQLDataConnectorID.ToString());
                return false;
            }
            return true;
        }

        #endregion

        public void ExecuteExport()
        {
            if (_exportDataSet != null)
            {
                _exportDataSet.EmptyDataSet();
                _exportDataSet.Dispose();
            }
            string msg;
            // Checked first so no command or upload is attempted on a connection that fails the
            // test; msg carries the failure text.
            if (_connector.TestConnection(out msg) == false)
            {
                AppManager.SendMessage(msg, GetDisplayName(), MessageLevel.Fail);
                return;
            }

            // Every ID is parsed and looked up before any command runs, so one bad ID stops the
            // export with nothing executed.
            string[] sBefore = (CommandsBefore ?? String.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var cBefore = new ConfigCommand[sBefore.Length];
            for(int i=0;i<sBefore.Length;i++)
            {
                int id;
                if (int.TryParse(sBefore[i], out id) == false)
                {
                    AppManager.SendConfigurationError(sBefore[i] + " is not valid ID for command");
                    return;
                }
                cBefore[i]=AppManager.ConfigManager.Commands.Find(id);
                if (cBefore[i] == null)
                {
                    AppManager.SendConfigurationError("Command with ID " + id.ToString() + " not found");
                    return;
                }
            }
            // Each WaitBegin is paired with a WaitEnd on every exit path, including the early
            // returns.
            AppManager.WaitBegin("Очистка временных таблиц...");
            for (int i = 0; i < cBefore.Length; i++)
            {
                // A failed command ends the export at once, and this method sends no message of
                // its own.
                if (_connector.ExecuteCommand(cBefore[i], new GingerContext(), false) == false)
                {
                    AppManager.WaitEnd();
                    return;
                }
            }
            AppManager.WaitEnd();
            AppManager.WaitBegin("Подготовка данных..");
            try
            {
                // Any exception while building the dataset is reported as a failure and ends the
                // export before anything is uploaded.
                _exportDataSet = PMUtils.PrepareExportDataSet(_service);
            }
            catch(Exception ex)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Fail);
                return;
            }

            // One offer ID per line. Lines that are not integers and IDs missing from offers_head
            // are skipped. Rows.Find needs offers_head to have a primary key.
            string lockedOffersPath = System.IO.Path.Combine(_service.GetDataPath(), "LockedOffers.txt");
            if (File.Exists(lockedOffersPath))
            {
                foreach (string s in File.ReadAllLines(lockedOffersPath))
                {
                    int id;
                    if (int.TryParse(s, out id))
                    {
                        var row = _exportDataSet.Tables["offers_head"].Rows.Find(id);
                        if (row != null)
                        {
                            row["NotSendClients"] = true;
                            // Marks the edited row as unchanged after setting the flag.
                            row.AcceptChanges();
                        }
                    }
                }
            }
            AppManager.WaitEnd();
            // Tables are posted in dataset order, each to a target of the same name. The first
            // failed post stops the loop, leaving earlier tables posted and the after-commands
            // unrun.
            for (int i=0;i<_exportDataSet.Tables.Count;i++)
            {
                AppManager.WaitBegin("Выгрузка '" + _exportDataSet.Tables[i].TableName + "' " + (i + 1).ToString() + " из " + _exportDataSet.Tables.Count.ToString());
                if (_connector.ExecuteBulkPost(_exportDataSet.Tables[i], _exportDataSet.Tables[i].TableName, false, false) == false)
                {
                    AppManager.WaitEnd();
                    return;
                }
                AppManager.WaitEnd();
            }

            // A string of only commas, such as ",", passes this check. It then splits into zero
            // IDs and still reaches the success message below.
            if (String.IsNullOrEmpty(CommandsAfter))
            {
                AppManager.SendMessage("Экспорт успешно завершен", GetDisplayName(), MessageLevel.Info, false, false);
                return;
            }

            AppManager.WaitBegin("Выполнение заключительных команд...");
            // These IDs are validated only after all tables are uploaded, so a bad ID here is
            // found after the data has been posted.
            string[] sAfter = CommandsAfter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var cAfter = new ConfigCommand[sAfter.Length];
            for (int i = 0; i < sAfter.Length; i++)
            {
                int id;
                if (int.TryParse(sAfter[i], out id) == false)
                {
                    AppManager.WaitEnd();
                    AppManager.SendConfigurationError(sAfter[i] + " is not valid ID for command");
                    return;
                }
                cAfter[i] = AppManager.ConfigManager.Commands.Find(id);
                if (cAfter[i] == null)
                {
                    AppManager.WaitEnd();
                    AppManager.SendConfigurationError("Command with ID " + id.ToString() + " not found");
                    return;
                }
            }

            for (int i = 0; i < cAfter.Length; i++)
            {
                if (_connector.ExecuteCommand(cAfter[i], new GingerContext(), false) == false)
                {
                    AppManager.WaitEnd();
                    return;
                }
            }
            AppManager.WaitEnd();
            AppManager.SendMessage("Экспорт успешно завершен", GetDisplayName(), MessageLevel.Info, false, false);
        }
    }
}
