/*
 * Reads order lines from a configured select command and passes each one to an offer service as an
 * order for a named price item, a quantity and a partner. Execute resolves the service by
 * OfferServiceID, runs the command with ExecuteContext, checks through checkField that the three
 * configured columns exist, then walks the rows. Rows that lack a name, quantity or partner, or
 * that the service rejects, are collected into one warning text instead of stopping the loop.
 * SetAppManager must run first because AppManager and the configuration behind the display name
 * come from it, and SetDocument joins the document's value context into ExecuteContext.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Data;
using System.Text;

namespace RaltaTec
{
    public class DistributeOrderToOffersComponent : IGingerDocumentExecutableComponent
    {
        #region utilities 
        /// <summary>
        /// Returns false and reports a configuration error when fieldName is not a column of table;
        /// in that case the table is also emptied and disposed, so callers must not touch it after
        /// a false result and simply return.
        /// </summary>
        private bool checkField(DataTable table, string fieldName)
        {
            if (table.Columns.IndexOf(fieldName) < 0)
            {
                AppManager.SendConfigurationError(fieldName + " not found in results");
                table.EmptyDataTable();
                table.Dispose();
                return false;
            }
            return true;
        }
        #endregion

        #region Configurable properties
        /// <summary>
        /// ID of the select command that yields the order rows; the three field properties below
        /// name columns of its result and take their suggestion lists from that command's native
        /// fields.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectCommand)]
        public int GetOrdersCommandID { get; set; }
        [Configurable]
        [ConfigGetSuggestListMethod(ConfigGetSuggestListMethodAttribute.SuggestListMethod.SuggestNativeField, "GetOrdersCommandID")]
        public string OrderNativeField { get; set; }
        [Configurable]
        [ConfigGetSuggestListMethod(ConfigGetSuggestListMethodAttribute.SuggestListMethod.SuggestNativeField, "GetOrdersCommandID")]
        public string OrderQuantField { get; set; }
        [Configurable]
        [ConfigGetSuggestListMethod(ConfigGetSuggestListMethodAttribute.SuggestListMethod.SuggestNativeField, "GetOrdersCommandID")]
        public string OrderPartnerIDField { get; set; }
        /// <summary>
        /// ID of a configured service; Execute casts it to IOfferService and stops with a
        /// configuration error when the cast yields null.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }
        #endregion

        #region Properties
        public IGingerDocument Document { get; private set; }
        public GingerContext ExecuteContext { get { return _executeContext; } }
        public bool ExecuteResult { get; private set; }
        #endregion

        #region methods
        public void Execute()
        {
            // Reset first so every early return leaves a false result; only reaching the end of
            // the row loop sets it true, even when warnings were collected.
            ExecuteResult = false;
            // найти сервис
            IOfferService service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (service == null)
            {
                AppManager.SendConfigurationError("Offer service not defined");
                return;
            }
            // вызвать команду получения заказа
            DataTable dataTable = AppManager.ExecuteSelectCommand(GetOrdersCommandID, ExecuteContext);
            // A null table ends the run with no message and ExecuteResult false; an empty one
            // produces a warning and is disposed.
            if (dataTable == null) return;
            if (dataTable.Rows.Count == 0)
            {
                this.AppManager.SendMessage("Нет записей для распределения", this.GetDisplayName(), MessageLevel.Warning);
                dataTable.Dispose();
                return;
            }
            // проверить поля
            if (!checkField(dataTable, this.OrderNativeField)) return;
            if (!checkField(dataTable, this.OrderQuantField)) return;
            if (!checkField(dataTable, this.OrderPartnerIDField)) return;
            // цикл по строкам результата:
            StringBuilder problemString = new StringBuilder();
            // Each row passes a chain of checks: a blank name, a quantity of 0 or a partner ID of
            // 0 (0 is passed as the fallback to both conversions) each add one line to
            // problemString and skip AddOrder. Example: rows ("Bolt", 5, 12) and ("Nut", 0, 12)
            // call AddOrder only for Bolt, and if that succeeds the final warning is just "Nut -
            // нет заказанного количества".
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                string nativeName = dataTable.Rows[i][this.OrderNativeField].ValueToString();
                if (String.IsNullOrWhiteSpace(nativeName))
                {
                    // The CRLF separator is added only before the second and later entries, so the
                    // message never starts with a blank line.
                    if (problemString.Length > 0) problemString.Append("\r\n");
                    problemString.Append("Запись не имеет названия в прайсе");
                }
                else
                {
                    decimal quant = dataTable.Rows[i][this.OrderQuantField].ValueAsDecimal(0);
                    if (quant == 0)
                    {
                        if (problemString.Length > 0) problemString.Append("\r\n");
                        problemString.Append(nativeName);
                        problemString.Append(" - нет заказанного количества");
                    }
                    else
                    {
                        int partnerID = dataTable.Rows[i][this.OrderPartnerIDField].ValueAsInteger(0);
                        if (partnerID == 0)
                        {
                            if (problemString.Length > 0) problemString.Append("\r\n");
                            problemString.Append(nativeName);
                            problemString.Append(" - нет кода поставщика");
                        }
                        else if (!service.AddOrder(nativeName, quant, partnerID))
                        {
                            // AddOrder returning false means the service did not accept this name
                            // for this partner; the row is reported and the loop goes on with the
                            // next row.
                            if (problemString.Length > 0) problemString.Append("\r\n");
                            problemString.Append(nativeName);
                            problemString.Append(" - не найден в прайс-листе от поставщика");
                        }
                    }
                }
            }
            // завершение
            if (problemString.Length > 0)
                this.AppManager.SendMessage(problemString.ToString(), this.GetDisplayName(), MessageLevel.Warning);
            else
                this.AppManager.SendMessage("Выполнено без ошибок", this.GetDisplayName(), MessageLevel.Information);
            ExecuteResult = true;
        }

        public void Dispose()
        {
            this.Release();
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
            // Release only drops the AppManager reference; the configuration and context stay, so
            // Execute needs another SetAppManager call before it can run again.
            if (AppManager != null) AppManager = null;
        }

        /// <summary>
        /// Установка программного менеджера приложения, присвоение конфигурационных свойств.
        /// Возвращаемое значение означает, что конфигурация полностью и корректно указана и 
        /// допускает дальнейшее использование объекта.
        /// </summary>
        /// <param name="value">программный менеджер приложения</param>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // AppManager is stored before the checks, so a rejected configuration still leaves it
            // set; the config must be a ConfigGingerComponent, whose extended properties are then
            // applied to this object, and a true result requires no further initialization here.
            AppManager = value;
            if (AppManager == null) return false;
            if (config is ConfigGingerComponent)
                _config = config as ConfigGingerComponent;
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            // Joins the document's values context to ExecuteContext, the context Execute hands to
            // the select command; value must not be null because its ValuesController is read
            // immediately.
            this.ExecuteContext.Join(this.Document.ValuesController.GetContext(), true);
        }
        #endregion

        #region IGingerComponent members
        public int ConfigID { get { return _config.ID; } }
        public GingerAppManager AppManager { get; private set; }
        #endregion

        #region dependency injection
        private ConfigGingerComponent _config;
        /// <summary>
        /// Created once per component and reused by every Execute call, so whatever SetDocument
        /// joined into it stays for later runs.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();
        #endregion dependency injection
    }
}
