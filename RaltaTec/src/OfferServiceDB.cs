using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;

namespace RaltaTec
{
    /// <summary>
    /// Provider for offer documents
    /// provider build offer document component and include in AppManager components
    /// </summary>
    public class OfferServiceDB : OfferServiceBase, IOfferService
    {
        #region Properties
        /// <summary>
        /// Id of the select command for offer headers. ReloadDocuments reads the primary key column
        /// from its result. CheckAllDocumentsActual also needs the document date column, and skips
        /// synchronisation when either column is missing.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Select)]
        [PropertyDisplayName("Выборка заголовков")]
        [PropertyDescription("При загрузке используется только поле DocID при проверке актуальности еще и поле DocDate")]
        public Int32 SelectOfferTitlesTableCommandID { get; set; }

        /// <summary>
        /// When true, CheckAllDocumentsActual first re-reads the header table, loads new or newer
        /// documents and drops documents that no longer appear. When false, only the per-document
        /// row check runs.
        /// </summary>
        [Configurable]
        [UserProperty(true)]
        [PropertyDisplayName("Проверять актуальность")]
        [PropertyDescription("Перед использованием поиска или сопоставления проверять актуальность всех предложений (для многопользовательских систем).")]
        public bool CheckOfferDocumentsIsActualRequied { get; set; }

        /// <summary>
        /// Command whose reader LoadDocumentRowsFromDB iterates to build rows.
        /// ResetConfigOfferRowFields also asks its connector for the native columns to decide which
        /// entity fields become offer row fields.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда -получить записи")]
        [PropertyDescription("Команда получения записей предложения из БД")]
        [ConfigCommandMethod(CommandMethod.Select)]
        public Int32 SelectOfferRowsCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда -получить строку")]
        [PropertyDescription("Команда получения отдельной записи предложения из БД")]
        [ConfigCommandMethod(CommandMethod.SelectSingle)]
        public Int32 SelectOfferSingleRowCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда - сопоставить строку")]
        [PropertyDescription("Команда записи сопоставления с номенклатурой строки предложения в БД")]
        [ConfigCommandMethod(CommandMethod.ExecuteMethod)]
        public Int32 SetOfferRowDefineProductCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда - убрать сопоставление")]
        [PropertyDescription("Команда очистки сопоставления с номенклатурой в отдельной строке предложения в БД")]
        [ConfigCommandMethod(CommandMethod.ExecuteMethod)]
        public Int32 SetOfferRowNotDefineCommandID { get; set; }

        /// <summary>
        /// Run by ExecuteOfferSetIgnored with RecID set to the row id and RecVal set to true.
        /// AllowExcludeOfferRows reports exclusion as available only when a command with this id
        /// exists.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteMethodWithRecIDAndMarkField)]
        [PropertyDisplayName("Команда исключения строки")]
        [PropertyDescription("Команда исключения/отмены строки из списка определителя. RecIDRecVal стиль для любого стиля")]
        public Int32 SetIgnoredOfferRowCommandID { get; set; }

        /// <summary>
        /// Optional. It runs only when greater than zero, with the document's values as context,
        /// before any rows are posted. Its failure aborts the post before anything is written.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigOptional]
        [ConfigCommandMethod(CommandMethod.ExecuteMethod)]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда до")]
        [PropertyDescription("Команда выполняемая перед загрузкой нового прайс-листа в БД")]
        public Int32 BeforePostRowsCommandID { get; set; }

        /// <summary>
        /// Optional. It runs only when greater than zero, after the rows are posted. Its failure
        /// makes PostDocummentRowsToDB return false even if the rows were written, and the rows are
        /// then not reloaded.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigOptional]
        [ConfigCommandMethod(CommandMethod.ExecuteMethod)]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда после")]
        [PropertyDescription("Команда выполняемая после загрузки нового прайс-листа в БД")]
        public Int32 AfterPostRowsCommandID { get; set; }

        /// <summary>
        /// Its Method and Syntax decide how PostDocummentRowsToDB builds the row table. When no
        /// command with this id exists, GetAllowUpdateSourceOffer reports that updating from a
        /// source is not allowed.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigDisposable(0)]
        [ConfigOptional]
        [ConfigCommandMethod(CommandMethod.ExecuteMethodWithTypedTable, CommandMethod.ExecuteInsertCommand, CommandMethod.ExecuteMethod)]
        [PropertyDisplayName("Команда загрузки")]
        [PropertyDescription("Команда осуществляющая загрузку нового прайс-листа в БД")]
        public Int32 PostRowsCommandID { get; set; }

        /// <summary>
        /// While this is 0, SaveDocumentSource does nothing and returns false. Otherwise the
        /// command must be an execute method and needs all three parameter names below.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigDisposable(0)]
        [ConfigOptional]
        [ConfigCommandMethod(CommandMethod.ExecuteMethod)]
        [PropertyDisplayName("Команда - сохранить источник")]
        [PropertyDescription("Команда сохранения бинарного файла источника предложения в базе данных")]
        public Int32 SaveSourceCommandID { get; set; }

        /// <summary>
        /// Name under which the document id is added to the save-source context. All three
        /// parameter names must be non-empty, or saving the source is refused with a configuration
        /// error.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - номер документа")]
        [PropertyDescription("Параметр номера предложения для команды сохранить источник")]
        [ConfigOptional]
        public String SaveSourceDocIDParameterName { get; set; }

        [Configurable]
        [PropertyDisplayName("Параметр - имя файла")]
        [PropertyDescription("Параметр имя файла для команды сохранить источник")]
        [ConfigOptional]
        public String SaveSourceFileNameParameterName { get; set; }

        /// <summary>
        /// Receives the whole source file read with File.ReadAllBytes, so the full file is held in
        /// memory during the save.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - содержимое файла")]
        [PropertyDescription("Параметр содержимое файла (byte[]) для команды сохранить источник")]
        [ConfigOptional]
        public String SaveSourceFileBytesParameterName { get; set; }

        /// <summary>
        /// Stores the loader's last mapping string against the document id. It is used after a
        /// dialog update of a CSV source and after every new offer or dialog-confirmed update.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда одиночный мэппинг")]
        [PropertyDescription("Команда сохранения одиночного мэппинга")]
        [ConfigCommandMethod(CommandMethod.ExecuteMethodWithRecIDAndMarkField)]
        public Int32 SaveMappingSingleCommandID { get; set; }

        /// <summary>
        /// List counterpart of the single mapping command. It is used for XLS sources in the dialog
        /// update paths, and for every new offer or dialog-confirmed update.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда составной мэппинг")]
        [PropertyDescription("Команда сохранения составного (множественного) мэппинга")]
        [ConfigCommandMethod(CommandMethod.ExecuteMethodWithRecIDAndMarkField)]
        public Int32 SaveMappingListCommandID { get; set; }

        /// <summary>
        /// Used by SaveDocumentDetectMail to store a mail detection settings string against the
        /// document id.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда правил почты")]
        [PropertyDescription("Команда сохранения правил почты")]
        [ConfigCommandMethod(CommandMethod.ExecuteMethodWithRecIDAndMarkField)]
        public Int32 SaveMailDetectSettingsCommandID { get; set; }

        /// <summary>
        /// Connector for the engine tables when EngineInLocalFile is false. If the connector cannot
        /// be obtained, loading reports an error and saving silently does nothing.
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        [PropertyDisplayName("Парсер - коннектор")]
        [PropertyDescription("Коннектор к базе данных парсера")]
        [ConfigDisposable(0)]
        public Int32 EngineDataConnectorID { get; set; }

        /// <summary>
        /// When false, LoadEngineData removes insert, update and delete rights from every engine
        /// table's permission set, and SaveEngineData returns before posting anything.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Парсер - разрешить изменения")]
        [PropertyDescription("Разрешить изменения в базе парсера. Для таблиц должен быть доступ на изменение")]
        public bool AllowEngineUpdate { get; set; }
        
        /// <summary>
        /// When true, each document's order is loaded through OrderManager right after the
        /// document's rows are read from the database.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Заказ в локальном файле")]
        public bool OrderInLocalFile { get; set; }

        /// <summary>
        /// When true, the engine is read from and written to engine.xml in the home path instead of
        /// the connector. Saving then does not consult AllowEngineUpdate.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Парсер - локальный файл")]
        [PropertyDescription("База данных парсера в локальном файле Engine.xml")]
        public bool EngineInLocalFile { get; set; }
        
        /// <summary>
        /// Passed by ReadStoredDocuments as skipLoadRows, so start-up builds documents from header
        /// rows only. Restart always loads rows regardless of this setting.
        /// </summary>
        [Configurable]
        [UserProperty(true)]
        [PropertyDisplayName("Загружать только заголовки")]
        [PropertyDescription("Не загрухать прайс-листы при запуске программы")]
        public bool SkipLoadRowsOnStart { get; set; }

        /// <summary>
        /// Passed as skipIndexRows. It has no effect when rows are skipped, because indexing
        /// happens only after rows are read.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("НЕ индексировать записи")]
        [PropertyDescription("НЕ индексировать записи прайс-листа для поиска по словам и сопоставления")]
        public bool SkipIndexRowsOnStart { get; set; }
       
        /// <summary>
        /// When true, an update from a file inserts a new header record with the new date through
        /// RecreateDocument. When false, the new date is saved into the existing header.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Новый документ при обновлении")]
        [PropertyDescription("При обновлении предложения создается новый документ")]
        public bool CreateNewOfferForUpdate { get; set; }

        /// <summary>
        /// Entity whose data controller table GetPartnersTable returns. Creating a document from
        /// mail requires this entity and uses its key property name for the partner id.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Сущность контрагенты")]
        public int PartnerEntityID { get; set; }


        /// <summary>
        /// 0 means no product service, in which case GetAllowDefineOffer returns false and
        /// SericeProduct is null.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Сервис номенклатуры")]
        public Int32 ProductServiceID { get; set; }
        
        /// <summary>
        /// ExecuteScalar command whose result, when it is a byte array, is the stored source file.
        /// GetDocumentSource and ExportNativeOffer both need this to be non-zero.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigDisposable(0)]
        [ConfigOptional]
        [PropertyDisplayName("Команда - получить исходних")]
        [PropertyDescription("Команда получения содержимого исходного файла из БД")]
        [ConfigCommandMethod(CommandMethod.ExecuteScalar)]
        public Int32 SourceBytesCommandID { get; set; }
        
        [Configurable(typeof(ConfigGingerComponent))]
        [ConfigDisposable(0)]
        public Int32 DefineAlterComponentID { get; set; }
        
        /// <summary>
        /// When non-zero and the created component implements IDefineVocabulary,
        /// PostDocummentRowsToDB passes the document to it before the before-command and the post.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [ConfigDisposable(0)]
        [PropertyDescription("Компонент реализующмй IDefineVocabulary для предварительной обработки записей перед загрузкой")]
        public Int32 VocabularyComponentID { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [ConfigDisposable(0)]
        [PropertyDescription("Альтернативнай компонент реализующий IMobilePMOrderProcessingComponent для импорта заказа из ZenlaTo Online.")]
        public Int32 ImportMobilePMOrderComponentID { get; set; }

        /// <summary>
        /// Checked in RunEndWorkMethods. The TmpPriceLists folder under the home path is then
        /// deleted recursively, and any errors are ignored.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Очистка временных файлов")]
        [PropertyDescription("Удалять временный каталог хранения загруженных из почты прайс-листов на выходе из программы")]
        public bool ClearTmpPathOnExit { get; set; }

        /// <summary>
        /// Returned by GetHaveIsNewMarker.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Маркер нового предложения")]
        [PropertyDescription("Использовать маркер 'IsNew' как новле предложение строки прайс-листа")]
        public bool UseIsNewMarker { get; set; }

        #endregion

        /// <summary>
        /// Параметры контекста выборки записей предложения
        /// </summary>
        protected virtual GingerContext GetContextForSelectOfferRows(IOfferDocument doc)
        {
            // Binds the data controller's key field name to the document id, so the rows command
            // returns only this document's rows. Subclasses can override this when their command
            // needs other parameters.
            return new GingerContext(((IDataController)doc).KeyFieldName, ((IGingerDocument)doc).DocumentID);
        }

        /// <summary>
        /// Конфигурация целевых полей для записи прайс-листа в БД методом через таблицу
        /// </summary>
        private DataFieldSet GetTargetFieldsFromTable()
        {
            // Returns null after an error message when the post command is not configured.
            ConfigCommand config = AppManager.ConfigManager.Commands.Find(PostRowsCommandID);
            if (config == null)
            {
                AppManager.SendMessage("Unable to find config for update rows command. DataConnectorID requied for import", GetDisplayName(), MessageLevel.Error);
                return null;
            }
            DataFieldSet result = new DataFieldSet(AppManager);

            ConfigParameter[] commandConfigParameters = config.GetConfigParameters();
            for (int i = 0; i < commandConfigParameters.Length; i++)
            {
                DataField fieldTarget = AppManager.CreateDataField(commandConfigParameters[i]);
                // A parameter whose field name is already in the set is skipped, so when names
                // repeat, the first parameter's definition is kept.
                if (result.Find(fieldTarget.FieldName) == null)
                {
                    result.Add(fieldTarget);
                }
            }
            return result;
        }

        /// <summary>
        /// Конфигурация целевых полей для записи прайс-листа в БД методом через команду
        /// </summary>
        private DataFieldSet GetTargetFieldsFromCommand()
        {
            // Asks the command's connector for native parameter info and merges it with the
            // configured parameter list through DataUtils.RetrieveDataFieldSet. Both callers reach
            // this only after finding the post command.
            ConfigCommand config = AppManager.ConfigManager.Commands.Find(PostRowsCommandID);
            NativeInfoParameter[] nativeParameters = AppManager.GetDataConnector(config.DataConnectorID).GetNativeInfoParameters(config);
            DataFieldSet result = new DataFieldSet(AppManager);

            DataUtils.RetrieveDataFieldSet(result, nativeParameters, config.GetConfigParametersList());
            return result;
        }

        /// <summary>
        /// Информация о ключевом поле прайс-листа из конфигурации сущности прайс-листа - ConfigDocument (ConfigFieldDocumentID)
        /// </summary>
        private string GetPrimaryKeyFieldName()
        {
            // An empty string means either the document type or its key field is not configured.
            // ReloadDocuments treats that as a configuration error, and in CheckAllDocumentsActual
            // IndexOf then gives -1, which skips the sync.
            ConfigDocument document = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (document == null)
            {
                return String.Empty;
            }
            if (document.ConfigFieldDocumentID == null)
            {
                return String.Empty;
            }
            return document.ConfigFieldDocumentID.ColumnName;
        }

        /// <summary>
        /// Информация о поле даты прайс-листа из конфигурации сущности прайс-листа - ConfigDocument
        /// </summary>
        private string GetDocumentDateFieldName()
        {
            // Returns empty when the document type is missing; otherwise DocumentDateFieldName is
            // returned as stored.
            ConfigDocument document = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (document == null)
            {
                return String.Empty;
            }
            return document.DocumentDateFieldName;
        }

        /// <summary>
        /// Подгружает записи в открытый документ документ из базы данных
        /// </summary>
        internal void LoadDocumentRowsFromDB(IOfferDocument doc)
        {
            // Rows are cleared first, so the document never keeps rows from an earlier load
            // alongside the new ones.
            doc.Rows.Clear();

            GingerContext context = GetContextForSelectOfferRows(doc);

            ConfigCommand configCommand = AppManager.ConfigManager.Commands.Find(SelectOfferRowsCommandID);
            IDataReader reader = AppManager.GetDataConnector(configCommand).CreateReader(configCommand, context);

            List<String> filedNames = new List<String>();
            // Column names are read once from the reader schema. Each record's values are then
            // mapped to fields by position.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                filedNames.Add(reader.GetName(i));
            }
            String[] fieldNames = filedNames.ToArray();

            // Holds the first row that passed IsValid. Every later row is cloned from it instead
            // of being built from the names again.
            OfferRowG4 useFirstRow = null;

            while (reader.Read())
            {
                object[] values = new object[fieldNames.Length];
                reader.GetValues(values);
                // Until a valid row exists, each record is built from the names, and a record that
                // fails IsValid is skipped so the next one tries again. Example: with records A
                // (invalid), B and C, row B becomes the template and C is cloned from it.
                if (useFirstRow == null)
                {
                    OfferRowG4 newRow = new OfferRowG4(doc, values, fieldNames);
                    if (newRow.IsValid())
                    {
                        doc.Rows.Add(newRow);
                        useFirstRow = newRow;
                    }
                }
                else
                {
                    // CloneEmpty reuses the template's layout, so SetValues relies on every record
                    // having the same column order as the first.
                    OfferRowG4 newRow = useFirstRow.CloneEmpty();
                    newRow.SetValues(values);
                    if (newRow.IsValid())
                    {
                        doc.Rows.Add(newRow);
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Запись мэппинга для формы "одиночного типа"
        /// </summary>
        private void SaveDocumentMappingSingle(IOfferDocument doc)
        {
            // When CheckCommandAvailable fails, the method simply returns without a popup. Only a
            // failed execution shows the warning.
            if (!AppManager.CheckCommandAvailable(SaveMappingSingleCommandID, true))
            {
                return;
            }
            // Stores the loader's last mapping string, read from LoaderSourceRows, against the
            // document id.
            if (!AppManager.ExecuteInplaceEdit(SaveMappingSingleCommandID, doc.DocumentID, doc.LoaderSourceRows.GetLastMappingString()))
            {
                AppManager.SendPopupMessage("Unable to save single mapping", GetDisplayName(), MessageLevel.Warning);
            }
        }

        /// <summary>
        /// Запись мэппинга для формы "множественного" типа
        /// </summary>
        private void SaveDocumentMappingList(IOfferDocument doc)
        {
            if (!AppManager.CheckCommandAvailable(SaveMappingListCommandID, true))
            {
                return;
            }
            // Same flow as the single variant, but with the list mapping command. Both variants
            // send the same GetLastMappingString value.
            if (!AppManager.ExecuteInplaceEdit(SaveMappingListCommandID, doc.DocumentID, doc.LoaderSourceRows.GetLastMappingString()))
            {
                AppManager.SendPopupMessage("Unable to save list mapping", GetDisplayName(), MessageLevel.Warning);
            }
        }

        /// <summary>
        /// Запись правил почты для формы
        /// </summary>
        private void SaveDocumentDetectMail(IOfferDocument doc, String detectMailSettings)
        {
            if (!AppManager.CheckCommandAvailable(SaveMailDetectSettingsCommandID, true))
            {
                return;
            }
            // detectMailSettings is passed through unchanged as the value stored for the document
            // id.
            if (!AppManager.ExecuteInplaceEdit(SaveMailDetectSettingsCommandID, doc.DocumentID, detectMailSettings))
            {
                AppManager.SendPopupMessage("Unable to save mail detect settings", GetDisplayName(), MessageLevel.Warning);
            }
        }

        /// <summary>
        /// Пересоздает запись в таблице прайс-листов заданным номером
        /// </summary>
        private bool RecreateDocument(IOfferDocument doc, DateTime newOfferDate)
        {
            // The document type must allow adds. Otherwise the method returns false without
            // touching the document.
            ConfigDocument configDocument = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (!configDocument.AllowAdd())
            {
                return false;
            }

            // The document's current values become the insert context and only the date is
            // overridden, so the new header copies the other fields from the old one.
            GingerContext context = ((IDataSingleController)doc).ValuesController.GetContext();

            context.Add(((OfferDocumentDB)doc).FieldNameDocumentDate, newOfferDate);

            // On success, any values the insert command left in the context are copied back into
            // the document before it reloads its data.
            if (AppManager.ExecuteCommand(configDocument.CommandInsertID, context))
            {
                ((IDataSingleController)doc).ValuesController.SetContextValues(context);
                ((IDataOwner)doc).LoadData();
                return true;
            }

            ((IDataOwner)doc).LoadData();
                        
            // The reload just above also runs on failure, so the document goes back to its stored
            // values before false is returned.
            return false;
        }
        
        private string GetEngineDataLocalFileName()
        {
            // The local engine file is always engine.xml directly under the home path.
            return System.IO.Path.Combine(AppManager.HomePath, "engine.xml");
        }

        private void LoadEngineDataLocal(String fileName)
        {
            // Whether or not the file exists, the engine is cleared, every table is emptied and
            // PrepareData is called, so earlier engine data never survives a load.
            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    Engine.ClearEngine();

                    foreach (DataTable t in Engine.EngineDataSet.Tables)
                    {
                        // AcceptChanges after Clear leaves the emptied tables with no pending
                        // deletions before new data is read into them.
                        t.Rows.Clear();
                        t.AcceptChanges();
                    }

                    // IgnoreSchema reads only data that fits tables and columns already defined in
                    // EngineDataSet; data that does not fit is skipped.
                    Engine.EngineDataSet.ReadXml(fileName, XmlReadMode.IgnoreSchema);
     
                    Engine.PrepareData();
                }
                catch (Exception e)
                {
                    // Errors are reported as messages and not rethrown. InitializeRequied checks
                    // Engine.Prepared afterwards and warns.
                    AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.Error);
                }
            }
            else
            {
                Engine.ClearEngine();

                foreach (DataTable t in Engine.EngineDataSet.Tables)
                {
                    t.Rows.Clear();
                    t.AcceptChanges();
                }
                // A missing file is treated as an empty engine rather than as an error.
                Engine.PrepareData();
            }
        }

        private void SaveEngineDataLocal(String fileName)
        {
            try
            {
                // Writes data only, without schema, which matches the IgnoreSchema read in
                // LoadEngineDataLocal. Failures are reported, not thrown.
                Engine.EngineDataSet.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.Error);
            }
        }

        /// <summary>
        /// Получить компоненту сервриса БД номенклатуры
        /// </summary>
        private ProductService GetProductService()
        {
            // Returns null when no service is configured or the configured service is not a
            // ProductService.
            if (ProductServiceID == 0)
            {
                return null;
            }
            ProductService result = AppManager.GetService(ProductServiceID) as ProductService;
            if (result == null)
            {
                return null;
            }
            // Every call, including each read of SericeProduct, sets Splitter from the default
            // parser. The index is rebuilt only when IndexCreated reports that none exists.
            result.Splitter = GetDefaultParser();
            if (!result.IndexCreated())
            {
                result.ResetIndex();
            }
            return result;
        }

        private bool DocumentIsRandomIdent()
        {
            // A key counts as random when the insert key parameter is marked random, or when the
            // key field's IdentType is RandomInt64. A key field with no config gives false.
            ConfigDocument configDocument = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (configDocument.KeyParameterInsertIsRandomValue())
            {
                return true;
            }
            ConfigDataField keyField = configDocument.ConfigFieldSet.GetConfig(configDocument.PrimaryKey);
            if (keyField == null)
            {
                return false;
            }
            if (keyField.IdentType == IdentificatorType.RandomInt64)
            {
                return true;
            }
            return false;
        }

        private String DocumentPrimaryKey()
        {
            ConfigDocument configDocument = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            return configDocument.PrimaryKey;
        }
        #region OfferServiceBase

        protected override bool GetAllowNewOffer()
        {
            // Adding offers depends on the document type's own permission. A missing document type
            // disallows it.
            ConfigDocument document = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (document == null)
            {
                return false;
            }
            return document.AllowAdd();
        }

        protected override bool GetAllowDeleteOffer()
        {
            // Deleting follows the document type's delete permission in the same way, and also
            // returns false for a missing type.
            ConfigDocument document = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (document == null)
            {
                return false;
            }
            return document.AllowDelete();
        }

        protected override bool GetAllowUpdateSourceOffer()
        {
            // Updating an offer from a source is allowed exactly when the post rows command exists
            // in configuration.
            return AppManager.ConfigManager.Commands.Find(PostRowsCommandID) != null;
        }

        protected override void ResetConfigOfferRowFields()
        {
            // Rebuilds _dictFieldsConfig from the select-rows command's native columns. A column
            // is included only if the entity also defines a field of that name. Example: columns
            // ID, Name and Extra with entity fields ID and Name give two entries.
            ConfigCommand configCommand = AppManager.ConfigManager.Commands.Find(SelectOfferRowsCommandID);
            if (configCommand == null)
            {
                // A missing command is reported, and the dictionary keeps its previous contents
                // because the clear comes after this check.
                AppManager.SendConfigurationError("Command configuration for select offer rows with id #" + SelectOfferRowsCommandID + " not found!");
                return;
            }

            _dictFieldsConfig.Clear();

            // If there is no connector, the dictionary stays empty and only the required-field
            // checks below run.
            IDataConnector connector = AppManager.GetDataConnector(configCommand);
            if (connector != null)
            {
                NativeInfoColumn[] commandFields = connector.GetNativeInfoColumns(configCommand);

                ConfigDataFieldSet entityFields = GetConfigDataFieldSet();

                for (int i = 0; i < commandFields.Length; i++)
                {
                    String columnName = commandFields[i].ColumnName;
                    if (entityFields.Contains(columnName))
                    {
                        _dictFieldsConfig.Add((columnName), new ConfigOfferRowField(this, entityFields.GetConfig(columnName)));
                    }
                }
            }

            // Each mandatory mapping name is checked against its configured field name. The two
            // flags differ per field: for example, native name passes false, false while price
            // passes true, true.
            CheckConfigRequiedField(this, FieldNameRowID, OfferServiceBase.MN_ROWID, true, true);
            CheckConfigRequiedField(this, FieldNameNativeID, OfferServiceBase.MN_NATIVE_ID, true, true);
            CheckConfigRequiedField(this, FieldNameNativeName, OfferServiceBase.MN_NATIVE_NAME, false, false);
            CheckConfigRequiedField(this, FieldNameProductID, OfferServiceBase.MN_PRODUCT_ID, true, true);
            CheckConfigRequiedField(this, FieldNameBarCode, OfferServiceBase.MN_BARCODE, true, true);
            CheckConfigRequiedField(this, FieldNameComment, OfferServiceBase.MN_COMMENT, false, true);
            CheckConfigRequiedField(this, FieldNameNativePrice, OfferServiceBase.MN_NATIVE_PRICE, true, false);
            CheckConfigRequiedField(this, FieldNamePrice, OfferServiceBase.MN_PRICE, true, true);
        }

        /// <summary>
        /// Инициализация - публичная
        /// </summary>
        protected override void InitializeRequied()
        {
            // Engine data is loaded only if it is not already prepared. If it is still not
            // prepared afterwards, a warning is shown, but documents are read anyway.
            if (!Engine.Prepared)
            {
                LoadEngineData();

                if (!Engine.Prepared)
                {
                    AppManager.SendMessage("Не удалось загрузить базу данных определителя!", GetDisplayName(), MessageLevel.Warning);
                }
            }
            ReadStoredDocuments();
            // Forces a full collection after the bulk load of documents.
            System.GC.Collect();
        }

        protected override IOrderManager GetOrderManager()
        {
            // Resolved once and cached. The order is: a component by OrderManagerComponentID, then
            // a factory object by OrderManagerTypeName, and OrderManagerFileDocument when neither
            // gives an IOrderManager.
            if (_orderManager == null)
            {
                if (OrderManagerComponentID != 0)
                {
                    _orderManager = AppManager.CreateComponent(OrderManagerComponentID) as IOrderManager;
                    if (_orderManager != null)
                    {
                        // Returns early so the type name is not consulted. If the component is not
                        // an IOrderManager, _orderManager stays null and the branches below fill
                        // it.
                        return _orderManager;
                    }
                }
                if (!String.IsNullOrEmpty(OrderManagerTypeName))
                {
                    _orderManager = AppManager.Factory.CreateObject(OrderManagerTypeName) as IOrderManager;
                }
                else
                {
                    _orderManager = new OrderManagerFileDocument();
                }
                // Covers a type name that creates nothing, or an object that is not an
                // IOrderManager.
                if (_orderManager == null)
                {
                    _orderManager = new OrderManagerFileDocument();
                }
            }
            return _orderManager;
        }

        protected override bool GetAllowDefineOffer()
        {
            // Defining offers against products needs only a product service id. The service itself
            // is not resolved here.
            return (ProductServiceID != 0);
        }
        #endregion
        #region IOfferService
        /// <summary>
        /// Закрыть и освободить все ресурсы сервиса
        /// </summary>
        public override void Release()
        {
            // Clears the list of open offers and drops the stored _appManager reference.
            ClearOffersList();
            _appManager = null;
        }

        /// <summary>
        /// Прочитать документ прайс-листа из базы данных по его ключу
        /// </summary>
        private IOfferDocument LoadDocumentFromDB(Object primaryKeyValue, bool skipIndexRows, bool includeInOfferDocuments)
        {
            // Returns null if the document cannot be created or its header cannot be loaded by
            // this key. Otherwise the rows are loaded and, unless skipped, indexed.
            IOfferDocument doc = CreateDocument();
            if (doc == null)
            {
                return null;
            }
            if (!((OfferDocumentDB)doc).LoadData(primaryKeyValue))
            {
                return null;
            }
            LoadDocumentRowsFromDB(doc);
            if (!skipIndexRows)
            {
                doc.ResetIndex();
            }

            if (OrderInLocalFile)
            {
                OrderManager.Load(doc);
            }

            // When the document is to be listed, any open document with the same key is removed
            // first, so the new instance replaces the old one.
            if (includeInOfferDocuments)
            {
                IOfferDocument findDoc = OfferDocuments.FindOfferDocument(primaryKeyValue);
                if (findDoc != null)
                {
                    RemoveOfferFromList(findDoc);
                }
                AddOfferToList(doc, true);
            }
            return doc;
        }

        /// <summary>
        /// Выготовить список открытых документов из базы данных
        /// </summary>
        protected void ReloadDocuments(bool skipLoadRows, bool skipIndexRows)
        {
            // Discards all open offers first. If the titles command returns nothing, the list
            // stays empty.
            ClearOffersList();
            System.Data.DataTable table = AppManager.ExecuteSelectCommand(SelectOfferTitlesTableCommandID, null);
            if (table == null)
            {
                return;
            }
            String fieldName = GetPrimaryKeyFieldName();
            // Without a primary key column name, no header row can be matched to a document.
            if (String.IsNullOrEmpty(fieldName))
            {
                AppManager.SendMessage("Primary key for offer document not defined", "Configuration error", MessageLevel.Error);
                return;
            }
            // Progress is sized by the number of header rows, and each loaded document reports its
            // row index as the step.
            AppManager.SendProgressStart("Loading stored offers...", table.Rows.Count);
            for (int i = 0; i < table.Rows.Count; i++)
            {
                IOfferDocument doc = CreateDocument();
                if (doc == null)
                {
                    // If CreateDocument fails, loading stops entirely, but documents already added
                    // stay in the list.
                    DataUtils.EmptyDataTable(table);
                    table.Dispose();
                    AppManager.SendProgressEnd();
                    return;
                }
                OfferDocumentDB docDB = doc as OfferDocumentDB;
                if (docDB == null)
                {
                    // Reached only when an override of CreateDocument returns another type;
                    // loading then stops with a configuration error.
                    AppManager.SendConfigurationError("Offer document requied OfferDocumentDB or its subclusses");
                    AppManager.SendProgressEnd();
                    return;
                }
                // A header whose key cannot be loaded is skipped, and no progress step is sent for
                // it.
                if (!docDB.LoadData(table.Rows[i][fieldName]))
                {
                    continue;
                }
                // The document joins the list before its rows are loaded, so in header-only mode
                // it stays listed with no rows.
                AddOfferToList(doc, true);

                if (skipLoadRows)
                {
                    AppManager.SendProgressStep(i);
                }
                else
                {
                    if (AppManager.IsLoading)
                    {
                        // While the application is loading, the loading event is raised with the
                        // document's partner name.
                        AppManager.RaiseLoadingEvent(doc.PartnerName);
                    }
                    LoadDocumentRowsFromDB(doc);
                    if (!skipIndexRows)
                    {
                        doc.ResetIndex();
                    }
                    // A collection is forced after each document's rows and index are built.
                    GC.Collect();

                    if (OrderInLocalFile)
                    {
                        OrderManager.Load(doc);
                    }

                    AppManager.SendProgressStep(i);
                }
            }
            // The header table is emptied and disposed only after every header row has been
            // processed.
            DataUtils.EmptyDataTable(table);
            table.Dispose();

            AppManager.SendProgressEnd();
        }

        public override void ReadStoredDocuments()
        {
            // Start-up uses the two configured skip settings, so rows and indexes may be left
            // unloaded.
            ReloadDocuments(SkipLoadRowsOnStart, SkipIndexRowsOnStart);
        }

        /// <summary>
        /// Перезапуск загрузки документов с перестроением индексов
        /// </summary>
        public override void Restart()
        {
            // Always reloads rows and rebuilds indexes, ignoring SkipLoadRowsOnStart and
            // SkipIndexRowsOnStart.
            ReloadDocuments(false, false);
        }

        /// <summary>
        /// Перестроить индекс для всех открытых предложений
        /// </summary>
        public override void RebuilIndexAll()
        {
            // Rebuilds the offer indexes through the base class, then the product index. Each read
            // of SericeProduct here runs GetProductService again.
            base.RebuilIndexAll();
            if (SericeProduct != null)
            {
                SericeProduct.ResetIndex();
            }
        }

        public override void LoadEngineData()
        {
            // Local file mode returns right after loading the file; the connector, permissions and
            // AllowEngineUpdate are not consulted.
            if (EngineInLocalFile)
            {
                LoadEngineDataLocal(GetEngineDataLocalFileName());
                return;
            }
            
            IDataConnector connector = AppManager.GetDataConnector(EngineDataConnectorID);
            if (connector == null)
            {
                AppManager.SendMessage("Данные для синонимов и ключей недоступны. Проверьте конфигурацю коннектора.", "Ошибка", MessageLevel.Error);
                return;
            }

            // All tables are emptied before any is filled, so a table the connector cannot read
            // ends up empty rather than keeping old rows.
            for (int i = 0; i < Engine.EngineDataSet.Tables.Count; i++)
            {
                Engine.EngineDataSet.Tables[i].Rows.Clear();
                Engine.EngineDataSet.Tables[i].AcceptChanges();
            }
            
            for (int i = 0; i < Engine.EngineDataSet.Tables.Count; i++)
            {
                DataPermissionSet permission;
                // For each engine table, the connector reports its permissions. A table without
                // access, or without select permission, is reported as unavailable and stays
                // empty.
                if (connector.GetTableAccess(Engine.EngineDataSet.Tables[i].TableName, out permission))
                {
                    // The write rights are cleared in the permission set stored on the table,
                    // which SaveEngineData later reads back through GetTablePermissionSet.
                    if (!AllowEngineUpdate)
                    {
                        permission.AllowInsert = false;
                        permission.AllowUpdate = false;
                        permission.AllowDelete = false;
                    }
                    DataUtils.SetTablePermissionSet(Engine.EngineDataSet.Tables[i], permission);
                    if (permission.AllowSelect)
                    {
                        connector.FillTable(Engine.EngineDataSet.Tables[i].TableName, Engine.EngineDataSet.Tables[i]);
                    }
                    else
                    {
                        AppManager.SendMessage("Данные для " + Engine.EngineDataSet.Tables[i].TableName + " недоступны", "Внимание!", MessageLevel.Warning);
                    }
                }
                else
                {
                    AppManager.SendMessage("Данные для " + Engine.EngineDataSet.Tables[i].TableName + " недоступны", "Внимание!", MessageLevel.Warning);
                }
            }
            // PrepareData runs even when some tables could not be filled.
            Engine.PrepareData();
        }
        
        public override void SaveEngineData()
        {
            // Local mode always writes the file. Database mode also needs AllowEngineUpdate and a
            // connector; otherwise nothing is saved.
            if (EngineInLocalFile)
            {
                SaveEngineDataLocal(GetEngineDataLocalFileName());
                return;
            }
            if (!AllowEngineUpdate)
            {
                return;
            }

            IDataConnector connector = AppManager.GetDataConnector(EngineDataConnectorID);
            if (connector == null)
            {
                return;
            }
            for (int i = 0; i < Engine.EngineDataSet.Tables.Count; i++)
            {
                DataPermissionSet permission;
                // Only tables for which a stored permission set can be read back are posted to the
                // connector.
                if (DataUtils.GetTablePermissionSet(Engine.EngineDataSet.Tables[i], out permission))
                {
                    connector.PostTable(Engine.EngineDataSet.Tables[i].TableName, Engine.EngineDataSet.Tables[i], true);
                }
            }
        }


        public override void RunStartWorkMethods()
        {
            // Loads engine data at the start of work only if it is not already prepared, which
            // avoids a second load after InitializeRequied.
            if (!Engine.Prepared)
            {
                LoadEngineData();
            }
        }
        public override void RunEndWorkMethods()
        {
            // Engine data is saved at every end of work. Temporary price-list files are removed
            // only when ClearTmpPathOnExit is set.
            SaveEngineData();
            if (ClearTmpPathOnExit)
            {
                ClearTmpPath();
            }
        }

        public override DataFieldSet GetOfferRowsDataFieldSetForTable()
        {
            // Chooses the field set from the post command. Typed-table syntax or a typed-table
            // method uses the command's configured parameters; anything else asks the connector
            // for native parameters. Returns null when no post command exists.
            ConfigCommand config = AppManager.ConfigManager.Commands.Find(PostRowsCommandID);
            if (config == null)
            {
                return null;
            }
            if (config.Syntax == CommandSyntaxType.MethodWithTypedTable)
            {
                return GetTargetFieldsFromTable();
            }
            if (config.Method == CommandMethod.ExecuteMethodWithTypedTable)
            {
                return GetTargetFieldsFromTable();
            }
            return GetTargetFieldsFromCommand();
        }

        /// <summary>
        /// Заказ выгружается в исходный файл прайс-листа, хранящийся в БД
        /// </summary>
        public override bool ExportOrder(IOfferDocument doc, IExporter exporter, string outputFileName)
        {
            return ExportOrderNative(doc, exporter, outputFileName);
        }

        public override bool SaveNewDocumentTitle(IOfferDocument doc)
        {
            // Inserts a new header through OfferDocumentDB.New with a null argument. The cast
            // expects a document built by CreateDocument.
            return ((OfferDocumentDB)doc).New(null);
        }

        public override IOfferDocument CreateDocument()
        {
            OfferDocumentDB result = new OfferDocumentDB();
            // A document is returned only when SetAppManager accepts it with the configured
            // document type; otherwise the result is null.
            if (!result.SetAppManager(AppManager, AppManager.ConfigManager.Documents.Find(DocumentTypeID)))
            {
                return null;
            }
            // Back reference that lets the document reach this service.
            result.Service = this;
            return result;
        }

        /// <summary>
        /// Метод полной загрузки документа
        /// </summary>
        protected virtual bool PostDocummentRowsToDB(IOfferDocument document)
        {
            // Returns false before the wait indicator is shown when the post command has no
            // connector.
            IDataConnector connector = AppManager.GetDataConnectorOfCommand(PostRowsCommandID);
            if (connector == null)
            {
                return false;
            }

            // Every exit below calls WaitEnd, so it always pairs with this WaitBegin.
            AppManager.WaitBegin("Сохранение записей");
            
            // The vocabulary component, if configured and of the right type, receives the document
            // through DefineOffer before any command runs.
            if (VocabularyComponentID != 0)
            {
                IDefineVocabulary defineVocabularyComponent = AppManager.CreateComponent(VocabularyComponentID) as IDefineVocabulary;
                if (defineVocabularyComponent != null)
                {
                    AppManager.WaitUpdate("Определение по словарю");
                    defineVocabularyComponent.DefineOffer(document);
                }
            }

            // The before-command runs with the document's values as context, and the returned
            // context values are written back into the document. Its failure returns false with
            // nothing posted.
            if (BeforePostRowsCommandID > 0)
            {
                AppManager.WaitUpdate("Предварительные операции");
                ConfigCommand configCommand = AppManager.ConfigManager.Commands.Find(BeforePostRowsCommandID);
                GingerContext context = ((IDataSingleController)document).ValuesController.GetContext();
                if (!connector.ExecuteCommand(configCommand, context, false))
                {
                    AppManager.WaitEnd();
                    return false;
                }
                ((IDataSingleController)document).ValuesController.SetContextValues(context);
            }

            ConfigCommand config = AppManager.ConfigManager.Commands.Find(PostRowsCommandID);
            if (config == null)
            {
                AppManager.WaitEnd();
                return false;
            }

            DataTable postTargetTable;

            // Insert command with typed-table syntax: the table is named by CommandText with
            // configured fields. Insert or execute method with a doc-id syntax: named by the
            // document id with native fields. Typed-table method: CommandText with configured
            // fields. Any other combination returns false.
            if (config.Method == CommandMethod.ExecuteInsertCommand)
            {
                if (config.Syntax == CommandSyntaxType.MethodWithTypedTable)
                {
                    postTargetTable = document.Rows.ToDataTable(config.CommandText, GetTargetFieldsFromTable());
                }
                else if (config.Syntax == CommandSyntaxType.CommandWithDocID || config.Syntax == CommandSyntaxType.CommandWithDocIDandTable)
                {
                    postTargetTable = document.Rows.ToDataTable(document.DocumentID.ToString(), GetTargetFieldsFromCommand());
                }
                else
                {
                    AppManager.WaitEnd();
                    return false;
                }
            }
            else if (config.Method == CommandMethod.ExecuteMethodWithTypedTable)
            {
                AppManager.WaitUpdate("Создание таблицы импорта");
                postTargetTable = document.Rows.ToDataTable(config.CommandText, GetTargetFieldsFromTable());
            }
            else if (config.Method == CommandMethod.ExecuteMethod)
            {
                if (config.Syntax == CommandSyntaxType.CommandWithDocID || config.Syntax == CommandSyntaxType.CommandWithDocIDandTable)
                {
                    postTargetTable = document.Rows.ToDataTable(document.DocumentID.ToString(), GetTargetFieldsFromCommand());
                }
                else
                {
                    AppManager.WaitEnd();
                    return false;
                }
            }
            else
            {
                AppManager.WaitEnd();
                return false;
            }

            // ExecuteMethod posts the table through ExecuteCommand. The insert and typed-table
            // methods both go through ExecuteInsertCommand.
            bool result = false;
            if (config.Method == CommandMethod.ExecuteMethod)
            {
                AppManager.WaitUpdate("Запись данных");
                result = AppManager.ExecuteCommand(PostRowsCommandID, postTargetTable);
            }
            else
            {
                AppManager.WaitUpdate("Запись данных");
                result = AppManager.ExecuteInsertCommand(PostRowsCommandID, postTargetTable);
            }

            // The table is emptied and disposed whether or not the post succeeded.
            DataUtils.EmptyDataTable(postTargetTable);
            postTargetTable.Dispose();

            // The after-command runs even when the post returned false. Its own failure returns
            // false and skips the reload.
            if (AfterPostRowsCommandID > 0)
            {
                AppManager.WaitUpdate("Обработка записей");
                ConfigCommand configCommand = AppManager.ConfigManager.Commands.Find(AfterPostRowsCommandID);
                GingerContext context = ((IDataSingleController)document).ValuesController.GetContext();
                if (!connector.ExecuteCommand(configCommand, context, false))
                {
                    AppManager.WaitEnd();
                    return false;
                }
                ((IDataSingleController)document).ValuesController.SetContextValues(context);
            }

            // Rows are read back from the database and reindexed, so the document shows the stored
            // rows rather than the loader's in-memory rows. The returned value is the post result.
            AppManager.WaitUpdate("Загрузка новых данных");
            LoadDocumentRowsFromDB(document);
            
            AppManager.WaitUpdate("Перестроение индексов");
            document.ResetIndex();
            
            AppManager.WaitEnd();
            return result;
        }

        private bool UpdateDocumentFromFileWithDate(IOfferDocument document, String inputFileName, DateTime newDate)
        {
            // The initial loaderMissing value is replaced by the FillDocument result before it is
            // tested.
            OfferLoadResult result = OfferLoadResult.loaderMissing;

            // SetLoader stores a loader for this file in LoaderSourceRows. A null value there
            // means no loader was found for the file.
            OfferRowsLoaderUtil.SetLoader(document, inputFileName);

            if (document.LoaderSourceRows == null)
            {
                AppManager.SendMessage("Unable to find loader for file '" + inputFileName + "' for document " + document.GetTitleString(), GetDisplayName(), MessageLevel.Error);
                return false;
            }
                        
            // Rows are cleared before filling, so a failed fill leaves the document with no rows
            // in memory while the database is not yet touched.
            document.Rows.Clear();

            result = document.LoaderSourceRows.FillDocument(inputFileName);

            string documentTitleString = document.GetTitleString();

            if (result != OfferLoadResult.ok)
            {
                AppManager.SendMessage(documentTitleString + ": Ошибка загрузки: " + result.ToString(), GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // A fill that reports ok but produces no rows counts as a failure.
            // UpdateExistOfferDocumentSource then falls back to the mapping dialog.
            if (document.Rows.Count == 0)
            {
                AppManager.SendMessage(documentTitleString + ": Записи не были загружены автоматически.",
                                GetDisplayName(), MessageLevel.Warning);
                return false;
            }

            // Either a new header record with newDate is inserted, or the existing header is given
            // newDate and saved.
            if (CreateNewOfferForUpdate)
            {
                if (!RecreateDocument(document, newDate))
                {
                    AppManager.SendMessage("Unable to create new offer", GetDisplayName(), MessageLevel.Error);
                    document.Rows.Clear();
                    // Rows are cleared so the document does not keep loaded rows that were never
                    // posted.
                    return false;
                }
            }
            else
            {
                document.DocumentDate = newDate;
                document.SaveData();
            }
            // The source file is saved only after a successful post.
            if (PostDocummentRowsToDB(document))
            {
                SaveDocumentSource(document, inputFileName);
                return true;
            }
            return false;
        }

        public override bool UpdateDocumentFromFile(IOfferDocument document, String inputFileName)
        {
            // Manual updates date the offer with the current time.
            return UpdateDocumentFromFileWithDate(document, inputFileName, DateTime.Now);
        }

        public bool UpdateExistOfferDocumentSourceInDialog(IOfferDocument doc, String fileName)
        {
            // Continues only after the user confirms the rows dialog, which fills the rows. The
            // header is then recreated or saved, the rows posted, and the source and the mapping
            // for the loader type stored.
            if (UpdateDocumentMapper(doc, fileName))
            {
                
                if (CreateNewOfferForUpdate)
                {
                    // If recreation fails, the dialog's in-memory rows are replaced by the stored
                    // rows and reindexed before false is returned.
                    if (!RecreateDocument(doc, DateTime.Now))
                    {
                        AppManager.SendMessage("Unable to create new offer", GetDisplayName(), MessageLevel.Error);
                        doc.Rows.Clear();
                        LoadDocumentRowsFromDB(doc);
                        doc.ResetIndex();

                        return false;
                    }
                }
                else
                {
                    doc.SaveData();
                }
                if (PostDocummentRowsToDB(doc))
                {
                    SaveDocumentSource(doc, fileName);

                    // XLS sources store the list mapping and CSV sources the single mapping; any
                    // other type only gets a warning. Without a loader, no mapping is saved even
                    // though the rows were posted.
                    if (doc.LoaderSourceRows == null)
                    {
                        AppManager.SendMessage("Loader missing for " + doc.GetTitleString() + ". Mapping not saved!",
                            GetDisplayName(), MessageLevel.Warning);
                    }
                    else if (doc.LoaderSourceRows.GetOfferSourceType() ==
                             OfferSourceType.externalFileXLS)
                    {
                        SaveDocumentMappingList(doc);
                    }
                    else if (doc.LoaderSourceRows.GetOfferSourceType() ==
                             OfferSourceType.externalFileCSV)
                    {
                        SaveDocumentMappingSingle(doc);
                    }
                    else
                    {
                        AppManager.SendMessage(doc.LoaderSourceRows.GetOfferSourceType().ToString() + " not serializable",
                            GetDisplayName(), MessageLevel.Warning);
                    }
                    
                    // The header is reloaded before display so the shown document matches the
                    // stored one.
                    doc.LoadData();
                    ShowOfferDocument(doc);
                    return true;
                }
            }
            return false;
        }

        public override bool UpdateExistOfferDocumentSource(IOfferDocument doc)
        {
            string fileName;

            // The automatic path with stored mapping is tried first. Only when it fails is the
            // mapping dialog opened with the same file.
            if (VisualManager.ShowSelectOfferSourceDialog(doc, out fileName))
            {
                if (!UpdateDocumentFromFile(doc, fileName))
                {
                    return UpdateExistOfferDocumentSourceInDialog(doc, fileName);
                }
                // Rows are read back and reindexed again before the document is shown.
                LoadDocumentRowsFromDB(doc);
                doc.ResetIndex();
                ShowOfferDocument(doc);
                return true;
            }
            return false;
        }

        public override bool SaveDocumentSource(IOfferDocument doc, string sourceFileName)
        {
            // Returns false silently when no command is configured. A configuration error is sent
            // when the command is not ExecuteMethod or any parameter name is empty.
            if (SaveSourceCommandID == 0)
            {
                return false;
            }
            ConfigCommand config = AppManager.ConfigManager.Commands.Find(SaveSourceCommandID);
            if (config == null)
            {
                return false;
            }
            if (config.Method != CommandMethod.ExecuteMethod)
            {
                AppManager.SendConfigurationError("Save source command not an execute method");
                return false;
            }
            if (String.IsNullOrEmpty(SaveSourceDocIDParameterName) ||
                String.IsNullOrEmpty(SaveSourceFileNameParameterName) ||
                String.IsNullOrEmpty(SaveSourceFileBytesParameterName))
            {
                AppManager.SendConfigurationError("One or more requied parameters for save source command is not defined");
                return false;
            }

            if (!System.IO.File.Exists(sourceFileName))
            {
                AppManager.SendMessage("Source file '" + sourceFileName + "' not found!", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // The context carries the document id, the file name without its directory, and the
            // file bytes.
            Byte[] sourceBytes = System.IO.File.ReadAllBytes(sourceFileName);
            GingerContext context = new GingerContext();
            context.Add(SaveSourceDocIDParameterName, doc.DocumentID);
            context.Add(SaveSourceFileNameParameterName, System.IO.Path.GetFileName(sourceFileName));
            context.Add(SaveSourceFileBytesParameterName, sourceBytes);

            bool result = AppManager.ExecuteCommand(SaveSourceCommandID, context);
            if (result)
            {
                // The header is reloaded after a successful save; a failed save leaves the
                // document as it was.
                doc.LoadData();
            }
            return result;
        }

        public override bool SaveDocumentTitle(IOfferDocument doc)
        {
            return doc.SaveData();
        }

        public override bool DeleteDocument(IOfferDocument doc)
        {
            ConfigDocument configDocument = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            // The delete context binds the document type's key field name to the document id.
            // ExecutingCommandCheck must pass before anything is removed.
            GingerContext context = new GingerContext(configDocument.GetKeyFieldName(), doc.DocumentID);

            if (!AppManager.ExecutingCommandCheck(configDocument.CommandDeleteID, context))
            {
                return false;
            }

            // With UseAppManagerToShowOffer set, the document is closed and removed from the list
            // without this method running the delete command.
            if (UseAppManagerToShowOffer)
            {
                VisualManager.CloseOfferDocument(doc);
                RemoveOfferFromList(doc);
                VisualManager.UpdateOffersTree();
                return true;
            }

            // Otherwise the document leaves the view and the list only when the delete command
            // succeeds.
            if (AppManager.ExecuteCommand(configDocument.CommandDeleteID, context))
            {
                VisualManager.CloseOfferDocument(doc);
                RemoveOfferFromList(doc);
                VisualManager.UpdateOffersTree();
                return true;
            }
            return false;
        }


        public IOfferDocument ExecuteNewOfferFromFile(String fileName, GingerContext context, bool showNewDoc = true)
        {
            // The creation dialog returns a document filled with rows from the file. A cancelled
            // dialog, or a document with zero rows, gives null.
            IOfferDocument doc = VisualManager.ShowCreateOfferDialog(fileName, context);
            if (doc == null)
            {
                return null;
            }
            if (doc.Rows.Count == 0)
            {
                return null;
            }
            // If the header save fails, the unsaved document is returned without being listed or
            // shown. If only the post fails, the document is still listed and shown, but without
            // mappings or source.
            if (SaveNewDocumentTitle(doc))
            {
                if (PostDocummentRowsToDB(doc))
                {
                    // Both mapping commands are attempted regardless of source type, and each
                    // first checks that its own command is available.
                    SaveDocumentMappingSingle(doc);
                    SaveDocumentMappingList(doc);
                    SaveDocumentSource(doc, fileName);
                }
                doc.LoadData();
                AddOfferToList(doc, false);
                if (showNewDoc)
                {
                    ShowOfferDocument(doc);
                }
            }
            return doc;
        }

        public bool ExecuteUpdateOfferFromFile(IOfferDocument doc, String fileName, bool showDoc = true)
        {
            bool result = false;
            // A true result needs both the header save and the row post to succeed. The document
            // is reloaded, and shown when requested, whenever the dialog was confirmed.
            if (VisualManager.ShowUpdateOfferRowsDialog(doc, fileName))
            {
                if (SaveDocumentTitle(doc) && PostDocummentRowsToDB(doc))
                {
                    SaveDocumentMappingSingle(doc);
                    SaveDocumentMappingList(doc);
                    SaveDocumentSource(doc, fileName);
                    result = true;
                }
                doc.LoadData();
                if (showDoc)
                {
                    ShowOfferDocument(doc);
                }
            }
            return result;
        }

        /// <summary>
        /// Создать новое предложение из информации почтового сообщения
        /// </summary>
        private IOfferDocument ExecuteNewOfferFromMailInfo(MailMessageInfo info, String localFileName)
        {
            // Puts the partner id and the message date, or the current time when the message has
            // no date, into the context. It then runs the normal dialog-based create flow.
            ConfigEntityInfo entityInfo = AppManager.ConfigManager.Entities.Find(PartnerEntityID);
            if (entityInfo == null)
            {
                AppManager.SendConfigurationError("Entity with is #" + PartnerEntityID + " for create new document partner parameter not found!");
                return null;
            }
            GingerContext context = new GingerContext();
            context.Add(FieldNamePartnerID, info.PartnerID);
            if (info.Date.HasValue)
            {
                context.Add(FieldNameDocDate, info.Date.Value);
            }
            else
            {
                context.Add(FieldNameDocDate, DateTime.Now);
            }
            return ExecuteNewOfferFromFile(localFileName, context);
        }


        /// <summary>
        /// Action - working in user interface
        /// </summary>
        public override void ExecuteNewOffer()
        {
            // The selected file's creation time becomes the default document date for the new
            // offer.
            String fileName = VisualManager.SelectOfferFileName();
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            GingerContext context = new GingerContext(FieldNameDocDate, fileInfo.CreationTime);
            ExecuteNewOfferFromFile(fileName, context);
        }

        public void ShowOfferUpdater(IOfferDocument doc)
        {
            String fileName = VisualManager.SelectOfferFileName();
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }
            VisualManager.ShowOfferUpdater(doc, fileName);
        }

        public void ShowOfferUpdater(IOfferDocument doc, String sourceFileName)
        {
            VisualManager.ShowOfferUpdater(doc, sourceFileName);
        }


        private bool UpdateDocumentMapper(IOfferDocument doc, String fileName)
        {
            // True only when the user confirms the update rows dialog, which also fills the
            // document's rows.
            if (VisualManager.ShowUpdateOfferRowsDialog(doc, fileName))
            {
                return true;
            }
            return false;
        }

        public override OfferRowDataField[] ProduceOfferRowFields()
        {
            return base.ProduceOfferRowFields();
        }

        public override string GetDataPath()
        {
            return AppManager.HomePath;
        }

        /// <summary>
        /// Очистить временный путь хранения загруженных файлов
        /// </summary>
        private void ClearTmpPath()
        {
            // Deletes the temporary folder recursively. Any exception, such as one for a locked
            // file, is swallowed.
            String tmpPath = System.IO.Path.Combine(AppManager.HomePath, "TmpPriceLists");
            if (System.IO.Directory.Exists(tmpPath))
            {
                try
                {
                    System.IO.Directory.Delete(tmpPath, true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Каталог для временных файлов
        /// </summary>
        public String GetTmpPath()
        {
            // Creates the folder on demand so callers can write into it directly.
            String tmpPath = System.IO.Path.Combine(AppManager.HomePath, "TmpPriceLists");
            if (!System.IO.Directory.Exists(tmpPath))
            {
                System.IO.Directory.CreateDirectory(tmpPath);
            }
            return tmpPath;
        }

        public bool CanExportNativeOrder(IOfferDocument doc)
        {
            // Native order export is offered only for a source name ending in the letters xlsx,
            // compared case-insensitively in the current culture. Example: Price.XLSX gives true,
            // price.xls gives false, and an empty name gives false.
            if (String.IsNullOrEmpty(doc.SourceFileName))
            {
                return false;
            }
            if (doc.SourceFileName.EndsWith("xlsx", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        public virtual Byte[] GetDocumentSource(IOfferDocument doc)
        {
            // Warns and returns null when no source command is configured. A scalar result that is
            // not a byte array also comes back as null through the as cast.
            if (SourceBytesCommandID == 0)
            {
                AppManager.SendMessage("Command for offer source not specified", GetDisplayName(), MessageLevel.Warning);
                return null;
            }
            return AppManager.ExecuteScalar(SourceBytesCommandID, doc.ValuesController.GetContext()) as byte[];
        }

        public virtual String ExportNativeOffer(IOfferDocument doc)
        {
            if (String.IsNullOrEmpty(doc.SourceFileName))
            {
                return String.Empty;
            }
            // Returns an empty string unless the document has a source name, the source command is
            // set, the stored bytes are non-empty and the user picks a target file.
            if (SourceBytesCommandID == 0)
            {
                return String.Empty;
            }

            string sourceFileName = System.IO.Path.GetFileName(doc.SourceFileName);

            Byte[] sourceBytes = AppManager.ExecuteScalar(SourceBytesCommandID, doc.ValuesController.GetContext()) as byte[];
            if (sourceBytes == null)
            {
                return String.Empty;
            }
            if (sourceBytes.Length == 0)
            {
                return String.Empty;
            }

            string outFileName;

            if (VisualManager.ExportNativeOfferDialog(doc, out outFileName))
            {
                // The stored bytes are written to the chosen file, which is then opened, and its
                // path is returned.
                System.IO.File.WriteAllBytes(outFileName, sourceBytes);
                ShellUtils.OpenFile(outFileName);
                return outFileName;
            }
            return String.Empty;
        }

        public bool ReadDocumentFromMailInfo(MailMessageInfo info, IOfferDocument document, string attachmentFileName)
        {
            // The attachment is downloaded into the temporary folder under its own file name. An
            // existing file there is deleted first, and a failed delete aborts.
            String tmpFileName = System.IO.Path.Combine(GetTmpPath(), System.IO.Path.GetFileName(attachmentFileName));
            if (System.IO.File.Exists(tmpFileName))
            {
                try
                {
                    System.IO.File.Delete(tmpFileName);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            if (!MailService.DownloadAttachment(info, attachmentFileName, tmpFileName))
            {
                return false;
            }

            // The temporary file is deleted after the update, whatever its result.
            bool result = UpdateDocumentFromFile(document, tmpFileName);

            System.IO.File.Delete(tmpFileName);
            return result;

        }

        public bool HasMappingSettings(IOfferDocument doc, String testFile)
        {
            // The detected file type decides which stored mapping is tested: xlsx uses the list
            // settings, csv the single settings, and other types have none.
            OfferSourceFileType fileType = OfferRowsLoaderUtil.DetectFileType(testFile);
            if (fileType == OfferSourceFileType.xlsx)
            {
                return OfferRowsLoaderUtil.TestLoaderListSettings(doc.MappingListSettings);
            }
            if (fileType == OfferSourceFileType.csv)
            {
                return OfferRowsLoaderUtil.TestLoaderSingleSettings(doc.MappingSettings);
            }
            return false;
        }

        public override bool UpdateDocumentFromMailInfo(MailMessageInfo info, IOfferDocument document, string attachmentFileName, bool notOpenDialog = false)
        {
            // Same temporary-file handling as ReadDocumentFromMailInfo, except that a failed
            // delete is shown as a popup.
            String tmpFileName = System.IO.Path.Combine(GetTmpPath(), System.IO.Path.GetFileName(attachmentFileName));
            if (System.IO.File.Exists(tmpFileName))
            {
                try
                {
                    System.IO.File.Delete(tmpFileName);
                }
                catch (Exception e)
                {
                    AppManager.SendPopupMessage(e.Message, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            if (!MailService.DownloadAttachment(info, attachmentFileName, tmpFileName))
            {
                return false;
            }

            // The automatic update runs only when stored mapping exists for the file type, dated
            // with the message date or the current time. Failing that, the dialog opens, unless
            // notOpenDialog is set; then a warning popup is shown and false is returned.
            if (HasMappingSettings(document, tmpFileName))
            {
                if (UpdateDocumentFromFileWithDate(document, tmpFileName, info.Date.GetValueOrDefault(DateTime.Now)))
                {
                    AppManager.SendPopupMessage(document.GetTitleString() + " - OK", GetDisplayName(), MessageLevel.Info);
                    return true;
                }
            }
            
            if (notOpenDialog)
            {
                AppManager.SendPopupMessage(document.GetTitleString() + " - Не удалось автоматически обновить", GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return UpdateExistOfferDocumentSourceInDialog(document, tmpFileName);
        }
        
        public override IOfferDocument CreateDocumentFromMailInfo(MailMessageInfo info, String attachmentFileName)
        {
            // Creating from mail requires the partner entity, whose key property name carries the
            // partner id in the new document's context.
            ConfigEntityInfo entityInfo = AppManager.ConfigManager.Entities.Find(PartnerEntityID);
            if (entityInfo == null)
            {
                AppManager.SendConfigurationError("Entity with is #" + PartnerEntityID + " for create new document partnerparameter not found!");
                return null;
            }
            String tmpFileName = System.IO.Path.Combine(GetTmpPath(), System.IO.Path.GetFileName(attachmentFileName));
            if (System.IO.File.Exists(tmpFileName))
            {
                try
                {
                    System.IO.File.Delete(tmpFileName);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.Error);
                    return null;
                }
            }
            if (!MailService.DownloadAttachment(info, attachmentFileName, tmpFileName))
            {
                return null;
            }

            GingerContext context = new GingerContext();
            context.Add(entityInfo.KeyDataPropertyName, info.PartnerID);

            OfferDocumentDB doc = CreateDocument() as OfferDocumentDB;

            if (info.Date.HasValue)
            {
                // The new document's date field takes the message date, or the current time when
                // the message has no date.
                context.Add(doc.FieldNameDocumentDate, info.Date.Value);
            }
            else
            {
                context.Add(doc.FieldNameDocumentDate, DateTime.Now);
            }

            // For document types with random keys, a new id is generated and the dialog-based
            // create flow runs without showing the document. Other types try the automatic update
            // first.
            if ((DocumentIsRandomIdent()) && (!OfferDocuments.ContainsID(doc.DocumentID)))
            {
                context.Add(DocumentPrimaryKey(), AppManager.ConfigManager.NewID());
                doc.ValuesController.ResetToDefaultValues();
                doc.ValuesController.SetContextValues(context);
                return ExecuteNewOfferFromFile(tmpFileName, context, false);
            }

            // Values are reset to defaults before the context is applied, so only the defaults
            // plus partner and date are set.
            doc.ValuesController.ResetToDefaultValues();
            doc.ValuesController.SetContextValues(context);

            // If the automatic update fails, the rows dialog is shown. After confirmation, a
            // header record is inserted with the document's date, the rows are posted, and the
            // source and mapping are stored as in the dialog update path.
            if (!UpdateDocumentFromFile(doc, tmpFileName))
            {
                if (UpdateDocumentMapper(doc, tmpFileName))
                {
                    if (!RecreateDocument(doc, doc.DocumentDate))
                    {
                        AppManager.SendMessage("Unable to create new offer", GetDisplayName(), MessageLevel.Error);
                        return null;
                    }
                    if (PostDocummentRowsToDB(doc))
                    {
                        SaveDocumentSource(doc, tmpFileName);
                        
                        if (doc.LoaderSourceRows == null)
                        {
                            AppManager.SendMessage("Loader missing for " + doc.GetTitleString() + ". Mapping not saved!",
                                GetDisplayName(), MessageLevel.Warning);
                        }
                        else if (doc.LoaderSourceRows.GetOfferSourceType() ==
                                 OfferSourceType.externalFileXLS)
                        {
                            SaveDocumentMappingList(doc);
                        }
                        else if (doc.LoaderSourceRows.GetOfferSourceType() ==
                                 OfferSourceType.externalFileCSV)
                        {
                            SaveDocumentMappingSingle(doc);
                        }
                        else
                        {
                            AppManager.SendMessage(doc.LoaderSourceRows.GetOfferSourceType().ToString() + " not serializable",
                                GetDisplayName(), MessageLevel.Warning);
                        }
                        
                        doc.LoadData();
                        AddOfferToList(doc, true);
                        return doc;
                    }
                }
            }
            else
            {
                // UpdateDocumentFromFile has already posted the rows, so here the header is
                // reloaded and the document is listed.
                doc.LoadData();
                AddOfferToList(doc, true);
                return doc;
            }
            // Null is returned when the dialog is cancelled, recreation fails or the post fails.
            return null;
        }

        /// <summary>
        /// Документ прайс-листа изменился и требует перегрузки
        /// </summary>
        public override bool CheckDocumentIsActual(IOfferDocument doc)
        {
            // A document counts as current while it holds any rows. CheckAllDocumentsActual
            // reloads the documents that have none.
            if (doc.Rows.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверить актуальность всех документов
        /// </summary>
        public override void CheckAllDocumentsActual(String description, String formatStringStepSecription)
        {
            if (CheckOfferDocumentsIsActualRequied)
            {
                AppManager.WaitBegin("Проверка актуальности предложений");
                // The header table drives synchronisation. Unknown keys are loaded, known keys
                // whose stored date is newer than the open document's date are reloaded, and open
                // documents whose key is absent are removed. Example: a stored date of 10:05
                // against an open date of 10:00 triggers a reload.
                DataTable t = AppManager.ExecuteSelectCommand(SelectOfferTitlesTableCommandID, null);
                if (t != null)
                {
                    int keyFieldIndex = t.Columns.IndexOf(this.GetPrimaryKeyFieldName());
                    int dateFieldIndex = t.Columns.IndexOf(this.GetDocumentDateFieldName());
                    if ((keyFieldIndex >= 0) && (dateFieldIndex >= 0))
                    {
                        List<String> availableIDS = new List<string>();

                        for (int i = 0; i < t.Rows.Count; i++)
                        {
                            Object ID = t.Rows[i][keyFieldIndex];
                            // DateTime.Now is passed to ValueAsDateTime as the fallback value.
                            DateTime dt = ValueUtils.ValueAsDateTime(t.Rows[i][dateFieldIndex], DateTime.Now);
                            IOfferDocument doc = OfferDocuments.FindOfferDocument(ID);
                            if (doc == null)
                            {
                                AppManager.WaitUpdate("Добавление нового документа");
                                LoadDocumentFromDB(ID, false, true);
                            }
                            else
                            {
                                if (doc.DocumentDate < dt)
                                {
                                    AppManager.WaitUpdate("Замена устаревшего документа");
                                    LoadDocumentFromDB(ID, false, true);
                                }
                            }
                            // Keys are compared as strings, so the header key and DocumentID must
                            // format identically to match.
                            availableIDS.Add(ID.ToString());
                        }

                        // Removals are collected first and applied after the foreach, so
                        // OfferDocuments is not changed while it is being enumerated.
                        List<IOfferDocument> remove = new List<IOfferDocument>();
                        foreach (IOfferDocument doc in OfferDocuments)
                        {
                            if (!availableIDS.Contains(doc.DocumentID.ToString()))
                            {
                                remove.Add(doc);
                            }
                        }
                        for (int i = 0; i < remove.Count; i++)
                        {
                            OfferDocuments.Remove(remove[i]);
                        }

                        VisualManager.UpdateOffersTree();
                    }
                }
                AppManager.WaitEnd();
            }

            // This pass runs for every document whether or not synchronisation ran. The format
            // string receives description, current step and total count as arguments 0, 1 and 2.
            int step = 1;
            AppManager.WaitBegin(String.Format(formatStringStepSecription, description, step, OfferDocuments.Count));
            foreach (IOfferDocument doc in OfferDocuments)
            {
                if (!CheckDocumentIsActual(doc))
                {
                    OfferDocumentDB docDB = doc as OfferDocumentDB;
                    if (docDB != null)
                    {
                        // Only OfferDocumentDB documents are reloaded: first the header by its id,
                        // then the rows through ReloadOfferRows, then the index.
                        if (docDB.LoadData(doc.DocumentID))
                        {
                            docDB.ReloadOfferRows();
                            doc.ResetIndex();
                        }
                    }
                }
                step += 1;
                AppManager.WaitUpdate(String.Format(formatStringStepSecription, description, step, OfferDocuments.Count));
            }
            AppManager.WaitEnd();
        }

        public override bool AllowExcludeOfferRows()
        {
            // When a command id is set, its existence decides; otherwise the base class rule
            // applies.
            if (SetIgnoredOfferRowCommandID != 0)
            {
                return AppManager.ConfigManager.Commands.Exists(SetIgnoredOfferRowCommandID);
            }
            return base.AllowExcludeOfferRows();
        }


        public bool ExecuteOfferSetIgnored(IOfferRow row)
        {
            if (SetIgnoredOfferRowCommandID == 0)
            {
                return false;
            }
            // Only OfferRowG4 rows provide a RowID to send. The in-memory ignored flag is set only
            // after the command succeeds.
            if (row is OfferRowG4)
            {
                GingerContext context = new GingerContext("RecID", ((OfferRowG4)row).RowID);
                context.Add("RecVal", true);
                if (AppManager.ExecuteCommand(SetIgnoredOfferRowCommandID, context))
                {
                    return row.SetIgnored(true);
                }
            }
            return false;
        }

        public override OffersMatrix GetMatrix(bool activeOnly = false)
        {
            // The matrix is filled with enabled offers only when activeOnly is true, and with all
            // offers otherwise. activeOnly is not forwarded to the base call.
            OffersMatrix result = base.GetMatrix();
            if (activeOnly)
            {
                result.LoadEnabledOffers(this);
            }
            else
            {
                result.Load(this);
            }
            return result;
        }
        #endregion
        #region Offers
        protected override bool GetOfferRowsHaveID()
        {
            // Rows read from the database are treated as always carrying an id.
            return true;
        }

        protected override bool GetHaveIsNewMarker()
        {
            return this.UseIsNewMarker;
        }
        #endregion
        #region ProductDB
        public ProductService SericeProduct
        {
            get
            {
                // Not cached: each read resolves the service again through GetProductService.
                return GetProductService();
            }
        }


        protected override DataTable GetPartnersTable()
        {
            // Returns the partner entity's data controller table. The result is null when no
            // entity is set or the controller is not a table controller.
            if (PartnerEntityID == 0)
            {
                return null;
            }
            int controllerID = AppManager.ConfigManager.Entities.Find(PartnerEntityID).DataControllerID;
            IDataTableController dataController = AppManager.GetDataController(controllerID, null) as IDataTableController;
            if (dataController == null)
            {
                return null;
            }
            return dataController.Table;
        }

        protected override DataTable GetProductsTable()
        {
            // The products table is returned only if the product controller is a table controller
            // containing both the product id and the product name fields named by this service.
            if (SericeProduct == null)
            {
                return null;
            }
            IDataTableController productController = AppManager.GetDataController(SericeProduct.ProductControllerID, null) as IDataTableController;
            if (productController == null)
            {
                return null;
            }
            if (!productController.DataFields.Contains(FieldNameProductID))
            {
                return null;
            }
            if (!productController.DataFields.Contains(FieldNameProductName))
            {
                return null;
            }
            return productController.Table;
        }
        #endregion
    }
}
