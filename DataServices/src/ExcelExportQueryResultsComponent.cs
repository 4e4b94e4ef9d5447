/*
 * Runs a configured select command and saves its result as an Excel workbook at a path the user
 * picks, then opens the workbook. SetAppManager must succeed first, since it stores the manager
 * and applies the component config. The document variant joins a document's value context into the
 * execution context, which Execute passes to the select command.
 */
using p = OfficeOpenXml;
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace DataServices
{
    [ConfigDescription("Выгрузка результатов запроса к БД в excel")]
    public class ExcelExportQueryResultsComponent : IGingerExecutableComponent
    {
        private ConfigGingerComponent _config = null;
        public int ConfigID => _config?.ID ?? 0;

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Direct)]
        [PropertyDescription("Команда полцчения данных")]
        public int CommandID { get; set; }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// One context per instance, reused by every Execute and extended by SetDocument.
        /// </summary>
        private GingerContext _execContext = new GingerContext();
        public GingerContext ExecuteContext => _execContext;

        public bool ExecuteResult { get; private set; }

        public void Dispose()
        {
            Release();
        }
        /// <summary>
        /// ExecuteResult becomes true only when the user chose a file and the workbook was written;
        /// a null table or a cancelled file dialog leaves it false. A returned table is emptied and
        /// disposed in both outcomes.
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            DataTable tab = AppManager.ExecuteSelectCommand(CommandID, ExecuteContext);
            if (tab == null)
            {
                return;
            }
            string fileName;
            if (AppManager.SelectFileNameToSave("Excel|*xlsx", out fileName, ".xlsx"))
            {
                ExcelExportUtils.WriteDataTable(tab, fileName, true, true);
                ShellUtils.OpenFile(fileName);
                ExecuteResult = true;
            }

            DataUtils.EmptyDataTable(tab);
            tab.Dispose();
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Returns false for a null manager or for a config that is not a ConfigGingerComponent; in
        /// the second case the manager stays assigned.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
    }

    [ConfigDescription("Выгрузка результатов запроса к БД в excel из документа")]
    public class ExcelExportQueryResultsFromDocumentComponent : ExcelExportQueryResultsComponent, IGingerDocumentExecutableComponent
    {
        [Configurable]
        public bool LockOnRegistered { get; set; }
        public IGingerDocument Document { get; private set; }

        /// <summary>
        /// Joins the document's context into ExecuteContext before storing the document; value must
        /// not be null.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            this.ExecuteContext.Join(value.ValuesController.GetContext(), true);
            Document = value;
        }
    }
}
