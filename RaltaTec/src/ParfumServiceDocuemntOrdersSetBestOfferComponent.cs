/*
 * Fills best offers into the rows of a client request document. Execute lets the user pick a
 * summary price-list template and writes its key and partner list into the document header, then
 * gathers offer documents flagged as high priority and those of the header's partners. For each
 * row from the row query, a parsed ident gets the best offer from the priority set, or failing
 * that from the partner set. Each offer found is written by an update command, and the document is
 * reloaded at the end. SetAppManager and SetDocument must be called before Execute.
 */
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace RaltaTec
{
    /// <summary>
    /// Выставление лучших предложений по прайс-листам в заявке клиента
    /// </summary>
    [ConfigDisplayName("Автопредложения в запросах")]
    [ConfigDescription("Проставляет предложения в запросе клиента на основе ParfumService")]
    public class ParfumServiceDocuemntOrdersSetBestOfferComponent : IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Header field that receives the chosen template key; SetAppManager rejects a
        /// configuration where it is blank.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - код шаблона")]
        [PropertyDescription("Поле в документе с ссылкой на код шаблона сводного прайс-листа")]
        public string FieldNameSelfOffer { get; set; }

        /// <summary>
        /// Header field holding the partner list as text; the header update writes it and the
        /// fallback offer search reads it back.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - выбранные поставщики")]
        [PropertyDescription("Поле в документе со списком выбранных поставщиков для автораспределения")]
        public string FieldNameSelectedPartners { get; set; }

        /// <summary>
        /// Offer documents whose header value here converts to an integer above 0 are searched
        /// first; if this is left blank, the priority set is empty.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Прайс - флаг приоритета")]
        [PropertyDescription("Название поля в заголовке прайс-листа уазывающее приоритет. Должно быть > 0 для поиска впервую очередь")]
        public string FieldNameOfferHightPriority { get; set; }

        [Configurable(typeof(ConfigDocument))]
        [SelectType(typeof(SelfOfferDocument))]
        [PropertyDisplayName("Документ - сводный прайс")]
        [PropertyDescription("Для выбора списка поставщиков из шаблона прайс-листа для использования в анализе (неприоритетном)")]
        public int SelfOfferDocumentTypeID { get; set; }

        /// <summary>
        /// Контроллер списка своих шаблонов прайслв
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Контроллер списка своих шаблонов прайслв")]
        public int SelfOffersDataController { get; set; }

        /// <summary>
        /// Runs with a context holding the document key, template key and partner list under their
        /// configured field names.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteInsert)]
        [PropertyDisplayName("Запись параметров")]
        [PropertyDescription("Запись выбранного шаблона и списка поставщиков в заголовок документа")]
        public int UpdateTitleCommandID { get; set; }

        /// <summary>
        /// Для получения всех строк/позиций для анализа
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteQueryDataSet)]
        [PropertyDisplayName("Получить строки")]
        [PropertyDescription("Выбор строк для анализа. Первое поле id записи, второе - строковый идентификатор")]
        public int GetRowsIDCommandID { get; set; }

        /// <summary>
        /// Обновление строки/записки
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteUpdate)]
        [PropertyDisplayName("Запись предложения")]
        [PropertyDescription("Запись лучшего предложения в строку")]
        public int SetBestOfferCommandID { get; set; }

        #region private components

        // Далее приводится список компонентов необходимых для парфюмерных документов
        // все возможные опциональные - за которые несет ответственность пользователь.

        private ParfumService _parfumService;

        /// <summary>
        /// Раздельным подходом можно будет нивелировать мусор в прайс-листах(не найденные позиции)
        /// т.е. можно сначала выбирать предложения от выбранных компаний скопом, затем запихивать
        /// и прочие предложения. Хотя тогда для этого подхода и не было бы смысла в распределение
        /// по поставщикам - такой вариант видимо более кстати для контрактов и работы вслепую.
        /// </summary>
        System.Collections.Generic.IEnumerable<IOfferDocument> getOfferDocumentsWithHighProiority()
        {
            // Rebuilt on each Execute from the service's current offer documents, so a changed
            // flag takes effect on the next run.
            List<IOfferDocument> ret = new List<IOfferDocument>();

            if (string.IsNullOrWhiteSpace(FieldNameOfferHightPriority))
            {
                return ret;
            }

            foreach (var offer in _parfumService.OfferService.OfferDocuments)
            {
                //проверяем что все прайслисты для анализа имеют флаг наличия анализа
                if (ValueUtils.ValueAsInteger(
                    offer.ValuesController.GetValue(FieldNameOfferHightPriority),
                    0) > 0)
                {
                    ret.Add(offer);
                }
            }

            return ret;
        }

        /// <summary>
        /// Работает по полю с FieldNameSelectedPartners, если оно пусто возвращает все
        /// поставщиков.
        /// </summary>
        System.Collections.Generic.IEnumerable<IOfferDocument> getOfferDocumentsFromTitleDocument() {

            if (string.IsNullOrWhiteSpace(Document.ValuesController.GetValue(FieldNameSelectedPartners)
                .ToString()))
            {
                // An empty partner list means no restriction: all offer documents are searched in
                // the fallback pass.
                return _parfumService.OfferService.OfferDocuments;
            }


            // Text that yields no integers is treated the same as a blank field.
            int[] partners = ValueUtils.StringToIntArray(
                Document.ValuesController.GetValue(FieldNameSelectedPartners).ToString());

            if (partners.Length == 0)
            {
                return _parfumService.OfferService.OfferDocuments;
            }

            List<IOfferDocument> ret = new List<IOfferDocument>();

            foreach (int partnerID in partners)
            {
                // Documents are gathered per partner in list order, so a partner listed twice adds
                // its documents twice.
                ret.AddRange(_parfumService.OfferService.GetOfferDocumentsByPartnerID(partnerID));
            }

            return ret.ToArray();
        }

        private bool execUpdateTitle(int selfDocID)
        {
            // The template is loaded by the configured document type and the key the user picked;
            // on failure the error is shown and the header is not changed.
            var selfOfferDocument = AppManager.GetDocument(SelfOfferDocumentTypeID, selfDocID) as SelfOfferDocument;
            if (selfOfferDocument == null)
            {
                AppManager.SendMessage(string.Format("Не удалось загрузить шаблон своего прайс-листа {0}| для подстановки параметров расчета", selfDocID),
                    MessageLevel.Error);
                return false;
            }

            // The partner list is stored as text and parsed back with StringToIntArray when the
            // fallback documents are chosen.
            string p = ValueUtils.IntArrayToString(selfOfferDocument.SelectedPartners);

            GingerContext cntxt = new GingerContext();
            cntxt.Add(Document.KeyFieldName, Document.DocumentID);
            cntxt.Add(FieldNameSelfOffer, selfDocID);
            cntxt.Add(FieldNameSelectedPartners, p); // список поставщиков для поиска аналогов

            if (AppManager.ExecuteCommand(UpdateTitleCommandID,
                cntxt))
            {
                // The refresh makes the header values just written visible to
                // getOfferDocumentsFromTitleDocument, which Execute calls right after this.
                Document.Refresh();
                return true;
            }
            return false;
        }

        #endregion

        #region IGingerComponent Members
        public bool LockOnRegistered
        {
            get
            {
                return true;
            }
        }

        public IGingerDocument Document
        { get; private set; }

        public void Dispose()
        {
            Release();
        }

        public GingerContext ExecuteContext => _executeContext;

        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Returns early, with ExecuteResult false and no reload, when the template list, the
        /// selection, the key, the header update or the row query fails; only a full pass reloads
        /// the document and sets the result to true.
        /// </summary>
        public void Execute()
        {

            ExecuteResult = false;

            IDataTableController selfOffersController = AppManager.GetDataController(SelfOffersDataController) as IDataTableController;
            if (selfOffersController == null)
            {
                AppManager.SendMessage("Не удалось получить список шаблонов своих прайс-листов", MessageLevel.Error);
                return;
            }

            //============= Выбор параметров
            DataRow focusedRow;
            // The user picks a template row; cancelling ends the run without changes.
            if ( AppManager.SelectDataRow(selfOffersController, out focusedRow))
            {
                //нужно получить ключ
                object o = DataUtils.PrimaryKeyValue(focusedRow);
                if (o == null)
                {
                    AppManager.SendConfigurationError("Таблица шаблонов не имеет первичного ключа");
                    return;
                }

                //получение первичного ключа
                int id = ValueUtils.ValueAsInteger(o, 0);
                // A key that does not convert to a nonzero integer is treated as no selection.
                if (id == 0) { return; }

                if (execUpdateTitle(id))
                {
                    //============= Анализ

                    
                    IEnumerable<IOfferDocument> todaysOfferDocuments = getOfferDocumentsWithHighProiority();
                    // Must run after execUpdateTitle, since it reads the partner list that the
                    // update just wrote and the refresh loaded.
                    IEnumerable<IOfferDocument> titleOfferDocumenets = getOfferDocumentsFromTitleDocument();


                    //============================  Запешем предложения в строки, начиная с заборов данных.
                    IDataReader reader;
                    // The row query gets the document's own context; its first column must be an
                    // integer row id and its second a string ident.
                    if (AppManager.ExecuteReader(out reader, GetRowsIDCommandID,
                        Document.ValuesController.GetContext()))
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                // id строки
                                int docID = reader.GetInt32(0);

                                // анализируемый идеинтификатор строки
                                if (ParfumServiceLocalIdent
                                    .TryParse(reader.GetString(1), out ParfumServiceLocalIdent docIdent))
                                {
                                    // Priority documents are tried first; the partner documents
                                    // are searched only when they give no offer.
                                    IOfferRow item = _parfumService.BestOfferWithIdent(docIdent,
                                        todaysOfferDocuments);

                                    if (item == null)
                                    {
                                        item = _parfumService.BestOfferWithIdent(docIdent,
                                       titleOfferDocumenets);
                                    }

                                    // Rows whose ident does not parse, or that find no offer, are
                                    // left unchanged.
                                    if (item != null)
                                    {
                                        AppManager.ExecuteInplaceEdit(SetBestOfferCommandID,
                                             docID, item.GetRowID());
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The reader is disposed even when writing a row throws.
                            reader.Dispose();
                        }
                    }
                    else { return; }
                }
                else { return; }

            }
            else { return; }

            // The reload shows the offers that the update command wrote row by row.
            Document.Reload();
            
            ExecuteResult = true;
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName ?? string.Empty;
        }

        public void Release()
        {
            // AppManager is null afterwards, so Execute needs a new SetAppManager call first.
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) { return false; }

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Configured property values are applied before the checks below, which read
            // FieldNameSelfOffer from them.
            _config.GetExtendedConfigProperties().Apply(this);

            if (string.IsNullOrWhiteSpace(FieldNameSelfOffer))
            {
                AppManager.SendConfigurationError("Не указано поле в заголовке на шаблон сводного прайс-листа (требуется для выбора прайс-листов для анализа)");
                return false;
            }

            // The service is looked up by type; without it no offers can be searched, so the
            // configuration is rejected.
            _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (_parfumService == null)
            {
                AppManager.SendConfigurationError("Не найден сервис парфюмерии для анализа по идентификатору");
                return false;
            }


            return true;
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }
        private ConfigGingerComponent _config;
        GingerContext _executeContext = new GingerContext();

        public int ConfigID
        {
            get
            {
                // Stays 0 until a valid config has been set.
                return _config?.ID ?? 0;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }
        #endregion
    }
}
