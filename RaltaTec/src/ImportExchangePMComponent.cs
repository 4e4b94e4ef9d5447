/*
 * Imports an ExchangePM XML export into an empty database and then restarts the application.
 * Execute refuses to run when the check command reports existing data, lets the user pick an XML
 * file, loads it into a DataSet and requires four named tables. It then passes partners, products
 * (only when that command exists in the configuration), document titles and rows to their
 * configured commands in that order, stopping at the first failure, and finally copies tables
 * whose names match the offer service's search engine tables before saving the engine data.
 * InitInstanceProperties must succeed first, since it resolves the OfferServiceDB used in that
 * last step.
 */
using GingerCore;
using GingerCore.Config;
using System.Data;
using System.Xml;

namespace RaltaTec
{
    /// <summary>
    /// Исполняемый компонент, реализующий обновление системы согласно формату ZenlaTo ExchangePM
    /// </summary>
    [ConfigDescription("Исполняемый компонент импорта данных формата ExchangePM")]
    public class ImportExchangePMComponent : GingerComponentBase, IGingerExecutableComponent
    {
        #region IGingerExecutableComponent members
        public GingerContext ExecuteContext { get { return _execContext; } }
        #endregion IGingerExecutableComponent members

        #region configurable
        /// <summary>
        /// Команда для проверки на предмет пустоты базы или ее части
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectScalarCommand)]
        public int CheckExistCommandID { get; set; }

        /// <summary>
        /// Команда для импорта партнеров в базу
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteCommand)]
        public int AddPartnerCommandID { get; set; }

        /// <summary>
        /// Команда для импорта номенклатуры в базу
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteCommand)]
        public int AddProductCommandID { get; set; }

        /// <summary>
        /// Команда для импорта заголовков документов в базу
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteCommand)]
        public int AddDocumentCommandID { get; set; }

        /// <summary>
        /// Команда для импорта строк в базу
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteCommand)]
        public int AddRowCommandID { get; set; }

        /// <summary>
        /// Сервис предложений для загрузки в него конфигурации поиска
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID { get; set; }
        #endregion configurable

        #region IGingerExecutableComponent members
        public bool ExecuteResult { get; private set; }
        #endregion IGingerExecutableComponent members

        #region methods
        public void Execute()
        {
            this.ExecuteResult = false;
            // A fresh empty context is passed rather than ExecuteContext, and true is given to
            // ValueAsBool as its fallback argument; a true result reports an error and ends the
            // run.
            if (this.AppManager.ExecuteScalar(this.CheckExistCommandID, new GingerContext()).ValueAsBool(true))
            {
                AppManager.SendMessage("База не пустая", this.GetDisplayName(), MessageLevel.Error);
                return;
            }
            string fileName;
            // Cancelling the file dialog ends the run with ExecuteResult still false and without
            // any message.
            if (!AppManager.SelectFile("XML files|*.xml", out fileName)) return;
            DataSet xmlDataSet = new DataSet("ExchangePM");
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are ignored and no resolver is set, so reading the chosen file fetches no
            // external entities or documents.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
            {
                xmlDataSet.ReadXml(reader);
            }
            // All four tables are checked before any command runs, so a file missing one of them
            // leaves the database unchanged.
            if (!xmlDataSet.Tables.Contains(PMUtils.PartnersTableName))
            {
                this.AppManager.SendMessage("Нет таблицы поставщиков", this.GetDisplayName(), MessageLevel.Error);
                return;
            }
            if (!xmlDataSet.Tables.Contains(PMUtils.ProductsTableName))
            {
                this.AppManager.SendMessage("Нет таблицы номенклатуры", this.GetDisplayName(), MessageLevel.Error);
                return;
            }
            if (!xmlDataSet.Tables.Contains(PMUtils.OfferTitlesTableName))
            {
                this.AppManager.SendMessage("Нет таблицы документов", this.GetDisplayName(), MessageLevel.Error);
                return;
            }
            if (!xmlDataSet.Tables.Contains(PMUtils.OfferRowsTableName))
            {
                this.AppManager.SendMessage("Нет таблицы записей", this.GetDisplayName(), MessageLevel.Error);
                return;
            }

            AppManager.WaitBegin("Импорт поставщиков");
            // Each command receives a whole table from the file; a false result closes the wait
            // indicator and ends the import, leaving the steps already executed applied.
            if (!AppManager.ExecuteCommand(this.AddPartnerCommandID, xmlDataSet.Tables[PMUtils.PartnersTableName]))
            {
                this.AppManager.WaitEnd();
                return;
            }
            // The product step is optional: when AddProductCommandID is not a configured command
            // it is skipped and the Products table, although required above, is not imported.
            if (this.AppManager.ConfigManager.Commands.Exists(this.AddProductCommandID))
            {
                this.AppManager.WaitBegin("Импорт номенклатуры");
                if (!this.AppManager.ExecuteCommand(this.AddProductCommandID, xmlDataSet.Tables[PMUtils.ProductsTableName]))
                {
                    this.AppManager.WaitEnd();
                    return;
                }
            }
            this.AppManager.WaitUpdate("Импорт заголовков");
            if (!this.AppManager.ExecuteCommand(this.AddDocumentCommandID, xmlDataSet.Tables[PMUtils.OfferTitlesTableName]))
            {
                this.AppManager.WaitEnd();
                return;
            }
            this.AppManager.WaitUpdate("Импорт строк");
            if (!this.AppManager.ExecuteCommand(this.AddRowCommandID, xmlDataSet.Tables[PMUtils.OfferRowsTableName]))
            {
                this.AppManager.WaitEnd();
                return;
            }
            this.AppManager.WaitUpdate("Импорт настроек поиска");
            // For each table of the engine's data set that has a same-named table in the file, its
            // rows are cleared and the file's rows copied in through TryCopyDataTable; engine
            // tables with no counterpart in the file keep their rows, and SaveEngineData then
            // stores the result.
            foreach (DataTable table in _service.Engine.EngineDataSet.Tables)
            {
                if (xmlDataSet.Tables.Contains(table.TableName))
                {
                    table.Rows.Clear();
                    DataUtils.TryCopyDataTable(xmlDataSet.Tables[table.TableName], table);
                }
            }
            _service.SaveEngineData();

            this.AppManager.WaitEnd();
            this.ExecuteResult = true;
            // Reached only after every step succeeded, with ExecuteResult already set true.
            AppManager.Restart();
        }
        #endregion methods

        #region dependency injections
        protected override bool InitInstanceProperties()
        {
            // The service must be an OfferServiceDB rather than any IOfferService, because Execute
            // uses its Engine data set and SaveEngineData; any other type fails initialization
            // with a configuration error.
            _service = AppManager.GetService(this.OfferServiceID) as OfferServiceDB;
            if (_service == null)
            {
                this.AppManager.SendConfigurationError("Не указан сервис прайс-листов или он имеет неверный тип");
                return false;
            }
            return true;
        }

        private OfferServiceDB _service;
        private GingerContext _execContext = new GingerContext();
        #endregion dependency injections
    }
}
