/*
 * Shows a service's price-list documents in a virtual-mode grid. Assigning Service rebuilds the
 * columns from the service's document configuration and then fills _lst, which every grid event
 * reads by row index. Sorting, reloading, creating and opening documents all act on _lst or on the
 * service, then refresh the grid. The profile toolbar drives the service's selection manager, and
 * the drop-down caption doubles as the name of the active profile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaTec;
using GingerWinForms.Grids;
using GingerWinForms;

namespace PMLibWinForms
{
    public partial class OfferDocumentsDetailBrowser : UserControl, GingerCore.IVisualGingerElement, IOfferJournal
    {
        /// <summary>
        /// Backing store for the virtual grid: grid row N shows _lst[N], so RowCount must be kept
        /// equal to _lst.Count whenever the list changes.
        /// </summary>
        private List<IOfferDocument> _lst = new List<IOfferDocument>();

        /// <summary>
        /// Walks every row of the document and counts those whose Defined flag is set; a document
        /// with no rows gives 0.
        /// </summary>
        private int GetDefinedRowsCount(IOfferDocument doc)
        {
            int c = 0;
            for (int i = 0; i < doc.Rows.Count; i++)
            {
                if (doc.Rows[i].Defined)
                {
                    c++;
                }
            }
            return c;
        }

        private IOfferService _service;
        /// <summary>
        /// Field set built from the document configuration; it supplies the data columns, their
        /// formatters, and the lookup that maps a column's DataPropertyName back to a field.
        /// </summary>
        private GingerCore.DataFieldSet _dfs;
        /// <summary>
        /// Extra columns added after the configured ones; they carry no DataPropertyName, so the
        /// formatting and field-lookup code passes them by.
        /// </summary>
        private DataGridViewCheckBoxColumn _colActivity;
        private DataGridViewTextBoxColumn _colDefinedRowsCount;
        private DataGridViewTextBoxColumn _colAllRowsCount;
        private DataGridViewTextBoxColumn _colOrderSum;
        private DataGridViewImageColumn _colState;

        private IContainer components = null;
        private ToolStrip toolStrip1;
        private Panel pnlBottom;
        private GingerDataGridView gingerDataGridView1;
        private Label lblTotal;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton3;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButton4;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel lblProfileCaption;
        private ToolStripDropDownButton tsbProfilesSelect;
        private ToolStripButton tsbSaveProfile;
        private ToolStripButton tsbNewProfile;
        private ToolStripButton tsbDeleteProfile;

        /// <summary>
        /// Tears down the current rows, list and columns before anything else, so a null service or
        /// a missing configuration leaves an empty grid with no columns. RowCount is zeroed before
        /// _lst is cleared so the virtual grid never asks for an index the list no longer has.
        /// </summary>
        private void SetService(IOfferService value)
        {
            gingerDataGridView1.RowCount = 0;
            _lst.Clear();
            gingerDataGridView1.Columns.Clear();

            _service = value;

            if (_service == null) { return; }

            GingerCore.Config.ConfigDocument config = _service.AppManager.ConfigManager.Documents.Find(_service.DocumentTypeID);
            if (config == null) { return; }

            _dfs = new GingerCore.DataFieldSet(_service.AppManager);
            _dfs.RetrieveConfig(config.ConfigFieldSet);

            foreach (GingerCore.DataField f in _dfs)
            {
                // Per-field editability comes from the document configuration, not from the field
                // set itself.
                f.EditableInList = config.IsEditable(f.FieldName);
            }

            GridUtils.ResetColumnsByDataFields(gingerDataGridView1, _dfs, false);
            // Only the exchange-rate, date and partner columns get Programmatic sort mode, and the
            // header-click handler sorts only those columns and the order-sum column.
            foreach (DataGridViewColumn c in gingerDataGridView1.Columns)
            {
                if (c.DataPropertyName.Equals("ExRate"))
                {
                    c.SortMode = DataGridViewColumnSortMode.Programmatic;
                }
                else if (c.DataPropertyName.Equals(_service.FieldNameDocDate))
                {
                    c.SortMode = DataGridViewColumnSortMode.Programmatic;
                }
                else if (c.DataPropertyName.Equals(_service.FieldNamePartnerName))
                {
                    c.SortMode = DataGridViewColumnSortMode.Programmatic;
                }
                else if (c.DataPropertyName.Equals(_service.FieldNamePartnerID))
                {
                    c.SortMode = DataGridViewColumnSortMode.Programmatic;
                }
                else
                {
                    c.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }

            // The matched-rows column exists only when the service allows defining offers;
            // otherwise the field keeps whatever it held before.
            if (_service.AllowDefineOffer)
            {
                _colDefinedRowsCount = new DataGridViewTextBoxColumn();
                _colDefinedRowsCount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                _colDefinedRowsCount.HeaderText = "Записей сопоставлено";
                _colDefinedRowsCount.ReadOnly = true;
                _colDefinedRowsCount.SortMode = DataGridViewColumnSortMode.NotSortable;
                gingerDataGridView1.Columns.Add(_colDefinedRowsCount);
            }

            _colAllRowsCount = new DataGridViewTextBoxColumn();
            _colAllRowsCount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _colAllRowsCount.HeaderText = "Всего записей";
            _colAllRowsCount.ReadOnly = true;
            _colAllRowsCount.SortMode = DataGridViewColumnSortMode.NotSortable;
            gingerDataGridView1.Columns.Add(_colAllRowsCount);

            _colOrderSum = new DataGridViewTextBoxColumn();
            _colOrderSum.DefaultCellStyle.Format = "### ### ##0.00";
            _colOrderSum.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            _colOrderSum.HeaderText = "Сумма заказа";
            _colOrderSum.ReadOnly = true;
            _colOrderSum.SortMode = DataGridViewColumnSortMode.Programmatic;
            gingerDataGridView1.Columns.Add(_colOrderSum);

            // Both of these columns are inserted at index 0, so the activity check box ends up
            // first and the state image second, ahead of all configured columns.
            _colState = new DataGridViewImageColumn();
            _colState.Width = 25;
            _colState.Resizable = DataGridViewTriState.False;
            gingerDataGridView1.Columns.Insert(0, _colState);

            _colActivity = new DataGridViewCheckBoxColumn();
            _colActivity.Width = 25;
            _colActivity.Resizable = DataGridViewTriState.False;
            gingerDataGridView1.Columns.Insert(0, _colActivity);

            // Profile controls are shown only when the service has a selection manager.
            VisibleProfilesButtons(_service.GetSelectionManager() != null);

            GridUtils.StyleGingerGridDefault(gingerDataGridView1);
            VisualStyler visualStyler = VisualStyler.TryGetVisualStyler(_service.AppManager);
            if (visualStyler != null)
            {
                visualStyler.Apply(gingerDataGridView1);
            }
            // Rows are filled last, after all columns and styles are in place.
            ResetList();
        }

        public IOfferService Service
        {
            get
            {
                return _service;
            }
            set
            {
                SetService(value);
            }
        }

        /// <summary>
        /// Refills _lst from the service and resizes the virtual grid to match, then recomputes the
        /// total label. This is the only place _lst is filled, so changes on the service side
        /// appear only after this runs.
        /// </summary>
        private void ResetList()
        {
            gingerDataGridView1.RowCount = 0;
            _lst.Clear();
            _lst.AddRange(_service.OfferDocuments.ToArray());
            gingerDataGridView1.RowCount = _lst.Count;
            lblTotal.Text = "Общая сумма заказов в учетных ценах: " + GetTotalOrderSum().ToString("### ### ##0.00");
        }

        /// <summary>
        /// Adds GetOrderBaseSum over every listed document; an empty list gives 0, and documents of
        /// 100.50 and 20 give 120.50.
        /// </summary>
        private decimal GetTotalOrderSum()
        {
            decimal r = 0;
            for (int i = 0; i < _lst.Count; i++)
            {
                r = r + _lst[i].GetOrderBaseSum();
            }
            return r;
        }

        /// <summary>
        /// The grid stays empty until Service is assigned.
        /// </summary>
        public OfferDocumentsDetailBrowser()
        {
            InitializeComponent();
        }

        private void VisibleProfilesButtons(bool value)
        {
            lblProfileCaption.Visible = value;
            tsbProfilesSelect.Visible = value;
            tsbNewProfile.Visible = value;
            tsbSaveProfile.Visible = value;
            tsbDeleteProfile.Visible = value;
        }

        /// <summary>
        /// Assigning null runs SetService, which empties the grid and list and removes all columns.
        /// </summary>
        public void Release()
        {
            if (Service != null)
            {
                Service = null;
            }
        }

        public bool Closeable
        {
            get
            {
                return true;
            }
        }

        public string Caption
        {
            get
            {
                return "Прайс-листы";
            }
        }

        /// <summary>
        /// Rows outside _lst and columns without a DataPropertyName are left to default formatting.
        /// For configured fields, a formattable field uses its formatter unless GridUtils marks the
        /// column as unformatted. Otherwise a compound field builds its display text from the row's
        /// ValuesController.
        /// </summary>
        private void gingerDataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _lst.Count)
            {
                return;
            }
            if (e.ColumnIndex < 0)
            {
                return;
            }

            string propName = gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName;

            if (String.IsNullOrEmpty(propName))
            {
                return;
            }
            if (_dfs.Contains(propName))
            {
                GingerCore.DataField df = _dfs.Find(propName);
                if (df.IsFormatable && !GridUtils.IsNotFormattedColumn(gingerDataGridView1.Columns[e.ColumnIndex]))
                {
                    e.Value = df.Formatter.GetDisplayValue(e.Value);
                    e.FormattingApplied = true;
                }
                else if (df.IsCompaund)
                {
                    e.Value = ((GingerCore.DataFieldCompaund)df).GetCompaundDisplayValue(_lst[e.RowIndex].ValuesController, e.Value);
                    e.FormattingApplied = true;
                }
            }
        }

        public void Reload()
        {
            ResetList();
        }

        /// <summary>
        /// Значения ячеек: активность, наличие заказа, счетчики записей, сумма заказа и поля заголовка документа
        /// </summary>
        private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _lst.Count)
            {
                return;
            }
            IOfferDocument d = _lst[e.RowIndex];
            DataGridViewColumn c = gingerDataGridView1.Columns[e.ColumnIndex];
            if (c.Equals(_colActivity)) { e.Value = !d.Disabled; }
            else if (c.Equals(_colState)) { e.Value = d.GetOrderExists() ? Properties.Resources.shoppingcart : null; }
            else if (c.Equals(_colDefinedRowsCount)) { e.Value = GetDefinedRowsCount(d); }
            else if (c.Equals(_colAllRowsCount)) { e.Value = d.Rows.Count; }
            else if (c.Equals(_colOrderSum)) { e.Value = d.GetOrderNativeSum(); }
            else if (!String.IsNullOrEmpty(c.DataPropertyName) && d.ValuesController.Contains(c.DataPropertyName))
            {
                e.Value = d.ValuesController[c.DataPropertyName].Value;
            }
        }

        private void gingerDataGridView1_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _lst.Count)
            {
                return;
            }
            string propName = gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName;
            if (!String.IsNullOrEmpty(propName) && _lst[e.RowIndex].ValuesController.Contains(propName))
            {
                _lst[e.RowIndex].ValuesController[propName].Value = e.Value;
            }
        }

        /// <summary>
        /// Repaints the row of a document already in the list and does nothing for one that is not
        /// there; IndexOf finds the first equal entry.
        /// </summary>
        public void RefreshRow(IOfferDocument doc)
        {
            if (_lst.Contains(doc))
            {
                gingerDataGridView1.InvalidateRow(_lst.IndexOf(doc));
            }
        }

        /// <summary>
        /// A double-click on the header row gives index -1 and is ignored.
        /// </summary>
        private void gingerDataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _lst.Count)
            {
                return;
            }
            Service.VisualManager.ShowOfferDocument(_lst[e.RowIndex]);
        }

        /// <summary>
        /// After the service creates the new document, the whole list is reloaded so it appears in
        /// the grid.
        /// </summary>
        private void toolStripButton1_Click(object sender, System.EventArgs e)
        {
            Service.ExecuteNewOffer();
            ResetList();
        }

        private void toolStripButton2_Click(object sender, System.EventArgs e)
        {
            if (gingerDataGridView1.CurrentCell == null)
            {
                return;
            }
            // Opens the document under the current cell.
            Service.VisualManager.ShowOfferDocument(_lst[gingerDataGridView1.CurrentCell.RowIndex]);
        }

        /// <summary>
        /// Sorts _lst in place and then invalidates the grid, so the virtual mode requests every
        /// cell again in the new order. Both partner columns use the same partner sort. This
        /// control keeps no sort direction, so each click makes the same call.
        /// </summary>
        private void gingerDataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex < 0)
            {
                return;
            }
            if (gingerDataGridView1.Columns[e.ColumnIndex].SortMode != DataGridViewColumnSortMode.Programmatic)
            {
                return;
            }
            DataGridViewColumn c = gingerDataGridView1.Columns[e.ColumnIndex];
            // The order-sum column is matched by reference because it has no DataPropertyName.
            if (c.Equals(_colOrderSum))
            {
                OfferServiceBase.SortOfferDocumentByOrderNativeSum(_lst);
            }
            else if (c.DataPropertyName.Equals(_service.FieldNameDocDate))
            {
                OfferServiceBase.SortOfferDocumentsByDate(_lst);
            }
            else if (c.DataPropertyName.Equals(_service.FieldNamePartnerID))
            {
                OfferServiceBase.SortOfferDocumentsByPartner(_lst);
            }
            else if (c.DataPropertyName.Equals(_service.FieldNamePartnerName))
            {
                OfferServiceBase.SortOfferDocumentsByPartner(_lst);
            }
            else if (c.DataPropertyName.Equals("ExRate"))
            {
                OfferServiceBase.SortOfferDocumentByPriceFactor(_lst);
            }
            gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// Only after the user confirms does the service restart; the list is then rebuilt from the
        /// reloaded documents.
        /// </summary>
        private void toolStripButton4_Click(object sender, System.EventArgs e)
        {
            if (Service.AppManager.Confirm("Все прайс-листы будут загружены заново."))
            {
                Service.Restart();
                ResetList();
            }
        }

        private void gingerDataGridView1_OnColumnWithEditButtonClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the menu on every opening: two fixed entries, a separator only when profiles
        /// exist, then one item per profile with its key in Tag. Clearing first drops the items
        /// created at the previous opening.
        /// </summary>
        private void tsbProfilesSelect_DropDownOpening(object sender, System.EventArgs e)
        {
            tsbProfilesSelect.DropDownItems.Clear();
            if (Service.GetSelectionManager() == null) { return; }

            tsbProfilesSelect.DropDownItems.Add("Выбрать все").Click += SelectAll_Click;
            tsbProfilesSelect.DropDownItems.Add("Снять все").Click += UnselectAll_Click;

            GingerCore.CompaundItem[] items = Service.GetSelectionManager().GetProfileItems();
            if (items.Length > 0)
            {
                tsbProfilesSelect.DropDownItems.Add("-");
            }

            for (int i = 0; i < items.Length; i++)
            {
                ToolStripItem itemMenuItem = tsbProfilesSelect.DropDownItems.Add(items[i].DisplayName);
                itemMenuItem.Tag = items[i].Key;
                itemMenuItem.Click += ProfileMenuItem_Click;
            }
        }

        /// <summary>
        /// With no named profile active, save and delete are disabled, because both use the
        /// drop-down caption as the profile name.
        /// </summary>
        private void UnselectAll_Click(object sender, System.EventArgs e)
        {
            tsbProfilesSelect.Text = "Снять все";
            Service.GetSelectionManager().DisableAll(true);
            tsbSaveProfile.Enabled = false;
            tsbDeleteProfile.Enabled = false;
        }

        private void SelectAll_Click(object sender, System.EventArgs e)
        {
            tsbProfilesSelect.Text = "Выбрать все";
            Service.GetSelectionManager().EnableAll(true);
            tsbSaveProfile.Enabled = false;
            tsbDeleteProfile.Enabled = false;
        }

        /// <summary>
        /// The drop-down caption becomes the profile's display name, and save and delete rely on
        /// that name. Save and delete are enabled only here.
        /// </summary>
        private void ProfileMenuItem_Click(object sender, System.EventArgs e)
        {
            tsbProfilesSelect.Text = ((ToolStripItem)sender).Text;
            object profileKey = ((ToolStripItem)sender).Tag;
            Service.GetSelectionManager().EnableByProfile(profileKey, true);
            tsbSaveProfile.Enabled = true;
            tsbDeleteProfile.Enabled = true;
        }

        /// <summary>
        /// Saves under the caption text, which holds the name of the profile chosen last.
        /// </summary>
        private void tsbSaveProfile_Click(object sender, System.EventArgs e)
        {
            Service.GetSelectionManager().Save(tsbProfilesSelect.Text);
        }

        /// <summary>
        /// A cancelled dialog does nothing. A blank or whitespace-only name is rejected with an
        /// error message before the selection manager is called.
        /// </summary>
        private void tsbNewProfile_Click(object sender, System.EventArgs e)
        {
            if (InputUtils.EditStringShort("", "Новый профиль", "Сохранить текущую выборку как профиль под имененем", out string t, null, null))
            {
                if (String.IsNullOrWhiteSpace(t))
                {
                    _service.AppManager.SendMessage("Имя не может быть пустым", "Ошибка", GingerCore.MessageLevel.Error, false, false);
                    return;
                }
                Service.GetSelectionManager().SaveNew(t);
            }
        }

        /// <summary>
        /// After deletion the control falls back to the select-all state, so the stale caption can
        /// no longer be used to save or delete.
        /// </summary>
        private void tsbDeleteProfile_Click(object sender, System.EventArgs e)
        {
            Service.GetSelectionManager().Delete(tsbProfilesSelect.Text);
            tsbProfilesSelect.Text = "Выбрать все";
            Service.GetSelectionManager().EnableAll(true);
            tsbSaveProfile.Enabled = false;
            tsbDeleteProfile.Enabled = false;
        }

        /// <summary>
        /// A click in the activity column flips the document's Disabled flag and tells the tree to
        /// update. In other columns, clicks on columns with no matching field are ignored. Button
        /// columns are matched by exact type, so a subclass of either column type takes neither
        /// branch.
        /// </summary>
        private void gingerDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= gingerDataGridView1.RowCount)
            {
                return;
            }
            IOfferDocument d = _lst[e.RowIndex];
            if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colActivity))
            {
                d.Disabled = !d.Disabled;
                Service.VisualManager.UpdateOffersTree(d);
            }
            else
            {
                GingerCore.DataField f = _dfs.Find(gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName);
                if (f == null) { return; }
                GingerCore.ValueController v = d.ValuesController[f.FieldName];
                DataGridViewColumn c = gingerDataGridView1.Columns[e.ColumnIndex];
                if (c.GetType().Equals(typeof(DataGridViewLableEntityActionButtonsColumn)))
                {
                    DataGridViewLableEntityActionButtonCell buttonCell =
                        gingerDataGridView1[e.ColumnIndex, e.RowIndex] as DataGridViewLableEntityActionButtonCell;
                    // Edit opens the value editor and repaints the row only if the editor returns
                    // true; Reset dismisses the value and always repaints.
                    if (buttonCell.Action == GingerCore.EntityAction.Edit)
                    {
                        if (Service.AppManager.EditValueController(v, null))
                        {
                            gingerDataGridView1.InvalidateRow(e.RowIndex);
                        }
                    }
                    else if (buttonCell.Action == GingerCore.EntityAction.Reset)
                    {
                        v.DismissValue();
                        gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
                else if (c.GetType().Equals(typeof(DataGridViewLabelButtonColumn)))
                {
                    if (Service.AppManager.EditValueController(v, null))
                    {
                        gingerDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the designer's components container when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid runs in virtual mode, so cell values come from CellValueNeeded
        /// and edits go to CellValuePushed. The grid is added first with Fill docking, so it takes
        /// the space left between the toolbar and the bottom panel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OfferDocumentsDetailBrowser));
            this.toolStrip1 = new ToolStrip();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripButton3 = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButton4 = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.lblProfileCaption = new ToolStripLabel();
            this.tsbProfilesSelect = new ToolStripDropDownButton();
            this.tsbSaveProfile = new ToolStripButton();
            this.tsbNewProfile = new ToolStripButton();
            this.tsbDeleteProfile = new ToolStripButton();
            this.pnlBottom = new Panel();
            this.lblTotal = new Label();
            this.gingerDataGridView1 = new GingerDataGridView();
            this.toolStrip1.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            ((ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripButton1,
                this.toolStripButton2,
                this.toolStripButton3,
                this.toolStripSeparator1,
                this.toolStripButton4,
                this.toolStripSeparator2,
                this.lblProfileCaption,
                this.tsbProfilesSelect,
                this.tsbSaveProfile,
                this.tsbNewProfile,
                this.tsbDeleteProfile});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(888, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = Properties.Resources.add;
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(23, 22);
            this.toolStripButton1.Text = "Новый";
            this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = Properties.Resources.check;
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new Size(23, 22);
            this.toolStripButton2.Text = "Открыть";
            this.toolStripButton2.Click += new EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = Properties.Resources.delete;
            this.toolStripButton3.ImageTransparentColor = Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new Size(23, 22);
            this.toolStripButton3.Text = "Удалить";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Image = Properties.Resources.refresh;
            this.toolStripButton4.ImageTransparentColor = Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new Size(23, 22);
            this.toolStripButton4.Text = "Перегрузить все";
            this.toolStripButton4.Click += new EventHandler(this.toolStripButton4_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 25);
            // 
            // lblProfileCaption
            // 
            this.lblProfileCaption.Name = "lblProfileCaption";
            this.lblProfileCaption.Size = new Size(59, 22);
            this.lblProfileCaption.Text = "Профиль";
            // 
            // tsbProfilesSelect
            // 
            this.tsbProfilesSelect.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.tsbProfilesSelect.Image = ((Image)(resources.GetObject("tsbProfilesSelect.Image")));
            this.tsbProfilesSelect.ImageTransparentColor = Color.Magenta;
            this.tsbProfilesSelect.Name = "tsbProfilesSelect";
            this.tsbProfilesSelect.Size = new Size(69, 22);
            this.tsbProfilesSelect.Text = "Текущий";
            this.tsbProfilesSelect.DropDownOpening += new EventHandler(this.tsbProfilesSelect_DropDownOpening);
            // 
            // tsbSaveProfile
            // 
            this.tsbSaveProfile.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbSaveProfile.Enabled = false;
            this.tsbSaveProfile.Image = Properties.Resources.disk_blue;
            this.tsbSaveProfile.ImageTransparentColor = Color.Magenta;
            this.tsbSaveProfile.Name = "tsbSaveProfile";
            this.tsbSaveProfile.Size = new Size(23, 22);
            this.tsbSaveProfile.Text = "Сохранить профиль";
            this.tsbSaveProfile.Click += new EventHandler(this.tsbSaveProfile_Click);
            // 
            // tsbNewProfile
            // 
            this.tsbNewProfile.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbNewProfile.Image = Properties.Resources.disks;
            this.tsbNewProfile.ImageTransparentColor = Color.Magenta;
            this.tsbNewProfile.Name = "tsbNewProfile";
            this.tsbNewProfile.Size = new Size(23, 22);
            this.tsbNewProfile.Text = "Создать профиль";
            this.tsbNewProfile.Click += new EventHandler(this.tsbNewProfile_Click);
            // 
            // tsbDeleteProfile
            // 
            this.tsbDeleteProfile.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbDeleteProfile.Enabled = false;
            this.tsbDeleteProfile.Image = Properties.Resources.delete2;
            this.tsbDeleteProfile.ImageTransparentColor = Color.Magenta;
            this.tsbDeleteProfile.Name = "tsbDeleteProfile";
            this.tsbDeleteProfile.Size = new Size(23, 22);
            this.tsbDeleteProfile.Text = "Удалить профиль";
            this.tsbDeleteProfile.Click += new EventHandler(this.tsbDeleteProfile_Click);
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.lblTotal);
            this.pnlBottom.Dock = DockStyle.Bottom;
            this.pnlBottom.Location = new Point(0, 462);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new Size(888, 26);
            this.pnlBottom.TabIndex = 1;
            // 
            // lblTotal
            // 
            this.lblTotal.AutoSize = true;
            this.lblTotal.Location = new Point(3, 3);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new Size(13, 13);
            this.lblTotal.TabIndex = 0;
            this.lblTotal.Text = "0";
            // 
            // gingerDataGridView1
            // 
            this.gingerDataGridView1.AllowUserToAddRows = false;
            this.gingerDataGridView1.AllowUserToDeleteRows = false;
            this.gingerDataGridView1.AllowUserToResizeRows = false;
            this.gingerDataGridView1.BoldUnsavedRows = false;
            this.gingerDataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridView1.Dock = DockStyle.Fill;
            this.gingerDataGridView1.DoubleBuffered = true;
            this.gingerDataGridView1.Location = new Point(0, 25);
            this.gingerDataGridView1.Name = "gingerDataGridView1";
            this.gingerDataGridView1.RowHeadersVisible = false;
            this.gingerDataGridView1.SelectedCellBackColor = SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellBackColorReadOnly = SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEnable = true;
            this.gingerDataGridView1.SelectedCellForeColor = SystemColors.HighlightText;
            this.gingerDataGridView1.SelectedCellForeColorReadOnly = SystemColors.HighlightText;
            this.gingerDataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridView1.Size = new Size(888, 437);
            this.gingerDataGridView1.TabIndex = 2;
            this.gingerDataGridView1.VirtualMode = true;
            this.gingerDataGridView1.CellContentClick += new DataGridViewCellEventHandler(this.gingerDataGridView1_CellContentClick);
            this.gingerDataGridView1.CellDoubleClick += new DataGridViewCellEventHandler(this.gingerDataGridView1_CellDoubleClick);
            this.gingerDataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(this.gingerDataGridView1_CellFormatting);
            this.gingerDataGridView1.CellValueNeeded += new DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
            this.gingerDataGridView1.CellValuePushed += new DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValuePushed);
            this.gingerDataGridView1.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.gingerDataGridView1_ColumnHeaderMouseClick);
            // 
            // OfferDocumentsDetailBrowser
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.gingerDataGridView1);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.toolStrip1);
            this.Name = "OfferDocumentsDetailBrowser";
            this.Size = new Size(888, 488);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            ((ISupportInitialize)(this.gingerDataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
