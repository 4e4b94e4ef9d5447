/*
 * Builds our own price list as a SelfOfferRowList from partner offer documents of an offer
 * service, then offers export and price checking over it. Most settings name values in
 * ValuesController. Small Get helpers read those values at each calculation and fall back to
 * defaults when a name is blank or a value is absent: all documents, empty markup, the
 * minimum-offer rule, rate 1 and two decimals. AdditionalInitialize resolves the services and
 * optional components. LoadDataAfter and Recalc then run either the plain or the perfume-catalog
 * calculation, sort the rows by name and raise a list-changed notification. Export turns the rows
 * into a DataTable, optionally adjusts the product ID columns and passes the table to an export
 * component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Наш прайс-лист с расчетом предложения в Rows
    /// </summary>
    [ConfigDescription("Наш прайс-лист с расчетом предложения в Rows")]
    public class SelfOfferDocument : DocumentController
    {
        /// <summary>
        /// One list instance is reused: each calculation clears and refills it, so Rows always
        /// returns the same object.
        /// </summary>
        private SelfOfferRowList _selfOfferList = new SelfOfferRowList();
        /// <summary>
        /// Set in AdditionalInitialize. Initialization fails when the configured service is not an
        /// OfferServiceDB.
        /// </summary>
        private OfferServiceDB _offerService;
        /// <summary>
        /// Only assigned when UseParfumService is on at initialization.
        /// </summary>
        private ParfumService _parfumService;


        private PriceMarkupService _priceMarkupService;
        private ITableResultExecutableComponent _addRowsComponent;
        private string _fieldNameProductGroup;

        /// <summary>
        /// Returns every offer document unless the selection context names an existing, non-empty
        /// array value. Otherwise it concatenates each partner's documents in array order. For
        /// example, partners [3, 7] give the documents of 3 followed by those of 7, and a partner
        /// listed twice contributes its documents twice.
        /// </summary>
        private IOfferDocument[] GetSelectedDocuments()
        {
            if (String.IsNullOrWhiteSpace(ContextPartnersSelection)) { return _offerService.OfferDocuments.ToArray(); }
            if (!ValuesController.Contains(ContextPartnersSelection)) { return _offerService.OfferDocuments.ToArray(); }
            if (ValueUtils.IsNullOrEmpty(ValuesController[ContextPartnersSelection].Value)) { return _offerService.OfferDocuments.ToArray(); }
            if (!ValuesController[ContextPartnersSelection].Field.IsArray) { return _offerService.OfferDocuments.ToArray(); }
            // получаем массив
            int[] partners = ValuesController[ContextPartnersSelection].ValueAsIntArray();
            List<IOfferDocument> allDocuments = new List<IOfferDocument>();
            foreach(int pid in partners)
            {
                allDocuments.AddRange(_offerService.GetOfferDocumentsByPartnerID(pid));
            }
            return allDocuments.ToArray();
        }

        private int[] GetSelectedPartners()
        {
            // Reads the value directly, without the fallbacks GetSelectedDocuments uses, so
            // callers depend on ContextPartnersSelection naming an existing value.
            return ValuesController[ContextPartnersSelection].ValueAsIntArray();
        }

        private HashSet<string> GetExceptedProducts()
        {
            // The set is empty when the exception context is blank, missing, empty or not an
            // array; CheckSelfOfferListByExceptProducts then excludes nothing.
            HashSet<string> result = new HashSet<string>();
            if (String.IsNullOrWhiteSpace(ContextPartnersException)) { return result; }
            if (!ValuesController.Contains(ContextPartnersException)) { return result; }
            if (ValueUtils.IsNullOrEmpty(ValuesController[ContextPartnersException].Value)) { return result; }
            if (!ValuesController[ContextPartnersException].Field.IsArray) { return result; }
            int[] partners = ValuesController[ContextPartnersException].ValueAsIntArray();
            foreach (int pid in partners)
            {
                foreach (IOfferDocument partner in _offerService.GetOfferDocumentsByPartnerID(pid))
                {
                    foreach (IOfferRow row in partner.Rows)
                    {
                        // The key depends on the calculation mode: in perfume mode it is the
                        // identified offer as a string, otherwise the row's ProductID. Rows that
                        // are not identified (or not defined) add nothing, and the HashSet drops
                        // duplicates.
                        if (UseParfumService)
                        {
                            if (_parfumService.OfferIsIdented(row))
                            {
                                string productExtID = _parfumService.FindIdentOffer(row)?.ToString() ?? String.Empty;
                                if (!String.IsNullOrWhiteSpace(productExtID))
                                {
                                    result.Add(productExtID);
                                }
                            }
                        }
                        else
                        {
                            if (row.Defined)
                            {
                                result.Add(row.ProductID.ToString());
                            }
                        }
                        
                    }
                }
            }
            return result;
        }

        private SelfOfferAverageList GetAverages()
        {
            // Any missing piece, including a markup ID the service does not contain, yields an
            // empty SelfOfferAverageList rather than null.
            if (String.IsNullOrWhiteSpace(ContextPriceMarkup)) { return new SelfOfferAverageList(); }
            if (_priceMarkupService == null) { return new SelfOfferAverageList(); }
            if (!ValuesController.Contains(ContextPriceMarkup)) { return new SelfOfferAverageList(); }
            int cid = ValuesController[ContextPriceMarkup].ValueAsInteger();
            if (!_priceMarkupService.ContainsKey(cid)) { return new SelfOfferAverageList(); }

            SelfOfferAverageList average = new SelfOfferAverageList();
            average.ReadFromService(ValuesController[ContextPriceMarkup].ValueAsInteger(), _priceMarkupService);
            return average;
        }

        /// <summary>
        /// The context value is a component ID. An empty setting, a missing value, or a created
        /// component that is not an ISelfOfferPriceRule all fall back to SelfOfferSelectMinOffer.
        /// </summary>
        private ISelfOfferPriceRule GetPriceRule()
        {
            if (String.IsNullOrWhiteSpace(ContextPriceSelector)) { return new SelfOfferSelectMinOffer(); }
            if (!ValuesController.Contains(ContextPriceSelector)) { return new SelfOfferSelectMinOffer(); }
            ISelfOfferPriceRule result = AppManager.CreateComponent(ValuesController[ContextPriceSelector].ValueAsInteger()) as ISelfOfferPriceRule;
            if (result == null) { return new SelfOfferSelectMinOffer(); }
            return result;
        }
        private decimal GetExRate()
        {
            // decimal.One is returned for a blank or missing setting and is also passed as the
            // fallback for the value itself.
            if (String.IsNullOrWhiteSpace(ContextExRate)) { return decimal.One; }
            if (!ValuesController.Contains(ContextExRate)) { return decimal.One; }
            return ValueUtils.ValueAsDecimal(ValuesController[ContextExRate].Value, decimal.One);
        }
        private int GetRound()
        {
            // Two digits is the default. The count goes to SetRound with
            // MidpointRounding.AwayFromZero, under which a midpoint such as 2.345 at two digits
            // becomes 2.35.
            if (String.IsNullOrWhiteSpace(ContextRound)) { return 2; }
            if (!ValuesController.Contains(ContextRound)) { return 2; }
            return ValueUtils.ValueAsInteger(ValuesController[ContextRound].Value, 2);
        }

        private bool GetIncludeUndefinedRows()
        {
            // False unless the setting is named, present and true; GetUseNativeName follows the
            // same pattern.
            if (String.IsNullOrWhiteSpace(ContextIncludeNotDefined)) { return false; }
            return ValuesController.Contains(ContextIncludeNotDefined) && ValuesController[ContextIncludeNotDefined].ValueAsBoolean();
        }

        private bool GetUseNativeName()
        {
            if (String.IsNullOrWhiteSpace(ContextUseNativeName)) { return false; }
            return ValuesController.Contains(ContextUseNativeName) && ValuesController[ContextUseNativeName].ValueAsBoolean();
        }

        /// <summary>
        /// Runs after the list is filled. Matching rows are collected first and removed in a second
        /// loop, so the list is not changed while foreach is enumerating it.
        /// </summary>
        private void CheckSelfOfferListByExceptProducts()
        {
            HashSet<string> exceptList = GetExceptedProducts();
            if(exceptList.Count > 0)
            {
                List<SelfOfferRow> listForRemove = new List<SelfOfferRow>();
                foreach (SelfOfferRow or in _selfOfferList)
                {
                    if (exceptList.Contains(or.ProductID))
                    {
                        listForRemove.Add(or);
                    }
                }
                foreach(SelfOfferRow or in listForRemove)
                {
                    _selfOfferList.Remove(or);
                }
            }
        }

        private void CalculateSelfOfferList()
        {
            // Both collections are cleared and every list setting is reassigned on each run, so a
            // recalculation picks up changed context values.
            _selfOfferList.SuspiciouseDictionary.Clear();
            _selfOfferList.Clear();
            _selfOfferList.OfferService = _offerService;
            _selfOfferList.AverageList = GetAverages();
            _selfOfferList.ProductGroupFieldName = FieldNameProductGroup;
            _selfOfferList.IncludeUndefinedRows = GetIncludeUndefinedRows();
            _selfOfferList.UseNativeName = GetUseNativeName();
            AppManager.WaitBegin("Расчет");
            _selfOfferList.Calculate(GetSelectedDocuments(), GetPriceRule(), null);
            AppManager.WaitEnd();
            // Rows from the add-rows component are appended after the main calculation and before
            // exclusions, so excluded products are removed from them too. They are mapped through
            // the offer service's ID, name and price column names.
            if( _addRowsComponent != null)
            {
                AppManager.WaitBegin("Добавление");
                // The component receives this document's context values before it runs. Rows are
                // appended only when it reports success, but WaitEnd runs either way.
                _addRowsComponent.ExecuteContext.Join(ValuesController.GetContext(), true);
                _addRowsComponent.Execute();
                if (_addRowsComponent.ExecuteResult)
                {
                    DataTable res = _addRowsComponent.ResultTable;
                    _selfOfferList.AppendTable(
                        res, 
                        _offerService.FieldNameProductID, 
                        _offerService.FieldNameProductName,
                        _offerService.FieldNamePrice, 
                        FieldNameProductGroup);
                }
                AppManager.WaitEnd();
            }
            CheckSelfOfferListByExceptProducts();
            // Exchange rate and then rounding are set last, once every row, including appended
            // ones, is in the list.
            _selfOfferList.SetExRate(GetExRate());
            _selfOfferList.SetRound(GetRound(), MidpointRounding.AwayFromZero);
        }

        private void CalculateSelfOfferListWithParfumService()
        {
            _selfOfferList.SuspiciouseDictionary.Clear();
            _selfOfferList.Clear();
            _selfOfferList.OfferService = _offerService;
            _selfOfferList.AverageList = GetAverages();
            _selfOfferList.ProductGroupFieldName = FieldNameProductGroup;
            _selfOfferList.IncludeUndefinedRows = GetIncludeUndefinedRows();
            _selfOfferList.UseNativeName = GetUseNativeName();
            AppManager.WaitBegin("Обновление идентификаторов");
            // Offer identifiers are reloaded first, so both the calculation and
            // GetExceptedProducts, which checks OfferIsIdented, see fresh data. This path does not
            // use the add-rows component.
            _parfumService.LoadOfferIdents();
            AppManager.WaitUpdate("Расчет предложений");
            _selfOfferList.CalculateWithParfumService(_parfumService, GetSelectedDocuments(), GetPriceRule(), null);
            AppManager.WaitUpdate("Проверка исключений");
            CheckSelfOfferListByExceptProducts();
            AppManager.WaitEnd();
            _selfOfferList.SetExRate(GetExRate());
            _selfOfferList.SetRound(GetRound(), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Each Context property holds the name of a value in ValuesController, not the value
        /// itself; a blank name means the matching default is used.
        /// </summary>
        [Configurable, PropertyDisplayName("Поле - курс"), PropertyDescription("Если не указано пересчет продажных цен не производится")]
        public string ContextExRate { get; set; }
        
        [Configurable, PropertyDisplayName("Поле - наценки")]
        public string ContextPriceMarkup { get; set; }

        [Configurable, PropertyDisplayName("Поле - округления")]
        public string ContextRound { get; set; }
        
        [Configurable, PropertyDisplayName("Поле - правило цен")]
        public string ContextPriceSelector { get; set; }

        [Configurable, PropertyDisplayName("Поле - выбранных поставщиков")]
        public string ContextPartnersSelection { get; set; }
        [Configurable, PropertyDisplayName("Поле - исключенных поставщиков")]
        public string ContextPartnersException { get; set; }

        [Configurable, PropertyDisplayName("Поле - включить несопоставленные")][ConfigOptional]
        public string ContextIncludeNotDefined { get; set; }
        
        [Configurable, ConfigOptional, PropertyDisplayName("Поле - название из прайс-листа")]
        public string ContextUseNativeName { get; set; }

        /// <summary>
        /// Resolved in AdditionalInitialize, where the service it names has to be an
        /// OfferServiceDB.
        /// </summary>
        [Configurable(typeof(ConfigService))][SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID
        {
            get;
            set;
        }

        /// <summary>
        /// 0 means the markup service configured on the offer service is used instead.
        /// </summary>
        [Configurable(typeof(ConfigService))][SelectType(typeof(PriceMarkupService))]
        [PropertyDisplayName("Сервис наценок")]
        public int PriceMarkupServiceID
        {
            get;
            set;
        }

        /// <summary>
        /// 0 means no additional rows. If an ID is set but its component cannot be created, the
        /// failure is reported and calculation goes on without it.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))][SelectType(typeof(ITableResultExecutableComponent))]
        [PropertyDisplayName("Компонент дополнительных записей")]
        public int AddRowsComponentID
        {
            get;
            set;
        }

        private string getFieldNameProductGroup()
        {
            // Perfume mode always groups by "Brand". The configured value stays stored and is
            // returned whenever the mode is off, including after AdditionalInitialize turns the
            // mode off because the service is missing.
            if (UseParfumService) { return "Brand"; }
            return _fieldNameProductGroup;
        }



        [Configurable][ConfigOptional][ConfigDisposable("")]
        [PropertyDisplayName("Контекст - группировка")]
        [PropertyDescription("Поле в записях прайс-листа для группировки. Если пусто без группировки. При использовании сервиса парфюмерии группировка всегда Brand")]
        public string FieldNameProductGroup
        {
            get { return getFieldNameProductGroup(); }
            set { _fieldNameProductGroup = value; }
        }


        /// <summary>
        /// A serialized ID list, parsed with ConfigIDCollection.ParseSerializeString by both
        /// price-check entry points.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))][SelectType(typeof(SelfOfferRowsPriceChecker))][ConfigOptional][ConfigDisposable("")]
        [PropertyDisplayName("Тестеры цен")]
        [PropertyDescription("Если не указаны то все возможные из конфигурации приложения")]
        public string PriceCheckersComponents { get; set; }

        /// <summary>
        /// When set, LoadDataAfter leaves the list empty and only Recalc fills it.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDisplayName("Без расчета")]
        [PropertyDescription("Не запускать автоматический перерасчет предложений")]
        public bool NotCalculateAuto { get; set; }

        [Configurable(typeof(ConfigGingerComponent))][SelectType(typeof(IGingerDocumentExecutableComponent))]
        public bool RunExcelExportComponentID
        {
            get;
            set;
        }


        [Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDisplayName("Использовать ПК")]
        [PropertyDescription("Мспользовать парфюмерный каталог сервиса парфюмерии")]
        public bool UseParfumService
        {
            get;
            set;
        }


        protected override bool AdditionalInitialize()
        {
            // Only a missing offer service or markup service fails initialization. Problems with
            // the optional add-rows component or the perfume service are reported, and the method
            // still returns true.
            _offerService = AppManager.GetService(OfferServiceID) as OfferServiceDB;
            if (_offerService == null) { return false; }
            _selfOfferList.OfferService = _offerService;
            if (PriceMarkupServiceID == 0)
            {
                _priceMarkupService = AppManager.GetService(_offerService.PriceMarkupServiceID) as PriceMarkupService;
            }
            else
            {
                _priceMarkupService = AppManager.GetService(PriceMarkupServiceID) as PriceMarkupService;
            }
            
            
            if (_priceMarkupService == null) { return false; }
            if (AddRowsComponentID != 0)
            {
                _addRowsComponent = AppManager.CreateComponent(AddRowsComponentID) as ITableResultExecutableComponent;
                if( _addRowsComponent == null)
                {
                    AppManager.SendConfigurationError("Не удалось создать компонент #" + AddRowsComponentID.ToString() + " для загрузки дополнительных записей в прайс-лист", GetDisplayName());
                }
            }
            if (UseParfumService)
            {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
                if(_parfumService == null)
                {
                    AppManager.SendConfigurationError("Сервис парфюмерии недоступен");
                    // Turning the mode off sends every later calculation, grouping and export down
                    // the plain path.
                    UseParfumService = false;
                }
            }
            return true;
        }
        protected override void LoadDataAfter()
        {
            // Cleared before the NotCalculateAuto check, so with that flag set the document is
            // left with an empty list after loading.
            _selfOfferList.Clear();
            if (NotCalculateAuto) { return; }
            if (UseParfumService)
            {
                CalculateSelfOfferListWithParfumService();
            }
            else
            {
                CalculateSelfOfferList();
            }
            _selfOfferList.SortByName();
            _selfOfferList.RaiseListChanged();
        }

        /// <summary>
        /// Список строк нашего прайса
        /// </summary>
        public SelfOfferRowList Rows { get { return _selfOfferList; } }


        /// <summary>
        /// Пересчитывает строки
        /// </summary>
        public void Recalc()
        {
            // Same calculation as LoadDataAfter but without the NotCalculateAuto check, so it runs
            // even when automatic calculation is off.
            if (UseParfumService)
            {
                CalculateSelfOfferListWithParfumService();
            }
            else
            {
                CalculateSelfOfferList();
            }
            _selfOfferList.SortByName();
            _selfOfferList.RaiseListChanged();
        }
        /// <summary>
        /// Creates the export component by ID, converts the rows to a DataTable, prepares the ID
        /// columns and runs the component. The table is then emptied and disposed, so the component
        /// must be finished with it when Execute returns.
        /// </summary>
        private void Export(int componentID, bool useProductExtCode)
        {
            if (componentID == 0)
            {
                AppManager.SendConfigurationError("Не указан компонент экспорта");
                return;
            }
            ITableRequiedExecutableComponent exportComponent = AppManager.CreateComponent(componentID) as ITableRequiedExecutableComponent;
            if (exportComponent == null)
            {
                AppManager.SendMessage("Не удалось создать компонент экспорта", GetDisplayName(), MessageLevel.MsgErr);
                return;
            }
            DataTable tForExport;
            if (UseParfumService)
            {
                tForExport = Rows.ToDataTableWithParfumService();
            }
            else
            {
                tForExport = Rows.ToDataTable();
            }
            
            // When undefined rows are included, the product ID column and the group column are
            // removed entirely instead of being translated.
            if (GetIncludeUndefinedRows())
            {
                // все идентификаторы очищаются
                string fName = _offerService.FieldNameProductID;
                if (tForExport.Columns.Contains(fName)) { tForExport.Columns.Remove(fName); }
                if (!String.IsNullOrWhiteSpace(FieldNameProductGroup))
                {
                    if (tForExport.Columns.Contains(FieldNameProductGroup)) { tForExport.Columns.Remove(FieldNameProductGroup); }
                }
            }
            else
            {

                // Replaces each product ID with the product service's synchronization code,
                // matching rows through the product table's primary key.
                if (useProductExtCode)
                {
                    string pIdFieldName = _offerService.FieldNameProductID;
                    // The offer service's product service is cast to ProductService and its
                    // controller is used directly, so a service of that type is expected here.
                    ProductService ps = AppManager.GetService(_offerService.ProductServiceID) as ProductService;
                    IDataTableController psc = ps.Controller;
                    string pExtFieldName = ps.ExtIDFieldName;
                    if(String.IsNullOrWhiteSpace(pExtFieldName) ) 
                    {
                        AppManager.SendConfigurationError("Необходимо указать поле с кодом синхронизации в сервисе номенклатуры");
                    }
                    else
                    {
                        // The swap only happens when the product table has both columns and the
                        // export table has the ID column; otherwise IDs are exported unchanged.
                        if(psc.Table.Columns.IndexOf(pIdFieldName) >= 0 && psc.Table.Columns.IndexOf(pExtFieldName) >= 0)
                        {
                            if (tForExport.Columns.Contains(pIdFieldName))
                            {
                                // производим операции обмена
                                for (int i = 0; i < tForExport.Rows.Count; i++)
                                {
                                    // For example, ID 1234 whose product row holds code A-77
                                    // becomes "A-77"; an ID with no product row becomes an empty
                                    // string.
                                    DataRow fr = psc.Table.Rows.Find(tForExport.Rows[i][pIdFieldName]);
                                    if (fr != null)
                                    {
                                        tForExport.Rows[i][pIdFieldName] = fr[pExtFieldName];
                                    }
                                    else
                                    {
                                        tForExport.Rows[i][pIdFieldName] = String.Empty;
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
            exportComponent.SetTable(tForExport);
            exportComponent.Execute();
            DataUtils.EmptyDataTable(tForExport);
            tForExport.Dispose();
        }

        /// <summary>
        /// Recomputed from the context on each read, with the same fallback to all offer documents.
        /// </summary>
        public IEnumerable<IOfferDocument> SelectedOffers
        {
            get { return GetSelectedDocuments(); }
        }
        public int[] SelectedPartners
        {
            get { return GetSelectedPartners(); }
        }

        /// <summary>
        /// Opens the user-property editor for the given component; an ID of 0 only reports a
        /// configuration error.
        /// </summary>
        public void SetupExportComponentID(int componentID)
        {
            if (componentID == 0)
            {
                AppManager.SendConfigurationError("Не указан компонент экспорта");
                return;
            }
            AppManager.EditUserProperties(componentID);
        }

        
        

        /// <summary>
        /// Выгружает таблицу в формат указанных компонентов экспорта и настроек
        /// </summary>
        [ConfigurableMethod("Запуск экспорта через 'ITableRequiedExecutableComponent' указанный в параметре.")]
        public void RunExport(string strID)
        {
            // The parameter is a component ID as text. Blank or non-numeric input does nothing,
            // while "12" runs Export(12, false) with the original product IDs.
            if (String.IsNullOrWhiteSpace(strID)) { return; }
            int id;
            if (Int32.TryParse(strID, out id))
            {
                Export(id, false);
            }
        }

        /// <summary>
        /// Выгружает таблицу в формат указанных компонентов экспорта и настроек
        /// </summary>
        [ConfigurableMethod("Запуск экспорта через 'ITableRequiedExecutableComponent' указанный в параметре с кодом синхронизации вместо артикула.")]
        public void RunExportExtID(string strID)
        {
            // Same as RunExport, but exports synchronization codes in place of product IDs.
            if (String.IsNullOrWhiteSpace(strID)) { return; }
            int id;
            if (Int32.TryParse(strID, out id))
            {
                Export(id, true);
            }
        }
        [ConfigurableMethod("Настройка экспорта через 'ITableRequiedExecutableComponent' указанный в параметре.")]
        public void RunSetupExportComponentID(string strID)
        {
            if (String.IsNullOrWhiteSpace(strID)) { return; }
            int id;
            if (Int32.TryParse(strID, out id))
            {
                SetupExportComponentID(id);
            }
        }
        /// <summary>
        /// Makes sure the row index is built, then runs every checker, in list order, on each
        /// defined row.
        /// </summary>
        private void RunPriceTest(IEnumerable<SelfOfferRowsPriceChecker> checkerList)
        {
            AppManager.WaitBegin("Индексирование записей");
            Rows.ResetIndexIfRequied();
            AppManager.WaitEnd();
            // The counter goes up for every row, but progress is reported only on a defined row
            // once the counter reaches 99. For example, if rows 0 to 104 are undefined and row 105
            // is defined, step 105 is sent and the counter restarts.
            int _innerCounter = 0;
            AppManager.SendProgressStart("Проверка цен", Rows.Count, true);
            string progMessage = "Проврка цен {0} из {1}";
            AppManager.WaitBegin(String.Format(progMessage, 0, Rows.Count));
            for (int i = 0; i < Rows.Count; i++)
            {
                _innerCounter++;
                if (Rows[i].IsDefined())
                {
                    foreach (var tester in checkerList)
                    {
                        tester.CheckRow(Rows[i]);
                    }
                    if (_innerCounter >= 99)
                    {
                        _innerCounter = 0;
                        AppManager.SendProgressStep(i);
                        AppManager.WaitUpdate(String.Format(progMessage, i, Rows.Count));
                    }
                }
            }
            AppManager.SendProgressEnd();
            AppManager.WaitEnd();
        }

            [ConfigurableMethod("Запуск тестирования цен, с помощью компонентов, указанных в конфигурации.")]
        public void RunPriceChecks()
        {
            // The IDs configured in PriceCheckersComponents are passed to
            // GetConfigComponentsOfType, and the user chooses among the components it returns;
            // cancelling ends without running anything.
            int[] configComponents = ConfigIDCollection.ParseSerializeString(PriceCheckersComponents);
            SelectingViewModel svm = new SelectingViewModel(typeof(ConfigGingerComponent), "DisplayName", new string[] { "Description" });
            svm.Title = "Выберите тесты";
            svm.Description = "Тестирование может занять длителльное время.";
            var allComps = AppManager.ConfigManager.GetConfigComponentsOfType(typeof(SelfOfferRowsPriceChecker), ConfigIDCollection.ParseSerializeString(PriceCheckersComponents));
            object[] selectedObjects;
            if (!AppManager.SelectObjects(allComps, svm, out selectedObjects, allComps)) { return; }

            // configComponents only sets the initial capacity. The list holds the selected
            // components that could be created; each one that fails is warned about and skipped.
            List<SelfOfferRowsPriceChecker> checkerList = new List<SelfOfferRowsPriceChecker>(configComponents.Length);
            foreach (object o in selectedObjects)
            {
                int cid = ((ConfigGingerComponent)o).ID;
                SelfOfferRowsPriceChecker checker = AppManager.CreateComponent(cid) as SelfOfferRowsPriceChecker;
                if (checker == null)
                {
                    AppManager.SendMessage("Не удалось создать тестер цены с ID" + cid.ToString(), GetDisplayName(), MessageLevel.MsgWarn);
                    continue;
                }
                checkerList.Add(checker);
            }
            RunPriceTest(checkerList);
        }

        public void RunSelectedPriceCheck()
        {
            // Only configured IDs that exist in the configuration are offered, and the user picks
            // exactly one, which runs alone. If nothing is configured or found, a warning is shown
            // instead.
            int[] configComponents = ConfigIDCollection.ParseSerializeString(PriceCheckersComponents);
            if (configComponents.Length == 0)
            {
                AppManager.SendMessage("Нет настроеных проверок", GetDisplayName(), MessageLevel.MsgWarn);
                return;
            }
            List<GingerCore.Config.ConfigGingerComponent> checkComponents = new List<ConfigGingerComponent>();
            foreach (int cid in configComponents)
            {
                ConfigGingerComponent found = AppManager.ConfigManager.Components.Find(cid);
                if (found != null) { checkComponents.Add(found); }
            }
            if (checkComponents.Count == 0)
            {
                AppManager.SendMessage("Нет настроеных проверок", GetDisplayName(), MessageLevel.MsgWarn);
                return;
            }
            object obj;
            if (!AppManager.SelectObject(checkComponents.ToArray(), out obj, "DisplayName", "Выберите тест", "Правила по которым будет осуществлятся проверка", new string[] { "Description" })) { return; }

            ConfigGingerComponent cc = obj as ConfigGingerComponent;
            if (cc == null) { return; }
            SelfOfferRowsPriceChecker checker = AppManager.CreateComponent(cc.ID) as SelfOfferRowsPriceChecker;
            if (checker == null)
            {
                AppManager.SendMessage("Не удалось создать тестер цены '" + cc.DisplayName + "'", GetDisplayName(), MessageLevel.MsgWarn);
                return;
            }
            RunPriceTest(new SelfOfferRowsPriceChecker[] { checker });
        }
    }
}
