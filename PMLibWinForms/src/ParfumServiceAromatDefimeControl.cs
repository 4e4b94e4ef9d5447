/*
 * Takes an item ID and name through SetMainItem, splits the name into words and uses the words'
 * selection to load matching offer rows into a check-box grid. A brand grid is filled from
 * ParfumService and can be narrowed by typed text or by a word picked from the word view's context
 * menu. Clicking a brand loads its lines and moves the line grid's current cell to the first line
 * whose clear name matches the selected words. That current cell sets _selectedAromatIndex and the
 * Apply button, and Apply handlers read GetSelectedLine and GetSelectedSourcesID. ParfumService
 * must be set before SetMainItem, and because all three grids run in virtual mode, each backing
 * list must be followed by a RowCount update whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using RaltaTec;
using GingerCore;
using GingerWinForms;
using RaltaTec.Models;
using GingerWinForms.Grids;
using RaltaTec.ZenlaToCore;
using WordInfoEventArgs = RaltaTec.ZenlaToCore.WordInfoEventArgs;

namespace PMLibWinForms
{
    public partial class ParfumServiceAromatDefimeControl : UserControl, IVisualGingerElement
    {
        ParfumService _parfumService;
        /// <summary>
        /// The setter runs setParfumService, which reloads brands and subscribes to word selection
        /// changes.
        /// </summary>
        public ParfumService ParfumService { get { return _parfumService; } set { this.setParfumService(value); } }

        public IDataTableController SourceTable { get; set; }
        DataRow _sourceMainDataRow;

        string _itemName = string.Empty;
        /// <summary>
        /// The private setter runs setItemName, which rebuilds the words and refreshes offers and
        /// brands.
        /// </summary>
        public string ItemName { get { return _itemName; } private set { this.setItemName(value); } }
        public int ItemID { get; private set; }

        List<BrandPM> _brandsList = new List<BrandPM>();
        List<LinePM> _aromatsList = new List<LinePM>();

        /// <summary>
        /// -1 means no line is chosen, and GetSelectedLine then returns null.
        /// </summary>
        private int _selectedAromatIndex = -1;

        /// <summary>
        /// IDs of ticked offer rows; the grid's check-box column reads this set, not the rows.
        /// </summary>
        private HashSet<int> _selectedSourceIDs = new HashSet<int>();

        private WordInfoCollectionEx _wordsCollection = new WordInfoCollectionEx();
        /// <summary>
        /// The word whose context menu was opened last. Line matching skips it, and the brand
        /// filter and synonym editing use it.
        /// </summary>
        private WordInfo _currentWordInfoBrand;
        private BrandPM _currentBrandPM;
        private List<IOfferRow> _offerRows = new List<IOfferRow>();

        private void setItemName(string value)
        {
            // Clearing comes before the blank check so a blank name leaves no stale words; the
            // grids are not refreshed in that case.
            _wordsCollection.Clear();
            _itemName = value;
            if (string.IsNullOrWhiteSpace(value))
                return;

            var words = StringUtils.Tokenize(_itemName, ' ');
            ParfumService.OfferService.Engine.FillCollection(_wordsCollection, words);

            // Every word starts unselected before the view shows it and offers are first queried.
            foreach (var item in _wordsCollection)
                item.SetSelectedSilence(false);

            nameByWordsViewControl1.SetWords(words, _wordsCollection);

            this.resetBrandsAll();
            this.resetApplyFilter();
        }

        private void setParfumService(ParfumService value)
        {
            this._wordsCollection.SelectionChanged -= this._wordsCollection_SelectionChanged;
            _aromatsList.Clear();
            _brandsList.Clear();

            _parfumService = value;
            if (_parfumService == null)
            {
                this.gingerDataGridViewBrands.RowCount = 0;
                return;
            }
            else
            {
                // Brands come from GetZenlaToBrands here, while the later filters read
                // BrandsPM.
                _brandsList.AddRange(_parfumService.GetZenlaToBrands());
                this.gingerDataGridViewBrands.RowCount = _brandsList.Count;
                // The styler is optional; with none, the grids keep their designer look.
                var styler = GingerWinForms.VisualStyler.TryGetVisualStyler(ParfumService.AppManager);
                if (styler != null)
                {
                    styler.Apply(this.gingerDataGridView1);
                    styler.Apply(this.gingerDataGridViewBrands);
                    styler.Apply(this.gingerDataGridViewLines);
                }
            }

            // The handler is subscribed only when a service is set.
            this._wordsCollection.SelectionChanged += this._wordsCollection_SelectionChanged;
        }

        private void _wordsCollection_SelectionChanged(object sender, WordInfoEventArgs e)
        {
            // Offers are reloaded first, then the line grid is moved to the line matching the new
            // selection.
            this.resetApplyFilter();
            this.locateRelevantLine();
        }

        private void resetBrandAromats(BrandPM brand)
        {
            _aromatsList.Clear();
            this.gingerDataGridViewLines.RowCount = 0;
            _currentBrandPM = brand;

            if (brand == null)
                return;

            // Lines are fetched by the brand's ItemID.
            _aromatsList.AddRange(_parfumService.GetZenlaToLines(brand.ItemID));

            this.gingerDataGridViewLines.RowCount = _aromatsList.Count;
            // Forces the virtual grid to ask again for cells of rows it already shows.
            this.gingerDataGridViewLines.Invalidate();

            locateRelevantLine();
        }

        private void locateRelevantLine()
        {
            // Example: with "Chanel", "No" and "5" selected and "Chanel" as the menu word, the
            // filter words are "No" and "5".
            var filterWords = new List<string>();
            foreach (var w in _wordsCollection)
            {
                if (this._currentWordInfoBrand != null && w.Equals(this._currentWordInfoBrand))
                    continue;
                if (w.Selected)
                    filterWords.Add(w.InputWord);
            }

            // The first matching line wins; with no match the current cell stays where it was.
            for (int i = 0; i < _aromatsList.Count; i++)
            {
                if (StringUtils.StringContainsLexems(_aromatsList[i].ClearName, filterWords))
                {
                    // Column 1 holds the name; setting CurrentCell raises CurrentCellChanged,
                    // which updates _selectedAromatIndex and the Apply button.
                    this.gingerDataGridViewLines.CurrentCell = this.gingerDataGridViewLines[1, i];
                    return;
                }
            }
        }

        public ParfumServiceAromatDefimeControl()
        {
            InitializeComponent();
        }

        public bool Closeable { get { return true; } }
        public string Caption { get { return "Ароматы в справочнике ZenlaTo Online"; } }
        public int ID { get; set; }

        /// <summary>
        /// ParfumService must be set first, because the ItemName setter uses its OfferService and
        /// BrandsPM.
        /// </summary>
        public void SetMainItem(int id, string name)
        {
            this.ItemID = id;
            this.ItemName = name;
            // The ItemName setter has just ticked every loaded offer, so this leaves only the main
            // item's ID ticked.
            _selectedSourceIDs.Clear();
            _selectedSourceIDs.Add(id);
        }

        private void resetSourceFilterList()
        {
            _selectedSourceIDs.Clear();
            // With no offers the offer panel is collapsed instead of showing an empty grid.
            if (_offerRows.Count == 0)
            {
                this.gingerDataGridView1.RowCount = 0;
                this.splitContainerMainHorizont.Panel1Collapsed = true;
                return;
            }
            this.gingerDataGridView1.RowCount = _offerRows.Count;

            // Every loaded row starts ticked.
            foreach (var row in _offerRows)
                _selectedSourceIDs.Add(row.GetRowID());

            this.splitContainerMainHorizont.Panel1Collapsed = false;

            this.gingerDataGridView1.Invalidate();
        }

        private bool isOfferSelected(int offerID)
        {
            return _selectedSourceIDs.Contains(offerID);
        }

        private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // The virtual grid can ask for rows outside the list while RowCount and the list are
            // out of step.
            if (e.RowIndex < 0 || e.RowIndex >= _offerRows.Count)
            {
                return;
            }

            // Column order follows the designer: tick, price-list name, partner name; column 3 is
            // a button with fixed text.
            if (e.ColumnIndex == 0)
                e.Value = this.isOfferSelected(_offerRows[e.RowIndex].GetRowID());
            else if (e.ColumnIndex == 1)
                e.Value = _offerRows[e.RowIndex].NativeName;
            else if (e.ColumnIndex == 2)
                e.Value = _offerRows[e.RowIndex].Document.PartnerName;
        }

        /// <summary>
        /// Raised by the Apply button; handlers read GetSelectedLine and GetSelectedSourcesID.
        /// </summary>
        public event EventHandler Apply;

        private void gingerDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The grid is read-only, so a tick is toggled only by changing the ID set that
            // CellValueNeeded reads.
            if (e.RowIndex < 0)
                return;
            if (e.ColumnIndex == 0)
            {
                //select/deselect
                var rowID = _offerRows[e.RowIndex].GetRowID();
                // Negative row IDs are never toggled.
                if (rowID >= 0)
                {
                    if (_selectedSourceIDs.Contains(rowID))
                    {
                        _selectedSourceIDs.Remove(rowID);
                    }
                    else
                    {
                        _selectedSourceIDs.Add(rowID);
                    }
                }
            }

            // A removed row's ID may stay in the set, but GetSelectedSourcesID walks only
            // _offerRows, so it is not returned.
            if (e.ColumnIndex == 3)
            {
                _offerRows.RemoveAt(e.RowIndex);
                this.gingerDataGridView1.RowCount = _offerRows.Count;
                this.gingerDataGridView1.Invalidate();
            }
        }

        private void resetApplyFilter()
        {
            _offerRows.Clear();
            // Queries with the selected and excluded words; resetSourceFilterList then ticks every
            // returned row.
            var res = _parfumService.OfferService.SelectOffersRows(_wordsCollection.ToSelectionArray(), _wordsCollection.ToExceptionArray());
            _offerRows.AddRange(res);
            resetSourceFilterList();
        }

        private void gingerDataGridViewBrands_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _brandsList.Count)
            {
                return;
            }

            if (e.ColumnIndex == 0)
                e.Value = _brandsList[e.RowIndex].ItemName;
        }

        public void Release()
        {
        }

        /// <summary>
        /// Returns only rows still in the grid that are ticked, in grid order.
        /// </summary>
        public IEnumerable<int> GetSelectedSourcesID()
        {
            var list = new List<int>();
            foreach (var row in _offerRows)
            {
                var id = row.GetRowID();
                if(this.isOfferSelected(id))
                    list.Add(id);
            }
            return list;
        }

        public LinePM GetSelectedLine()
        {
            // Bounds are checked because the list can be reloaded after the index was set.
            if (_selectedAromatIndex >= 0 && _selectedAromatIndex < _aromatsList.Count)
                return _aromatsList[_selectedAromatIndex];
            else
                return null;
        }

        private void gingerDataGridViewBrands_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicking a cell's content in the brand grid loads that brand's lines.
            if (e.RowIndex < 0 || e.RowIndex >= _brandsList.Count)
                return;

            var brand = _brandsList[e.RowIndex];
            this.resetBrandAromats(brand);
        }

        private void gingerDataGridViewLines_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _aromatsList.Count)
            {
                return;
            }

            LinePM line = _aromatsList[e.RowIndex];

            if (e.ColumnIndex == 0)
            {
                // Any sex value other than "male" or "female", null included, shows the unisex
                // icon.
                if (line.sex == "male")
                    e.Value = GingerWinForms.Properties.Resources.male_16;
                else if (line.sex == "female")
                    e.Value = GingerWinForms.Properties.Resources.female_16;
                else e.Value = GingerWinForms.Properties.Resources.unisex_16;
            }
            else if (e.ColumnIndex == 1)
                e.Value = line.ItemName;
            else if (e.ColumnIndex == 2)
                e.Value = line.year;
        }

        private void nameByWordsViewControl1_WordInfoDetail(object sender, WordInfoEventArgs e)
        {
            Control ctrl = this.nameByWordsViewControl1.GetWordInfoControl(e.Info);
            // With no control for the word, the menu is not shown and the current word is cleared.
            if (ctrl != null)
            {
                this._currentWordInfoBrand = e.Info;
                // The menu opens just below the word's control.
                this.contextMenuStripLexemRole.Show(this.nameByWordsViewControl1, new System.Drawing.Point(ctrl.Left, ctrl.Top + ctrl.Height));
            }
            else
            {
                this._currentWordInfoBrand = null;
            }
        }

        private void findBrandToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A null word leaves the brand list unchanged.
            this.resetBrandsByWordInfo(_currentWordInfoBrand);
        }

        private void resetBrandsAll()
        {
            this.textBoxFilter.Text = string.Empty;
            // Dropping RowCount to zero before refilling makes the virtual grid request every cell
            // again, even when the count is unchanged.
            this.gingerDataGridViewBrands.RowCount = 0;
            _brandsList.Clear();
                _brandsList.AddRange(ParfumService.BrandsPM);
            this.gingerDataGridViewBrands.RowCount = _brandsList.Count;
        }

        private void resetBrandsByStringFilter(string filter)
        {
            this.gingerDataGridViewBrands.RowCount = 0;
            _brandsList.Clear();

            // A brand matches if its base_name or any translation contains the filter, ignoring
            // case; the else and break add each brand at most once.
            foreach (var brand in _parfumService.BrandsPM)
            {
                if (brand.base_name.Contains(filter, StringComparison.CurrentCultureIgnoreCase))
                    _brandsList.Add(brand);
                else
                {
                    foreach (var tr in brand.translations)
                    {
                        if (tr.Contains(filter, StringComparison.CurrentCultureIgnoreCase))
                        {
                            _brandsList.Add(brand);
                            break;
                        }
                    }
                }
            }
            this.gingerDataGridViewBrands.RowCount = _brandsList.Count;
        }

        private void resetBrandsByWordInfo(WordInfo info)
        {
            if (info == null)
                return;

            this.gingerDataGridViewBrands.RowCount = 0;
            _brandsList.Clear();

            // A brand is added if its base_name contains any output word; translations are not
            // checked here.
            var words = info.OutputWords;
            foreach (var brand in ParfumService.BrandsPM)
            {
                foreach (string word in words)
                {
                    if (brand.base_name.Contains(word, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _brandsList.Add(brand);
                        break;
                    }
                }
            }
            // Setting Text does not raise KeyDown, so this shows the word without filtering again.
            this.textBoxFilter.Text = info.InputWord;
            this.gingerDataGridViewBrands.RowCount = _brandsList.Count;
        }

        private void btnClearBrandsFilter_Click(object sender, EventArgs e)
        {
            this.resetBrandsAll();
        }

        private void gingerDataGridViewLines_CurrentCellChanged(object sender, EventArgs e)
        {
            // -1 when there are no lines or the grid has no rows.
            if (_aromatsList.Count == 0)
                _selectedAromatIndex = -1;
            else if (this.gingerDataGridViewLines.RowCount == 0)
                _selectedAromatIndex = -1;
            else 
                _selectedAromatIndex = this.gingerDataGridViewLines.CurrentCell.RowIndex;

            // Out of range, the Apply button is emptied and disabled.
            if (_selectedAromatIndex < 0 || _selectedAromatIndex >= _aromatsList.Count)
            {
                btnApply.Text = string.Empty;
                btnApply.Enabled = false;
            }
            else
            {
                // The caption names the chosen line's ClearName.
                btnApply.Text = "Привязать " + _aromatsList[_selectedAromatIndex].ClearName;
                btnApply.Enabled = true;
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            this.Apply?.Invoke(this, EventArgs.Empty);
        }

        private void textBoxFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter applies the filter; blank text restores the full brand list.
            if (e.KeyCode == Keys.Enter)
            {
                if (string.IsNullOrWhiteSpace(this.textBoxFilter.Text))
                    this.resetBrandsAll();
                else
                    this.resetBrandsByStringFilter(this.textBoxFilter.Text);

            }
        }

        private void editRoleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Offers are re-queried only when the dialog returns true; the line grid is not
            // relocated here.
            if (ParfumService.OfferService.EditWordInfoDialog(this._currentWordInfoBrand))
                this.resetApplyFilter();
        }
    }
}
