/*
 * Lists supplier price-list rows matched to one product, sorted by price, for the user to choose
 * one. FillListByDocuments stores the product id and calls Refill, which takes rows from the
 * offers matrix when there is one, or otherwise from each document of OfferService. The Select and
 * Skip buttons, the Cancel button, a double click and the Enter and Escape keys all call virtual
 * Raise methods that are empty here, so a subclass decides what each one does. Column widths can
 * be read and restored as a plain array.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Выбор предложения поставщиков для товара: строки прайс-листов, сопоставленные с кодом товара, по возрастанию цены
    /// </summary>
    public class SelectOfferByProductControl : UserControl
    {
        /// <summary>
        /// Checked by default, and each toggle rebuilds the list; it filters rows only when the
        /// rows come from OfferService.
        /// </summary>
        private ToolStripButton tsbOnlyActive = new ToolStripButton("Только активные") { CheckOnClick = true, Checked = true, ToolTipText = "Только активные прайс-листы" };
        private Button btnSkip = new Button { Text = "Пропустить", Dock = DockStyle.Right, Width = 90 };
        /// <summary>
        /// Replaced with a new list on every Refill rather than added to.
        /// </summary>
        protected List<IOfferRow> _lst = new List<IOfferRow>();
        /// <summary>
        /// When set, Refill takes rows from it alone and ignores OfferService and the active-only
        /// toggle.
        /// </summary>
        protected OffersMatrix _matrix;
        /// <summary>
        /// Kept so that Refill can rebuild the list after the toggle changes; it is turned into a
        /// string key for the lookups.
        /// </summary>
        protected object _currentProductID;
        protected OfferRowsListView listView1 = new OfferRowsListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        protected Panel pnlActionButtons = new Panel { Dock = DockStyle.Bottom, Height = 30 };

        public SelectOfferByProductControl()
        {
            ToolStrip ts = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            ts.Items.Add(tsbOnlyActive);
            Button btnSelect = new Button { Text = "Выбрать", Dock = DockStyle.Right, Width = 90 };
            Button btnCancel = new Button { Text = "Отмена", Dock = DockStyle.Right, Width = 90 };
            // Right-docked controls dock in reverse order of adding, so the buttons read
            // "Выбрать", "Пропустить", "Отмена" from left to right.
            pnlActionButtons.Controls.Add(btnSelect);
            pnlActionButtons.Controls.Add(btnSkip);
            pnlActionButtons.Controls.Add(btnCancel);
            // The list is added first so the tool strip and the bottom panel dock before it and
            // the list fills the space between them.
            Controls.Add(listView1);
            Controls.Add(ts);
            Controls.Add(pnlActionButtons);
            tsbOnlyActive.CheckedChanged += (s, e) => Refill();
            btnSelect.Click += (s, e) => RaiseSelectEvent();
            btnSkip.Click += (s, e) => RaiseSkipEvent();
            btnCancel.Click += (s, e) => RaiseCancelEvent();
            listView1.DoubleClick += (s, e) => RaiseSelectEvent();
            listView1.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                    RaiseSelectEvent();
                else if (e.KeyCode == Keys.Escape)
                    RaiseCancelEvent();
            };
        }

        public IOfferService OfferService { get; set; }

        public bool OnlyActiveButtonVisible { get { return tsbOnlyActive.Visible; } set { tsbOnlyActive.Visible = value; } }

        /// <summary>
        /// This setter and the next two reset the columns so a changed option takes effect at once.
        /// </summary>
        public bool ShowOfferDate { get { return listView1.ShowOfferDate; } set { listView1.ShowOfferDate = value; listView1.ResetColumns(); } }

        public bool ShowNativePrice { get { return listView1.ShowNativePrice; } set { listView1.ShowNativePrice = value; listView1.ResetColumns(); } }

        public bool ShowOrder { get { return listView1.ShowOrder; } set { listView1.ShowOrder = value; listView1.ResetColumns(); } }

        /// <summary>
        /// Hiding the button only removes the Skip click; RaiseSkipEvent stays available to
        /// subclasses.
        /// </summary>
        public bool AllowSkipEvent { get { return btnSkip.Visible; } set { btnSkip.Visible = value; } }

        /// <summary>
        /// Предложения прайс-листов, сопоставленные с товаром
        /// </summary>
        public void FillListByDocuments(object productID)
        {
            _currentProductID = productID;
            Refill();
        }

        public void Refill()
        {
            List<IOfferRow> rows = new List<IOfferRow>();
            // Both lookups below use this string form of the id.
            string key = ValueUtils.ValueToString(_currentProductID);
            if (_matrix != null)
                rows.AddRange(_matrix.Select(key));
            else if (OfferService != null)
            {
                foreach (IOfferDocument doc in OfferService.OfferDocuments)
                {
                    // With the toggle unchecked every document is included; with it checked,
                    // disabled documents are skipped.
                    if (!tsbOnlyActive.Checked || !doc.Disabled)
                        rows.AddRange(doc.Rows.IndexProductID.Select(key));
                }
            }
            // Rows gathered from several documents are sorted together, so prices from all
            // suppliers interleave into one order.
            OfferServiceBase.SortOfferRowsByPrice(rows);
            _lst = rows;
            // With neither a matrix nor a service, an empty list is shown.
            listView1.SetRows(_lst);
        }

        protected virtual void RaiseSelectEvent()
        {
        }

        protected virtual void RaiseSkipEvent()
        {
        }

        protected virtual void RaiseCancelEvent()
        {
        }

        public int[] GetColumnsWidth()
        {
            // One entry per column currently in the list, in column order.
            int[] res = new int[listView1.Columns.Count];
            for (int i = 0; i < res.Length; i++)
                res[i] = listView1.Columns[i].Width;
            return res;
        }

        public void SetColumnsWidth(int[] widths)
        {
            // Stops at the shorter of the two lengths: 5 widths for 3 columns sets 3 of them, and
            // 2 widths leave the third column unchanged.
            for (int i = 0; i < widths.Length && i < listView1.Columns.Count; i++)
                listView1.Columns[i].Width = widths[i];
        }
    }
}
