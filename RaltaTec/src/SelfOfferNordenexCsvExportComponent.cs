/*
 * Builds a semicolon-separated CSV of prices and availability from the offer document that
 * SetDocument attaches, and lets the user save it. Execute and ExecuteTableController first index
 * the offer rows by integer product ID. They then take a source table from a select command or
 * from a copy of a configured table controller. Each source row found in the index gets quantity
 * 999 and the offer price, and every other row gets quantity 0. ExecuteOfferOnly skips the source
 * table and exports the offer rows directly. Every method casts Document, so SetDocument must run
 * first, and ExecuteResult becomes true only once the file is written.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace RaltaTec
{
    /// <summary>
    /// Класс экспортных действий предложения.
    /// </summary>
    [ConfigDisplayName("Экспорт предложения в Битрикс")]
    [ConfigDescription("Выгрузка запроса в CSV файл с ценами и наличием на основе предложения")]
    public class SelfOfferNordenexCsvExportComponent : GingerComponentBase, IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Выполняемый контекст
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Идентификатор конфигурации команды выборки данных для экспорта
        /// </summary>
        [Configurable(typeof(ConfigCommand)), PropertyDisplayName("Команда выгрузки"), PropertyDescription("Получение таблицы экспорта для метода Execute")]
        public int SelectCommandID { get; set; }

        /// <summary>
        /// Идентификатор конфигурации таблицы экспорта для методов клонирования
        /// </summary>
        [Configurable(typeof(ConfigDataTableController)), PropertyDisplayName("Таблица выгрузки"), PropertyDescription("Получение таблицы для клонирования для метода ExecuteTableController")]
        public int TableControllerID { get; set; }

        /// <summary>
        /// Имя поля рассчитываемого количества
        /// </summary>
        [Configurable, PropertyDefaultValue("CP_QUANTITY"), PropertyDisplayName("Поле - количество")]
        public string FieldNameQuant { get; set; }

        /// <summary>
        /// Имя поля рассчитываемой цены
        /// </summary>
        [Configurable, PropertyDefaultValue("CV_PRICE_1"), PropertyDisplayName("Поле - цена")]
        public string FieldNamePrice { get; set; }

        /// <summary>
        /// Имя поля валюты
        /// </summary>
        [Configurable, PropertyDefaultValue("CV_CURRENCY_1"), PropertyDisplayName("Поле - валюта")]
        public string FieldNameCurrency { get; set; }

        /// <summary>
        /// Значение валюты
        /// </summary>
        [Configurable, PropertyDefaultValue("RUB"), PropertyDisplayName("Значение валюты")]
        public string CurrencyName { get; set; }

        /// <summary>
        /// Имя поля кода товара
        /// </summary>
        [Configurable, PropertyDefaultValue("IE_XML_ID"), PropertyDisplayName("Поле - код товара")]
        public string FieldNameProductID { get; set; }

        /// <summary>
        /// Имя поля названия товара
        /// </summary>
        [Configurable, PropertyDefaultValue("IE_NAME"), PropertyDisplayName("Поле - название товара")]
        public string FieldNameProductName { get; set; }

        /// <summary>
        /// Кодовая страница
        /// </summary>
        [Configurable, PropertyDefaultValue(65001), PropertyDescription("Кодовая страница")]
        public int CodePage { get; set; }

        /// <summary>
        /// Фиксировать ли результат, если задача в реестре
        /// </summary>
        [Configurable, PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        public int ExistOfferRemains { get; set; }

        /// <summary>
        /// Документ выполнения
        /// </summary>
        public IGingerDocument Document { get; private set; }

        /// <summary>
        /// Выполняемый контекст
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
        /// Выполнить действие
        /// </summary>
        public void Execute()
        {
            // Reset first so that an early return, an exception or a cancelled save dialog leaves
            // the result false.
            ExecuteResult = false;
            // Создаем индекс предложения
            Dictionary<int, SelfOfferRow> offerDic = new Dictionary<int, SelfOfferRow>();
            // SetDocument accepts only a SelfOfferDocument, so the cast succeeds once a document
            // is set; without one, Document is null and the loop fails on offerDoc.Rows.
            SelfOfferDocument offerDoc = Document as SelfOfferDocument;
            for (int i = 0; i < offerDoc.Rows.Count; i++)
            {
                // ProductID is text, so rows whose ID does not parse or is not positive never
                // match. With duplicate IDs the first row wins, e.g. two rows with "42" leave the
                // first row's price in the index.
                if (int.TryParse(offerDoc.Rows[i].ProductID, out int id) && id > 0 && !offerDic.ContainsKey(id))
                {
                    offerDic.Add(id, offerDoc.Rows[i]);
                }
            }
            // Every exit from the try block below calls WaitEnd, so the wait indicator is always
            // closed.
            AppManager.WaitBegin("Создание файла выгрузки");
            DataTable table = null;
            try
            {
                // Открываем запрос
                table = AppManager.ExecuteSelectCommand(SelectCommandID, Document.ValuesController.GetContext());
                if (table == null)
                {
                    // With no table there is nothing to export; the method returns without a file
                    // and ExecuteResult stays false.
                    AppManager.WaitEnd();
                    return;
                }
                // Обеспечим наличие полей
                if (table.Columns.IndexOf(FieldNameQuant) < 0)
                {
                    // Only missing target columns are added. The product ID column is not added,
                    // so the source table must already contain FieldNameProductID or the row loop
                    // throws.
                    table.Columns.Add(FieldNameQuant, typeof(int)).DefaultValue = 0;
                }
                if (table.Columns.IndexOf(FieldNamePrice) < 0)
                {
                    table.Columns.Add(FieldNamePrice, typeof(string)).DefaultValue = "0";
                }
                if (table.Columns.IndexOf(FieldNameCurrency) < 0)
                {
                    table.Columns.Add(FieldNameCurrency, typeof(string)).DefaultValue = CurrencyName;
                }

                // Перебираем строки
                AppManager.WaitUpdate("Запись цен");
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // Every row is reset to quantity 0 and the configured currency, so any product
                    // absent from the offer is exported as unavailable. Its price stays as the
                    // query returned it.
                    table.Rows[i][FieldNameQuant] = 0;
                    table.Rows[i][FieldNameCurrency] = CurrencyName;
                    // Values that cannot be read as an integer become 0, and 0 is treated as "no
                    // product".
                    int id = ValueUtils.ValueAsInteger(table.Rows[i][FieldNameProductID], 0);
                    // Найден ли в запросе
                    if (id != 0 && offerDic.ContainsKey(id))
                    {
                        // The invariant culture keeps a period as the decimal separator whatever
                        // the user's regional settings are, e.g. 1234.5 is written as "1234.5".
                        table.Rows[i][FieldNameQuant] = 999;
                        table.Rows[i][FieldNamePrice] = offerDic[id].Price.ToString(CultureInfo.InvariantCulture);
                    }
                }
                table.AcceptChanges();
                AppManager.WaitEnd();
            }
            catch
            {
                // Close the wait indicator before rethrowing so the UI does not stay blocked; no
                // file is written.
                AppManager.WaitEnd();
                throw;
            }
            // Выводим файл
            string csv = table.TableToCsv(";", "\r\n", true);
            // If the user cancels the dialog nothing is written and ExecuteResult stays false.
            if (AppManager.SelectFileNameToSave("CSV|*.csv", out string fileName))
            {
                // The default CodePage of 65001 writes UTF-8.
                File.WriteAllText(fileName, csv, Encoding.GetEncoding(CodePage));
                // Opens the folder that holds the file, not the file itself.
                ShellUtils.OpenFile(Path.GetDirectoryName(fileName));
                ExecuteResult = true;
            }
            // The table is emptied whether or not the file was saved.
            table.EmptyDataTable();
        }

        /// <summary>
        /// Выполнить действие
        /// </summary>
        public void ExecuteOfferOnly()
        {
            ExecuteResult = false;
            // This table is built only from the offer, with no query. Every offer row is exported,
            // including duplicates and non-numeric IDs, and each one gets quantity 999.
            DataTable table = new DataTable("Export");

            // If two configured field names are equal, the second Columns.Add throws a
            // DuplicateNameException.
            table.Columns.Add(FieldNameProductID, typeof(string));
            table.Columns.Add(FieldNameProductName, typeof(string));
            table.Columns.Add(FieldNameQuant, typeof(int));
            table.Columns.Add(FieldNamePrice, typeof(string));
            table.Columns.Add(FieldNameCurrency, typeof(string));

            SelfOfferDocument offerDoc = Document as SelfOfferDocument;
            for (int i = 0; i < offerDoc.Rows.Count; i++)
            {
                DataRow row = table.NewRow();
                row[FieldNameProductID] = offerDoc.Rows[i].ProductID.ToString();
                row[FieldNameProductName] = offerDoc.Rows[i].ProductName;
                row[FieldNameQuant] = 999;
                row[FieldNamePrice] = offerDoc.Rows[i].Price.ToString(CultureInfo.InvariantCulture);
                row[FieldNameCurrency] = CurrencyName;
                table.Rows.Add(row);
            }
            table.AcceptChanges();

            // Выводим файл
            string csv = table.TableToCsv(";", "\r\n", true);
            if (AppManager.SelectFileNameToSave("CSV|*.csv", out string fileName))
            {
                File.WriteAllText(fileName, csv, Encoding.GetEncoding(CodePage));
                ShellUtils.OpenFile(Path.GetDirectoryName(fileName));
                ExecuteResult = true;
            }
            table.EmptyDataTable();
        }

        /// <summary>
        /// Выполнить действие
        /// </summary>
        public void ExecuteTableController()
        {
            // Works like Execute except for the source table and the price given to unmatched
            // rows.
            ExecuteResult = false;
            // Создаем индекс предложения
            Dictionary<int, SelfOfferRow> offerDic = new Dictionary<int, SelfOfferRow>();
            SelfOfferDocument offerDoc = Document as SelfOfferDocument;
            for (int i = 0; i < offerDoc.Rows.Count; i++)
            {
                if (int.TryParse(offerDoc.Rows[i].ProductID, out int id) && id > 0 && !offerDic.ContainsKey(id))
                {
                    offerDic.Add(id, offerDoc.Rows[i]);
                }
            }
            AppManager.WaitBegin("Создание файла выгрузки");
            DataTable table = null;
            try
            {
                // Открываем запрос
                table = ((IDataTableController)AppManager.GetDataController(TableControllerID)).Table.Copy();
                if (table == null)
                {
                    AppManager.WaitEnd();
                    return;
                }
                // Обеспечим наличие полей
                if (table.Columns.IndexOf(FieldNameQuant) < 0)
                {
                    table.Columns.Add(FieldNameQuant, typeof(int)).DefaultValue = 0;
                }
                if (table.Columns.IndexOf(FieldNamePrice) < 0)
                {
                    table.Columns.Add(FieldNamePrice, typeof(string)).DefaultValue = "0";
                }
                if (table.Columns.IndexOf(FieldNameCurrency) < 0)
                {
                    table.Columns.Add(FieldNameCurrency, typeof(string)).DefaultValue = CurrencyName;
                }

                // Перебираем строки
                AppManager.WaitUpdate("Запись цен");
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    table.Rows[i][FieldNameQuant] = 0;
                    table.Rows[i][FieldNameCurrency] = CurrencyName;
                    int id = ValueUtils.ValueAsInteger(table.Rows[i][FieldNameProductID], 0);
                    // Найден ли в запросе
                    if (id != 0)
                    {
                        if (offerDic.ContainsKey(id))
                        {
                            table.Rows[i][FieldNameQuant] = 999;
                            table.Rows[i][FieldNamePrice] = offerDic[id].Price.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            table.Rows[i][FieldNameQuant] = 0;
                            table.Rows[i][FieldNamePrice] = "0";
                        }

                    }
                }
                table.AcceptChanges();
                AppManager.WaitEnd();
            }
            catch
            {
                AppManager.WaitEnd();
                throw;
            }
            // Выводим файл
            string csv = table.TableToCsv(";", "\r\n", true);
            if (AppManager.SelectFileNameToSave("CSV|*.csv", out string fileName))
            {
                File.WriteAllText(fileName, csv, Encoding.GetEncoding(CodePage));
                ShellUtils.OpenFile(Path.GetDirectoryName(fileName));
                ExecuteResult = true;
            }
            table.EmptyDataTable();
        }
        
        /// <summary>
        /// Устанавливает действие документного отчета
        /// </summary>
        /// <param name="value">Документный отчет</param>
        public void SetDocument(IGingerDocument value)
        {
            // Any other document type is rejected with an exception, and the previously set
            // Document stays as it was.
            if (value is SelfOfferDocument)
            {
                Document = value;
            }
            else
            {
                throw new Exception("Документ должен иметь тип SelfOfferDocument");
            }
        }

        /// <summary>
        /// Инициализация свойств
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            // No instance properties need preparing, so initialization always succeeds.
            return true;
        }

    }
}
