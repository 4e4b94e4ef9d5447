/*
 * Stores the settings for writing a price list to an xlsx sheet, either into a prepared template
 * file or into a new sheet with its own header. The rules are kept as XML text. SetSerializeString
 * loads them and falls back to the defaults when the text is empty or not valid XML, and
 * DataFieldSerialSelfofferExportRules is the field type that holds that text. Row and column
 * numbers count from 1. For the article, barcode and comment columns, 0 means the column is not
 * printed.
 */
using GingerCore;
using GingerCore.Config;
using Config = GingerCore.Config;
using System.Xml;

namespace RaltaTec
{
    /// <summary>
    /// Правила экспорта прайс-листа для формирования в ZenlaTo In
    /// </summary>
    public class SelfOfferExportRules : GingerCore.GingerSerialObjectBase
    {
        #region Justified

        /// <summary>
        /// Defaults place the header at row 1, column 1, start records at row 3, put the name in
        /// column 1 and the price in column 2, and switch off the article, barcode and comment
        /// columns with 0.
        /// </summary>
        protected override void ResetToDefaults()
        {
            WorkSheetName = "PriceList";
            TemplateFileName = string.Empty;
            HeaderText = string.Empty;
            AddDateTimeToHeaderText = false;
            HeaderRowIndex = 1;
            HeaderColumnIndex = 1;
            TopRowIndex = 3;
            ColumnIndexProductID = 0;
            ColumnIndexBarCode = 0;
            ColumnIndexProductName = 1;
            ColumnIndexPrice = 2;
            ColumnIndexComment = 0;
            UseProductGroup = false;
        }

        /// <summary>
        /// The base constructor runs first, then the defaults are applied, so a new instance starts
        /// with usable row and column numbers.
        /// </summary>
        public SelfOfferExportRules() : base()
        {
            ResetToDefaults();
        }

        #endregion Justified

        [UserProperty(true), PropertyDisplayName("Название листа"),
            PropertyDescription("Текст используемый как название листа в книге Excel если подготоволенный файл отсутствует")]
        public string WorkSheetName { get; set; }

        [UserProperty(true), PropertyDisplayName("Подготовленный файл"),
            PropertyDescription("Название файла в формате xlsx подготовленный как шаблон для прайс-листа. Должен находиться в домашней папке или подкаталоге в ней (формат \\директория\\файл")]
        public string TemplateFileName { get; set; }

        [UserProperty(true), PropertyDisplayName("Заголовок"),
            PropertyDescription("Текст используемый как заголовок для прайс-листа")]
        public string HeaderText { get; set; }

        [UserProperty(true), PropertyDisplayName("Добавить дату"),
            PropertyDescription("Добавить текущую дату выгрузки в конец заголовка")]
        public bool AddDateTimeToHeaderText { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер строки заголовка"),
            PropertyDescription("Номер строки начиная с 1 и до номера строки начала записей прайс-листа")]
        public int HeaderRowIndex { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер колонки заголовка"),
            PropertyDescription("Номер колонки начиная с 1")]
        public int HeaderColumnIndex { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер строки начала записей"),
            PropertyDescription("Номер строки начиная с 1 для начала записей прайс-листа")]
        public int TopRowIndex { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер колонки с артикулом"),
            PropertyDescription("Номер колонки начиная с 1 где печатается ваш артикул. 0 - не печатать.")]
        public int ColumnIndexProductID { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер колонки со штрих-кодом"),
            PropertyDescription("Номер колонки начиная с 1 где печатается штрих-код. 0 - не печатать.")]
        public int ColumnIndexBarCode { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер колонки с названием"),
            PropertyDescription("Номер колонки начиная с 1 где печатается название.")]
        public int ColumnIndexProductName { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер колонки с ценой"),
            PropertyDescription("Номер колонки начиная с 1 где печатается цена.")]
        public int ColumnIndexPrice { get; set; }

        [UserProperty(true), PropertyDisplayName("Номер колонки с примечанием"),
            PropertyDescription("Номер колонки начиная с 1 где печатается примечание. 0 - не печатать")]
        public int ColumnIndexComment { get; set; }

        [UserProperty(true), PropertyDisplayName("Разбивать по группам"),
            PropertyDescription("Группировать товар в прайс-листе")]
        public bool UseProductGroup { get; set; }

        /// <summary>
        /// Headers are written only when no template file is named; a name made only of whitespace
        /// counts as none.
        /// </summary>
        public bool PrintHeaders()
        {
            if (string.IsNullOrWhiteSpace(TemplateFileName)) return true;
            return false;
        }

        /// <summary>
        /// Returns true for empty input and for XML that loads, and false only when parsing fails.
        /// On every path _changed is cleared, so a freshly loaded or reset object does not count as
        /// modified.
        /// </summary>
        override public bool SetSerializeString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                ResetToDefaults();
                _changed = false;
                return true;
            }
            var doc = new XmlDocument();
            // A null XmlResolver stops the parser from fetching external resources, such as DTDs,
            // that the text refers to.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(value);
            }
            catch
            {
                ResetToDefaults();
                _changed = false;
                return false;
            }
            // Property values are taken from the parsed document by reflection; ResetToDefaults is
            // not called on this path.
            ReflectionUtils.SetPropertiesFromXML(this, doc);
            _changed = false;
            return true;
        }

        override public bool Validate()
        {
            return base.Validate();
        }
    }

    /// <summary>
    /// Поле вывода для дополнительных параметров репликации
    /// </summary>
    [Config.ConfigDescription("Текстовое поле для хранения настроек выгрузки прайс-листа в XML формате")]
    public class DataFieldSerialSelfofferExportRules : DataFieldSerial<SelfOfferExportRules>
    {
    }

}
