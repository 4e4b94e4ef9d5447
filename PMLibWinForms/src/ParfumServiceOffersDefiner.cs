/*
 * Shows supplier offer rows in a virtual-mode grid and lets the user attach catalogue values
 * (fragrance, product type, volume, detail, pack) to each one. All display state is held in
 * _rowsList: every filter path (all offers, word conditions, free text, partner) builds a row set
 * and passes it to fillOfferList. fillOfferList applies the toolbar toggles, re-sorts by the
 * remembered column and resets the grid row count. The grid never stores data; CellValueNeeded
 * reads each cell from _rowsList and the ident that _parfumService holds for the row. Edits change
 * those idents in memory, and they are posted in bulk on save or on close.
 */
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;
using RaltaTec.Models;
using RaltaTec.ZenlaToCore;
using PMLibWinForms.CustomControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public partial class ParfumServiceOffersDefiner : UserControl, IVisualGingerComponent
    {
        /// <summary>
        /// Visible offers after filtering and sorting; a grid row index is always used as an index
        /// into this list, so the two must stay the same length and order.
        /// </summary>
        private List<IOfferRow> _rowsList = new List<IOfferRow>();
        /// <summary>
        /// Suggestions for the condition input dialog, gathered from every offer document in
        /// SetAppManager; the case-insensitive comparer keeps a word only once whatever its casing.
        /// </summary>
        private HashSet<string> _availableLexemsHashSet = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConfigGingerComponent _config;
        private ParfumService _parfumService;
        /// <summary>
        /// Word conditions for the name filter, shared with nameByWordsViewControl1; its change
        /// events drive the refills.
        /// </summary>
        private WordInfoCollectionEx _wordInfoCollection = new WordInfoCollectionEx();
        /// <summary>
        /// Column the list is sorted by; null means the offer name column, which sortByColumn falls
        /// back to.
        /// </summary>
        private DataGridViewColumn _sortColumn = null;
        /// <summary>
        /// Created on the first sort by volume and reused after that.
        /// </summary>
        private ParfumServiceOfferVolumComparer _volumeComparer;
        /// <summary>
        /// Partner document chosen in the combo box; null means rows from all documents are shown.
        /// </summary>
        private IOfferDocument _selectedOfferDocument;

        /// <summary>
        /// Null rows sort after non-null ones; two rows otherwise compare by NativeName in
        /// ascending order.
        /// </summary>
        private static int compareOffersByNativeName(IOfferRow r1, IOfferRow r2)
        {
            if (r1 == null && r2 == null) return 0;
            else if (r1 == null && r2 != null) return 1;
            else if (r1 != null && r2 == null) return -1;
            return r1.NativeName.CompareTo(r2.NativeName);
        }

        /// <summary>
        /// Сравнение предложений по названию значения их идентификации (аромата, типа, упаковки) в справочнике адаптера
        /// </summary>
        private Comparison<IOfferRow> compareByLocalName(ParfumDataTableAdapter adapter, Func<ParfumServiceLocalIdent, int> localID)
        {
            return (r1, r2) => string.Compare(adapter.GetLocalName(localID(getLocalIdent(r1) ?? new ParfumServiceLocalIdent())),
                adapter.GetLocalName(localID(getLocalIdent(r2) ?? new ParfumServiceLocalIdent())), StringComparison.CurrentCultureIgnoreCase);
        }

        private static int compareOffersByPrice(IOfferRow r1, IOfferRow r2)
        {
            if (r1 == null && r2 == null) return 0;
            else if (r1 == null && r2 != null) return 1;
            else if (r1 != null && r2 == null) return -1;
            return r1.Price.CompareTo(r2.Price);
        }

        private static int compareOffersByPartner(IOfferRow r1, IOfferRow r2)
        {
            if (r1 == null && r2 == null) return 0;
            else if (r1 == null && r2 != null) return 1;
            else if (r1 != null && r2 == null) return -1;
            return r1.Document.PartnerName.CompareTo(r2.Document.PartnerName);
        }

        /// <summary>
        /// Setting RowCount to 0 first makes the virtual grid drop every cached row, even when the
        /// new count equals the old one, so stale cells are not shown after a refill.
        /// </summary>
        private void resetGrid()
        {
            gingerDataGridView1.RowCount = 0;
            gingerDataGridView1.RowCount = _rowsList.Count;
            gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// Sorts _rowsList in place by the given column and stores that column in _sortColumn;
        /// returns false when nothing was sorted. The detail column is skipped silently, and any
        /// other unknown column shows a warning popup. In both cases _sortColumn keeps its previous
        /// value.
        /// </summary>
        private bool sortByColumn(DataGridViewColumn column)
        {
            if (column == null)
            {
                column = colOfferName;
            }
            if (column.Equals(colAromat))
            {
                _rowsList.Sort(compareByLocalName(this._parfumService.LocalAromatAdapter, i => i.AromatID));
                _sortColumn = column;
                return true;
            }
            else if (column.Equals(colDetail))
            {
                return false;
            }
            else if (column.Equals(colOfferName))
            {
                _rowsList.Sort(compareOffersByNativeName);
                _sortColumn = column;
                return true;
            }
            else if (column.Equals(colOfferPrice))
            {
                _rowsList.Sort(compareOffersByPrice);
                _sortColumn = column;
                return true;
            }
            else if (column.Equals(colPartnerName))
            {
                _rowsList.Sort(compareOffersByPartner);
                _sortColumn = column;
                return true;
            }
            else if (column.Equals(colProductType))
            {
                _rowsList.Sort(compareByLocalName(this._parfumService.LocalProductTypeAdapter, i => i.ProductTypeID));
                _sortColumn = column;
                return true;
            }
            else if (column.Equals(colPack))
            {
                _rowsList.Sort(compareByLocalName(this._parfumService.LocalPackAdapter, i => i.PackID));
                _sortColumn = column;
                return true;
            }
            else if (column.Equals(colVolume))
            {
                // The volume comparer needs _parfumService, so it is made here on first use rather
                // than when the field is declared.
                if (_volumeComparer == null)
                {
                    _volumeComparer = new ParfumServiceOfferVolumComparer(_parfumService);
                }
                _rowsList.Sort(_volumeComparer);
                _sortColumn = column;
                return true;
            }
            else
            {
                AppManager.SendPopupMessage("Несортируемый столбец", this.GetDisplayName(), MessageLevel.Warning);
                return false;
            }
        }

        /// <summary>
        /// Words present means a word filter is active. A text filter applied through
        /// fillOffersByText is not remembered, so any reload replaces it with the word or
        /// all-offers view.
        /// </summary>
        private void reload()
        {
            if (_wordInfoCollection.Count == 0)
            {
                fillOffersAll();
            }
            else
            {
                fillOffersByWords();
            }
        }

        /// <summary>
        /// Rebuilds _rowsList from rows, then re-sorts and refreshes the grid. The two toggles are
        /// exclusive in the UI, so at most one check runs per row. A row with no ident passes the
        /// not-completed check, because null?.IsComplete() == true is false, and is skipped by the
        /// edited check, because null?.IsEdited() != true is true.
        /// </summary>
        private void fillOfferList(IEnumerable<IOfferRow> rows)
        {
            this._rowsList.Clear();
            if (this.NotCompletedOnly || this.EditedOnly)
            {
                foreach (IOfferRow row in rows)
                {
                    if (this.NotCompletedOnly)
                    {
                        if (this.getLocalIdent(row)?.IsComplete() == true)
                        {
                            continue;
                        }
                    }
                    if (this.EditedOnly)
                    {
                        if (this.getLocalIdent(row)?.IsEdited() != true)
                        {
                            continue;
                        }
                    }
                    this._rowsList.Add(row);
                }
            }
            else
            {
                this._rowsList.AddRange(rows);
            }
            // The list is re-sorted after every refill, so the chosen order holds across filters;
            // when no column has been chosen yet, the name column is used.
            this.sortByColumn(this._sortColumn);
            this.resetGrid();
        }

        private void fillOffersAll()
        {
            List<IOfferRow> rows = new List<IOfferRow>();
            // A row is taken when no partner is selected, or when it belongs to the selected
            // document; the check is by reference.
            foreach (IOfferDocument offerDoc in _parfumService.OfferService.OfferDocuments)
            {
                if (this._selectedOfferDocument == null || offerDoc == this._selectedOfferDocument)
                {
                    rows.AddRange(offerDoc.Rows);
                }
            }
            this.fillOfferList(rows);
        }

        private void fillOffersByText(string pattern)
        {
            List<IOfferRow> rows = new List<IOfferRow>();
            foreach (IOfferDocument offerDoc in _parfumService.OfferService.OfferDocuments)
            {
                if (this._selectedOfferDocument == null || offerDoc == this._selectedOfferDocument)
                {
                    foreach (IOfferRow row in offerDoc.Rows)
                    {
                        // Case-insensitive substring match on the supplier's own name; the word
                        // conditions are not used on this path.
                        if (row.NativeName.Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                        {
                            rows.Add(row);
                        }
                    }
                }
            }
            this.fillOfferList(rows);
        }

        /// <summary>
        /// With a partner selected, only that document's rows are matched against the selection and
        /// exception words; otherwise the offer service matches across all documents.
        /// </summary>
        private void fillOffersByWords()
        {
            if (this._selectedOfferDocument != null)
            {
                List<IOfferRow> rows2 = new List<IOfferRow>();
                rows2.AddRange(_selectedOfferDocument.Rows.SelectOfferRows(this._wordInfoCollection.ToSelectionArray(), this._wordInfoCollection.ToExceptionArray()));
                this.fillOfferList(rows2);
            }
            else
            {
                List<IOfferRow> rows = this._parfumService.OfferService.SelectOffersRows(this._wordInfoCollection.ToSelectionArray(), this._wordInfoCollection.ToExceptionArray());
                this.fillOfferList(rows);
            }            
        }

        /// <summary>
        /// Looks up an existing ident and returns null when the row has none. CellValueNeeded calls
        /// this once per cell, so it runs on every repaint.
        /// </summary>
        private ParfumServiceLocalIdent getLocalIdent(IOfferRow row)
        {
            if (row == null)
            {
                return null;
            }
            return _parfumService.FindOfferIdent(row);
        }

        /// <summary>
        /// No ident gives no image, a complete ident gives the check image, and any other ident
        /// gives the warning image.
        /// </summary>
        private Image getStatusImageOfIdent(ParfumServiceLocalIdent ident)
        {
            if (ident == null)
            {
                return null;
            }
            if (ident.IsComplete())
            {
                return PMLibWinForms.Properties.Resources.check2;
            }            
            return PMLibWinForms.Properties.Resources.warning;
        }

        /// <summary>
        /// The tooltip for a complete ident is the product name that the service builds from it.
        /// </summary>
        private string getStatusTextOfIdent(ParfumServiceLocalIdent ident)
        {
            if (ident == null)
            {
                return string.Empty;
            }
            if (ident.IsComplete())
            {
                return this._parfumService.GetParfumProductLocalName(ident);
            }
            return "Не заполнены все поля";
        }

        /// <summary>
        /// The three collection events are wired here, after InitializeComponent, and all lead to
        /// the same refill.
        /// </summary>
        public ParfumServiceOffersDefiner()
        {
            InitializeComponent();
            this._wordInfoCollection.CollectionChanged += this.wordInfoCollection_CollectionChanged;
            this._wordInfoCollection.ContentChanged += this.wordInfoCollection_ContentChanged;
            this._wordInfoCollection.SelectionChanged += this.wordInfoCollection_SelectionChanged;
        }

        /// <summary>
        /// Uses IsAnyWordSelected, not Count as in reload: words that are present but not selected
        /// still lead to the all-offers view here.
        /// </summary>
        private void wordInfoCollection_ContentChanged(object sender, WordInfoEventArgs e)
        {
            if (this._wordInfoCollection.IsAnyWordSelected())
            {
                this.fillOffersByWords();
            }
            else
            {
                this.fillOffersAll();
            }
        }

        private void wordInfoCollection_CollectionChanged(object sender, EventArgs e)
        {
            if (this._wordInfoCollection.IsAnyWordSelected())
            {
                this.fillOffersByWords();
            }
            else
            {
                this.fillOffersAll();
            }
        }

        private void wordInfoCollection_SelectionChanged(object sender, WordInfoEventArgs e)
        {
            if (this._wordInfoCollection.IsAnyWordSelected())
            {
                this.fillOffersByWords();
            }
            else
            {
                this.fillOffersAll();
            }
        }

        /// <summary>
        /// On cancel, lexeme is set to empty and false is returned, so callers add a condition only
        /// on true.
        /// </summary>
        private bool inputSelectCondition(out string lexeme, string caption, string description)
        {
            if (AppManager.ExecuteDialogInput(string.Empty, caption, description, out string text, this._availableLexemsHashSet.ToArray()))
            {
                lexeme = text;
                return true;
            }
            lexeme = string.Empty;
            return false;
        }

        /// <summary>
        /// Splits the offer name into words with the service's default parser and loads them into
        /// the shared collection and its view, so the user can pick some of them as conditions.
        /// </summary>
        private void setSelection(string itemName)
        {
            string[] words = this._parfumService.OfferService.GetDefaultParser().Split(itemName, false);
            _parfumService.OfferService.Engine.FillCollection(this._wordInfoCollection, words);
            this.nameByWordsViewControl1.SetWords(words, this._wordInfoCollection);
        }

        /// <summary>
        /// The adapter opens its own picker, starting from initialAromatID; 0 is passed when the
        /// row has no ident.
        /// </summary>
        private bool selectAromatID(int initialAromatID, out int aromatID)
        {
            return _parfumService.LocalAromatAdapter.SelectLocalID(out aromatID, initialAromatID);            
        }

        /// <summary>
        /// Free-text input with the known detail strings as suggestions; the text entered is turned
        /// into an ID by LocalDetailAdapter.Append, which adds a text not known yet. On cancel,
        /// detailID is 0 and false is returned.
        /// </summary>
        private bool selectDetailID(int initialDetailID, out int detailID)
        {
            string initialText = _parfumService.LocalDetailAdapter.GetDisplayText(initialDetailID);
            if (_parfumService.AppManager.ExecuteDialogInput(initialText, "Дополнительные сведения", "Выберите из списка подстановки или добавьте новую запись", out string text, _parfumService.GetOfferIdentDetailStrings()))
            {
                detailID = _parfumService.LocalDetailAdapter.Append(text);
                return true;
            }
            else
            {
                detailID = 0;
                return false;
            }
        }

        private bool selectProductTypeID(int initialProductTypeID, out int productTypeID)
        {
            return _parfumService.LocalProductTypeAdapter.SelectLocalID(out productTypeID, initialProductTypeID); 
        }

        private bool selectPackID(int initialPackID, out int packID)
        {
            return _parfumService.LocalPackAdapter.SelectLocalID(out packID, initialPackID); 
        }

        private bool selectVolume(decimal initialVolume, out decimal volume)
        {
            return _parfumService.AppManager.ExecuteDialogInput(initialVolume, "Объем/Вес", "Введите объем товара (в мл.) или его вес (в гр.). Значение 0 будет игнорироваться в названии.", out volume); 
        }

        /// <summary>
        /// Applies one value to every given row: the column decides which field changes, and the
        /// dialog opens with the value taken from currentIdent, or 0 when it is null. Idents for
        /// all rows are obtained through GetIdentOfferCreateMissing before any dialog opens, so
        /// this happens even when the user cancels or the column is not editable.
        /// </summary>
        private void editSelectedCells(int columnIndex, IEnumerable<int> rowIndexes, ParfumServiceLocalIdent currentIdent)
        {
            List<ParfumServiceLocalIdent> identList = new List<ParfumServiceLocalIdent>();
            foreach (int rowIndex in rowIndexes)
            {
                ParfumServiceLocalIdent ident = _parfumService.GetIdentOfferCreateMissing(_rowsList[rowIndex]);                
                identList.Add(ident);
            }
            // Only the five value columns change anything; for any other column the method ends
            // with no change to the idents.
            var col = gingerDataGridView1.Columns[columnIndex];
            if (col.Equals(colAromat))
            {
                if (this.selectAromatID(currentIdent?.AromatID ?? 0, out int aromatID))
                {
                    foreach (ParfumServiceLocalIdent ident in identList)
                    {
                        ident.AromatID = aromatID;
                    }
                }
            }
            else if (col.Equals(colDetail))
            {
                if (this.selectDetailID(currentIdent?.DetailID ?? 0, out int detailID))
                {
                    foreach (ParfumServiceLocalIdent ident in identList)
                    {
                        ident.DetailID = detailID;
                    }
                }
            }
            else if (col.Equals(colProductType))
            {
                if (this.selectProductTypeID(currentIdent?.ProductTypeID ?? 0, out int productTypeID))
                {
                    foreach (ParfumServiceLocalIdent ident in identList)
                    {
                        ident.ProductTypeID = productTypeID;
                    }
                }
            }
            else if (col.Equals(colPack))
            {
                if (this.selectPackID(currentIdent?.PackID ?? 0, out int packID))
                {
                    foreach (ParfumServiceLocalIdent ident in identList)
                    {
                        ident.PackID = packID;
                    }
                }
            }
            else if (col.Equals(colVolume))
            {
                if (this.selectVolume(currentIdent?.Volume ?? 0m, out decimal volume))
                {
                    foreach (ParfumServiceLocalIdent ident in identList)
                    {
                        ident.Volume = volume;
                    }
                }
            }
        }

        /// <summary>
        /// Fills product type, pack and volume from each row's NativeName through the service.
        /// Idents are obtained with GetIdentOfferCreateMissing, so rows that had none are handled
        /// too.
        /// </summary>
        private void updateIdentWithTypePackAndVolumes(IEnumerable<int> rowIndexes)
        {
            foreach (int rowIndex in rowIndexes)
            {
                IOfferRow offerRow = _rowsList[rowIndex];
                ParfumServiceLocalIdent ident = _parfumService.GetIdentOfferCreateMissing(offerRow);
                this._parfumService.UpdateLocalIdentWithTypePackAndVolume(offerRow.NativeName, ident);
            }
        }

        /// <summary>
        /// The row is removed from the grid and from _rowsList only when the service reports
        /// success, so both stay the same length.
        /// </summary>
        private void setOfferIgnored(int rowIndex)
        {
            IOfferRow offerRow = this._rowsList[rowIndex];
            if ((this._parfumService.OfferService as OfferServiceDB)?.ExecuteOfferSetIgnored(offerRow) == true)
            {
                this.gingerDataGridView1.Rows.RemoveAt(rowIndex);
                this._rowsList.RemoveAt(rowIndex);
                this.gingerDataGridView1.Invalidate();
            }
        }

        /// <summary>
        /// Looks for an open wizard dialog that has this component's ConfigID in its context and
        /// reuses it. Handlers are attached only to a newly made wizard, so a reused one never gets
        /// duplicate subscriptions. If SetAppManager fails on a new wizard, it is never shown.
        /// </summary>
        private void runOffersWizard(int rowIndex)
        {
            GingerContext ctx = new GingerContext();
            ctx.Add("ConfigID", this.ConfigID);
            var wizard = this.AppManager.VisualComponentsManager.FindVisualElement(typeof(ParfumServiceOfferWizard), VisualElementLocation.AsDialog, ctx) as ParfumServiceOfferWizard;
            if (wizard == null)
            {
                wizard = new ParfumServiceOfferWizard();
                if (wizard.SetAppManager(this.AppManager, this._config) == false)
                {
                    return;
                }
                wizard.OnlyLines = true;
                this.AppManager.VisualComponentsManager.Show(wizard, VisualElementLocation.AsDialog);
                wizard.OnModelApply += this.WizardOfferRow_OnModelApply;
                wizard.OnModelApplyNotClose += this.WizardOfferRow_OnModelApplyNotClose;
                wizard.OnCancel += this.WizardOfferRow_OnCancel;
            }
            // Runs for both a new wizard and a reused one, so a reused wizard switches to the
            // clicked offer.
            wizard.SetOffer(this._rowsList[rowIndex]);
        }

        /// <summary>
        /// Apply-without-close: stamps the wizard's chosen aromat on every selected model and posts
        /// each ident. e.Result is true only when every post succeeded; with no aromat chosen, the
        /// method returns before posting and leaves e.Result unset.
        /// </summary>
        private void WizardOfferRow_OnModelApplyNotClose(object sender, BooleanEventArgs e)
        {
            var wizard = sender as ParfumServiceOfferWizard;
            if (wizard == null) return;
            if (wizard.SelectedAromatID == 0)
            {
                _parfumService.AppManager.SendMessage("Аромат не создан или не выбран. Данные не обновлены.", this.GetDisplayName(), MessageLevel.Warning, false, false);
                return;
            }
            bool allPosted = true;
            foreach (ParfumServiceOfferModel model in wizard.SelectedOfferModels)
            {
                model.AromatID = wizard.SelectedAromatID;
                if (this._parfumService.PostOfferIdent(model.OfferRow, model.GetIdent()) == false)
                {
                    _parfumService.AppManager.SendMessageToLog($"Не удалось записать {model.OfferRow} в базу данных", this.GetDisplayName(), MessageLevel.Error);
                    allPosted = false;
                }
            }
            e.Result = allPosted;
        }

        private void WizardOfferRow_OnCancel(object sender, EventArgs e)
        {
            var wizard = sender as ParfumServiceOfferWizard;
            if (wizard == null) return;
            wizard.FindForm().Close();
        }

        /// <summary>
        /// Apply-and-close: posts the same way as the handler above, but failures are only logged.
        /// The dialog closes and the grid repaints whether or not every post succeeded.
        /// </summary>
        private void WizardOfferRow_OnModelApply(object sender, EventArgs e)
        {
            var wizard = sender as ParfumServiceOfferWizard;
            if (wizard == null) return;
            if (wizard.SelectedAromatID == 0)
            {
                _parfumService.AppManager.SendMessage("Аромат не создан или не выбран. Данные не обновлены.", this.GetDisplayName(), MessageLevel.Warning, false, false);
                return;
            }
            foreach (ParfumServiceOfferModel model in wizard.SelectedOfferModels)
            {
                model.AromatID = wizard.SelectedAromatID;
                if (this._parfumService.PostOfferIdent(model.OfferRow, model.GetIdent()) == false)
                {
                    _parfumService.AppManager.SendMessageToLog($"Не удалось записать {model.OfferRow} в базу данных", this.GetDisplayName(), MessageLevel.Error);
                }
            }
            wizard.FindForm().Close();
            this.gingerDataGridView1.Invalidate();
        }

        #region IGingerComponent

        public string GetDescription()
        {
            return this._config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            // Unlike GetDescription there is no ?. here, so this reads _config directly and relies
            // on SetAppManager having set it.
            return this._config.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// Call order matters. AppManager is stored first, then the config cast and extended
        /// properties are applied, and only after the service is found are the combo, the lexeme
        /// suggestions and the first reload built, since all of them read _parfumService. Returns
        /// false at the first missing piece, leaving the rest untouched.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null)
            {
                return false;
            }
            this._config = config as ConfigGingerComponent;
            if (this._config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            this._config.GetExtendedConfigProperties().Apply(this);
            this._parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (this._parfumService == null)
            {
                AppManager?.SendConfigurationError("Сервис парфюмерии не найден");
                return false;
            }
            // Index 0 is always this all-offers entry; partner names follow in sorted order, which
            // DropDownClosed relies on.
            this.toolStripComboBoxSelectedPartner.Items.Add("Все предложения");
            List<string> names = new List<string>(this._parfumService.OfferService.OfferDocuments.Count);
            foreach (IOfferDocument offerDoc in _parfumService.OfferService.OfferDocuments)
            {
                foreach (string lexem in offerDoc.Rows.IndexLexem.GetLexems())
                {
                    this._availableLexemsHashSet.Add(lexem);
                }
                names.Add(offerDoc.PartnerName);
            }
            names.Sort();
            this.toolStripComboBoxSelectedPartner.Items.AddRange(names.ToArray());
            this.toolStripComboBoxSelectedPartner.SelectedIndex = 0;
            var styler = VisualStyler.TryGetVisualStyler(AppManager);
            styler.Apply(this.gingerDataGridView1);
            this.toolStrip1.Font = styler.Font;
            this.reload();
            return true;
        }

        public bool Closeable => true;

        /// <summary>
        /// Unsaved idents are posted on close. If some still fail, the view switches to unsaved
        /// rows only and closing is refused, so the user sees what was not written.
        /// </summary>
        public bool AllowCloseNow()
        {
            if (this._parfumService.HasUnsavedIdents())
            {
                this._parfumService.PostOffersIdents();
                if (this._parfumService.HasUnsavedIdents() == false)
                {
                    AppManager.SendPopupMessage("Все данные записаны", this.GetDisplayName(), MessageLevel.Info);
                }
                else
                {
                    AppManager.SendPopupMessage("Не все данные удалось записать", this.GetDisplayName(), MessageLevel.Warning);
                    this.tsbShowOnlyEdited.Checked = true;
                    this.tsbShowNotCompletedOnly.Checked = false;
                    this.reload();
                    return false;
                }
            }
            return true;
        }

        public void RefreshView()
        {

        }

        /// <summary>
        /// Closes the wizard opened from this screen and drops the service and manager references; the
        /// handlers read both without null checks, so the control is not meant to be used after this.
        /// </summary>
        public void Release()
        {
            if (this._parfumService != null)
            {
                this._parfumService = null;
            }
            if (this.AppManager != null)
            {
                GingerContext ctx = new GingerContext();
                ctx.Add("ConfigID", this.ConfigID);
                if (this.AppManager.VisualComponentsManager.FindVisualElement(typeof(ParfumServiceOfferWizard), VisualElementLocation.AsDialog, ctx) is ParfumServiceOfferWizard wizard)
                {
                    this.AppManager.VisualComponentsManager.Close(wizard);
                }
                this.AppManager = null;
            }
        }

        #endregion

        #region IVisualGingerComponent

        public string Caption => this._config?.DisplayName ?? "Определитель";
        public int ConfigID => this._config?.ID ?? 0;
        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// The two toolbar toggles read by fillOfferList; their click handlers keep at most one of
        /// them checked.
        /// </summary>
        public bool NotCompletedOnly => this.tsbShowNotCompletedOnly.Checked;
        public bool EditedOnly => this.tsbShowOnlyEdited.Checked;
        #endregion

        #region UI Events Methods
        /// <summary>
        /// The new word is added to the collection and then marked selected through
        /// SetSelectedWithEvent, so the selection change reaches the collection's handlers, which
        /// refill the grid.
        /// </summary>
        private void tsbAddConditionPlus_Click(object sender, EventArgs e)
        {
            if (this.inputSelectCondition(out string lexeme, "Введите условие", "Будет добавлен фильтр наличия в названии товара"))
            {
                WordInfo wordInfo = this._parfumService.OfferService.Engine.ProduceWordInfo(lexeme);
                this._wordInfoCollection.Add(wordInfo);
                wordInfo.SetSelectedWithEvent(true);
                this.nameByWordsViewControl1.SetWords(this._wordInfoCollection);
            }
        }

        private void tsbAddConditionMinus_Click(object sender, EventArgs e)
        {
            if (this.inputSelectCondition(out string lexeme, "Введите условие", "Будет добавлен фильтр исключения в названии товара"))
            {
                // Excepted is set before the word is added, so the collection has it as an
                // exclusion from the start.
                WordInfo wordInfo = this._parfumService.OfferService.Engine.ProduceWordInfo(lexeme);
                wordInfo.Excepted = true;
                this._wordInfoCollection.Add(wordInfo);
                wordInfo.SetSelectedWithEvent(true);
                this.nameByWordsViewControl1.SetWords(this._wordInfoCollection);
            }
        }

        private void tsbClearConditions_Click(object sender, EventArgs e)
        {
            this._wordInfoCollection.Clear();
            this.nameByWordsViewControl1.SetWords(this._wordInfoCollection);
        }

        /// <summary>
        /// Toggles this filter and always clears the other, so both are never on together.
        /// </summary>
        private void tsbShowNotCompletedOnly_Click(object sender, EventArgs e)
        {
            this.tsbShowNotCompletedOnly.Checked = !this.tsbShowNotCompletedOnly.Checked;
            this.tsbShowOnlyEdited.Checked = false;
            this.reload();
        }

        private void tsbShowOnlyEdited_Click(object sender, EventArgs e)
        {
            this.tsbShowOnlyEdited.Checked = !this.tsbShowOnlyEdited.Checked;
            this.tsbShowNotCompletedOnly.Checked = false;
            this.reload();
        }

        /// <summary>
        /// Posts all unsaved idents, then checks again to see whether any failed. The grid repaints
        /// so that the yellow marks of saved rows go away.
        /// </summary>
        private void tsbSaveChanges_Click(object sender, EventArgs e)
        {
            if (this._parfumService.HasUnsavedIdents() == false)
            {
                this.AppManager.SendMessage("Нет новых данных для записи", this._parfumService.GetDisplayName(), MessageLevel.Info, false, false);
                return;
            }
            this._parfumService.PostOffersIdents();
            if (this._parfumService.HasUnsavedIdents())
            {
                this.AppManager.SendMessage("Не все данные сохранены", this._parfumService.GetDisplayName(), MessageLevel.Warning, false, false);
            }
            else
            {
                this.AppManager.SendMessage("Все изменения успешно записаны", this._parfumService.GetDisplayName(), MessageLevel.Info, false, false);
            }
            this.gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// SelectedIndex 0 (all offers) or -1 clears the partner. Otherwise the first document
        /// whose PartnerName equals the text is used. If no document matches, the combo goes back
        /// to index 0 without a reload.
        /// </summary>
        private void toolStripComboBoxSelectedPartner_DropDownClosed(object sender, EventArgs e)
        {
            if (this.toolStripComboBoxSelectedPartner.SelectedIndex <= 0)
            {
                this._selectedOfferDocument = null;
                this.reload();
                return;
            }
            string partner = this.toolStripComboBoxSelectedPartner.Items[this.toolStripComboBoxSelectedPartner.SelectedIndex].ToString();
            foreach (IOfferDocument offerDoc in _parfumService.OfferService.OfferDocuments)
            {
                if (offerDoc.PartnerName.Equals(partner))
                {
                    this._selectedOfferDocument = offerDoc;
                    this.reload();
                    return;
                }
            }
            this._selectedOfferDocument = null;
            this.toolStripComboBoxSelectedPartner.SelectedIndex = 0;
        }

        /// <summary>
        /// The list is filtered by text once; this state is not kept, so the next reload or word
        /// change replaces it.
        /// </summary>
        private void tsbTextFilter_Click(object sender, EventArgs e)
        {
            if (this.AppManager.VisualComponentsManager.EditStringShort(string.Empty, "Фильтр по тексту", "Введите несколько символов для фильтрации", out string pattern))
            {
                this.fillOffersByText(pattern);
            }
        }

        /// <summary>
        /// Virtual-mode source: every visible cell is read here from _rowsList and the row's ident.
        /// When the row has no ident, ID 0 is passed to the adapters and the volume cell is null.
        /// Volume uses the "0.0" format, so 50 shows as "50.0".
        /// </summary>
        private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= this._rowsList.Count) return;
            DataGridViewColumn col = this.gingerDataGridView1.Columns[e.ColumnIndex];
            ParfumServiceLocalIdent ident = this.getLocalIdent(this._rowsList[e.RowIndex]);
            if (col.Equals(colAromat))
            {
                e.Value = this._parfumService.LocalAromatAdapter.GetAromatNameProduct(ident?.AromatID ?? 0);
            }
            else if (col.Equals(colDetail))
            {
                e.Value = this._parfumService.LocalDetailAdapter.GetDisplayText(ident?.DetailID ?? 0);
            }
            else if (col.Equals(colOfferName))
            {
                e.Value = this._rowsList[e.RowIndex].NativeName;
            }
            else if (col.Equals(colOfferPrice))
            {
                e.Value = this._rowsList[e.RowIndex].Price;
            }
            else if (col.Equals(colPack))
            {
                e.Value = this._parfumService.LocalPackAdapter.GetLocalName(ident?.PackID ?? 0);
            }
            else if (col.Equals(colPartnerName))
            {
                e.Value = this._rowsList[e.RowIndex].Document.PartnerName;
            }
            else if (col.Equals(colProductType))
            {
                e.Value = this._parfumService.LocalProductTypeAdapter.GetLocalName(ident?.ProductTypeID ?? 0);
            }
            else if (col.Equals(colStatus))
            {
                e.Value = this.getStatusImageOfIdent(ident);
            }
            else if (col.Equals(colVolume))
            {
                e.Value = ident?.Volume.ToString("0.0");
            }
        }

        /// <summary>
        /// Button columns open the wizard or ignore the offer after a confirmation. Value columns
        /// open the matching picker, but the chosen value is kept only when the row already has an
        /// ident. Choosing an aromat for an ident that is not yet specified also fills type, pack
        /// and volume from the offer name.
        /// </summary>
        private void gingerDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= this._rowsList.Count) return;
            DataGridViewColumn col = this.gingerDataGridView1.Columns[e.ColumnIndex];
            ParfumServiceLocalIdent ident = this.getLocalIdent(this._rowsList[e.RowIndex]);
            if (col.Equals(colOfferNameSendWizard))
            {
                this.runOffersWizard(e.RowIndex);
                return;
            }
            else if (col.Equals(colOfferSetIgnored))
            {
                if (this._parfumService.AppManager.Confirm("Хотите исключить это предложение?", MessageLevel.Info) == true)
                {
                    this.setOfferIgnored(e.RowIndex);
                }
            }
            else if (col.Equals(colAromat))
            {
                if (this.selectAromatID(ident?.AromatID ?? 0, out int aromatID))
                {
                    if (ident != null)
                    {
                        ident.AromatID = aromatID;
                        if (ident.IsSpecificated() == false)
                        {
                            this._parfumService.UpdateLocalIdentWithTypePackAndVolume(this._rowsList[e.RowIndex].NativeName, ident);
                        }
                        this.gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
            else if (col.Equals(colDetail))
            {
                if (this.selectDetailID(ident?.DetailID ?? 0, out int detailID))
                {
                    if (ident != null)
                    {
                        ident.DetailID = detailID;
                        this.gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
            else if (col.Equals(colProductType))
            {
                if (this.selectProductTypeID(ident?.ProductTypeID ?? 0, out int productTypeID))
                {
                    if (ident != null)
                    {
                        ident.ProductTypeID = productTypeID;
                        this.gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
            else if (col.Equals(colPack))
            {
                if (this.selectPackID(ident?.PackID ?? 0, out int packID))
                {
                    if (ident != null)
                    {
                        ident.PackID = packID;
                        this.gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
            else if (col.Equals(colVolume))
            {
                if (this.selectVolume(ident?.Volume ?? 0m, out decimal volume))
                {
                    if (ident != null)
                    {
                        ident.Volume = volume;
                        this.gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
        }

        private void gingerDataGridView1_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= this._rowsList.Count) return;
            DataGridViewColumn col = this.gingerDataGridView1.Columns[e.ColumnIndex];
            if (col.Equals(colStatus))
            {
                e.ToolTipText = this.getStatusTextOfIdent(this.getLocalIdent(this._rowsList[e.RowIndex]));
            }
            else if (col.Equals(this.colOfferNameSendWizard))
            {
                e.ToolTipText = "Найти в ZenlaTo.Online";
            }
            else if (col.Equals(this.colOfferSetIgnored))
            {
                e.ToolTipText = "Игнорировать предложение";
            }
        }

        /// <summary>
        /// Rows whose ident has unsaved edits are painted light yellow; all other rows keep the
        /// default style.
        /// </summary>
        private void gingerDataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= this._rowsList.Count) return;
            if (this.getLocalIdent(this._rowsList[e.RowIndex])?.IsEdited() == true)
            {
                e.CellStyle.BackColor = System.Drawing.Color.LightYellow;
            }
        }

        /// <summary>
        /// A new column sorts ascending; clicking the current sort column again reverses the list,
        /// so prices 10, 20, 30 become 30, 20, 10, and the next click restores them.
        /// </summary>
        private void gingerDataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var col = this.gingerDataGridView1.Columns[e.ColumnIndex];
            if (col != this._sortColumn)
            {
                this.sortByColumn(col);
                this.gingerDataGridView1.Invalidate();
            }
            else
            {
                this._rowsList.Reverse();
                this.gingerDataGridView1.Invalidate();
            }
        }

        /// <summary>
        /// The column comes from the current cell and the start value from the current cell's row.
        /// The rows to change are every selected row, which with full-row selection means every
        /// highlighted line.
        /// </summary>
        private void editSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.gingerDataGridView1.CurrentCell == null) return;
            int columnIndex = this.gingerDataGridView1.CurrentCell.ColumnIndex;
            ParfumServiceLocalIdent currentIdent = this.getLocalIdent(this._rowsList[this.gingerDataGridView1.CurrentCell.RowIndex]);
            List<int> indexes = new List<int>();
            foreach (DataGridViewRow row in this.gingerDataGridView1.SelectedRows)
            {
                indexes.Add(row.Index);
            }
            this.editSelectedCells(columnIndex, indexes, currentIdent);
            this.gingerDataGridView1.Invalidate();
        }

        private void sendToFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.gingerDataGridView1.CurrentCell == null) return;
            IOfferRow sourceItem = this._rowsList[this.gingerDataGridView1.CurrentCell.RowIndex];
            this.setSelection(sourceItem.NativeName);
        }

        private void specificationAutoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<int> indexes = new List<int>();
            foreach (DataGridViewRow row in this.gingerDataGridView1.SelectedRows)
            {
                indexes.Add(row.Index);
            }
            this.updateIdentWithTypePackAndVolumes(indexes);
            this.gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// Selected rows are gathered before any change. Each one with an existing ident has all
        /// five values set to zero and is posted at once, not held until save. Rows without an
        /// ident are skipped, because FindIdentOffer does not create one.
        /// </summary>
        private void resetTToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<IOfferRow> selectedOfferRows = new List<IOfferRow>();
            foreach (DataGridViewRow row in this.gingerDataGridView1.SelectedRows)
            {
                selectedOfferRows.Add(this._rowsList[row.Index]);
            }
            foreach (IOfferRow selectedOfferRow in selectedOfferRows)
            {
                ParfumServiceLocalIdent ident = this._parfumService.FindIdentOffer(selectedOfferRow);
                if (ident != null)
                {
                    ident.AromatID = 0;
                    ident.Volume = 0m;
                    ident.DetailID = 0;
                    ident.PackID = 0;
                    ident.ProductTypeID = 0;
                    this._parfumService.PostOfferIdent(selectedOfferRow, ident);
                }
            }
            this.gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// Rows are gathered before the confirmation and the changes, and the list is rebuilt once
        /// at the end instead of removing rows one by one. Each row is marked through the service
        /// and its result is not checked; the reload shows what is left.
        /// </summary>
        private void tsmSetIgnored_Click(object sender, EventArgs e)
        {
            List<IOfferRow> selectedOfferRows = new List<IOfferRow>();
            foreach (DataGridViewRow row in this.gingerDataGridView1.SelectedRows)
            {
                selectedOfferRows.Add(this._rowsList[row.Index]);
            }
            if (this.AppManager.Confirm($"Выбранные строки ({selectedOfferRows.Count}) будут помечены как неиспользуемые и не будут загружаться", MessageLevel.Warning) == false)
            {
                return;
            }
            foreach (IOfferRow selectedOfferRow in selectedOfferRows)
            {
                (this._parfumService.OfferService as OfferServiceDB)?.ExecuteOfferSetIgnored(selectedOfferRow);
            }
            this.reload();
        }

        /// <summary>
        /// Copies the current cell's displayed value, which in virtual mode comes from
        /// CellValueNeeded; a null or empty value leaves the clipboard as it was.
        /// </summary>
        private void copyTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.gingerDataGridView1.CurrentCell != null)
            {
                string text = this.gingerDataGridView1.CurrentCell.Value?.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    Clipboard.SetText(text);
                }
            }
        }
        #endregion        
    }
}
