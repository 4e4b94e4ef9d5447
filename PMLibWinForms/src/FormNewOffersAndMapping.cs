/*
 * Hosts NewOfferAndMappingControl as a dialog whose OnResult event sets DialogResult to OK or
 * Cancel. SetDocument first copies NewDocumentValuesContext, when set, into the document's header
 * values and then hands the document to the control, so the context must be assigned before
 * SetDocument.
 */
using System.Windows.Forms;
using GingerCore;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Диалог создания (обновления) прайс-листа из файла с привязкой колонок источника
    /// </summary>
    public class FormNewOffersAndMapping : Form
    {
        private NewOfferAndMappingControl newOfferAndMappingControl1 = new NewOfferAndMappingControl { Dock = DockStyle.Fill };

        public FormNewOffersAndMapping()
        {
            Width = 900;
            Height = 600;
            Controls.Add(newOfferAndMappingControl1);
            // Setting DialogResult closes the form when it was opened with ShowDialog.
            newOfferAndMappingControl1.OnResult += (s, e) => DialogResult = e.Result ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// Значения заголовка нового документа
        /// </summary>
        public GingerContext NewDocumentValuesContext { get; set; }

        public void SetDocument(IOfferDocument doc, bool isNew)
        {
            if (NewDocumentValuesContext != null)
                doc.ValuesController.SetContextValues(NewDocumentValuesContext);
            newOfferAndMappingControl1.SetDocument(doc, isNew);
        }
    }
}
