/*
 * Runs a configured select command, lets the user pick an existing .xlsx workbook and writes the
 * returned rows into it through ExcelExportUtils.UpdateFile. The inherited
 * ExcelExportDataTableRules settings are passed along as this. SetAppManager must succeed before
 * Execute, because Execute uses AppManager without a null check. ExecuteResult ends up false only
 * when the query returns no table or the write throws; cancelling the file dialog still counts as
 * success.
 */
using System;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Добавление строчек в лист Excel из запроса к БД по настроенным полям
    /// </summary>
    [ConfigDescription("Добавление строчек в лист Excel из запроса к БД по настроенным полям")]
    public class ExcelExportDataTableByMappingComponent : ExcelExportDataTableRules, IGingerExecutableComponent
    {
        /// <summary>
        /// One context per instance; it is passed to the select command on every Execute.
        /// </summary>
        private GingerContext _execContext = new GingerContext();
        private ConfigGingerComponent _config;

        /// <summary>
        /// котекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get
            {
                return _execContext;
            }
        }

        /// <summary>
        /// результат последнего выполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// ID конфигурации
        /// </summary>
        public int ConfigID
        {
            get
            {
                // Returns 0 until SetAppManager has accepted a ConfigGingerComponent.
                return _config?.ID ?? 0;
            }
        }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// ID команды получения результата
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        public int SelectCommandID { get; set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Добавление строчки данных из БД в Лист Excel
        /// </summary>
        public void Execute()
        {
            // Cleared first so that every early return leaves the run marked as failed.
            ExecuteResult = false;
            /*
             * Основной запрос
             */
            DataTable table = AppManager.ExecuteSelectCommand(SelectCommandID, ExecuteContext);
            if (table == null)
            {
                return;
            }
            string fileName;
            if (AppManager.SelectFile("Excel|*.xlsx", out fileName))
            {
                try
                {
                    // The same path is given as both source and destination, so the chosen
                    // workbook is updated in place.
                    ExcelExportUtils.UpdateFile(table, this, fileName, fileName);
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    // Returning here skips opening the file and leaves ExecuteResult false.
                    return;
                }
                AppManager.OpenLink(fileName);
            }
            // Also reached when the user cancels the file dialog, so a cancelled run still reports
            // true.
            ExecuteResult = true;
        }

        public string GetDescription()
        {
            return _config?.Description ?? String.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? String.Empty;
        }

        public void Release()
        {
        }

        /// <summary>
        /// УС
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            // A config that is not a ConfigGingerComponent is reported and rejected, but
            // AppManager stays assigned.
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Applies the configuration's extended properties to this instance before reporting
            // success.
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
    }
}
