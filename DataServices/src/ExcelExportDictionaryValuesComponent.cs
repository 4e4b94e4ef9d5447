/*
 * Exports database rows into a workbook the user picks: Execute runs the configured select command
 * on ExecuteContext, asks for an .xlsx file and passes the table with this component's inherited
 * sheet, key and mapping rules to ExcelExportUtils.UpdateFile, then opens the file. SetAppManager
 * has to run first, since it stores the manager and the configuration and applies configured and
 * saved user properties. Before that, AppManager is null, the name and description are empty and
 * ConfigID is 0.
 */
using System;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Запись значений в лист Excel из запроса к БД по ключевому значению в листе и настроенным полям
    /// </summary>
    [ConfigDescription("Запись значений в лист Excel из запроса к БД по ключевому значению в листе и настроенным полям")]
    public class ExcelExportDictionaryValuesComponent : ExcelExportDictinayValuesRules, IGingerExecutableComponent
    {
        private GingerContext _execContext = new GingerContext();
        // Конфигурация
        private ConfigGingerComponent _config;

        public GingerContext ExecuteContext
        {
            get
            {
                return _execContext;
            }
        }

        public bool ExecuteResult { get; private set; }

        public int ConfigID
        {
            get
            {
                return _config?.ID ?? 0;
            }
        }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// команда получения результата
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        public int SelectCommandID { get; set; }

        public void Dispose()
        {
        }

        public void Execute()
        {
            // Reset first, so every early return reports failure.
            ExecuteResult = false;
            /*
             * Выполнение основного запроса
             * 
             */
            DataTable table = AppManager.ExecuteSelectCommand(SelectCommandID, ExecuteContext);
            if (table == null)
            {
                return;
            }
            string fileName;
            // Declining the file dialog skips the export but still ends with ExecuteResult set to
            // true.
            if (AppManager.SelectFile("Excel|*.xlsx", out fileName))
            {
                try
                {
                    // The same path is given as source and destination, so the chosen workbook is
                    // rewritten in place.
                    ExcelExportUtils.UpdateFile(table, this, fileName, fileName);
                }
                catch (Exception ex)
                {
                    // On an error the file is not opened and ExecuteResult stays false.
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return;
                }
                AppManager.OpenLink(fileName);
            }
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
            // A configuration of another type leaves AppManager set but _config null, so ConfigID
            // reads 0 afterwards.
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            // Saved user properties are restored after the configured values are applied.
            AppManager.Settings.RestoreGingerComponentUserProperties(this);
            return true;
        }
    }
}
