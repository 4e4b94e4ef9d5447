using System;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Выгрузка прайс-листа в Excel
    /// Данные о товарах прайс-ЛИСТА поступают из таблицы
    /// </summary>
    [ConfigDescription("Выгрузка по таблице прайс-листа")]
    public class ExcelExportOfferFromTableComponent : ExcelExportOfferRules, ITableRequiedExecutableComponent
    {
        private GingerContext _context = new GingerContext();
        // Таблица прайс-листа
        private DataTable _table;
        private ConfigGingerComponent _config;

        /// <summary>
        /// Номер колонки ID товара
        /// Установил значение из прошлого класса
        /// </summary>
        /// <returns></returns>
        protected override int GetColumnNumberProductID()
        {
            if (!string.IsNullOrWhiteSpace(FieldNameProductID) && _table != null && _table.Columns.IndexOf(FieldNameProductID) < 0)
            {
                return 0;
            }
            return base.GetColumnNumberProductID();
        }

        public GingerContext ExecuteContext
        {
            get
            {
                return _context;
            }
        }

        public bool ExecuteResult { get; private set; }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        /// <summary>
        /// УС
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Выполнение выгрузки
        /// Если таблицы не существует то ничего не выполняется
        /// Если таблица существует но пользователь не выбрал имя файла то ничего не выполняется
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            if (_table == null)
            {
                return;
            }
            string fileName;
            if (!AppManager.SelectFileNameToSave("Excel|*.xlsx", out fileName))
            {
                return;
            }
            ExcelExportUtils.ExportOfferTable(AppManager, this, _table, fileName);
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
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// УС
        /// Параметры конфигурации из класса ExcelExportOfferRules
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
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            AppManager.Settings.ReadUserProperties(_config.ID, this);
            return true;
        }

        /// <summary>
        /// Установка значения таблицы
        /// </summary>
        /// <param name="table"></param>
        public void SetTable(DataTable table)
        {
            _table = table;
        }
    }
}
