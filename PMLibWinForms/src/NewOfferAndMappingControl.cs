/*
 * Hosts the header editor for a new price list above a loader control chosen by the type of the
 * document's source loader, and turns that control's outcomes into one OnResult event. SetDocument
 * is the entry point. The Excel loader control reports both loading and refusal, while the CSV
 * control reports only loading, so a Cancel button is added to supply the false outcome.
 */
using System;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Заголовок нового прайс-листа и привязка колонок источника (Excel или CSV) к полям.
    /// OnResult сообщает, загружены ли записи (true) или привязка отменена (false)
    /// </summary>
    public class NewOfferAndMappingControl : UserControl, IVisualGingerElement
    {
        private ValueControllerSetGridEditor headerEditor = new ValueControllerSetGridEditor { Dock = DockStyle.Top };

        public event EventHandler<BooleanEventArgs> OnResult;

        public NewOfferAndMappingControl()
        {
            Controls.Add(headerEditor);
        }

        public IOfferDocument Document { get; private set; }

        public string FileName { get; set; }

        /// <summary>
        /// Для нового документа показывается и его заголовок
        /// </summary>
        public void SetDocument(IOfferDocument doc, bool isNew)
        {
            Document = doc;
            headerEditor.Visible = isNew;
            if (isNew)
            {
                headerEditor.ValuesController = doc.ValuesController;
                // The editor is sized to its content, so the header docked at the top leaves the
                // rest of the space to the loader.
                headerEditor.Height = headerEditor.GetHeight();
            }
            Control loaderControl;
            if (doc.LoaderSourceRows is OfferRowsLoaderExcel)
            {
                LoaderExcelControl lc = new LoaderExcelControl();
                lc.SetLoader((OfferRowsLoaderExcel)doc.LoaderSourceRows);
                lc.DocumentUpdated += (s, e) => RaiseResult(true);
                lc.UpdateRefused += (s, e) => RaiseResult(false);
                loaderControl = lc;
            }
            else
            {
                LoaderCSVControl lcsv = new LoaderCSVControl();
                lcsv.SetLoader((OfferRowsLoaderCSV)doc.LoaderSourceRows);
                lcsv.DocumentUpdated += (s, e) => RaiseResult(true);
                loaderControl = lcsv;
                Button btnCancel = new Button { Text = "Отмена", Dock = DockStyle.Bottom };
                btnCancel.Click += (s, e) => RaiseResult(false);
                Controls.Add(btnCancel);
            }
            loaderControl.Dock = DockStyle.Fill;
            Controls.Add(loaderControl);
            // Bringing the fill control to the front makes it dock last, so it takes only the
            // space the header and the Cancel button leave.
            loaderControl.BringToFront();
        }

        private void RaiseResult(bool result)
        {
            OnResult?.Invoke(this, new BooleanEventArgs(result));
        }

        public bool Closeable { get { return true; } }

        /// <summary>
        /// The caption is the file-name part of FileName, or else of the document's source file, or
        /// empty if neither is set.
        /// </summary>
        public string Caption { get { return System.IO.Path.GetFileName(FileName ?? Document?.SourceFileName ?? string.Empty); } }

        public void Release()
        {
        }
    }
}
