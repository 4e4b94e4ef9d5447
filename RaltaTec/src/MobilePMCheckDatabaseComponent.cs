/*
 * Downloads a database script for the account built from application variables and runs it through
 * the configured data connector. The script goes to a temporary file, which is read into a string
 * and deleted before the connector is looked up. The connector's ExecuteSQLText(string) method is
 * found by reflection on its runtime type and invoked with the whole script. ExecuteResult becomes
 * true only when that invocation returns without an exception.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.IO;
using System.Reflection;

namespace RaltaTec
{
    [ConfigDescription("Загружает из PM скрипт БД и выполняет его")]
    public class MobilePMCheckDatabaseComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private GingerContext _context = new GingerContext();

        public GingerContext ExecuteContext
        {
            get
            {
                return _context;
            }
        }

        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Connector ID is resolved only when Execute runs, through AppManager.GetDataConnector.
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        public int DataConnectorID { get; set; }

        public void Execute()
        {
            // Reset first, so every early return below leaves the result false.
            ExecuteResult = false;
            MobilePMAccount account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            if (account == null)
            {
                return;
            }

            //Скачиваем script
            string tmpFile = Path.GetTempFileName();
            string errorMsg;
            // GetConfigAddedFile writes the script into tmpFile; on failure the temporary file is
            // removed before the error text is reported.
            if (!account.GetConfigAddedFile(tmpFile, out errorMsg))
            {
                File.Delete(tmpFile);
                AppManager.SendMessage(errorMsg, GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }

            // The whole script is held in memory, so the temporary file can be deleted right away.
            string sqlScript = File.ReadAllText(tmpFile);
            File.Delete(tmpFile);

            //выполняем скрипт в data-connection
            //у DataConnection есть method ExecuteSQLText.
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            if (connector == null)
            {
                return;
            }
            // The lookup uses the connector's concrete type, so any connector class with a public
            // ExecuteSQLText taking exactly one string parameter qualifies.
            MethodInfo sqlExecuteMethod = connector.GetType().GetMethod("ExecuteSQLText", new Type[] { typeof(string) });
            if (sqlExecuteMethod == null)
            {
                AppManager.SendMessage("Method 'ExecuteSQLText' not found in " + ((IGingerComponent)connector).GetDisplayName(), GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }

            try
            {
                // Reflection wraps exceptions thrown inside ExecuteSQLText in a
                // TargetInvocationException, so that wrapper is what gets reported below.
                sqlExecuteMethod.Invoke(connector, new object[] { sqlScript });
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                return;
            }
            ExecuteResult = true;
        }

        /// <summary>
        /// Nothing to validate in advance; all checks happen inside Execute.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
