/*
 * Imports price-name to catalogue-name mappings from a user-chosen file and writes product IDs
 * onto offer rows of every document of the configured offer service. InitInstanceProperties must
 * run first: it resolves the service and checks the three commands. Execute loads the product
 * dictionary, lets the user load a file and map it to the two names, opens one connection and runs
 * updateDefines per document. updateDefines indexes that document's offer rows by name and calls
 * updateRowDefine for each imported line whose names both resolve. The product dictionary is
 * shared state filled at the start of Execute and cleared at its end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Импорт сопоставлений из файла
    /// </summary>
    [ConfigDisplayName("Импорт сопоставлений")]
    [ConfigDescription("Импорт сопоставлений из файла с названием в прайсе и названием в каталоге")]
    public class ImportOfferDefinesComponent : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// Set only by InitInstanceProperties; every field name used below comes from it, so
        /// Execute needs that initialization to have succeeded.
        /// </summary>
        IOfferService _offerService;

        GingerContext _executeContext = new GingerContext();
        /// <summary>
        /// Контекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }
        /// <summary>
        /// Результат выполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Запрос записей с предложениями
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteSelect)]
        public int SelectOfferRowsCommandID { get; set; }
        /// <summary>
        /// Установка сопоставления для записи 
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteUpdate)]
        public int UpdateDefineOfferRowCommandID { get; set; }
        /// <summary>
        /// Запрос словаря товаров
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteSelect)]
        public int SelectProductCommandID { get; set; }
        /// <summary>
        /// Сервис предложений
        /// </summary>
        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        //словарь товаров, быстрый доступ к идентификатору по названию
        Dictionary<string, int> _productNamesDict = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
        //загружает словарь, валидирует команду
        bool fillProductDict()
        {
            // Stays false when the query fails or lacks either field, which makes Execute stop
            // before any file is loaded.
            bool result = false;
            IDataReader dr;
            //загрузка товаров
            if (AppManager.ExecuteReader(out dr, SelectProductCommandID, ExecuteContext))
            {
                int pkNum = DataUtils.IndexOfFieldInReader(_offerService.FieldNameProductID, dr);
                int nameNum = DataUtils.IndexOfFieldInReader(_offerService.FieldNameProductName, dr);
                // If either column is missing, the dictionary keeps its previous contents; the
                // reader is still closed below.
                if (pkNum >= 0 && nameNum >= 0)
                {
                    _productNamesDict.Clear();
                    while (dr.Read())
                    {
                        // Keys compare ignoring case under the current culture, and a repeated
                        // product name keeps the ID of the last row read.
                        _productNamesDict[dr.GetString(nameNum)] = dr.GetInt32(pkNum);
                    }
                    result = true;
                }
                dr.Close();
                dr.Dispose();
            }
            return result;
        }
        //возвращает идентификатор товара по имени, если не найдено 0.
        int getProductIDByName(string productName)
        {
            // Returns 0 for an unknown name, the same not-found value that updateDefines tests
            // against.
            if (_productNamesDict.ContainsKey(productName))
                return _productNamesDict[productName];
            return 0;
        }
        //обновляет соотвествия для конкретного документа/подключения/таблицы-источника
        void updateDefines(IOfferDocument doc, IDbConnection connection, DataTable sourceTable)
        {
            //словарь название позиции - данные 
            Dictionary<string, long> defineRows = new Dictionary<string, long>(StringComparer.CurrentCultureIgnoreCase);
            //загрузка содержимого индексов для обновления
            IDataReader dr;
            // Runs on the connection opened by Execute, with this document's value context as the
            // command arguments.
            if (AppManager.ExecuteReader(out dr, SelectOfferRowsCommandID, doc.ValuesController.GetContext(), connection))
            {
                try
                {
                    int nameNum = DataUtils.IndexOfFieldInReader(_offerService.FieldNameNativeName, dr);
                    int pkNum = DataUtils.IndexOfFieldInReader(_offerService.FieldNameRowID, dr);
                    // If either field is absent, no rows are indexed, so no line of the import
                    // updates this document.
                    if (nameNum >= 0 && pkNum >= 0)
                    {
                        while (dr.Read())
                        {
                            // Case-insensitive under the current culture; duplicate price names
                            // keep the row ID read last.
                            defineRows[dr.GetString(nameNum)] = dr.GetInt64(pkNum);
                        }

                    }
                }
                finally
                {
                    // Closed in finally so that a read error does not leave the reader open on the
                    // shared connection.
                    dr.Close();
                    dr.Dispose();
                }
            }
            //обновление  по данным
            foreach (DataRow row in sourceTable.Rows)
            {
                // These columns exist because Execute built the import table from a field set with
                // exactly these two names.
                string productName = ValueUtils.ValueToString(row[_offerService.FieldNameProductName]);
                string nativeName = ValueUtils.ValueToString(row[_offerService.FieldNameNativeName]);
                // Zero marks "not found": only positive IDs from both dictionaries lead to an
                // update. Example: the price name maps to row 57 but the catalogue name is
                // unknown, so productID stays 0 and the line is skipped.
                long rowID = 0;
                int productID = 0;
                //ищем по словарям
                if (defineRows.ContainsKey(nativeName))
                    rowID = defineRows[nativeName];

                if (_productNamesDict.ContainsKey(productName))
                    productID = _productNamesDict[productName];
                //идем дальше если добрались до идентификаторов
                if (rowID > 0 && productID > 0)
                {
                    //обновление строки
                    updateRowDefine(rowID, productID, connection);
                }
            }
        }
        //обновление сопоставления на уровне строки
        void updateRowDefine(long rowID, int productID, IDbConnection connection)
        {
            GingerContext args = new GingerContext();
            args.Add(_offerService.FieldNameRowID, rowID);
            args.Add(_offerService.FieldNameProductID, productID);
            // Writes one mapping per call on the shared connection, with the row ID and product ID
            // keyed by the service's field names.
            AppManager.ExecuteCommand(UpdateDefineOfferRowCommandID, args, connection);
        }

        /// <summary>
        /// Выполнить команду
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            //загружаем словарь
            if (!fillProductDict())
            {
                // Without a product dictionary no name could resolve, so the file is not even
                // requested.
                AppManager.SendPopupMessage("Не удалось создать словарь товаров", GetDisplayName(), MessageLevel.Warning);
                return;
            }
            DataSet ds;
            //загружаем файл и настраиваем маппинг
            if (AppManager.LoadDatasetFromFile(out ds, null))
            {
                // The two target fields are the price name and the catalogue name; the mapping
                // dialog lets the user bind file columns to them.
                DataFieldSet fieldSet = new DataFieldSet(AppManager);
                fieldSet.Add(GingerAppManager.CreateDataField(_offerService.FieldNameNativeName, typeof(string), "Название в прайсе"));
                fieldSet.Add(GingerAppManager.CreateDataField(_offerService.FieldNameProductName, typeof(string), "Название в справочнике"));
                if (AppManager.VisualComponentsManager.ExecuteMappingDialog(ds, fieldSet, null, null, null))
                {
                    AppManager.WaitBegin("Создание таблицы импорта");
                    //непосредственная работа
                    DataTable dt = SourceMappersCollection.CreateTargetTable(ds, fieldSet);
                    //загружаем содержимое и индексируем заново
                    IDbConnection connection;
                    // The connection comes from the offer-rows query, so both the select and the
                    // update commands in updateDefines run on it.
                    if (!AppManager.ADOGetConnection(AppManager.ConfigManager.Commands.Find(SelectOfferRowsCommandID), out connection))
                    {
                        // On failure the import table is freed and the wait indicator ended before
                        // returning, with ExecuteResult still false.
                        DataUtils.EmptyDataTable(dt);
                        dt.Dispose();
                        AppManager.WaitEnd();
                        AppManager.SendPopupMessage("Не удалось открыть соединение в базой данных", GetDisplayName(), MessageLevel.Warning);
                        return;
                    }
                    AppManager.WaitUpdate("Обновление сопоставлений");
                    //Цикл по всем прайслистам
                    int docCount = 1;
                    // Each document of the service is checked against the same import table;
                    // docCount only feeds the progress text, e.g. document 2 of 5.
                    foreach (IOfferDocument doc in _offerService.OfferDocuments)
                    {
                        updateDefines(doc, connection, dt);
                        AppManager.WaitUpdate(string.Format("Проверен {0} - {1} из {2}", doc.PartnerName, docCount, _offerService.OfferDocuments.Count));
                        ++docCount;
                    }
                    DataUtils.EmptyDataTable(dt);
                    dt.Dispose();
                    AppManager.WaitEnd();
                    connection.Close();
                    connection.Dispose();
                    ExecuteResult = true;
                    AppManager.SendPopupMessage("Перезапустите программу!", GetDisplayName(), MessageLevel.Information);
                }
            }
            // Also reached after a cancelled file load or mapping dialog, so the product list is
            // not kept from these runs.
            _productNamesDict.Clear();
        }
        /// <summary>
        /// Проверка заполнения
        /// </summary>
        /// <returns>True, если все команды доступны</returns>
        protected override bool InitInstanceProperties()
        {
            // A missing service, or one that is not an IOfferService, yields null here and
            // initialization fails.
            _offerService = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_offerService == null)
            {
                AppManager.SendPopupMessage("Сервис предложений недоступен", GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            // All three commands must be available; the first unavailable one ends the check with
            // false.
            if (!AppManager.CheckCommandAvailable(SelectOfferRowsCommandID, true))
                return false;
            if (!AppManager.CheckCommandAvailable(UpdateDefineOfferRowCommandID, true))
                return false;
            if (!AppManager.CheckCommandAvailable(SelectProductCommandID, true))
                return false;

            return true;
        }
    }
}
