/*
 * Layout rules for a price-list sheet: where the header goes, which data fields feed which
 * columns, and the captions and number formats. Column numbers are not configured directly. They
 * are derived from which field names are filled, packed left to right in a fixed order: code, bar
 * code, name, price, second price, then comment. ResetToDefaults runs from the constructor, so a
 * new instance already has a sheet name, header position, top row and the standard code, name and
 * price fields. The ColumnIndex properties recompute on every read, so changing one field name
 * moves every later column at once.
 */
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Общий класс управления записью Excel файла для печати прайс листов очень похож по логике на класс записи накладных.
    /// Экспорт производится через общий компонент
    /// </summary>
    public class ExcelExportOfferRules : GingerSerialObjectBase 
    {
        #region Служебные методы

        /// <summary>
        /// Признак необходимости вывода группировки (только если не пустое имя поля)
        /// </summary>
        /// <returns></returns>
        private bool GetUseProductGroup()
        {
            // Whitespace-only names count as empty, so they also turn grouping off.
            return !string.IsNullOrWhiteSpace(FieldNameGroupName);
        }

        /// <summary>
        /// Задает номер колонки с кодом товара (начиная с 1), или 0 - если не используется
        /// Порядок колонок в листе фиксирован
        /// </summary>
        /// <returns></returns>
        protected virtual int GetColumnNumberProductID()
        {
            // Column 1 when a code field is named; 0 means the code column is left out and every
            // later column shifts left.
            return string.IsNullOrWhiteSpace(FieldNameProductID) ? 0 : 1;
        }

        /// <summary>
        /// Задает номер колонки с штрих-кодом товара (начиная с 1), или 0 - если не используется
        /// </summary>
        /// <returns></returns>
        private int GetColumnNumberBarCode()
        {
            //Порядок колонок в листе фиксирован
            if (string.IsNullOrWhiteSpace(FieldNameBarCode)) return 0;
            // The bar code follows the code column: column 2 when both are named, column 1 when
            // only the bar code is named.
            return string.IsNullOrWhiteSpace(FieldNameProductID) ? 1 : 2;
        }

        /// <summary>
        /// Задает номер колонки с названием товара (начиная с 1) всегда
        /// </summary>
        /// <returns></returns>
        private int GetColumnNumberProductName()
        {
            //Порядок колонок в листе фиксирован
            if (GetColumnNumberBarCode() > 0) return GetColumnNumberBarCode() + 1;
            // The name takes the first column after whichever of bar code or code is present, or
            // column 1 otherwise. Example: with code and bar code both named they take 1 and 2 and
            // the name takes 3; with neither named the name takes 1.
            if (GetColumnNumberProductID() > 0) return GetColumnNumberProductID() + 1;
            return 1;
        }

        /// <summary>
        /// Задает номер колонки с ценой по прайс листу
        /// </summary>
        /// <returns></returns>
        private int GetColumnNumberPrice()
        {
            // The price always directly follows the name, so it is never 0, even when
            // FieldNamePrice is empty. With the defaults (code named, no bar code) the name is 2
            // and the price is 3.
            return GetColumnNumberProductName() + 1;
        }

        /// <summary>
        /// Задает номер колонки с второй ценой по прайс листу
        /// </summary>
        /// <returns></returns>
        private int GetColumnNumberPriceSecond()
        {
            //Порядок колонок в листе фиксирован
            if (string.IsNullOrWhiteSpace(FieldNamePriceSecond)) return 0;
            // A named second price sits right after the price, for example in column 4 with the
            // defaults.
            return GetColumnNumberPrice() + 1;
        }

        /// <summary>
        /// Задает номер колонки с примечанием к товару
        /// </summary>
        /// <returns></returns>
        private int GetColumnNumberComment()
        {
            //Порядок колонок в листе фиксирован
            if (string.IsNullOrWhiteSpace(FieldNameComment)) return 0;
            //В этом случае надо знать, что есть ли вторая цена
            if (UseOrder) return GetColumnNumberPriceSecond() > 0 ? GetColumnNumberPriceSecond() + 4 : GetColumnNumberPrice() + 3;
            // Without order the comment directly follows the last price. With the defaults and no
            // second price that gives 3 + 1 = 4; with a second price in column 4 it gives 5.
            return GetColumnNumberPriceSecond() > 0 ? GetColumnNumberPriceSecond() + 1 : GetColumnNumberPrice() + 1;
        }

        #endregion
        #region Правила GingerSerialObjectBase

        /// <summary>
        /// Sets only the properties listed here; UseOrder, captions, formats, FieldNameBarCode and
        /// FieldNamePriceSecond keep whatever values they already hold.
        /// </summary>
        protected override void ResetToDefaults()
        {
            WorkSheetName = "PriceList";
            HeaderText = string.Empty;
            AddDateTimeToHeaderText = false;
            HeaderRowIndex = 1;
            HeaderColumnIndex = 1;
            // Data begins at row 3, two rows below the default header row 1.
            TopRowIndex = 3;
            // Empty group and comment fields mean that grouping and the comment column are off by
            // default.
            FieldNameGroupName = string.Empty;
            FieldNameComment = string.Empty;
            FieldNameProductID = "ProductID";
            FieldNameProductName = "ProductName";
            FieldNamePrice = "Price";
        }
        
        /// <summary>
        /// Calls the virtual ResetToDefaults from the constructor, so a derived override runs
        /// before the derived class's own constructor body.
        /// </summary>
        public ExcelExportOfferRules()
        {
            ResetToDefaults();
        }

        #endregion
        #region Публичные свойства

        /// <summary>
        /// This and the other UserProperty-marked settings can be changed by the components'
        /// ReadUserProperties call, which runs after the configuration is applied.
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Название листа")]
        [PropertyDescription("Текст используемый как название листа в книге Excel если подготовленный файл отсутствует")]
        [PropertyDefaultValue("PriceList")]
        public string WorkSheetName { get; set; }

        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Заголовок")]
        [PropertyDescription("Текст используемый как заголовок для прайс-листа")]
        [PropertyDefaultValue("Прайс - лист от")]
        public string HeaderText { get; set; }

        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Добавить дату")]
        [PropertyDescription("Добавить текущую дату выгрузки в конец заголовка")]
        [PropertyDefaultValue(true)]
        public bool AddDateTimeToHeaderText { get; set; }

        [Configurable]
        [PropertyDisplayName("Номер строки заголовка")]
        [PropertyDescription("Номер строки начиная с 1 и до номера строки начала записей прайс-листа")]
        public int HeaderRowIndex { get; set; }

        [Configurable]
        [PropertyDisplayName("Номер колонки заголовка")]
        [PropertyDescription("Номер колонки начиная с 1")]
        public int HeaderColumnIndex { get; set; }

        [Configurable]
        [PropertyDisplayName("Номер строки начала записей")]
        [PropertyDescription("Номер строки начиная с 1 для начала записей прайс-листа")]
        public int TopRowIndex { get; set; }

        /// <summary>
        /// Задает номер колонки с кодом товара (начиная с 1), или 0 - если не используется
        /// </summary>
        public int ColumnIndexProductID { get { return GetColumnNumberProductID(); } }
       
        /// <summary>
        /// Задает номер колонки со штрих-кодом товара (начиная с 1), или 0 - если не используется
        /// </summary>
        public int ColumnIndexBarCode { get { return GetColumnNumberBarCode(); } }
       
        /// <summary>
        /// Задает номер колонки с названием товара (начиная с 1), или 0 - если не используется
        /// </summary>
        public int ColumnIndexProductName { get { return GetColumnNumberProductName(); } }

        /// <summary>
        /// Задет номер колонки с ценой по строке прайс листа
        /// </summary>
        public int ColumnIndexPrice { get { return GetColumnNumberPrice(); } }
        
        /// <summary>
        /// Задет номер колонки со второй ценой по строке прайс листа
        /// </summary>
        public int ColumnIndexPriceSecond { get { return GetColumnNumberPriceSecond(); } }

        /// <summary>
        /// Задает номер колонки с примечаним, или 0 - если не используется
        /// </summary>
        public int ColumnIndexComment { get { return GetColumnNumberComment(); } }

        /// <summary>
        /// Используется ли группировка товаров в прайс-листе
        /// </summary>
        public bool UseProductGroup { get { return GetUseProductGroup(); } }

        #region Поля данных

        [Configurable]
        [PropertyDisplayName("Поле группировки")]
        [PropertyDescription("Группировать товар в прайс-листе по этому полю. Если пустое значение - группировка не производится")]
        public string FieldNameGroupName { get; set; }

        /// <summary>
        /// Emptying this field moves the bar code, name, price and every later column one place
        /// left.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле кода товара")]
        [PropertyDescription("Поле для вывода кода товара. Если пустое - вывод не производится")]
        public string FieldNameProductID { get; set; }

        /// <summary>
        /// Setting this field moves the name, price, second price and comment one place right.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле штрих-кода")]
        [PropertyDescription("Поле для вывода штрих-кода товара. Если пустое - вывод не производится")]
        public string FieldNameBarCode { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле названия товара")]
        [PropertyDescription("Поле для вывода названия товара. Должно быть обязательно.")]
        public string FieldNameProductName { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле цены товара")]
        [PropertyDescription("Поле для вывода цены товара. Должно быть обязательно.")]
        public string FieldNamePrice { get; set; }

        /// <summary>
        /// When set, adds a column after the price and pushes the comment one column further right.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле второй цены товара")]
        [PropertyDescription("Поле для вывода цены товара. Если пустое - вывод не производится.")]
        public string FieldNamePriceSecond { get; set; }

        /// <summary>
        /// GetColumnNumberComment returns a nonzero column only when this field is filled.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле примечания")]
        [PropertyDescription("Поле для вывода примечания. Если пустое - вывод не производится")]
        public string FieldNameComment { get; set; }
        #endregion
        #region Вывод Заголовков
        
        /// <summary>
        /// Also shifts the comment column. With order on, the comment goes three past the price
        /// (defaults: 3 + 3 = 6, leaving columns 4 and 5 free) or four past the second price (4 + 4
        /// = 8, leaving columns 5 to 7 free).
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Заказ")]
        [PropertyDescription("Если ДА - то выводятся колонка заказа суммы и итоговая сумма заказа")]
        [PropertyDefaultValue(true)]
        public bool UseOrder { get; set; }


        [Configurable]
        [PropertyDisplayName("Надпись кода")]
        [PropertyDefaultValue("Артикул")]
        public string CaptionProductID { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись штрих-кода")]
        [PropertyDefaultValue("Штрих-код")]
        public string CaptionBarCode { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись названия")]
        [PropertyDefaultValue("Наименование")]
        public string CaptionProductName { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись цены")]
        [PropertyDefaultValue("Цена")]
        public string CaptionPrice { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись второй цены")]
        [PropertyDefaultValue("Цена руб.")]
        public string CaptionPriceSecond { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись заказа")]
        [PropertyDefaultValue("Заказ")]
        public string CaptionOrder { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись суммы заказа")]
        [PropertyDefaultValue("Сумма")]
        public string CaptionSumOrder { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись второй суммы заказа")]
        [PropertyDefaultValue("Сумма руб.")]
        public string CaptionSumOrderSecond { get; set; }

        [Configurable]
        [PropertyDisplayName("Надпись примечания")]
        [PropertyDefaultValue("Примечание")]
        public string CaptionComment { get; set; }

        [Configurable]
        [PropertyDisplayName("Формат цены")]
        [PropertyDefaultValue("### ### ##0.00")]
        public string FormatPrice { get; set; }

        [Configurable]
        [PropertyDisplayName("Формат второй цены")]
        [PropertyDefaultValue("### ### ##0.00")]
        public string FormatPriceSecond { get; set; }


        /// <summary>
        /// Per its description this matters only when UseOrder is on; no column number in this
        /// class depends on it.
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Скрывать колонки сумм")]
        [PropertyDescription(" Если Да - скрывает колонки сумм, если нет - показывает (как в накладной). Только при включенном заказе.")]
        [PropertyDefaultValue(true)]
        public bool HideOrderSumColumns { get; set; }

        /// <summary>
        /// Always returns true; no setting here turns header output off.
        /// </summary>
        public bool PrintHeaders() 
        {
            return true; 
        }
        #endregion
        #endregion
    }
}
