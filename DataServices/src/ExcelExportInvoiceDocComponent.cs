/*
 * Exports invoice rows for the attached document to an .xlsx file and opens it. SetAppManager
 * applies configuration and per-user values, and SetDocument supplies the document whose values
 * parameterise both the optional balance component and the row query. Execute first tries to
 * compute a balance and, on success, adds it as an extra header line to the inherited rules. It
 * then selects rows, asks for a file name and passes the document, the rows and this object to
 * ExcelExportUtils.ExportInvoice.
 */
using System.Linq;

using GingerCore;
using GingerCore.Config;

using System.Data;

namespace DataServices
{
    [ConfigDescription("Выгрузка из БД накладной")]
    public class ExcelExportInvoiceDocComponent : ExcelExportInvoiceRules, GingerCore.IGingerDocumentExecutableComponent
    {
        #region Публичные свойства

        /// <summary>
        /// признак блокировки при регистрации
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        
        /// <summary>
        /// Zero means no balance is computed; any other value is the ID of a
        /// CommandsResultExecComponent created anew on each Execute.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(CommandsResultExecComponent))]
        [PropertyDisplayName("Компонент расчета баланса")]
        [ConfigDisposable(0)]
        public int BalanceComponentID { get; set; }

        /// <summary>
        /// Reset to zero at the start of every Execute, and stays zero unless the balance component
        /// reports success.
        /// </summary>
        public decimal BalanceValue { get; private set; }

        public IGingerDocument Document { get; private set; }

        #endregion

        #region IGingerExecutableComponent

        private GingerCore.GingerContext _execContext = new GingerCore.GingerContext();
        public GingerContext ExecuteContext { get { return _execContext; } }

        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Устанавливается при загрузке конфигурации компонента
        /// </summary>
        public int ConfigID { get { return _config.ID; } }

        public GingerCore.GingerAppManager AppManager { get; private set; }

        #endregion

        #region Рабочие поля

        private ConfigGingerComponent _config;

        #endregion


        public void Dispose()
        {
        }

        public void Execute()
        {
            ExecuteResult = false;
            BalanceValue = decimal.Zero;
            extHeadersList.Clear();

            if (BalanceComponentID != 0)
            {
                // If the created component is not a CommandsResultExecComponent, the cast yields
                // null and the balance step is skipped without a message.
                CommandsResultExecComponent balanceComp = AppManager.CreateComponent(BalanceComponentID) as CommandsResultExecComponent;
                if (balanceComp != null)
                {
                    // Gives the balance component the same document values that the row query
                    // below uses.
                    balanceComp.ExecuteContext.Join(Document.ValuesController.GetContext(), true);
                    balanceComp.Execute();
                    if (balanceComp.ExecuteResult)
                    {
                        BalanceValue = balanceComp.ResultValueDecimal;
                        // Added to the header lines that ExportInvoice receives through this
                        // object, formatted with the same pattern as FormatPrice's default.
                        AddExtendedHeader(string.Format("Баланс: {0}", BalanceValue.ToString("### ### ##0.00")));
                    }
                }
            }

            DataTable tbl = AppManager.ExecuteSelectCommand(SelectRowsCommandID, Document.ValuesController.GetContext());

            if (tbl == null) return;

            string fileName;
            if (!AppManager.SelectFileNameToSave("Excel files|*.xlsx", out fileName)) return;

            ExcelExportUtils.ExportInvoice(Document, tbl, this, fileName);

            // The table is emptied and disposed right after export, since no field keeps it.
            DataUtils.EmptyDataTable(tbl);
            tbl.Dispose();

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
        {}

        #region Публичные свойства

        
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SELECT)]
        [PropertyDisplayName("Команда получения записей")]
        public int SelectRowsCommandID { get; set; }

        #endregion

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
            _config.GetExtendedConfigProperties().Apply(this);

            // Runs after the configuration is applied, so any property it sets replaces the
            // configured value.
            AppManager.Settings.ReadUserProperties(_config.ID, this);
            return true;
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }

    }
}
