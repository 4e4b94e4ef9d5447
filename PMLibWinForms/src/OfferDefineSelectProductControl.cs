/*
 * Finds catalogue products that match the words of an offer name. Init must succeed first; it
 * stores the product service, parser and offer service, then builds the list columns.
 * SetNativeName splits the name into words, turns each one into a WordInfo through the engine and
 * hands them to the words view. Any selection, content or collection change in the shared word
 * collection rebuilds the row list, which the virtual list view reads on demand. Choosing a row by
 * button, double-click or Enter stores it as the selected row and raises Selected; Skip, Cancel
 * and Escape raise their own events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using RaltaTec.ZenlaToCore;

namespace PMLibWinForms
{
    /// <summary>
    /// Подбор товара (номенклатуры) по словам названия предложения: название разбирается на слова,
    /// по выбранным словам из номенклатуры выбираются товары, выбранная строка товара - результат
    /// </summary>
    public class OfferDefineSelectProductControl : UserControl
    {
        private OfferServiceDB _offerService;
        private NameParser _parser;
        /// <summary>
        /// Shared with the words view control; its change events drive ResetList.
        /// </summary>
        private WordInfoCollectionEx _wordInfoCollection = new WordInfoCollectionEx();
        private List<DataRow> _rows = new List<DataRow>();
        private NameByWordsViewControl nameByWordsViewControl1 = new NameByWordsViewControl { Dock = DockStyle.Top };
        private ListView listView1 = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, VirtualMode = true, HideSelection = false };
        protected Panel panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        protected DataRow _selectedRow;

        public event EventHandler Selected;
        public event EventHandler Skipped;
        public event EventHandler Canceled;

        public OfferDefineSelectProductControl()
        {
            Button btnSelect = new Button { Text = "Выбрать", Dock = DockStyle.Right, Width = 90 };
            Button btnSkip = new Button { Text = "Пропустить", Dock = DockStyle.Right, Width = 90 };
            Button btnCancel = new Button { Text = "Отмена", Dock = DockStyle.Right, Width = 90 };
            panelBottom.Controls.Add(btnSelect);
            panelBottom.Controls.Add(btnSkip);
            panelBottom.Controls.Add(btnCancel);
            Controls.Add(listView1);
            Controls.Add(nameByWordsViewControl1);
            Controls.Add(panelBottom);
            btnSelect.Click += (s, e) => RaiseSelectEvent();
            btnSkip.Click += (s, e) => Skipped?.Invoke(this, EventArgs.Empty);
            btnCancel.Click += (s, e) => RaiseCancelEvent();
            listView1.DoubleClick += (s, e) => RaiseSelectEvent();
            listView1.KeyDown += ListView1_KeyDown;
            listView1.RetrieveVirtualItem += ListView1_RetrieveVirtualItem;
            _wordInfoCollection.SelectionChanged += (s, e) => ResetList();
            _wordInfoCollection.ContentChanged += (s, e) => ResetList();
            _wordInfoCollection.CollectionChanged += (s, e) => ResetList();
        }

        private void ListView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                RaiseSelectEvent();
            else if (e.KeyCode == Keys.Escape)
                RaiseCancelEvent();
        }

        private void ListView1_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Virtual mode requests each visible row by index. The text is the product name,
            // followed by one subitem for each additional column, matching the columns built in
            // Init.
            DataRow row = _rows[e.ItemIndex];
            e.Item = new ListViewItem(ProductService.GetProductNameFromDataRow(row));
            for (int i = 0; i < ProductService.AddionalColumnsCount; i++)
                e.Item.SubItems.Add(ProductService.GetAddionalDisplayValue(row, i));
        }

        /// <summary>
        /// Товары, в названии которых есть все выбранные слова и нет слов-исключений
        /// </summary>
        private void ResetList()
        {
            // While SetNativeName rebuilds the collection, change events are muted so the list is
            // not recomputed once for each added word.
            if (_wordInfoCollection.IgnoreChangeEvent)
                return;
            nameByWordsViewControl1.ResetButtonsState();
            _rows.Clear();
            // With no words, no query is made and the list stays empty.
            if (_wordInfoCollection.Count > 0)
                _rows.AddRange(ProductService.Select(_wordInfoCollection.ToSelectionArray(), _wordInfoCollection.ToExceptionArray()));
            // The virtual list size must match _rows so that RetrieveVirtualItem never indexes
            // past the end.
            listView1.VirtualListSize = _rows.Count;
            listView1.Invalidate();
        }

        public ProductService ProductService { get; private set; }

        public bool Init(ProductService productService, NameParser parser, OfferServiceDB offerService)
        {
            ProductService = productService;
            _parser = parser;
            _offerService = offerService;
            // Returns false if any dependency is null, and the columns are left untouched; the
            // fields are still assigned.
            if (ProductService == null || _parser == null || _offerService == null)
                return false;
            listView1.Columns.Clear();
            // The first column uses the service's item caption, or a default label when that
            // caption is empty, and has width 300.
            listView1.Columns.Add(string.IsNullOrEmpty(ProductService.ItemNameCaption) ? "Товар" : ProductService.ItemNameCaption, 300);
            for (int i = 0; i < ProductService.AddionalColumnsCount; i++)
                listView1.Columns.Add(ProductService.GetAddionalColumnCaptionByOrder(i));
            return true;
        }

        public bool Init(OfferServiceDB offerService)
        {
            // This overload takes the product service and the default parser from the offer
            // service.
            return Init(offerService.SericeProduct, offerService.GetDefaultParser(), offerService);
        }

        /// <summary>
        /// Название для подбора: слова названия становятся условиями поиска товаров
        /// </summary>
        public void SetNativeName(string name)
        {
            _wordInfoCollection.IgnoreChangeEvent = true;
            _wordInfoCollection.Clear();
            List<string> lexems = new List<string>();
            foreach (string lexem in _parser.Split(name ?? string.Empty, false))
            {
                WordInfo info = _offerService.Engine.ProduceWordInfo(lexem);
                // Words with no output word are dropped from both the lexems passed to the view
                // and the collection.
                if (info.State == WordInfoState.WithoutOutputWord)
                    continue;
                lexems.Add(lexem);
                _wordInfoCollection.Add(info);
            }
            nameByWordsViewControl1.SetWords(lexems, _wordInfoCollection);
            // Events are turned back on before one explicit ResetList, which recomputes the list
            // once for the whole name.
            _wordInfoCollection.IgnoreChangeEvent = false;
            ResetList();
        }

        public void SetOfferRow(IOfferRow row)
        {
            SetNativeName(row.NativeName);
        }

        public DataRow GetSelectedRow()
        {
            return _selectedRow;
        }

        protected bool tryGetSelectedRow()
        {
            if (listView1.SelectedIndices.Count == 0)
                return false;
            // The selected virtual index maps directly into _rows. With no selection, _selectedRow
            // keeps its previous value.
            _selectedRow = _rows[listView1.SelectedIndices[0]];
            return true;
        }

        protected virtual void RaiseSelectEvent()
        {
            if (tryGetSelectedRow())
                Selected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseCancelEvent()
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        public bool WordInfoDetailView
        {
            get { return nameByWordsViewControl1.ShowDetail; }
            set { nameByWordsViewControl1.ShowDetail = value; }
        }

        public int[] GetColumnsWidth()
        {
            int[] res = new int[listView1.Columns.Count];
            for (int i = 0; i < res.Length; i++)
                res[i] = listView1.Columns[i].Width;
            return res;
        }

        public void SetColumnsWidth(int[] widths)
        {
            // Only as many widths as both arrays allow are applied, so widths saved for a
            // different column count are partly used.
            for (int i = 0; i < widths.Length && i < listView1.Columns.Count; i++)
                listView1.Columns[i].Width = widths[i];
        }

        public void FocusToList()
        {
            listView1.Focus();
            // The first row is selected when the list is not empty, so Enter right away picks it.
            if (listView1.VirtualListSize > 0)
                listView1.SelectedIndices.Add(0);
        }

        public void ResetLayout()
        {
            nameByWordsViewControl1.ResetHeight();
        }
    }
}
