/*
 * Finds offers whose indexed fields contain a typed string, shown as a closeable tab captioned
 * "Поиск совпадений". The button, the Enter key and the grid's NeedRequery event all call Search
 * with the current text box contents. The Service setter also hands the service to the result
 * grid, and it must be set before a non-blank search runs.
 */
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Поиск совпадений строки во всех индексируемых полях предложений (артикул, название)
    /// </summary>
    public class SearchControl3 : UserControl, GingerCore.IVisualGingerElement
    {
        private IOfferService _service;
        private TextBox tbSearch = new TextBox { Dock = DockStyle.Fill };
        protected OfferSearchResultGridControl offerSearchResultGridControl1 = new OfferSearchResultGridControl { Dock = DockStyle.Fill };

        public SearchControl3()
        {
            // The panel is 4 pixels taller than the text box to leave room for its 2-pixel padding
            // at the top and bottom.
            Panel pnlSearch = new Panel { Dock = DockStyle.Top, Height = tbSearch.Height + 4, Padding = new Padding(2) };
            Button btnSearch = new Button { Text = "Найти", Dock = DockStyle.Right, Width = 80 };
            // The text box (fill) is added before the button (right), so the button docks first
            // and the text box takes the remaining width.
            pnlSearch.Controls.Add(tbSearch);
            pnlSearch.Controls.Add(btnSearch);
            Controls.Add(offerSearchResultGridControl1);
            Controls.Add(pnlSearch);
            btnSearch.Click += (s, e) => Search(tbSearch.Text);
            tbSearch.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    // Stops the Enter key press from being passed on to the text box after the
                    // search starts.
                    e.SuppressKeyPress = true;
                    Search(tbSearch.Text);
                }
            };
            offerSearchResultGridControl1.NeedRequery += (s, e) => Search(tbSearch.Text);
        }

        public IOfferService Service
        {
            get { return _service; }
            set
            {
                _service = value;
                offerSearchResultGridControl1.SetService(_service);
            }
        }

        /// <summary>
        /// Строки предложений, в индексируемых полях которых есть заданная строка
        /// </summary>
        public void Search(string pattern)
        {
            // Writes the pattern into the box so that calls from code show it, and so that a later
            // NeedRequery repeats the same search.
            tbSearch.Text = pattern;
            // Null, empty or whitespace-only patterns return here and leave the previous results
            // in the grid.
            if (string.IsNullOrWhiteSpace(pattern))
                return;
            // Surrounding spaces are trimmed before the service call: "  abc " is searched as
            // "abc".
            offerSearchResultGridControl1.SetResultList(_service.SelectWith(pattern.Trim()));
        }

        public bool Closeable { get { return true; } }

        public string Caption { get { return "Поиск совпадений"; } }

        public void Release()
        {
        }
    }
}
