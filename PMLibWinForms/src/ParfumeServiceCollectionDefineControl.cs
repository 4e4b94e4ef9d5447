/*
 * Shows supplier offer rows in a virtual-mode grid, and the exclusion words of the aromat chosen
 * in the embedded selector in a side grid. Offer rows are fetched by select and except lexeme
 * arrays. They can be filtered to drop offers that carry the gender refused for the aromat's
 * gender. Then either every row is kept and its stored ident is looked up, or only offers not yet
 * identified are kept. Neither grid stores data: the two lists, the ignore set and the two ident
 * dictionaries are the shared state. Setting RowCount and invalidating makes the grids pull values
 * through their CellValueNeeded handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using GingerCore;
using GingerWinForms;
using GingerWinForms.Grids;

using RaltaTec;
using RaltaTec.Models;
using RaltaTec.ZenlaToCore;

namespace PMLibWinForms
{
    /// <summary>
    /// Визуальный интерфейс по шагу 1_2 - Определяем выборку прайс листа / Выбор сегмента
    /// </summary>
    public partial class ParfumeServiceCollectionDefineControl : UserControl
    {
        /// <summary>
        /// Changes only when setUseAromatForSelection accepts a value, and the two list-mode
        /// toolbar buttons always mirror it.
        /// </summary>
        bool _useAromatForSelection;

        /// <summary>
        /// These are DataPropertyName keys for the item grid columns. The item handlers read a
        /// column's DataPropertyName back, so each string is what links a column to its handling.
        /// </summary>
        static string DP_STORED_STATUS = "StoredStatus";
        static string DP_ITEM_NAME = "ItemName";
        static string DP_CONCENTREE = "ItemConcentree";
        static string DP_VOLUME = "Vol";
        static string DP_PACK = "Pack";
        static string DP_DETAIL = "Detail";
        static string DP_PRICE = "Price";
        static string DP_PARTNER = "PartnerName";
        static string DP_REMOVE = "Remove";

        /// <summary>
        /// Backing store for the virtual item grid: a grid row index is an index into this list,
        /// and every item handler bounds-checks against its Count.
        /// </summary>
        List<IOfferRow> _selectionList = new List<IOfferRow>();
        /// <summary>
        /// Exclusion words of the current aromat's price-master line, in the order the side grid
        /// shows them.
        /// </summary>
        List<string> _exceptionList = new List<string>();
        /// <summary>
        /// Words the user has switched off. The set compares ignoring case under the current
        /// culture, so list entries that differ only in case share one on/off state.
        /// </summary>
        HashSet<string> _ignoredExceptionList = new HashSet<string>(System.StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Keyed by GetRowID of shown rows: stored idents found for them. Stays empty when
        /// identified rows are hidden.
        /// </summary>
        Dictionary<int, ParfumServiceLocalIdent> _existIdentsDictionary = new Dictionary<int, ParfumServiceLocalIdent>();
        /// <summary>
        /// One working ident per shown row, keyed by GetRowID.
        /// </summary>
        Dictionary<int, ParfumServiceLocalIdent> _newIdentsDictionary = new Dictionary<int, ParfumServiceLocalIdent>();

        /// <summary>
        /// Adds columns in a fixed order: remove button, stored-status image, name, four
        /// label-button columns, price, partner.
        /// </summary>
        private void buildColumns(bool hidePartnerColumn)
        {
            // Clearing first means a repeat call rebuilds the columns instead of doubling them.
            gingerDataGridViewItems.Columns.Clear();

            {
                DataGridViewButtonColumn cd = new DataGridViewButtonColumn();
                cd.DataPropertyName = DP_REMOVE;
                // Taking the row template height as width keeps the button square, 24 by 24 with
                // the designer's template.
                cd.Width = gingerDataGridViewItems.RowTemplate.Height;
                cd.Resizable = DataGridViewTriState.False;
                cd.Text = "-";
                cd.UseColumnTextForButtonValue = true;
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewImageColumn cd = new DataGridViewImageColumn();
                cd.DataPropertyName = DP_STORED_STATUS;
                cd.Width = gingerDataGridViewItems.RowTemplate.Height;
                cd.Resizable = DataGridViewTriState.False;
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewTextBoxColumn cd = new DataGridViewTextBoxColumn();
                cd.DataPropertyName = DP_ITEM_NAME;
                cd.Width = 200;
                cd.HeaderText = "Название";
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewLabelButtonColumn cd = new DataGridViewLabelButtonColumn();
                cd.DataPropertyName = DP_CONCENTREE;
                cd.Width = 120;
                cd.HeaderText = "Тип";
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewLabelButtonColumn cd = new DataGridViewLabelButtonColumn();
                cd.DataPropertyName = DP_VOLUME;
                cd.Width = 120;
                cd.HeaderText = "Объем/Вес";
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewLabelButtonColumn cd = new DataGridViewLabelButtonColumn();
                cd.DataPropertyName = DP_PACK;
                cd.Width = 120;
                cd.HeaderText = "Упаковка";
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewLabelButtonColumn cd = new DataGridViewLabelButtonColumn();
                cd.DataPropertyName = DP_DETAIL;
                cd.Width = 200;
                cd.HeaderText = "Расшифровка";
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewTextBoxColumn cd = new DataGridViewTextBoxColumn();
                cd.DataPropertyName = DP_PRICE;
                cd.Width = 75;
                cd.HeaderText = "Цена";
                gingerDataGridViewItems.Columns.Add(cd);
            }
            {
                DataGridViewTextBoxColumn cd = new DataGridViewTextBoxColumn();
                cd.DataPropertyName = DP_PARTNER;
                cd.Width = 120;
                cd.HeaderText = "Поставщик";
                gingerDataGridViewItems.Columns.Add(cd);

                // Hiding the column instead of leaving it out keeps the column count and order the
                // same whatever the flag.
                if (hidePartnerColumn)
                {
                    cd.Visible = false;
                }
            }
        }

        public ParfumeServiceCollectionDefineControl()
        {
            InitializeComponent();

            // The designer adds no columns to the item grid, so they are built here, with the
            // partner column visible.
            buildColumns(false);
        }

        /// <summary>
        /// Установка ParfumService
        /// </summary>
        /// <param name="value"></param>
        void setParfumService(ParfumService value)
        {
            // The selector owns the service reference and the ParfumService property reads it back
            // from there, so the two can never disagree.
            parfumServiceAromatSelectControl1.ParfumService = value;

            // Styling needs the service's AppManager, so on null the selector is cleared and
            // styling is skipped.
            if (parfumServiceAromatSelectControl1.ParfumService == null)
                return;

            // When no styler is found for the app manager, the control and both grids keep their
            // default look.
            var ar = VisualStyler.TryGetVisualStyler(ParfumService.AppManager);
            if (ar != null)
            {
                ar.TrySetStyle(this);
                ar.Apply(gingerDataGridViewItems);
                ar.Apply(gingerDataGridViewExceptionLexems);
            }
        }

        public ParfumService ParfumService
        {
            get
            {
                return parfumServiceAromatSelectControl1.ParfumService;
            }
            set
            {
                setParfumService(value);
            }
        }

        void setUseAromatForSelection(bool value)
        {
            if (ParfumService == null) return;

            // Returning early on an unchanged value leaves the toolbar buttons untouched.
            if (_useAromatForSelection == value) return;

            // Aromat mode needs a chosen aromat, and AromatID 0 means none. The refusal shows a
            // warning and changes neither flag nor buttons, while template mode is accepted
            // without this check.
            if (value && parfumServiceAromatSelectControl1.AromatID == 0)
            {
                ParfumService.AppManager.SendPopupMessage("Вначале выберите аромат", ParfumService.GetDisplayName(), MessageLevel.Warning);
                return;
            }

            // The two list-mode buttons are always set as opposites.
            toolStripButtonListByTemplate.Checked = !value;
            toolStripButtonListByAromat.Checked = value;

            _useAromatForSelection = value;
        }

        public bool UseAromatForSelection
        {
            get
            {
                return _useAromatForSelection;
            }
            set
            {
                setUseAromatForSelection(value);
            }
        }

        /// <summary>
        /// The gender flag has no field; the toolbar button's Checked state is its only storage.
        /// </summary>
        public bool UseGenderForSelection
        {
            get
            {
                return toolStripButtonUseSex.Checked;
            }
            set
            {
                toolStripButtonUseSex.Checked = value;
            }
        }

        /// <summary>
        /// When true, rows already identified stay in the list; when false, setSelectionRows drops
        /// them. Stored in the button's Checked state.
        /// </summary>
        public bool ViewIdentedRows
        {
            get
            {
                return toolStripButtonViewAllItems.Checked;
            }
            set
            {
                toolStripButtonViewAllItems.Checked = value;
            }
        }

        public WordInfoCollectionEx WordInfos { get; set; }

        /// <summary>
        /// Выполнение текущего запроса
        /// </summary>
        public void ExecuteQuery()
        {
            _selectionList.Clear();

            // The virtual grid learns the list's new size only here, so this must follow any
            // change to _selectionList.
            resetSelectionList();
        }

        RaltaTec.Models.GenderPM getGenderPMByAromatID(int aromatID)
        {
            // IDs of zero or below return null without asking the adapter, and so does a negative
            // gender ID from the adapter.
            if (aromatID <= 0) return null;

            int genderID = ParfumService.LocalAromatAdapter.FindGenderPMID(aromatID);
            if (genderID < 0) return null;

            return ParfumService.GendersPM.Find(genderID);
        }

        /// <summary>
        /// Appends instead of replacing, so callers clear _selectionList first. Both branches
        /// rebuild the ident dictionaries for the rows they keep.
        /// </summary>
        void setSelectionRows(IEnumerable<IOfferRow> rows)
        {
            if (ViewIdentedRows)
            {
                // Every row is kept, and resetIdents then rebuilds both dictionaries by looking up
                // a stored ident for each row.
                _selectionList.AddRange(rows);
                resetIdents();
            }
            else
            {
                _existIdentsDictionary.Clear();
                _newIdentsDictionary.Clear();

                foreach (var row in rows)
                {
                    // Only unidentified offers are kept. Each gets a fresh empty working ident,
                    // and the stored-ident dictionary stays empty.
                    if (!ParfumService.OfferIsIdented(row))
                    {
                        _selectionList.Add(row);

                        // Indexer assignment lets a repeated row ID overwrite the earlier entry
                        // instead of throwing as Add would.
                        _newIdentsDictionary[row.GetRowID()] = new ParfumServiceLocalIdent();
                    }
                }
            }
        }


        /// <summary>
        /// Сформировать выборку по SelectLexemes и ExceptLexemes
        /// </summary>
        /// <param name="selectLexems"></param>
        /// <param name="exceptLexems"></param>
        void fillSelectionByQuery(string[][] selectLexems, string[][] exceptLexems)
        {
            _selectionList.Clear();

            // Checked after the clear, so a missing service leaves an empty selection.
            if (ParfumService == null) return;

            var offerRows = ParfumService.OfferService.SelectOffersRows(selectLexems, exceptLexems);

            // The gender filter needs three things: the toggle on, a gender found for the chosen
            // aromat, and a refused gender for it. If any is missing, the rows pass through
            // unfiltered.
            if (!UseGenderForSelection)
            {
                setSelectionRows(offerRows);
                return;
            }

            var selectedGender = getGenderPMByAromatID(parfumServiceAromatSelectControl1.AromatID);
            if (selectedGender == null)
            {
                setSelectionRows(offerRows);
                return;
            }

            var refusedGender = ParfumService.GetGenderRefused(selectedGender);
            if (refusedGender == null)
            {
                setSelectionRows(offerRows);
                return;
            }

            // Collects the rows that do not carry the refused gender. Capacity is the full count
            // because at most every row survives. Example: 10 offers with 3 carrying the refused
            // gender passes 7 on.
            var refusedGenderedItems = new List<IOfferRow>(offerRows.Count);

            foreach (var row in offerRows)
            {
                if (!ParfumService.GenderExists(row, refusedGender))
                {
                    refusedGenderedItems.Add(row);
                }
            }

            setSelectionRows(refusedGenderedItems);
        }

        void fillSelectionByLine(LinePM line)
        {
            _selectionList.Clear();

            var pms = ParfumService;
        }

        void fillSelectionByAromat(int aromatID)
        {
            _selectionList.Clear();

            if (ParfumService == null) return;

            var line = ParfumService.FindLineByLocalID(aromatID);
        }


        /// <summary>
        /// Clears and rebuilds both dictionaries from the rows now in _selectionList. A row with a
        /// stored ident gets it recorded in _existIdentsDictionary and wrapped in a new
        /// ParfumServiceLocalIdent. A row without one gets an entry built from null, so every shown
        /// row has a key in _newIdentsDictionary.
        /// </summary>
        void resetIdents()
        {
            _existIdentsDictionary.Clear();
            _newIdentsDictionary.Clear();

            foreach (var row in _selectionList)
            {
                var ident = ParfumService.FindOfferIdent(row);

                if (ident != null)
                {
                    _existIdentsDictionary[row.GetRowID()] = ident;
                    _newIdentsDictionary[row.GetRowID()] = new ParfumServiceLocalIdent(ident);
                }
                else
                {
                    _newIdentsDictionary[row.GetRowID()] = new ParfumServiceLocalIdent(ident);
                }
            }

        }

        void resetSelectionList()
        {
            // In virtual mode the grid keeps no rows of its own. Setting RowCount and invalidating
            // makes it ask CellValueNeeded again for visible cells.
            gingerDataGridViewItems.RowCount = _selectionList.Count;
            gingerDataGridViewItems.Invalidate();
        }

        private void buttonCloseExceptionList_Click(object sender, EventArgs e)
        {
            // Only collapses the side panel; the word list and ignore set stay and show unchanged
            // when it opens again.
            splitContainer1.Panel2Collapsed = true;
        }

        private void toolStripButtonUseSex_Click(object sender, EventArgs e)
        {
            // Toggles first and then re-queries, so the next query runs under the new gender
            // setting.
            UseGenderForSelection = !UseGenderForSelection;
            ExecuteQuery();
        }

        private void toolStripButtonViewAllItems_Click(object sender, EventArgs e)
        {
            // Re-queries so hidden or shown identified rows take effect at once.
            ViewIdentedRows = !ViewIdentedRows;
            ExecuteQuery();
        }

        private void parfumServiceAromatSelectControl1_OnAromatChanged(object sender, EventArgs e)
        {
            //// Заполнеие списка исключений

            _exceptionList.Clear();
            // Both lists reset on every aromat change, so a word switched off for one aromat is
            // active again for the next.
            _ignoredExceptionList.Clear();

            var pvLine = parfumServiceAromatSelectControl1.FindZenlaToLine();
            // With no price-master line, the word list stays empty and the grid gets zero rows.
            if (pvLine != null)
            {
                _exceptionList.AddRange(pvLine.exceptions);
            }

            // The row count is set even while the panel is collapsed so it is correct when the
            // panel opens; repainting is done only when the panel is visible.
            gingerDataGridViewExceptionLexems.RowCount = _exceptionList.Count;

            if (!splitContainer1.Panel2Collapsed)
            {
                gingerDataGridViewExceptionLexems.Invalidate();
            }
        }

        private void gingerDataGridViewExceptionLexems_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Skips the header row (-1) and indexes past the end of the current word list.
            if (e.RowIndex < 0 || e.RowIndex >= _exceptionList.Count) return;

            var cd = gingerDataGridViewExceptionLexems.Columns[e.ColumnIndex];

            if (cd.Equals(colExceptionWordEnable))
            {
                // Checked means active, so a word in the ignore set shows unchecked.
                e.Value = !_ignoredExceptionList.Contains(_exceptionList[e.RowIndex]);
            }
            else if (cd.Equals(colExceptionWordImage))
            {
                // The image column always shows nothing.
                e.Value = null;
            }
            else if (cd.Equals(colExceptionWord))
            {
                e.Value = _exceptionList[e.RowIndex];
            }
        }

        private void gingerDataGridViewExceptionLexems_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _exceptionList.Count) return;

            // The check column is read-only, so the toggle happens here instead of through cell
            // editing. The click flips the word's membership in the ignore set.
            if (gingerDataGridViewExceptionLexems.Columns[e.ColumnIndex].Equals(colExceptionWordEnable))
            {
                string key = _exceptionList[e.RowIndex];
                if (_ignoredExceptionList.Contains(key))
                {
                    _ignoredExceptionList.Remove(key);
                }
                else
                {
                    _ignoredExceptionList.Add(key);
                }

                // Only the clicked row is repainted. Another row whose word differs only in case
                // also flips, but shows its new state only after a full invalidate.
                gingerDataGridViewExceptionLexems.InvalidateRow(e.RowIndex);
            }
        }

        private void gingerDataGridViewItems_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Same bounds check as the other item handlers, against the current selection size.
            if (e.RowIndex < 0 || e.RowIndex >= _selectionList.Count) return;

            var columnName = gingerDataGridViewItems.Columns[e.ColumnIndex].DataPropertyName;
        }

        private void gingerDataGridViewItems_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _selectionList.Count) return;

            var columnName = gingerDataGridViewItems.Columns[e.ColumnIndex].DataPropertyName;
            // Every column that buildColumns adds has a DataPropertyName, so this return only
            // skips columns without one.
            if (string.IsNullOrWhiteSpace(columnName)) return;
        }

        private void gingerDataGridViewItems_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _selectionList.Count) return;

            var columnName = gingerDataGridViewItems.Columns[e.ColumnIndex].DataPropertyName;
            if (string.IsNullOrWhiteSpace(columnName)) return;
        }

        private void gingerDataGridViewItems_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Row indexes from the grid can outrun _selectionList right after it is cleared and
            // before RowCount is reset, which this check covers.
            if (e.RowIndex < 0 || e.RowIndex >= _selectionList.Count) return;

            var columnName = gingerDataGridViewItems.Columns[e.ColumnIndex].DataPropertyName;
            if (string.IsNullOrWhiteSpace(columnName)) return;
        }
    }
}
