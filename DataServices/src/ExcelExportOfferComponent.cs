/*
 * Runs a configured select command, lets the user pick an .xlsx path, writes the rows through
 * ExcelExportUtils.ExportOfferTable using this object's inherited layout rules, then opens the
 * file. SetAppManager must succeed first. It applies the configuration, which fills
 * SelectCommandID, resolves that ID into _cmdSel and then loads per-user values. Execute keeps the
 * fetched table in _table until Release empties and disposes it. Subclasses change only where
 * command parameters come from, by overriding GetParametersContext.
 */
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    [ConfigDescription("Выгрузка из БД прайс-листа")]
    public class ExcelExportOfferComponent : ExcelExportOfferRules, GingerCore.IGingerExecutableComponent
    {
        #region IGingerExecutableComponent members

        private GingerCore.GingerContext _context = new GingerCore.GingerContext();
        public GingerCore.GingerContext ExecuteContext { get { return _context; } }

        public bool ExecuteResult { get; private set; }

        public int ConfigID { get { return _config.ID; } }

        /// <summary>
        /// Hook for command parameters, called by Execute only when the command declares
        /// parameters; here it asks the app manager with no extra source.
        /// </summary>
        protected virtual GingerCore.GingerContext GetParametersContext(GingerCore.Config.ConfigCommand cmdSel)
        {
            return AppManager.GetParametersContext(cmdSel, null);
        }

        #endregion

        #region Публичные свойства

        public GingerCore.GingerAppManager AppManager { get; private set; }

        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigCommandMethodAttribute(CommandMethod.SELECT)]
        [PropertyDisplayName("Получение записей")]
        public int SelectCommandID { get; set; }
        #endregion

        #region Рабочие поля

        /// <summary>
        /// Kept after Execute so that Release can empty and dispose it.
        /// </summary>
        private DataTable _table;

        private ConfigGingerComponent _config;
        private GingerCore.Config.ConfigCommand _cmdSel;
        #endregion

        public void Dispose()
        {
            Release();
        }

        public void Execute()
        {
            ExecuteResult = false;

            GingerCore.GingerContext valuesContext = null;

            if (_cmdSel.ParametersExists())
                valuesContext = GetParametersContext(_cmdSel);

            _table = AppManager.ExecuteSelectCommand(_cmdSel, valuesContext);

            // A null result ends the run with ExecuteResult still false.
            if (_table == null) return;

            string fileName;
            // Cancelling the save dialog also leaves ExecuteResult false, and nothing is written.
            if (!AppManager.SelectFileNameToSave("Excel|*.xlsx", out fileName)) return;

            ExcelExportUtils.ExportOfferTable(AppManager, this, _table, fileName);

            // Set before the file is opened, so the result reflects the export alone.
            ExecuteResult = true;

            ShellUtils.OpenFile(fileName);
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
            if (_table != null)
            {
                DataUtils.EmptyDataTable(_table);
                _table.Dispose();
            }

            if (AppManager != null)
                AppManager = null;
        }

        public bool SetAppManager(GingerCore.GingerAppManager value, ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null) return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Must run before the command lookup below, because applying the configuration is what
            // fills SelectCommandID.
            _config.GetExtendedConfigProperties().Apply(this);

            _cmdSel = AppManager.ConfigManager.Commands.Find(SelectCommandID);
            if (_cmdSel == null)
            {
                AppManager.SendMessage("Команда получения данных недоступна", _config.DisplayName, MessageLevel.ERROR);
                return false;
            }

            // Runs after the configuration is applied, so any property it sets replaces the
            // configured value.
            AppManager.Settings.ReadUserProperties(_config.ID, this);
            return true;
        }

    }
}
