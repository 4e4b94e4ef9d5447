/*
 * Holds the configurable field names, caption and format for an invoice export, plus a list of
 * extra header lines that callers add at run time and the exporter reads back.
 */
using System.Collections.Generic;
using System.Linq;

using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    public class ExcelExportInvoiceRules
    {
        /// <summary>
        /// Keeps lines in the order they were added; nothing in this class removes them, so each
        /// AddExtendedHeader call adds one more line until a derived class clears the list.
        /// </summary>
        protected List<string> extHeadersList = new List<string>();

        [ConfigurableAttribute]
        [PropertyDisplayName("Название документа")]
        public string DocumentName { get; set; }

        [UserProperty(true)]
        [PropertyDisplayName("Наше название")]
        [PropertyDescription("Полный текст. Например 'Отправитель: ООО Ромашка'")]
        public string SenderName { get; set; }

        [ConfigurableAttribute]
        [PropertyDisplayName("Поле - дата")]
        public string FieldDate { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - номер документа")]
        public string FieldNumber { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - контрагент")]
        public string FieldContrAgent { get; set; }

        [ConfigurableAttribute]
        [PropertyDisplayName("Название контрагента")]
        [PropertyDescription("Например получатель")]
        public string ContrAgentTypeName { get; set; }
        
        [ConfigurableAttribute]
        [PropertyDisplayName("Поле примечание")]
        [ConfigOptional]
        public string FieldComment { get; set; }

        [ConfigurableAttribute]
        [PropertyDisplayName("Поле артикул")]
        [PropertyDefaultValue("ProductID")]
        public string FieldNameProductID { get; set; }

        [ConfigurableAttribute]
        [PropertyDisplayName("Поле штрих-код")]
        [PropertyDescription("Если задано то будет печататься вместо артикула")]
        [ConfigOptional]
        public string FieldNameBarCode { get; set; }

        [ConfigurableAttribute]
        [PropertyDisplayName("Поле названия товара")]
        [PropertyDefaultValue("ProductName")]
        public string FieldNameProductName { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле количество товара")]
        public string FieldNameQuant { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле цена товара")]
        public string FieldNamePrice { get; set; }

        [Configurable]
        [PropertyDefaultValue("### ### ##0.00")]
        [PropertyDisplayName("Формат цен и сумм")]
        public string FormatPrice { get; set; }

        /// <summary>
        /// Null, empty or whitespace-only text is ignored, so a blank header line is never stored.
        /// </summary>
        public void AddExtendedHeader(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;

            extHeadersList.Add(value);
        }

        /// <summary>
        /// Returns a new array, so changes to it do not affect the stored list; the array is empty
        /// when nothing was added.
        /// </summary>
        public string[] GetExtendedHeaders()
        {
            return extHeadersList.ToArray();
        }

    }
}
