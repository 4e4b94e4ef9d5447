/*
 * Manages price-list (offer) documents stored as files under a data folder. All document headers
 * live in one XML file named after the generated titles table. Each source file that is not
 * external is copied next to it under a name built from the document ID. Orders go through an
 * order manager that is created on first use. Startup creates the folder, resolves the products
 * controller and the exchange-rate formatter, and loads engine data from engine.xml. It then
 * rebuilds each stored document: CreateDocument, header values, rows through the loader picked by
 * OfferRowsLoaderUtil, and the order. Create, update and delete operations change the in-memory
 * OfferDocuments list and then rewrite the whole headers file through SaveDocumentTitles. Failures
 * are mostly reported through the app manager and returned as false or null. The service also
 * mails orders to a partner's email address, writes order quantities into a copy of the source
 * file and opens UI components through VisualManager.
 */
using System;
using System.Data;
using System.Collections.Generic;
using GingerCore;
using System.IO;
using System.Text;
using GingerCore.Config;
using GingerCore.Mail;

namespace RaltaTec
{
    /// <summary>
    /// Класс предоставляет функции для работы с прайсами
    /// </summary>
    public class OfferService : OfferServiceBase, IOfferService
    {
        #region Fields

        /// <summary>
        /// Внутренний контроллер, предоставляющий список продуктов из доступных источников
        /// </summary>
        IDataTableController _products;

        /// <summary>
        /// Внутренний контроллер, предоставляющий список партнеров из доступных источников
        /// </summary>
        IDataTableController _partners;

        /// <summary>
        /// Внутренний форматтер, выводящий текст для знчения типа расчета курса
        /// </summary>
        protected IGingerFormatter _methodExRateFormatter;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// This and the two overrides below return true unconditionally, so creating, deleting and
        /// replacing the source of offers are always allowed by this service.
        /// </summary>
        protected override bool GetAllowNewOffer()
        {
            return true;
        }
        protected override bool GetAllowDeleteOffer()
        {
            return true;
        }
        protected override bool GetAllowUpdateSourceOffer()
        {
            return true;
        }


        /// <summary>
        /// Rebuilds the row-field dictionary from the configured field set. When two configured
        /// fields share a column name, the first one wins and later ones are ignored. Afterwards,
        /// six fixed row fields are checked through CheckConfigRequiedField, using their data-name
        /// and display-name constants and two flags each.
        /// </summary>
        protected override void ResetConfigOfferRowFields()
        {
            _dictFieldsConfig.Clear();
            ConfigDataFieldSet configFields = GetConfigDataFieldSet();
            for (int i = 0; i < configFields.Count; i++)
            {
                if (!_dictFieldsConfig.ContainsKey(configFields[i].ColumnName))
                {
                    _dictFieldsConfig.Add(configFields[i].ColumnName, new ConfigOfferRowField(this, configFields[i]));
                }
            }
            CheckConfigRequiedField(this, DN_NATIVE_ID, MN_NATIVE_ID, true, true);
            CheckConfigRequiedField(this, DN_NATIVE_NAME, MN_NATIVE_NAME, false, false);
            CheckConfigRequiedField(this, DN_BARCODE, MN_BARCODE, true, true);
            CheckConfigRequiedField(this, DN_COMMENT, MN_COMMENT, false, true);
            CheckConfigRequiedField(this, DN_NATIVE_PRICE, MN_NATIVE_PRICE, true, false);
            CheckConfigRequiedField(this, DN_PRICE, MN_PRICE, true, true);
        }


        /// <summary>
        /// Список конфигурируемых данных строки, у которых установлена опция <b>UseForSourceMapper</b>.
        /// </summary>
        /// <returns></returns>
        public ConfigOfferRowField[] GetSourceMappingConfigFields()
        {
            // Collects the configured row fields marked UseForSourceMapper. Their order follows
            // the dictionary's enumeration, not the configuration order.
            List<ConfigOfferRowField> list = new List<ConfigOfferRowField>();

            foreach (string dict_key in _dictFieldsConfig.Keys)
            {
                if (_dictFieldsConfig[dict_key].UseForSourceMapper)
                {
                    list.Add(_dictFieldsConfig[dict_key]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Получить объект конфигурации данных в словаре для определенного названия данных
        /// </summary>
        /// <param name="dataPropertyName">Название данных</param>
        /// <returns>Объект конфигурации или NULL</returns>
        public ConfigOfferRowField GetConfigOfferRowField(string dataPropertyName)
        {
            if (_dictFieldsConfig.ContainsKey(dataPropertyName))
            {
                return _dictFieldsConfig[dataPropertyName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Установить заголовок поля для определенного названия данных
        /// </summary>
        /// <param name="dataPropertyName">Название данных</param>
        /// <param name="caption">Новый заголовок поля</param>
        /// <param name="ifNotSet">Физическое значение текущего заголовка должно совпасть с условным - вызыается для знаений, установленных по умолчанию</param>
        public void SetOfferRowFieldCaption(string dataPropertyName, string caption, bool ifNotSet = true)
        {
            // Does nothing when the data name has no configured field. With ifNotSet true, the
            // caption is replaced only while it still equals the data name, ignoring case. For
            // example, data name "Price" with caption "price" is replaced, but a caption already
            // changed to "Unit cost" is kept. With ifNotSet false, the caption is always replaced.
            ConfigOfferRowField field = GetConfigOfferRowField(dataPropertyName);
            if (field == null)
                return;
            if (!ifNotSet || field.Caption.Equals(dataPropertyName, StringComparison.CurrentCultureIgnoreCase))
            {
                field.Caption = caption;
            }
        }

        /// <summary>
        /// Получить набор полей данных строки для отображения в таблице
        /// </summary>
        /// <returns>Набор данных для таблицы</returns>
        public override DataFieldSet GetOfferRowsDataFieldSetForTable()
        {
            // Builds a new field set on every call, holding the row fields from
            // ProduceOfferRowFields in their original order.
            DataFieldSet result = new DataFieldSet(_appManager);
            OfferRowDataField[] fields = ProduceOfferRowFields();
            for (int i = 0; i < fields.Length; i++)
            {
                result.Add(fields[i]);
            }
            return result;
        }

        /// <summary>
        /// Always returns four slots: the document date (date only), the partner, the comment, and
        /// the source file name, which is visible but locked. The partner is a required entity
        /// field when PartnerEntityID is set and an entity manager is found. Otherwise it falls
        /// back to a required free-text partner name, so slot 1 is never left empty.
        /// </summary>
        private DataField[] GetNewOfferFieldsConfigDefault()
        {
            DataField[] fields = new DataField[4];
            //Дата прайса
            DataFieldDateTime field_doc_date = new DataFieldDateTime();
            field_doc_date.FieldName = DF_DOCDATE;
            field_doc_date.OnlyDate = true;
            fields[0] = field_doc_date;


            if (PartnerEntityID != 0)
            {
                IEntityManager manager = _appManager.GetEntityManager(PartnerEntityID);
                if (manager != null)
                {
                    DataFieldEntity field_partner = new DataFieldEntity(manager);
                    field_partner.FieldName = DF_PARTNERID;
                    field_partner.Requied = true;
                    fields[1] = field_partner;
                }
            }
            //Проверка на установку компонента партнера
            if (fields[1] == null)
            {
                //Контроллер не установлен, используется ручной ввод поставщика
                DataField field_partner_name = GingerAppManager.CreateDataField(GingerValueType.String);
                field_partner_name.FieldName = DF_PARTNERNAME;
                field_partner_name.DataType = typeof(string);
                field_partner_name.Requied = true;
                fields[1] = field_partner_name;
            }
            //Коментарий
            DataField field_comment = GingerAppManager.CreateDataField(GingerValueType.String);
            field_comment.FieldName = DN_COMMENT;
            field_comment.Requied = false;
            fields[2] = field_comment;


            DataField field_source_file = GingerAppManager.CreateDataField(GingerValueType.String);
            field_source_file.FieldName = DF_SOURCE_FILENAME;
            field_source_file.Visible = true;
            field_source_file.Locked = true;
            fields[3] = field_source_file;
            return fields;
        }

        /// <summary>
        /// Merges configured columns into the title fields. An existing name is refreshed through
        /// RetrieveConfigField, a new name gets a field created from its configuration, and
        /// configured entries with an empty column name are skipped.
        /// </summary>
        private void UpdateTitleDataFieldSetFromConfig(DataFieldSet titleFields, ConfigDataFieldSet config)
        {
            for (int i = 0; i < config.Count; i++)
            {
                string name = config[i].ColumnName;
                if (string.IsNullOrEmpty(name))
                    continue;
                if (titleFields.Contains(name))
                {
                    titleFields.Find(name).RetrieveConfigField(config[i]);
                }
                else
                {
                    DataField field = _appManager.CreateDataField(config[i]);
                    titleFields.Add(field);
                }
            }
        }

        /// <summary>
        /// Получить полный список полей для формирования нового документа в прайсе
        /// </summary>
        /// <returns>Список полей заголовка прайса для общения с оператором</returns>
        public virtual DataFieldSet GetOfferNewInputFields()
        {
            // The result holds the four default new-document fields from
            // GetNewOfferFieldsConfigDefault.
            DataFieldSet result = new DataFieldSet(_appManager);
            result.AddRange(GetNewOfferFieldsConfigDefault());

            //Дополнительные поля из документа
            if (DocumentTypeID != 0)
            {
                ConfigDocument configDocument = _appManager.ConfigManager.Documents.Find(DocumentTypeID);
                if (configDocument != null)
                {
                    ConfigDataFieldSet fieldsConfig = configDocument.ConfigFieldSet;
                }
            }

            return result;
        }


        /// <summary>
        /// Производит динамическую таблицу заголовков документов
        /// </summary>
        /// <returns>Одна таблица для сопоставления с DataGrid</returns>
        protected DataTable ProduceDocumentsTable()
        {
            // Columns come from the OfferDocument type, extended by the configured fields of
            // DocumentTypeID when that configuration exists. The table name "OfferTitles" is also
            // the stem of the headers file used by ReadStoredDocuments and SaveDocumentTitles, so
            // changing it changes the stored file name.
            DataFieldSet titleFields = new DataFieldSet(_appManager);
            titleFields.UpdateFromGingerObjectType(typeof(OfferDocument));

            ConfigDocument document = _appManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (document != null)
            {
                ConfigDataFieldSet fieldsConfig = document.ConfigFieldSet;
                titleFields.UpdateFromConfigDataFieldSet(fieldsConfig, false);
            }

            return titleFields.ProduceTable("OfferTitles");
        }

        /// <summary>
        /// Заполняет данными из документов таблицу заготовку заголовков
        /// </summary>
        /// <param name="table">Таблица - заготовка для заголовков документов</param>
        private void FillDocumentsTable(DataTable table)
        {
            // Clears and accepts the table, then adds one row per document in list order, each
            // filled from that document's value controller.
            table.Rows.Clear();
            table.AcceptChanges();
            foreach (IOfferDocument document in OfferDocuments)
            {
                DataRow row = table.NewRow();
                document.ValuesController.FillDataRow(row);
                table.Rows.Add(row);
            }
        }


        /// <summary>
        /// The document type comes from the document configuration's ControllerTypeName through the
        /// factory. Without a configuration, a plain OfferDocument is used and receives a null
        /// configuration. PartnerID and MethodID get display formatters when those fields exist.
        /// Every new document gets a fresh ID from ConfigManager.NewID, which
        /// ProduceDocument(object) and SaveNewDocumentTitle may replace.
        /// </summary>
        public override IOfferDocument CreateDocument()
        {
            IOfferDocument result = null;

            //Создаем объект документа в зависимости от настроек спецификации документа
            ConfigDocument configDocument = _appManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (configDocument != null)
            {
                result = _appManager.Factory.CreateObject(configDocument.ControllerTypeName) as IOfferDocument;
            }
            //Если спецификация не установлена - ставим базовый класс для документа
            else
            {
                result = new OfferDocument();
            }
            //Оформляем связь
            result.Service = this;
            result.SetAppManager(_appManager, configDocument);

            //Выставляем формат вывода значений партнера и метода расчета курса
            if (result.ValuesController.Contains("PartnerID"))
            {
                result.ValuesController["PartnerID"].Field.Formatter = _appManager.GetEntityFormatter(PartnerEntityID);
            }
            if (result.ValuesController.Contains("MethodID"))
            {
                result.ValuesController["MethodID"].Field.Formatter = _methodExRateFormatter;
            }

            result.SetDocumentID(_appManager.ConfigManager.NewID());

            return result;
        }
        /// <summary>
        /// Производство объекта документа offer
        /// </summary>
        /// <returns>Объект документа готовый к использованию</returns>
        protected IOfferDocument ProduceDocument()
        {
            // Creates a document and adds it to the offers list right away, before any header
            // values are set.
            IOfferDocument doc = CreateDocument();
            AddOfferToList(doc, true);
            return doc;
        }

        /// <summary>
        /// Производство объекта документа offer c заданным ID
        /// </summary>
        /// <param name="documentID">ID (primary key) документа</param>
        /// <returns>Объект документа готовый к использованию</returns>
        protected IOfferDocument ProduceDocument(object documentID)
        {
            // The stored ID is applied before the document is added, so the list sees the real ID
            // rather than the freshly generated one.
            IOfferDocument doc = CreateDocument();
            doc.SetDocumentID(documentID);
            AddOfferToList(doc, true);

            return doc;
        }

        /// <summary>
        /// Вызывается при изменении данных заголовка документа
        /// </summary>
        /// <param name="doc">Документ</param>
        protected virtual void OfferTitleChanged(IOfferDocument doc)
        {
            // Saving one title rewrites the whole headers file.
            SaveDocumentTitle(doc);
        }

        /// <summary>
        /// Послед записи данных заголовка загружает исходный документ и порядок заказа
        /// </summary>
        /// <param name="document"></param>
        private void LoadDocumentRowsAndOrder(IOfferDocument document)
        {
            // If the document already has rows, an existing order is saved first so its quantities
            // are not lost, then the index and rows are cleared. The loader is chosen again from
            // the current source file name, the rows are refilled and re-indexed, and the order is
            // loaded last so it applies to the new rows.
            if (document.Rows.Count > 0)
            {
                if (document.GetOrderExists()) 
                    SaveDocumentOrder(document);
                document.Rows.ClearIndex();
                document.Rows.Clear();
            }
            OfferRowsLoaderUtil.SetLoader(document, document.SourceFileName);
            if (document.LoaderSourceRows != null)
            {
                document.LoaderSourceRows.FillDocument();
                GC.Collect();
                document.ResetIndex();
                GC.Collect();
            }
            LoadOrder(document);
        }
        /// <summary>
        /// Загружает информацию о заказе в таблицах
        /// </summary>
        /// <param name="document">Документ</param>
        protected virtual void LoadOrder(IOfferDocument document)
        {
            // Without an order manager, nothing is loaded.
            IOrderManager manager = GetOrderManager();
            if (manager == null) return;
            manager.Load(document);
        }

        /// <summary>
        /// Чтение хранимых документов с предварительным заполнением из сахраненного файла данных
        /// </summary>
        /// <param name="table">Таблица - заготовка для чтения хранимых документов прайса</param>
        private void ReadDocumentsFromTable(DataTable table)
        {
            // Restores documents from the headers table while reporting progress per row. IDs
            // already in OfferDocuments are skipped, so a repeated read does not create
            // duplicates. Each restored document takes its ID from the DocID column and its header
            // values from the row, then gets its rows, its order and a DataSourceChanged handler.
            IOrderManager ordManager = GetOrderManager();
            AppManager.SendProgressStart("Offers loading", table.Rows.Count, false);
            for (int i = 0; i < table.Rows.Count; i++)
            {
                object docID = table.Rows[i]["DocID"];
                if (!OfferDocuments.ContainsID(docID))
                {
                    IOfferDocument doc = ProduceDocument(docID);
                    doc.ValuesController.SetRowValues(table.Rows[i]);

                    //Открывать исходный файл не будем, только загрузим в таблицу строк
                    OfferRowsLoaderUtil.SetLoader(doc, doc.SourceFileName);
                    if (doc.LoaderSourceRows != null)
                    {
                        doc.LoaderSourceRows.FillDocument();
                        GC.Collect();
                        doc.ResetIndex();
                        GC.Collect();
                    }
                    //И даже заказ загрузим
                    if (ordManager != null) ordManager.Load(doc);

                    // After this subscription, any header change on the document rewrites the
                    // headers file.
                    doc.DataSourceChanged += Document_DataSourceChanged;
                    AppManager.SendProgressStep(i);
                }
            }
            AppManager.SendProgressEnd();
        }
        /// <summary>
        /// Событие о том что где-то была изменена информация о документе (заголовок)
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void Document_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            // Any header change on any subscribed document rewrites all titles, not only the
            // sender's.
            SaveDocumentTitles();
        }

        #endregion

        #region IOfferService

        /// <summary>
        /// Получить конфигурацию типа документа
        /// </summary>
        /// <returns>Конфигурация типа документа или NULL, если конфигурации нет</returns>
        public ConfigDocument GetOfferDocumentConfig()
        {
            return _appManager.ConfigManager.Documents.Find(DocumentTypeID);
        }

        /// <summary>
        /// Проверка существования документа с заданным id
        /// </summary>
        /// <param name="docID">id документа</param>
        /// <returns>true если документ существует</returns>
        public bool DocumentExists(object docID)
        {
            return OfferDocuments.ContainsID(docID);
        }

        #endregion

        #region Path And File Processing

        /// <summary>
        /// Получить путь к папке данных для хранения прайсов
        /// </summary>
        /// <returns>Полный путь</returns>
        public override string GetDataPath()
        {
            // PriceListDataPath is combined with the application home path. If PriceListDataPath
            // is absolute, Path.Combine returns it unchanged.
            return Path.Combine(_appManager.HomePath, PriceListDataPath);
        }


        /// <summary>
        /// Получить имя файла для хранения данных документа
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Внутреннее имя файла в папке хранения</returns>
        internal string GetInternalStoreFileName(IOfferDocument doc)
        {
            // The stored copy's name is built from the document ID plus the source file's
            // extension, so it keeps the source format that UpdateDocumentFromFile compares
            // against.
            return doc.DocumentID.ToString() + "." + Path.GetExtension(doc.SourceFileName);
        }

        /// <summary>
        /// Получить полный путь хранения данных документа
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Полный путь к файлу хранения</returns>
        internal string GetStoreFileName(IOfferDocument doc)
        {
            // An external document is read in place from its full source path. Any other document
            // is read from its copy in the data folder.
            if (doc.ExtendedSource)
                return doc.SourceFileName;
            return Path.Combine(GetDataPath(), GetInternalStoreFileName(doc));
        }
        /// <summary>
        /// Получить файл хранения данных порядка (заказа)
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Имя файла</returns>
        private string GetOrderFileName(IOfferDocument doc)
        {
            // The order file is named "Order " followed by the document ID, has no extension and
            // sits in the data folder.
            string filename = string.Format("Order {0}", doc.DocumentID);
            return Path.Combine(GetDataPath(), filename);
        }
        /// <summary>
        /// Получить полный путь файла хранения данных определителя заголовков
        /// </summary>
        /// <returns>Имя файла</returns>
        private string GetEngineXMLFile()
        {
            string filename = "engine.xml";
            return Path.Combine(GetDataPath(), filename);
        }
        /// <summary>
        /// Получить полный путь файла хранения данных о настройках к парсеру
        /// </summary>
        /// <returns>Имя файла</returns>
        private string GetParserSettingFile()
        {
            string filename = "parserSettings.xml";
            return Path.Combine(GetDataPath(), filename);
        }


        /// <summary>
        /// Creates the data folder if it is missing. It runs first in InitializeRequied, before
        /// anything reads from or writes to that folder.
        /// </summary>
        protected virtual void CheckOffersDataPath()
        {
            string path = GetDataPath();
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        #endregion

        #region OfferService

        /// <summary>
        /// ID таблицы продуктов по которой нужно определять соответствие ProductID
        /// Если не установлен, то при совпадении строк остатков продукты не используются и будет создан новый или докинут заказ
        /// 0 - не установлен
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigDataTableController))]
        [ConfigDisposable(0)]
        public int ProductTableControllerID { get; set; }


        /// <summary>
        /// ID сущности партнера
        /// Если не установлен, то используется свободный ввод имени партнера
        /// 0 - не установлен
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigEntityInfo))]
        [ConfigDisposable(0)]
        public int PartnerEntityID { get; set; }


        /// <summary>
        /// Folder, relative to the home path, that holds the headers file, engine.xml, the stored
        /// sources and the cache files.
        /// </summary>
        [ConfigurableAttribute]
        public string PriceListDataPath { get; set; }

        /// <summary>
        /// ID компонента OfferDataPresenter
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigGingerComponent))]
        public int OfferSelectionComponentID { get; set; }
        /// <summary>
        /// When this is 0, ShowOfferJournal does nothing.
        /// </summary>
        [ConfigurableAttribute]
        public int JournalComponentID { get; set; }
        /// <summary>
        /// Признак запрета построения кнопок меню при компоненте выбора прайсов OfferSelectionControl
        /// </summary>
        [ConfigurableAttribute]
        public bool NotBuildDefaultMenu { get; set; }

        /// <summary>
        /// Calls GetConfigDataFieldSet on every access; nothing is cached here.
        /// </summary>
        public ConfigDataFieldSet ConfigFieldSet
        {
            get
            {
                return GetConfigDataFieldSet();
            }
        }

        public ConfigEntityInfo EntityPartners
        {
            get
            {
                return GetPartnerEntityInfo();
            }
        }
        /// <summary>
        /// Returns null without an app manager. Otherwise it looks up the entity by
        /// PartnerEntityID.
        /// </summary>
        private ConfigEntityInfo GetPartnerEntityInfo()
        {
            if (_appManager == null)
                return null;
            return _appManager.ConfigManager.Entities.Find(PartnerEntityID);
        }
        /// <summary>
        /// The controller is cached after the first successful lookup. A missing entity returns
        /// null without caching, so the lookup is retried on the next call.
        /// </summary>
        private IDataTableController GetParnersController()
        {
            if (_partners == null)
            {
                ConfigEntityInfo conEntity = GetPartnerEntityInfo();
                if (conEntity == null)
                    return null;
                _partners = _appManager.GetDataController(conEntity.DataControllerID, null) as IDataTableController;
            }
            return _partners;
        }
        /// <summary>
        /// Order of steps: the document is created and added to the list, default rate 1, divide
        /// and factor 1 are set, headers are saved, then the source is copied unless it is
        /// external. If the copy fails, the document is removed and the headers are rewritten, so
        /// the list and the file are left without it, and null is returned. A failed header save
        /// also returns null.
        /// </summary>
        public virtual IOfferDocument NewOfferDocument(int PartnerID, string sourceFileName, string comment, bool extendedSource = false)
        {
            OfferDocument doc = ProduceDocument() as OfferDocument;

            doc.DocumentDate = DateTime.Now;
            doc.PartnerID = PartnerID;
            doc.Comment = comment;
            doc.SourceFileName = Path.GetFileName(sourceFileName);//Имя файла без пути - для того чтобы не перемещался весь каталог прайслистов
            doc.ExchangeRate = 1.0M;
            doc.ExRateMethod = ExchangeRateMethod.divide;
            doc.CustomPriceFactor = 1.0M;
            doc.ExtendedSource = extendedSource;
            // An external source keeps its full path, which GetStoreFileName then uses directly.
            if (doc.ExtendedSource)
                doc.SourceFileName = sourceFileName;//Внешний источник - сохраняем полный путь

            if (!SaveNewDocumentTitle(doc)) return null;
            if (!doc.ExtendedSource)
            {
                if (!SaveDocumentSource(doc, sourceFileName))
                {
                    RemoveOfferFromList(doc);
                    SaveDocumentTitles();
                    return null;
                }
            }
            VisualManager.UpdateOffersTree();
            return doc;
        }

        /// <summary>
        /// Creates a document without copying a source file; ExtendedSource is not set here. The
        /// source file name only fixes the extension of the store path where a later step, such as
        /// a mail download, puts the data.
        /// </summary>
        public virtual IOfferDocument NewEmptyDocument(int partnerID, DateTime documentDate, string comment, string sourceFileName)
        {
            OfferDocument doc = ProduceDocument() as OfferDocument;
            doc.PartnerID = partnerID;
            doc.DocumentDate = documentDate;
            doc.Comment = comment;
            doc.SourceFileName = Path.GetFileName(sourceFileName);//Имя файла без пути - для того чтобы не перемещался весь каталог прайслистов
            doc.ExchangeRate = 1.0M;
            doc.ExRateMethod = ExchangeRateMethod.divide;
            doc.CustomPriceFactor = 1.0M;

            if (!SaveNewDocumentTitle(doc)) return null;

            VisualManager.UpdateOffersTree();
            return doc;
        }

        /// <summary>
        /// A missing message date becomes the current time. The attachment's file name is given to
        /// NewEmptyDocument so the store path gets the right extension, and the attachment is
        /// downloaded to that path. If the download fails, the document is removed and the headers
        /// are rewritten. On success, the loader is selected for the new source.
        /// </summary>
        public override IOfferDocument CreateDocumentFromMailInfo(MailMessageInfo info, string attachmentFileName)
        {
            DateTime docDate;
            if (info.Date == null)
                docDate = DateTime.Now;
            else
                docDate = (DateTime)info.Date;
            string fileName = Path.GetFileName(attachmentFileName);

            IOfferDocument doc = NewEmptyDocument(info.PartnerID, docDate, "", fileName);

            if (doc == null) return null;

            string loc_file_name = GetStoreFileName(doc);
            if (!MailService.DownloadAttachment(info, attachmentFileName, loc_file_name))
            {
                OfferDocuments.Remove(doc);
                SaveDocumentTitles();
                return null;
            }
            OfferRowsLoaderUtil.SetLoader(doc, doc.SourceFileName);

            return doc;
        }

        /// <summary>
        /// Reads "OfferTitles.xml" from the data folder into a table that already has its columns.
        /// If the file is missing, the table stays empty and no documents are restored.
        /// </summary>
        public override void ReadStoredDocuments()
        {
            DataTable data = ProduceDocumentsTable();
            string data_file_name = data.TableName + ".xml";
            string full_name = Path.Combine(GetDataPath(), data_file_name);
            if (File.Exists(full_name))
            {
                data.ReadXml(full_name);
            }
            ReadDocumentsFromTable(data);
            data.Clear();
            data.Dispose();
        }

        /// <summary>
        /// Assigns an ID if the document has none and adds it to the list if it is not there yet.
        /// The whole headers file is then rewritten, and the result of that write is returned.
        /// </summary>
        public override bool SaveNewDocumentTitle(IOfferDocument doc)
        {
            if (!doc.HasDocumentID()) doc.SetDocumentID(_appManager.ConfigManager.NewID());
            if (!OfferDocuments.ContainsID(doc))
                OfferDocuments.Add(doc);
            return SaveDocumentTitles();
        }

        /// <summary>
        /// Скопировать исходный файл документа в папку хранения
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="sourceFileName">Файл исходного прайса</param>
        public override bool SaveDocumentSource(IOfferDocument doc, string sourceFileName)
        {
            // An external document has nothing to copy, so this returns true.
            if (doc.ExtendedSource)
            {
                return true;
            }
            try
            {
                // Overwrites any earlier stored copy. A failure is reported with the exception
                // message and returns false.
                File.Copy(sourceFileName, GetStoreFileName(doc), true);
            }
            catch (Exception e)
            {
                _appManager.SendMessage(e.Message, GetDisplayName());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сохранить данные заголовка документа
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns></returns>
        public override bool SaveDocumentTitle(IOfferDocument doc)
        {
            return SaveDocumentTitles();
        }
        /// <summary>
        /// Сохранить заголовки документов
        /// </summary>
        public virtual bool SaveDocumentTitles()
        {
            // Regenerates the table from the current list and rewrites the whole headers file on
            // every call, creating the folder if needed. The schema is not written, so reading
            // depends on ProduceDocumentsTable producing matching columns.
            try
            {
                DataTable data = ProduceDocumentsTable();
                FillDocumentsTable(data);
                string file = data.TableName + ".xml";
                string fullpath = GetDataPath();
                if (!Directory.Exists(fullpath))
                    Directory.CreateDirectory(fullpath);
                data.WriteXml(Path.Combine(fullpath, file), XmlWriteMode.IgnoreSchema);
            }
            catch (Exception e)
            {
                _appManager.SendMessage(e.Message, GetDisplayName());
                return false;
            }
            return true;
        }

        public override bool DeleteDocument(IOfferDocument document)
        {
            // The document view is closed before the membership check, so this happens even when
            // false is returned.
            VisualManager.CloseOfferDocument(document);
            if (!OfferDocuments.Contains(document))
                return false;
            string fileName = GetStoreFileName(document);
            //Освобождаем кучу ресурсов
            document.Rows.Clear();
            document.ClearOrder();
            OfferDocuments.Remove(document);
            SaveDocumentTitles();
            VisualManager.UpdateOffersTree();

            // The stored copy is deleted only for documents that are not external. A deletion
            // error is reported, but true is still returned because the header has already been
            // removed.
            if (!document.ExtendedSource)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception e)
                {
                    RaiseErrorMessage(e.Message);
                }
            }
            return true;
        }
        #endregion

        #region Save-Load Order

        /// <summary>
        /// Created on first use. A configured type name goes through the factory.
        /// OrderManagerFileDocument is used when no name is set or when the factory result is not
        /// an IOrderManager.
        /// </summary>
        protected override IOrderManager GetOrderManager()
        {
            if (_orderManager == null)
            {
                if (!string.IsNullOrEmpty(OrderManagerTypeName))
                    _orderManager = AppManager.Factory.CreateObject(OrderManagerTypeName) as IOrderManager;
                else
                    _orderManager = new OrderManagerFileDocument();
                if (_orderManager == null)
                    _orderManager = new OrderManagerFileDocument();
            }
            return _orderManager;
        }

        /// <summary>
        /// Сохранить информацию о заказе сравнительно документа
        /// </summary>
        public virtual void SaveDocumentOrder(IOfferDocument doc)
        {
            // Saving is delegated to OrderManager.
            OrderManager.Save(doc);
        }
        /// <summary>
        /// Удалить информацию о заказе сравнительно документа
        /// </summary>
        public virtual void DeleteDocumentOrder(IOfferDocument doc)
        {
            OrderManager.ClearOrder(doc);
        }
        #endregion Save-Load Order

        #region LoadDocument

        /// <summary>
        /// Загрузить исходный файл в документ
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="clearBefore">Признак очистки перед записью</param>
        /// <returns>Загружено строк</returns>
        public OfferLoadResult LoadSourceInDocumentRows(IOfferDocument doc, bool clearBefore = true)
        {
            // Rows are cleared first unless clearBefore is false. A loader is picked when none is
            // set. Without a loader, an error message is sent and errorDuringLoad is returned;
            // otherwise the result of FillDocument is returned.
            if (clearBefore)
            {
                doc.Rows.Clear();
                GC.Collect();
            }
            if (doc.LoaderSourceRows == null)
                OfferRowsLoaderUtil.SetLoader(doc, doc.SourceFileName);
            if (doc.LoaderSourceRows == null)
            {
                _appManager.SendMessage("Unable to find loader for offer document", "Error", MessageLevel.error);
                return OfferLoadResult.errorDuringLoad;
            }
            return doc.LoaderSourceRows.FillDocument();
        }

        /// <summary>
        /// Попытка загрузить данные из исходного файла в заголовок строк прайса
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="result">Возвращаемый результат загрузки</param>
        /// <returns>Ошибка вызова function - так как DLL для определенного типа данных может и не быть</returns>
        public virtual bool TryReadDocumentRows(IOfferDocument doc, out OfferLoadResult result)
        {
            // Returns false only when no loader is available. True means the loader ran, and the
            // caller still has to check result for a load error.
            if (doc.LoaderSourceRows == null)
                OfferRowsLoaderUtil.SetLoader(doc, doc.SourceFileName);
            if (doc.LoaderSourceRows == null)
            {
                _appManager.SendMessage("Unable to find loader for offer document", "Error", MessageLevel.error);
                result = OfferLoadResult.errorDuringLoad;
                return false;
            }
            result = doc.LoaderSourceRows.FillDocument();
            return true;            
        }


        /// <summary>
        /// Deletes every *.ptxt file in the data folder. Each failed deletion is shown as a popup
        /// warning and the remaining files are still processed. DirectoryInfo.GetFiles throws if
        /// the folder does not exist.
        /// </summary>
        public void ClearLocalCashe()
        {
            DirectoryInfo dir = new DirectoryInfo(GetDataPath());

            FileInfo[] cashFiles = dir.GetFiles("*.ptxt");

            List<string> LstPathToDelete = new List<string>(cashFiles.Length + 1);
            foreach (FileInfo f in cashFiles)
            {
                LstPathToDelete.Add(f.FullName);
            }
            for (int i = 0; i < LstPathToDelete.Count; i++)
            {
                try
                {
                    File.Delete(LstPathToDelete[i]);
                }
                catch (Exception e)
                {
                    AppManager.SendPopupMessage(e.Message, GetDisplayName(), MessageLevel.warning);
                }
            }
            LstPathToDelete.Clear();
        }


        /// <summary>
        /// Сохранить информацию о текущем маппинге
        /// </summary>
        /// <param name="doc">Документ</param>
        public virtual void SaveCurrentMapping(IOfferDocument doc)
        {
            // The mapper is serialized into the document header and persisted with all the other
            // titles.
            doc.MappingSettings = doc.Mapper.GetSerializeString();
            SaveDocumentTitles();
        }

        #endregion  LoadDocument

        #region Manage Document
        /// <summary>
        /// Выбрать новый источник данных для загрузки заголовков в окно
        /// </summary>
        /// <param name="doc">Выбираемый документ</param>
        /// <returns>True если загрузка выполнена успешно</returns>
        public override bool UpdateExistOfferDocumentSource(IOfferDocument doc)
        {
            // Returns false if the file dialog is cancelled. Otherwise it replaces the source from
            // the chosen file.
            string FileName;
            if (!VisualManager.ShowSelectOfferSourceDialog(doc, out FileName))
                return false;
            return UpdateDocumentFromFile(doc, FileName);
        }

        /// <summary>
        /// Заменить данные документа заново из указанного файла
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="inputFileName">Входной файл</param>
        /// <returns>True если данные были успешно обновлены  c новым файлом</returns>
        public override bool UpdateDocumentFromFile(IOfferDocument document, string inputFileName)
        {
            // For a document that is not external, the new file's extension must match the stored
            // copy's extension, ignoring case. For example, "new.XLSX" is accepted against a
            // stored ".xlsx", but ".xls" is rejected. The file then overwrites the stored copy.
            if (!document.ExtendedSource)
            {
                string local_file_name = GetStoreFileName(document);
                if (!Path.GetExtension(inputFileName).ToUpper().Equals(Path.GetExtension(local_file_name).ToUpper()))
                {
                    _appManager.SendMessage("Different format with stored file!", GetDisplayName());
                    return false;
                }
                try
                {
                    File.Copy(inputFileName, local_file_name, true);
                }
                catch (Exception e)
                {
                    RaiseErrorMessage(e.Message);
                    return false;
                }
            }
            // Replacing the source resets the document date to now and stores the full path for
            // external documents or the bare name otherwise. Titles are saved before rows and
            // order are reloaded.
            document.DocumentDate = DateTime.Now;
            document.SourceFileName = document.ExtendedSource ? inputFileName : Path.GetFileName(inputFileName);
            SaveDocumentTitles();

            LoadDocumentRowsAndOrder(document);
            VisualManager.UpdateOffersTree(document);

            return true;
        }

        /// <summary>
        /// Заменить данные документа из почтового сообщения
        /// </summary>
        /// <param name="info">Информация о сообщении</param>
        /// <param name="document">Документ</param>
        /// <param name="attachmentFileName">Файл источника информации</param>
        /// <param name="notOpenDialog">Флаг запрещения открытия окна создания документа </param>
        /// <returns>Документ обновлен успешно</returns>
        public override bool UpdateDocumentFromMailInfo(MailMessageInfo info, IOfferDocument document, string attachmentFileName, bool notOpenDialog = false)
        {
            // External documents are refused because there is no stored copy to overwrite.
            if (document.ExtendedSource)
                return false;

            string loc_file_name = GetStoreFileName(document);
            // The download happens first, so a failed download leaves the document's date, name
            // and rows unchanged.
            if (!MailService.DownloadAttachment(info, attachmentFileName, loc_file_name))
            {
                return false;
            }
            if (info.Date == null)
                document.DocumentDate = DateTime.Now;
            else
                document.DocumentDate = (DateTime)info.Date;
            document.SourceFileName = Path.GetFileName(attachmentFileName);

            SaveDocumentTitles();

            LoadDocumentRowsAndOrder(document);
            VisualManager.UpdateOffersTree(document);

            return true;
        }
        #endregion

        #region Default implementation

        /// <summary>
        /// Clears the offers list and drops the app manager.
        /// </summary>
        public override void Release()
        {
            ClearOffersList();
            _appManager = null;
        }

        /// <summary>
        /// Startup order: data folder, products controller (only when ProductTableControllerID &gt;
        /// 0), exchange-rate method formatter, engine data, then the stored documents. Engine data
        /// is loaded only when the engine is not already prepared, and a warning is shown if it is
        /// still not prepared afterwards.
        /// </summary>
        protected override void InitializeRequied()
        {
            //Проверяем что существует папочка для хранения
            CheckOffersDataPath();
            //Получаем таблицу продуктов
            if (ProductTableControllerID > 0)
            {
                _products = _appManager.GetDataController(ProductTableControllerID, null) as IDataTableController;
            }

            _methodExRateFormatter = VisualManager.GetExRateMethodIDFormatter();
            if (!Engine.Prepared)
            {
                LoadEngineData();
                if (!Engine.Prepared)
                    AppManager.SendMessage("Не удалось загрузить базу определителя!", GetDisplayName(), MessageLevel.warning);
            }



            ReadStoredDocuments();
            GC.Collect();
        }

        /// <summary>
        /// Does nothing when engine.xml is missing. The file is read into a schema clone before the
        /// engine is touched, so an exception from ReadXml leaves the engine unchanged. The engine
        /// is then cleared, its tables are emptied and accepted, the data is copied in and
        /// PrepareData runs; errors in these steps are reported.
        /// </summary>
        public override void LoadEngineData()
        {
            string file_name = GetEngineXMLFile();
            if (File.Exists(file_name))
            {
                DataSet buffer = Engine.EngineDataSet.Clone();
                buffer.ReadXml(file_name, XmlReadMode.IgnoreSchema);

                try
                {
                    Engine.ClearEngine();
                    foreach (DataTable table in Engine.EngineDataSet.Tables)
                    {
                        table.Rows.Clear();
                        table.AcceptChanges();
                    }
                    DataUtils.TryCopyDataSet(buffer, Engine.EngineDataSet);
                    Engine.PrepareData();
                }
                catch (Exception e)
                {
                    _appManager.SendMessage(e.Message, GetDisplayName());
                }
            }
        }

        /// <summary>
        /// Writes engine data without a schema. LoadEngineData supplies the schema by cloning the
        /// engine's own DataSet.
        /// </summary>
        public override void SaveEngineData()
        {
            string file_name = GetEngineXMLFile();
            try
            {
                Engine.EngineDataSet.WriteXml(file_name, XmlWriteMode.IgnoreSchema);
            }
            catch (Exception e)
            {
                _appManager.SendMessage(e.Message, GetDisplayName());
            }
        }

        #endregion

        #region Extended Implementations

        /// <summary>
        /// Выполнить действия новый документ - выбор исходного файла, создание
        /// </summary>
        public override void ExecuteNewOffer()
        {
            // A cancelled file selection or dialog ends the action. The header is saved and the
            // index reset only after the source copy succeeds.
            string fileName = VisualManager.SelectOfferFileName();
            if (string.IsNullOrEmpty(fileName))
                return;
            IOfferDocument doc = VisualManager.ShowCreateOfferDialog(fileName, null);
            if (doc == null)
                return;
            if (SaveDocumentSource(doc, fileName))
            {
                //Нужно стыдно использовать метод - ConfirmOfferDocument, так как диалог уже проверил источник и заголовки
                SaveNewDocumentTitle(doc);
                doc.ResetIndex();
            }
        }

        public IOfferDocument ExecuteNewOfferFromFile(string fileName, GingerContext context, bool showDocument = true)
        {
            // Returns null if the dialog is cancelled. Otherwise the document is shown (when
            // requested) and returned whether or not the source copy succeeded.
            IOfferDocument doc = VisualManager.ShowCreateOfferDialog(fileName, context);
            if (doc == null)
            {
                return null;
            }
            if (SaveDocumentSource(doc, fileName))
            {
                //Нужно стыдно использовать метод - ConfirmOfferDocument, так как диалог уже проверил источник и заголовки
                SaveNewDocumentTitle(doc);
                doc.ResetIndex();
            }
            if (showDocument)
            {
                ShowOfferDocument(doc);
            }
            return doc;
        }

        /// <summary>
        /// Выполнить действия обновления данных из файла
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="fileName">Файл данных</param>
        /// <param name="showDoc">Нужно ли открывать окно документа, если данные успешно обновлены</param>
        /// <returns>True если данные успешно обновлены</returns>
        public bool ExecuteUpdateOfferFromFile(IOfferDocument doc, string fileName, bool showDoc = true)
        {
            // Returns true only when the dialog is confirmed and the source copy succeeds. The
            // document is shown after a confirmed dialog even if the copy failed.
            bool result = false;
            if (VisualManager.ShowUpdateOfferRowsDialog(doc, fileName))
            {
                if (SaveDocumentSource(doc, fileName))
                {
                    //Нужно стыдно использовать метод - ConfirmOfferDocument, так как диалог уже проверил источник и заголовки
                    SaveDocumentTitles();
                    doc.ResetIndex();
                    result = true;
                }
                if (showDoc)
                    ShowOfferDocument(doc);
            }
            return result;
        }

        public void ShowOfferRowsSelection()
        {
            // A configured component is opened in the MDI area only if it is not already open. An
            // unknown component ID shows a configuration message, and an ID of 0 falls back to the
            // built-in rows view.
            if (OfferSelectionComponentID != 0)
            {
                ConfigGingerComponent conf = AppManager.ConfigManager.Components.Find(OfferSelectionComponentID);
                if (conf == null)
                {
                    AppManager.SendMessage("Configuration for view selected offer rows with ID " + OfferSelectionComponentID.ToString() + " NOT FOUND!", "Configuration error");
                    return;
                }
                else
                {
                    if (!AppManager.VisualComponentExists(OfferSelectionComponentID, VisualElementLocation.mdi))
                    {
                        AppManager.ShowVisualComponent(OfferSelectionComponentID, VisualElementLocation.mdi);
                    }
                }
            }
            else
            {
                VisualManager.ShowRowsSelection();
            }
        }

        public void ShowOfferJournal()
        {
            if (JournalComponentID == 0)
                return;
            AppManager.ShowVisualComponent(JournalComponentID, VisualElementLocation.none);
        }


        /// <summary>
        /// Наименование компании по ключу
        /// </summary>
        /// <param name="partnerID">Ключ компании</param>
        /// <returns>Имя компании</returns>
        public string GetPartnerName(object partnerID)
        {
            // Returns an empty string when no partner entity, controller or matching row exists.
            // DataRowCollection.Find requires the partners table to have a primary key. The name
            // is read from the entity's display column.
            if (PartnerEntityID == 0)
                return string.Empty;
            IDataTableController table = GetParnersController();
            if (table == null)
                return string.Empty;

            DataRow row = table.Table.Rows.Find(partnerID);
            if (row == null)
                return string.Empty;
            return row[GetPartnerEntityInfo().DisplayDataPropertyName].ToString();
        }

        /// <summary>
        /// Builds cell values for every row with a non-zero order quantity. A row's address is its
        /// source table and row index, and the column is that table mapper's order column. Rows
        /// with no source position or no mapped order column are skipped. For example, quantity 3
        /// at table 0, row 15 with ColumnOrderIndex 4 becomes the value 3 at cell (0, 15, 4). The
        /// exporter receives the stored source file and the output name.
        /// </summary>
        public override bool ExportOrder(IOfferDocument doc, IExporter exporter, string outputFileName)
        {
            CellValuesCollection values = new CellValuesCollection();
            OfferSourceColumnMapperList mapperList = OfferSourceColumnMapperList.Create(doc);
            try
            {
                for (int i = 0; i < doc.Rows.Count; i++)
                {
                    decimal count = doc.Rows[i].OrderQuantaty;
                    if (count == 0)
                        continue;
                    CellAdress adress = new CellAdress();
                    adress.RowIndex = doc.Rows[i].SourceRowIndex;
                    adress.TableIndex = doc.Rows[i].SourceTableIndex;
                    if (adress.TableIndex >= 0 && adress.RowIndex >= 0)
                    {
                        OfferSourceColumnMapper tableMapper = mapperList.GetTableMapper(adress.TableIndex);
                        if (tableMapper != null && tableMapper.ColumnOrderIndex >= 0)
                        {
                            adress.ColumnIndex = tableMapper.ColumnOrderIndex;
                            values.Add(adress, count);
                        }
                    }
                }
                exporter.UpdateFile(values, GetStoreFileName(doc), outputFileName);
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e.Message, GetDisplayName());
                return false;
            }
            return true;
        }


        /// <summary>
        /// The line holds the name, a tab, a fixed quantity of 1, a tab and the price. The spaces
        /// in the format are literal group separators, so 1234567.5 prints as "1 234 567.50".
        /// </summary>
        public override string GetOrderFromOfferRowTabulatedString(IOfferRow row)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(row.NativeName);
            //UTF8 Tabulation
            builder.Append("\t");
            builder.Append("1");
            builder.Append("\t");

            builder.Append(row.NativePrice.ToString("### ### ##0.00"));
            return builder.ToString();
        }


        /// <summary>
        /// An external document is opened in place and an empty string is returned. Otherwise the
        /// stored copy is copied to the path chosen in the dialog, that file is opened, and its
        /// path is returned. A cancelled dialog returns an empty string.
        /// </summary>
        public virtual string ExportNativeOffer(IOfferDocument doc)
        {
            string result = string.Empty;
            if (doc.ExtendedSource)
            {
                ShellUtils.OpenFile(doc.SourceFileName);
            }
            else
            {
                string fileName;
                if (VisualManager.ExportNativeOfferDialog(doc, out fileName))
                {
                    File.Copy(GetStoreFileName(doc), fileName, true);
                    ShellUtils.OpenFile(fileName);
                    result = fileName;
                }
            }
            return result;
        }


        #endregion Extended Implementations

        #region Start Work

        /// <summary>
        /// Engine data is loaded if it is not prepared. The selector, search and quick buttons are
        /// skipped when there is no VisualManager or when NotBuildDefaultMenu is set.
        /// </summary>
        public override void RunStartWorkMethods()
        {
            if (!Engine.Prepared) LoadEngineData();
            if (VisualManager == null) return;
            if (NotBuildDefaultMenu) return;
            ShowOfferSelector();
            ShowSearch();
            VisualManager.BuildQuickButtons();
        }

        public override void RunEndWorkMethods()
        {
            // Engine data is saved at shutdown and read back by LoadEngineData at the next start.
            SaveEngineData();
        }

        #endregion Start Work

        #region CanXXX

        /// <summary>
        /// Возвращает True если могут быть выполнены операции с созданием отчета и данных для экспорта
        /// Можно переопределить как угодно - в данном случае возвращается true если исходник имеет тип xlsx
        /// </summary>
        /// <param name="doc">документ прайса</param>
        /// <returns>True - исходный файл имеет тип xlsx</returns>
        public bool CanExportNativeOrder(IOfferDocument doc)
        {
            // Checks the suffix ignoring case: "PRICE.XLSX" gives true, "price.xls" gives false.
            if (doc.SourceFileName.EndsWith("xlsx", StringComparison.CurrentCultureIgnoreCase))
                return true;
            return false;
        }
        #endregion

        #region SendOrder

        /// <summary>
        /// Checks in order: mail service, partner entity, partners controller, PartnerID field,
        /// partner row, email column and value, then at least one mail account. The first failed
        /// check sends a message and returns false. The first account (index 0) is always used, and
        /// the body comes from GetOrderTabulatedString.
        /// </summary>
        public virtual bool SendOrder(IOfferDocument doc, bool withAttachment = true)
        {
            if (MailService == null)
            {
                _appManager.SendMessage("Mail service not defined!", GetDisplayName());
                return false;
            }
            if (PartnerEntityID == 0)
            {
                _appManager.SendMessage("Partners entity not defined!", GetDisplayName());
                return false;
            }

            IDataTableController partnersController = GetParnersController();
            if (partnersController == null)
            {
                _appManager.SendMessage("Partners entity not defined!", GetDisplayName());
                return false;
            }

            if (!doc.ValuesController.Contains("PartnerID"))
            {
                _appManager.SendMessage("PartnerID field not found in document fields", GetDisplayName());
                return false;
            }
            DataRow partnerRow = partnersController.Table.Rows.Find(doc.ValuesController["PartnerID"].KeyValue);
            if (partnerRow == null)
            {
                _appManager.SendMessage("Data for partner not found!", GetDisplayName());
                return false;
            }
            if (partnersController.Table.Columns.IndexOf("email") < 0)
            {
                _appManager.SendMessage("Field email not found!", GetDisplayName());
                return false;
            }
            string emailTo = partnerRow["email"].ToString();
            if (string.IsNullOrEmpty(emailTo))
            {
                _appManager.SendMessage("Email adress is empty!", GetDisplayName(), MessageLevel.warning);
                return false;
            }
            if (MailService.AccountManager.Count == 0)
            {
                _appManager.SendMessage("Email accounts is empty!", GetDisplayName(), MessageLevel.warning);
                return false;
            }
            MailAccount account = MailService.AccountManager.Get(0);

            if (withAttachment)
            {
                // A fixed file name in the data folder is reused on every call, so any earlier
                // export is deleted first.
                string TMPfile = Path.Combine(GetDataPath(), "заказ.xlsx");
                if (File.Exists(TMPfile)) File.Delete(TMPfile);
                IExporter exporter = _appManager.GetFileExporter("xlsx");
                if (exporter == null)
                {
                    _appManager.SendMessage("Unable to export data in xlsx format", GetDisplayName());
                }
                if (ExportOrderSimple(doc, exporter, TMPfile))
                {
                    try
                    {
                        MailService.SendMail(account, emailTo, "Заказ", GetOrderTabulatedString(doc), TMPfile, false);
                    }
                    catch (Exception e)
                    {
                        _appManager.SendMessage(e.Message, GetDisplayName());
                        return false;
                    }
                }
                else
                    return false;
            }
            else
            {
                try
                {
                    MailService.SendMail(account, emailTo, "Заказ", GetOrderTabulatedString(doc), (string)null, false);
                }
                catch (Exception e)
                {
                    _appManager.SendMessage(e.Message, GetDisplayName());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Отправить информацию по заказу по почте с дополнительной проверкой безопасности действия опреатором
        /// Отправляется текст заказа и файл xlsx
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>True если операция выполнена успешно</returns>
        public virtual bool SendOrderDialog(IOfferDocument doc)
        {
            // Confirmation and sending are handed to VisualManager; the row variant below works
            // the same way.
            return VisualManager.SendOrder(doc);
        }

        /// <summary>
        /// Отправить информацию по заказу по почте с дополнительной проверкой безопасности действия опреатором
        /// Отправляется только данные из заказа
        /// </summary>
        /// <param name="row">Строка</param>
        /// <returns>True если операция выполнена успешно</returns>
        public virtual bool SendOrderFromOfferRowDialog(IOfferRow row)
        {
            return VisualManager.SendOrderFromRow(row);
        }
        #endregion SendOrder

        /// <summary>
        /// Выгрузка данных для передачи в другое приложение
        /// </summary>
        public void ExportDataset()
        {
            // The wait indicator is closed on both the error path and the success path, before the
            // message or the save dialog appears.
            DataSet pmData = null;
            AppManager.WaitBegin("Подготовка данных");
            try
            {
                pmData = PMUtils.PrepareExportDataSet(this);
            }
            catch (Exception e)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(e, GetDisplayName());
                return;
            }
            AppManager.WaitEnd();
            VisualManager.SaveDataSet(pmData, "pm.xml", "XML Files|*.xml");
        }

        /// <summary>
        /// Offer rows in this service report that they carry no IDs.
        /// </summary>
        protected override bool GetOfferRowsHaveID()
        {
            return false;
        }

        /// <summary>
        /// Returns null when the partner controller cannot be resolved.
        /// </summary>
        protected override DataTable GetPartnersTable()
        {
            IDataTableController partnersController = GetParnersController();
            if (partnersController == null)
                return null;
            return partnersController.Table;
        }

        protected override DataTable GetProductsTable()
        {
            return null;
        }

        /// <summary>
        /// Every document is treated as actual.
        /// </summary>
        public override bool CheckDocumentIsActual(IOfferDocument doc)
        {
            return true;
        }
    }
}
