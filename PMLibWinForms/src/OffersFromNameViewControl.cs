/*
 * Combines a word list, a word strip and an offer result grid into one panel that is driven by an
 * IOfferService. SetService must run first: it builds the OfferNameProducer, subscribes to its
 * events and restores any saved column layout, and the handlers that call Service or NameProducer
 * expect both to be set. A change to the entered name reloads _infoList, which is the row source
 * for the virtual-mode word grid, then fits the splitter and queries the offers again. Selection
 * changes, edits to the result limit and requery requests from the result grid all end in
 * ResetResult.
 */
using GingerCore;
using GingerWinForms;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms {
    public partial class OffersFromNameViewControl : UserControl {
        /// <summary>
        /// Assigned only through SetService, and null until then; the layout methods return early
        /// while it is null.
        /// </summary>
        private IOfferService _service;
        /// <summary>
        /// Chooses which SelectOffersRows overload ResetResult calls.
        /// </summary>
        private bool _checkResults;
        /// <summary>
        /// Grid row i reads _infoList[i], so the list must be refilled before RowCount is changed.
        /// </summary>
        private readonly List<WordInfo> _infoList = new List<WordInfo>();
        /// <summary>
        /// These columns are added in a fixed order (0 check, 1 state, 2 words, 3 edit), and the
        /// cell handlers switch on those indexes.
        /// </summary>
        private DataGridViewCheckBoxColumn _columnCheck;
        private DataGridViewTextBoxColumn _columnState;
        private DataGridViewTextBoxColumn _columnLexems;
        private DataGridViewButtonColumn _columnEdit;

        public OffersFromNameViewControl() {
            InitializeComponent();
            ResetWordInfoColumns();
            // These lines override the designer values set in InitializeComponent; ResetResult
            // overwrites CheckResultForOtherKeys again on every query.
            offerSearchResultGridControl1.EnableCheck = false;
            offerSearchResultGridControl1.EnableState = false;
            offerSearchResultGridControl1.EnableRowHeaders = false;
            offerSearchResultGridControl1.CheckResultForOtherKeys = true;
            offerSearchResultGridControl1.CheckForOtherKeysEvent +=
                OfferSearchResultGridControl1_CheckForOtherKeysEvent;
            offerSearchResultGridControl1.ChangeColumnsLayoutWanted +=
                OfferSearchResultGridControl1_ChangeColumnsLayoutWanted;
            offerSearchResultGridControl1.EditLimitResults += OfferSearchResultGridControl1_EditLimitResults;
            nameByWordsViewControl1.OnShowDetailChanged += NameByWordsViewControl1_OnShowDetailChanged;
        }

        /// <summary>
        /// The limit is changed through the service, then the query runs again so the grid reflects
        /// the new limit.
        /// </summary>
        private void OfferSearchResultGridControl1_EditLimitResults(object sender, EventArgs e) {
            Service.EditLimitResults();
            ResetResult();
        }

        /// <summary>
        /// The strip is resized first, then the word grid panel is collapsed whenever the strip is
        /// not showing detail.
        /// </summary>
        private void NameByWordsViewControl1_OnShowDetailChanged(object sender, EventArgs e) {
            nameByWordsViewControl1.ResetHeight();
            HideSelectDetail = !nameByWordsViewControl1.ShowDetail;
        }

        /// <summary>
        /// Nothing happens if there are no columns to arrange, no setting slot (SettingID 0) or no
        /// service to store the layout; a null setting from the edit dialog also skips the store
        /// and the restore.
        /// </summary>
        private void OfferSearchResultGridControl1_ChangeColumnsLayoutWanted(object sender, EventArgs e) {
            if (offerSearchResultGridControl1.Grid.Columns.Count == 0) {
                return;
            }

            if (offerSearchResultGridControl1.SettingID == 0) {
                return;
            }

            if (_service == null) {
                return;
            }

            var setting = GridUtils.ColumnsLayoutOrderEdit(offerSearchResultGridControl1.Grid,
                offerSearchResultGridControl1.SettingID);
            if (setting != null) {
                _service.AppManager.Settings.SettingFieldsStore(setting);
                offerSearchResultGridControl1.RestoreColumns(setting);
            }
        }

        /// <summary>
        /// This handler can only set e.Result to true, so a true value that is already set stays
        /// true.
        /// </summary>
        private void OfferSearchResultGridControl1_CheckForOtherKeysEvent(object sender, OfferRowEventArgs e) {
            if (Service.HasOuterRequiedLexem(NameProducer, e.Row)) {
                e.Result = true;
            }
        }

        public OfferNameProducer NameProducer { get; private set; }

        public IOfferService Service => _service;

        /// <summary>
        /// Collapsing Panel1 hides the word grid, and the strip's ShowDetail is kept as its inverse
        /// so both views agree.
        /// </summary>
        public bool HideSelectDetail {
            get => splitContainer1.Panel1Collapsed;
            set {
                splitContainer1.Panel1Collapsed = value;
                nameByWordsViewControl1.ShowDetail = !splitContainer1.Panel1Collapsed;
            }
        }

        /// <summary>
        /// Setting this requeries immediately once a NameProducer exists.
        /// </summary>
        public bool CheckResults {
            get => _checkResults;
            set => SetCheckResults(value);
        }


        public void ResetNameByWordViewHeight() {
            nameByWordsViewControl1.ResetHeight();
        }


        /// <summary>
        /// Columns are built here instead of in the designer, and AutoGenerateColumns is turned off
        /// so the grid adds no columns of its own.
        /// </summary>
        private void ResetWordInfoColumns() {
            gridWordInfos.Columns.Clear();
            gridWordInfos.AutoGenerateColumns = false;
            _columnCheck = new DataGridViewCheckBoxColumn();
            _columnCheck.Width = 25;
            _columnCheck.Resizable = DataGridViewTriState.False;
            gridWordInfos.Columns.Add(_columnCheck);
            _columnState = new DataGridViewTextBoxColumn();
            _columnState.Width = 25;
            _columnState.Resizable = DataGridViewTriState.False;
            _columnState.ReadOnly = true;
            gridWordInfos.Columns.Add(_columnState);
            _columnLexems = new DataGridViewTextBoxColumn();
            _columnLexems.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _columnLexems.ReadOnly = true;
            gridWordInfos.Columns.Add(_columnLexems);
            _columnEdit = new DataGridViewButtonColumn();
            _columnEdit.Width = 25;
            _columnEdit.Resizable = DataGridViewTriState.False;
            gridWordInfos.Columns.Add(_columnEdit);
        }


        /// <summary>
        /// Setting RowCount makes the virtual grid pull its cells through CellValueNeeded. The
        /// summed row heights plus Panel1's vertical margin set the splitter, capped at half the
        /// container height: with a 400 px container, 5 rows of 22 px and no margin give 110, so
        /// the distance is 111; 12 rows give 264, so the distance is 200.
        /// </summary>
        private void ResetWordInfoRows() {
            _infoList.Clear();
            _infoList.AddRange(NameProducer.GetWordInfos(true));
            gridWordInfos.RowCount = _infoList.Count;
            int height = splitContainer1.Panel1.Margin.Vertical;
            for (int i = 0; i < gridWordInfos.Rows.Count; i++) {
                height += gridWordInfos.Rows[i].Height;
            }

            if (height < (splitContainer1.Height / 2)) {
                splitContainer1.SplitterDistance = height + 1;
            } else {
                splitContainer1.SplitterDistance = splitContainer1.Height / 2;
            }
        }

        /// <summary>
        /// SettingID is cleared before offerSearchResultGridControl1.SetService, so a nonzero
        /// SettingID after that call was assigned during it, and that layout is restored. A null
        /// value clears NameProducer and returns without touching the result grid.
        /// </summary>
        public void SetService(IOfferService value) {
            offerSearchResultGridControl1.SettingID = 0;
            NameProducer = null;
            _service = value;

            if (_service == null) {
                return;
            }

            NameProducer = new OfferNameProducer(_service);
            NameProducer.InputNameChanged += NameProducer_InputNameChanged;
            NameProducer.SelectionChanged += NameProducer_SelectionChanged;
            offerSearchResultGridControl1.SetService(_service);
            // Quick order is enabled only when the service has a MailService.
            offerSearchResultGridControl1.EnableQuickOrder = (_service.MailService != null);
            if (offerSearchResultGridControl1.SettingID != 0) {
                var setting = new SettingFieldsSet(offerSearchResultGridControl1.SettingID);
                _service.AppManager.Settings.SettingFieldsRestore(setting);
                offerSearchResultGridControl1.RestoreColumns(setting);
            }

            nameByWordsViewControl1.DrawAsLabel = _service.LexemsInLabelStyle;
        }

        /// <summary>
        /// The id is kept on the result grid so later layout edits in ChangeColumnsLayoutWanted are
        /// stored under the same id.
        /// </summary>
        public void RestoreResultColumnsLayout(int settingsID) {
            if (_service == null) {
                return;
            }

            if (settingsID == 0) {
                return;
            }

            offerSearchResultGridControl1.SettingID = settingsID;
            var setting = new SettingFieldsSet(offerSearchResultGridControl1.SettingID);
            _service.AppManager.Settings.SettingFieldsRestore(setting);
            offerSearchResultGridControl1.RestoreColumns(setting);
        }

        /// <summary>
        /// Repainting makes gridWordInfos read Selected again through CellValueNeeded; the offers
        /// are then queried again.
        /// </summary>
        private void NameProducer_SelectionChanged(object sender, EventArgs e) {
            nameByWordsViewControl1.Invalidate(true);
            gridWordInfos.Invalidate();
            ResetResult();
        }

        private void NameProducer_InputNameChanged(object sender, EventArgs e) {
            // The strip gets GetWordInfos(false), while the grid rows come from GetWordInfos(true)
            // in ResetWordInfoRows.
            nameByWordsViewControl1.SetWords(NameProducer.GetWordInfos(false));
            ResetWordInfoRows();
            ResetResult();
        }

        private void SetCheckResults(bool value) {
            _checkResults = value;
            if (NameProducer != null) {
                ResetResult();
            }
        }

        /// <summary>
        /// Without CheckResults, offers are chosen by the selected and excluded lexems, and
        /// CheckResultForOtherKeys is set to the inverse of the returned flag. With CheckResults,
        /// the whole producer is passed with true and the other-key check is switched off.
        /// </summary>
        private void ResetResult() {
            if (CheckResults == false) {
                bool checkResults;
                var list = Service.SelectOffersRows(NameProducer.GetSelectLexems(), NameProducer.GetExceptLexems(),
                    out checkResults);
                offerSearchResultGridControl1.CheckResultForOtherKeys = !checkResults;
                offerSearchResultGridControl1.SetResultList(list, checkResults);
            } else {
                bool checkResults;
                var list = Service.SelectOffersRows(NameProducer, out checkResults, true);
                offerSearchResultGridControl1.CheckResultForOtherKeys = false;
                offerSearchResultGridControl1.SetResultList(list, checkResults);
            }
        }

        private void gridWordInfos_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
            // Requests outside the list are ignored. Only columns 0 and 2 get values; column 1
            // stays empty and column 3 gets its text in CellFormatting.
            if ((e.RowIndex < 0) || (e.RowIndex >= _infoList.Count)) {
                return;
            }

            if (e.ColumnIndex == 0) {
                e.Value = _infoList[e.RowIndex].Selected;
            } else if (e.ColumnIndex == 2) {
                e.Value = _infoList[e.RowIndex].OutputWords.ToDisplayString(", ");
            }
        }

        private void gridWordInfos_CellContentClick(object sender, DataGridViewCellEventArgs e) {
            if ((e.RowIndex < 0) || (e.RowIndex >= _infoList.Count)) {
                return;
            }

            // The cell is not written directly; the new Selected value is read back through
            // CellValueNeeded on repaint. A confirmed edit dialog also selects the word.
            if (e.ColumnIndex == 0) {
                _infoList[e.RowIndex].SetSelectedWithEvent(!_infoList[e.RowIndex].Selected);
            } else if (e.ColumnIndex == 3) {
                if (_service.EditWordInfoDialog(_infoList[e.RowIndex])) {
                    _infoList[e.RowIndex].SetSelectedWithEvent(true);
                }
            }
        }

        private void nameByWordsViewControl1_WordInfoDetail(object sender, WordInfoEventArgs e) {
            // The dialog result is ignored here, whereas the grid's edit button selects the word
            // on a true result.
            _service.EditWordInfoDialog(e.Info);
        }

        private void gridWordInfos_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) {
        }

        private void gridWordInfos_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
            if ((e.RowIndex < 0) || (e.RowIndex >= _infoList.Count)) {
                return;
            }

            // The selection colour is set as well, because the designer's selection style would
            // otherwise show the default text colour when the row is selected.
            if (e.ColumnIndex == 2) {
                if (_infoList[e.RowIndex].State == WordInfoState.Exception) {
                    e.CellStyle.ForeColor = Color.DarkBlue;
                    e.CellStyle.SelectionForeColor = Color.DarkBlue;
                } else if (_infoList[e.RowIndex].State == WordInfoState.Unknown) {
                    e.CellStyle.ForeColor = Color.DarkGray;
                    e.CellStyle.SelectionForeColor = Color.DarkGray;
                }
            } else if (e.ColumnIndex == 3) {
                // The edit button shows "+" when SynonimID is 0 and "..." otherwise.
                if (_infoList[e.RowIndex].SynonimID == 0) {
                    e.Value = "+";
                } else {
                    e.Value = "...";
                }
            }
        }

        /// <summary>
        /// Requery requests from the result grid go through the same path as selection changes.
        /// </summary>
        private void offerSearchResultGridControl1_NeedRequery(object sender, EventArgs e) {
            ResetResult();
        }
    }
}
