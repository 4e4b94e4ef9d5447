/*
 * Builds a price list from warehouse stock. Execute resolves the StorService and the product
 * entity manager by their configured IDs, then asks the service for a table holding product ID,
 * name, remaining quantity and sum. It fills a price column through the overridable
 * UpdateTableWithPriceValues and, optionally, a group name for each product. The table is then
 * saved through ExcelExportUtils.ExportOfferTable to a file the user names, and that file is
 * opened. SetAppManager must be called first; besides the component configuration it also loads
 * per-user properties. A false result from the price step discards the table and ends the run.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Data;
using System.Linq;

namespace DataServices
{
    /// <summary>
    /// Выгрузка прайс-листа в Excel
    /// из остатков склада
    /// для видимого прайса
    /// </summary>
    [ConfigDescription("Выгрузка прайс-листа по остаткам сервиса склада")]
    public class ExcelExportOfferByStorServiceComponent : ExcelExportOfferRules, IGingerExecutableComponent
    {
        /// <summary>
        /// Колонка количества товара
        /// </summary>
        protected static string FIELD_REMAINS = "QuantatyRemains";

        /// <summary>
        /// Колонка суммы товара
        /// </summary>
        protected static string FIELD_SUMMA = "SumRemains";

        // Настройки
        private ConfigGingerComponent _config;
        /// <summary>
        /// Created once per instance and exposed unchanged through ExecuteContext.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Обновляет таблицу данными сущностей групп
        /// </summary>
        /// <param name="table"></param>
        /// <param name="em"></param>
        private void UpdateTableWithGroupValues(DataTable table, GingerEntityManager em)
        {
            // Group lookup is optional: if GroupEntityManagerID does not resolve to a
            // GingerEntityManager, the column is neither added nor filled, but AcceptChanges still
            // runs.
            GingerEntityManager groupManager = AppManager.GetEntityManager(GroupEntityManagerID) as GingerEntityManager;
            if (groupManager != null)
            {
                // Adds the group-name column only when the stock table does not already carry one.
                if (!table.Columns.Contains(FieldNameGroupName))
                {
                    table.Columns.Add(FieldNameGroupName, typeof(string));
                }
                // When the group manager displays the group-name property itself, the product's
                // group key is turned straight into a display name. Otherwise that property is
                // read from the group entity by the key.
                if (FieldNameGroupName.Equals(groupManager.Config.DisplayDataPropertyName))
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        table.Rows[i][FieldNameGroupName] = groupManager.GetEntityDisplayName(em.GetItemPropertyValue(table.Rows[i][FieldNameProductID], groupManager.Config.KeyDataPropertyName));
                    }
                }
                else
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // The row's product ID selects the product entity, and its property named
                        // by the group manager's key property gives the group key.
                        object key = em.GetItemPropertyValue(table.Rows[i][FieldNameProductID], groupManager.Config.KeyDataPropertyName);
                        // Rows whose product has no group key are left as they are.
                        if (key != null)
                        {
                            table.Rows[i][FieldNameGroupName] = ValueUtils.ValueToString(groupManager.GetItemPropertyValue(key, FieldNameGroupName));
                        }
                    }
                }
            }
            // Commits the edits so all rows are in the Unchanged state before export.
            table.AcceptChanges();
        }

        //РЕЗУЛЬТИРУЮЩИЙ ПРАЙС ЛИСТ
        /// <summary>
        /// Обновление таблицы значениями цены
        /// </summary>
        /// <param name="table"></param>
        /// <param name="em"></param>
        protected virtual bool UpdateTableWithPriceValues(DataTable table, GingerEntityManager em)
        {
            // Adds a decimal price column only when the table has none; an existing column keeps
            // its type.
            if (!table.Columns.Contains(FieldNamePrice))
            {
                table.Columns.Add(FieldNamePrice, typeof(decimal));
            }
            //Настройка обновления цены в колонке прайс листа средствами реализанными на этом классе
            //перезаписывается в выгрузке по остаткам склада с расчетом
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Price is read from the product entity's SourcePricePropertyName property, keyed
                // by the row's product ID. This base version always returns true.
                table.Rows[i][FieldNamePrice] = em.GetItemPropertyValue(table.Rows[i][FieldNameProductID], SourcePricePropertyName);
            }
            table.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Контекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }

        /// <summary>
        /// Результат последнего выполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// ID конфигурации
        /// </summary>
        public int ConfigID
        {
            get
            {
                // Requires a successful SetAppManager first; before that _config is null.
                return _config.ID;
            }
        }

        /// <summary>
        /// Менеджер номенклатуры
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Менеджер номенклатуры")]
        public int ProductEntityManagerID { get; set; }

        /// <summary>
        /// Сервис склада по остаткам
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(StorService))]
        [PropertyDisplayName("Сервис склада")]
        public int StorServiceComponentID { get; set; }

        /// <summary>
        /// Источник цены
        /// Колонка цены
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Источник цены")]
        [PropertyDescription("Колонка цены в номенклатуре")]
        public string SourcePricePropertyName { get; set; }

        /// <summary>
        /// Менеджер групп товаров
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Менеджер групп товаров")]
        [ConfigOptional]
        public int GroupEntityManagerID { get; set; }

        /// <summary>
        /// УС
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Release() - метод очитски ресурсов
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Метод создания выгрузки
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            //Сервис склада из классов сервисов
            StorService service = AppManager.GetService(StorServiceComponentID) as StorService;
            // A missing service, or one that is not a StorService, is reported as a configuration
            // error and ends the run.
            if (service == null)
            {
                AppManager.SendConfigurationError("Недоступен сервис склада");
                return;
            }
            //Менеджер номенклатуры
            GingerEntityManager em = AppManager.GetEntityManager(ProductEntityManagerID) as GingerEntityManager;
            if (em == null)
            {
                AppManager.SendConfigurationError("Недоступен менеджер номенклатуры");
                return;
            }
            /*
             * Метод получения таблицы данных из сервиса склада StorService
             */
            DataTable table = service.ToDataTable(em, FieldNameProductID, FieldNameProductName, FIELD_REMAINS, FIELD_SUMMA, true);
            // A null table from the service ends the run without a message.
            if (table == null)
            {
                return;
            }
            // A false result, such as a cancelled markup choice in a subclass, empties and
            // disposes the table without exporting.
            if (!UpdateTableWithPriceValues(table, em))
            {
                DataUtils.EmptyDataTable(table);
                table.Dispose();
                return;
            }
            // Group names are filled only when a group column name is configured.
            if (!string.IsNullOrWhiteSpace(FieldNameGroupName))
            {
                UpdateTableWithGroupValues(table, em);
            }
            string fileName;
            // Cancelling the save dialog ends the run with ExecuteResult still false.
            if (!AppManager.SelectFileNameToSave("Excel|*.xlsx", out fileName))
            {
                return;
            }
            //метод выгрузки DataTable в Excel
            ExcelExportUtils.ExportOfferTable(AppManager, this, table, fileName);
            // Set right after the export call returns, before the table is emptied and the file is
            // opened.
            ExecuteResult = true;
            DataUtils.EmptyDataTable(table);
            table.Dispose();
            ShellUtils.OpenFile(fileName);
        }

        public string GetDescription()
        {
            // Throws if called before a successful SetAppManager, since _config is used without a
            // null check.
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Очиска ресурсов
        /// </summary>
        public void Release()
        {
            // Only the AppManager reference is dropped; _config and the context are kept.
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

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
            // Loads per-user properties stored under this configuration's ID, after the shared
            // configuration has been applied.
            AppManager.Settings.ReadUserProperties(_config.ID, this);
            return true;
        }
    }
}
