/*
 * Exports a price list after applying a markup rule and an optional exchange rate. Execute finds
 * the PriceMarkupService and shows a dialog asking for a markup rule from the configured reference
 * book, plus a rate when UseExRate is set. It then runs the source select command, replaces each
 * row's price with the marked-up price, drops zero-price rows and scales prices by the rate. The
 * result goes through ExcelExportUtils.ExportOfferTable to a file the user names. The table stays
 * in _table between runs until Release or Dispose empties it. SetAppManager must succeed before
 * Execute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Выгрузка прайс-листа в Excel с применением калькулятора наценок
    /// </summary>
    [ConfigDescription("Выгрузка прайс-листа с выбором наценки и курса")]
    public class ExcelExportOfferParfumModelComponent : ExcelExportOfferRules, IGingerExecutableComponent
    {
        private GingerContext _executeContext = new GingerContext();
        // Настройки
        private ConfigGingerComponent _config;
        // Таблица выгрузки
        private DataTable _table;

        /// <summary>
        /// Builds the parameter dialog: a RuleID field backed by the reference book's entity
        /// manager and defaulting to 1, plus a decimal ExRate field when UseExRate is set. Returns
        /// the filled set on OK, and null on cancel or when the reference book is not found.
        /// </summary>
        private ValueControllerSet getExecuteValues()
        {
            IReferenceBook refBook = AppManager.GetReferenceBook(AverageRuleReferenceBookID);
            if (refBook == null)
            {
                AppManager.SendConfigurationError("Не задан справочник калькуляторов наценок");
                return null;
            }
            DataFieldEntity fRuleID = new DataFieldEntity(refBook.GetEntityManager());
            fRuleID.FieldName = "RuleID";
            fRuleID.Caption = "Наценка";
            fRuleID.SetDescription("Выберите правило наценки");
            fRuleID.SetDefaultValueRuntime(1);
            DataFieldSet fSet = new DataFieldSet(AppManager);
            fSet.Add(fRuleID);
            if (UseExRate)
            {
                DataFieldDecimal fRate = new DataFieldDecimal();
                fRate.FieldName = "ExRate";
                fRate.Caption = "Курс";
                fRate.SetDescription("Укажите курс на который нужно умножить исходную цену");
                fSet.Add(fRate);
            }
            ValueControllerSet valSet = new ValueControllerSet(fSet);
            return AppManager.ExecuteValueControllersDialog(valSet, "Ввод параметров", "Введите необходимые параметры для формирования прайс-листа", InputDialogType.OkCancel) ? valSet : null;
        }

        /// <summary>
        /// ID команды получения исходной таблицы
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        public int SelectSourceCommandID { get; set; }

        /// <summary>
        /// Справочник наценок
        /// </summary>
        [Configurable(typeof(ConfigReferenceBook))]
        public int AverageRuleReferenceBookID { get; set; }

        /// <summary>
        /// Использовать курс
        /// </summary>
        [Configurable]
        public bool UseExRate { get; set; }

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
                return _config?.ID ?? 0;
            }
        }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Выполнение
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            // The markup service is looked up by its type, not by a configured ID.
            PriceMarkupService service = AppManager.GetService(typeof(PriceMarkupService)) as PriceMarkupService;
            if (service == null)
            {
                AppManager.SendConfigurationError("Не найден сервис наценок");
                return;
            }
            ValueControllerSet valSet = getExecuteValues();
            if (valSet == null)
            {
                return;
            }
            GingerContext context = valSet.GetContext();
            // A rule ID of 0 ends the run before the source query is executed.
            int ruleID = ValueUtils.ValueAsInteger(context["RuleID"]);
            if (ruleID == 0)
            {
                return;
            }
            // Replaces any table kept from a previous run; the command is called without the
            // execution context.
            _table = AppManager.ExecuteSelectCommand(SelectSourceCommandID);
            if (_table == null)
            {
                return;
            }
            List<DataRow> rowsToDelete = new List<DataRow>();
            for (int i = 0; i < _table.Rows.Count; i++)
            {
                DataRow row = _table.Rows[i];
                // The source table must contain the FieldNamePrice column; its value is the base
                // price for the markup.
                decimal sourcePrice = ValueUtils.ValueAsDecimal(row[FieldNamePrice]);
                // Zero-price rows are collected and deleted after the loop rather than inside it,
                // so the row collection is not changed while being walked by index.
                if (sourcePrice == Decimal.Zero)
                {
                    rowsToDelete.Add(row);
                    continue;
                }
                row[FieldNamePrice] = service.GetPrice(ruleID, sourcePrice);
            }
            foreach (DataRow row in rowsToDelete)
            {
                row.Delete();
            }
            // Removes the rows marked as deleted, so the rate step below sees only priced rows.
            _table.AcceptChanges();
            if (UseExRate)
            {
                if (context.Keys.Contains("ExRate"))
                {
                    // Read with 1 as the default, and a rate of 1, zero or less leaves prices
                    // unchanged. Example: marked-up price 120 with rate 0.5 becomes 60.
                    decimal rate = ValueUtils.ValueAsDecimal(context["ExRate"], Decimal.One);
                    if (rate != Decimal.One && rate > Decimal.Zero)
                    {
                        foreach (DataRow row in _table.Rows)
                        {
                            decimal price = ValueUtils.ValueAsDecimal(row[FieldNamePrice]);
                            // Only positive prices are scaled; any other value is exported as it
                            // is.
                            if (price > Decimal.Zero)
                            {
                                row[FieldNamePrice] = (price * rate);
                            }
                        }
                        _table.AcceptChanges();
                    }
                }
            }
            string fileName;
            if (!AppManager.SelectFileNameToSave("Excel|*.xlsx", out fileName))
            {
                return;
            }
            ExcelExportUtils.ExportOfferTable(AppManager, this, _table, fileName);
            // True once the export call returns; cancelling the save dialog above leaves it false.
            ExecuteResult = true;
            ShellUtils.OpenFile(fileName);
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// Очищает ресурсы
        /// </summary>
        public void Release()
        {
            // Only the cached table is emptied and dropped; AppManager stays set.
            if (_table != null)
            {
                DataUtils.EmptyDataTable(_table);
                _table = null;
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
            return true;
        }
    }
}
