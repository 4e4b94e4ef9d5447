/*
 * Shows an offer document's rows in a virtual-mode grid. _displayRowsList holds the subset
 * currently shown: all rows, a lexem filter result, ordered rows or new rows. The grid only gets a
 * RowCount and pulls each cell from that list through CellValueNeeded. Assigning OfferDocument
 * runs SetDocument, which adds configured columns, fills the list through Reset, restores saved
 * column widths and subscribes to the document's change event. Quantity edits come back through
 * CellValuePushed into the row object and refresh the total label, while _ignoreColumnWidthChange
 * keeps column rebuilds from being saved as user widths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using res = PMLibWinForms.Properties.Resources;

namespace PMLibWinForms
{
    public partial class OfferRowsViewControl : UserControl
    {
        /// <summary>
        /// Settings key under which column widths are stored per document type; read in SetDocument
        /// and written in dataGridView1_ColumnWidthChanged.
        /// </summary>
        private static readonly string COLUMNS_WITH_KEY = "OfferRowsColumnsWidth";

        /// <summary>
        /// These names are compared with each column's DataPropertyName in CellValueNeeded,
        /// CellValuePushed and CellContentClick to decide which row property a cell shows or edits.
        /// </summary>
        private static readonly string DATA_PROPERTY_NATIVE_NAME = "NativeName";

        private static readonly string DATA_PROPERTY_QUANT = "Quantaty";

        private static readonly string DATA_PROPERTY_NATIVE_PRICE = "NativePrice";

        private static readonly string DATA_PROPERTY_PRICE = "Price";

        private static readonly string DATA_PROPERTY_COMMENT = "Comment";

        private static readonly string DATA_PROPERTY_DEFINED = "IsDefined";

        private static readonly string DATA_PROPERTY_SALE_PRICE = "SalePrice";

        /// <summary>
        /// True while columns are cleared, added or restored from settings, so ColumnWidthChanged
        /// does not store those intermediate widths.
        /// </summary>
        bool _ignoreColumnWidthChange = false;

        IOfferDocument _document = null;

        /// <summary>
        /// Rows currently shown; grid row index i always refers to _displayRowsList[i], so every
        /// handler checks bounds against this list rather than against the document's rows.
        /// </summary>
        List<IOfferRow> _displayRowsList = new List<IOfferRow>();

        public OfferRowsViewControl() {
            // ResetColumns needs dataGridView1 created by InitializeComponent before it can clear
            // and add columns.
            InitializeComponent();
            ResetColumns();
        }

        /// <summary>
        /// The value lives in the toolbar button's Checked state, so the button and the property
        /// cannot disagree; the setter also swaps the button icon.
        /// </summary>
        [UserProperty(true)]
        public bool EnableContextSending {
            get {
                return tsbAutoSearch.Checked;
            }
            set {
                SetEnableContextSending(value);
            }
        }

        public IOfferDocument OfferDocument {
            get {
                return _document;
            }
            set {
                SetDocument(value);
            }
        }

        /// <summary>
        /// Linear search by DataPropertyName; returns null when no column matches, which
        /// SetDocument treats as nothing to show or hide.
        /// </summary>
        DataGridViewColumn ColumnOfSalePrice() {
            for (int i = 0; i < dataGridView1.Columns.Count; ++i) {
                if (DATA_PROPERTY_SALE_PRICE.Equals(dataGridView1.Columns[i].DataPropertyName)) {
                    return dataGridView1.Columns[i];
                }
            }
            return null;
        }

        void ApplyAppVisualStyles(GingerAppManager appManager)
        {
            // The grid is styled only when the application's visual manager is the WinForms
            // manager or a subclass of it; any other manager, or a null styler, leaves the grid as
            // it is.
            if (!ReflectionUtils.IsTypeOrSubClass(appManager.VisualComponentsManager.GetType(), typeof(GingerWinForms.VisualComponentManagerWinForms)))
            {
                return;
            }
            GingerWinForms.VisualStyler styler = ((GingerWinForms.VisualComponentManagerWinForms)appManager.VisualComponentsManager).GetVisualStyler();
            if (styler != null)
            {
                styler.Apply(dataGridView1);
            }
        } 

        void SetOfferRows(List<IOfferRow> lst) {
            // RowCount is zeroed before the list changes so the grid holds no rows that could ask
            // for a stale index; a null list leaves the grid empty.
            dataGridView1.RowCount = 0;
            _displayRowsList.Clear();
            _displayRowsList.TrimExcess();
            if (lst == null) {
                return;
            }
            _displayRowsList.Capacity = lst.Count;
            // Row references are copied into _displayRowsList, so later changes to the passed list
            // do not alter the display; RowCount is set last, once the list is full.
            _displayRowsList.AddRange(lst.ToArray());
            dataGridView1.RowCount = _displayRowsList.Count;
        }

        void SetSuggestions(string[] lexems) {
            AutoCompleteStringCollection coll = new AutoCompleteStringCollection();
            // Replaces the filter box's autocomplete source with the given lexems; SuggestAppend
            // mode in the designer uses this custom source.
            coll.AddRange(lexems);
            toolStripTextBox1.AutoCompleteCustomSource = coll;
        }

        /// <summary>
        /// Field names are compared with existing DataPropertyNames ignoring case, so a field
        /// 'Price' is not added when a column already binds 'price'; columns with an empty
        /// DataPropertyName never count as a match.
        /// </summary>
        void AddColumnByDataField(DataField df) {
            for (int i = 0; i < dataGridView1.Columns.Count; ++i) {
                if (string.IsNullOrEmpty(dataGridView1.Columns[i].DataPropertyName)) {
                    continue;
                }
                if (dataGridView1.Columns[i].DataPropertyName.Equals(df.FieldName, StringComparison.CurrentCultureIgnoreCase)) {
                    return;
                }
            }
            GingerWinForms.GridUtils.AddColumn(dataGridView1, df);
        }

        /// <summary>
        /// Adds one column per field of the document's row set; SetDocument calls this on every
        /// document change, and AddColumnByDataField keeps repeated fields from doubling columns.
        /// </summary>
        void AddConfiguratedColumns()
        {
            if (OfferDocument == null) {
                return;
            }
            for (int i = 0; i < OfferDocument.Rows.FieldsCount; ++i)
            {
                AddColumnByDataField(OfferDocument.Rows.GetField(i));
            }
        }

        /// <summary>
        /// Called for every row the grid enters; with context sending on, the row's native name is
        /// passed to the service as a search name. Virtual so a derived control can change what
        /// entering a row does.
        /// </summary>
        protected virtual void RowEntering(int rowIndex) {
            if (EnableContextSending)
            {
                OfferDocument.Service.SendSearchName(GetOfferRow(rowIndex).NativeName);
            }
        }

        /// <summary>
        /// Rebuilds the fixed columns in display order: defined-marker image, name, quantity,
        /// source price, calculated price, sale price and comment. Only the quantity column is
        /// editable, so CellValuePushed handles that column alone.
        /// </summary>
        void ResetColumns() {
            _ignoreColumnWidthChange = true;
            dataGridView1.Columns.Clear();
            dataGridView1.AutoGenerateColumns = false;

            DataGridViewImageColumn img = new DataGridViewImageColumn();
            img.DataPropertyName = DATA_PROPERTY_DEFINED;
            img.HeaderText = string.Empty;
            // The marker column is a fixed 25 pixels and cannot be resized.
            img.Width = 25;
            img.Resizable = DataGridViewTriState.False;
            dataGridView1.Columns.Add(img);

            DataGridViewTextBoxColumn tb = new DataGridViewTextBoxColumn();
            tb.DataPropertyName = RaltaTec.OfferServiceBase.DN_NATIVE_NAME;
            tb.HeaderText = "Наименование товара";
            tb.Width = 250;
            tb.ReadOnly = true;
            dataGridView1.Columns.Add(tb);

            tb = new DataGridViewTextBoxColumn();
            tb.DataPropertyName = DATA_PROPERTY_QUANT;
            tb.HeaderText = "Заказ";
            tb.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            tb.ReadOnly = false;
            dataGridView1.Columns.Add(tb);

            tb = new DataGridViewTextBoxColumn();
            tb.DataPropertyName = RaltaTec.OfferServiceBase.DN_NATIVE_PRICE;
            tb.HeaderText = "Цена в источнике";
            // Digits are grouped by literal spaces with two decimals, e.g. 1234567.5 shows as 1
            // 234 567.50.
            tb.DefaultCellStyle.Format = "### ### ##0.00";
            tb.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            tb.ReadOnly = true;
            dataGridView1.Columns.Add(tb);

            tb = new DataGridViewTextBoxColumn();
            tb.DataPropertyName = RaltaTec.OfferServiceBase.DN_PRICE;
            tb.HeaderText = "Цена расчета";
            tb.DefaultCellStyle.Format = "### ### ##0.00";
            tb.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            tb.ReadOnly = true;
            dataGridView1.Columns.Add(tb);

            tb = new DataGridViewTextBoxColumn();
            tb.DataPropertyName = RaltaTec.OfferServiceBase.DN_SALE_PRICE;
            tb.HeaderText = "Цена продажи";
            tb.ToolTipText = "Предлагаемая цена продажи согласно правилам наценки предложения";
            tb.DefaultCellStyle.Format = "### ### ##0.00";
            tb.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            tb.ReadOnly = true;
            dataGridView1.Columns.Add(tb);

            tb = new DataGridViewTextBoxColumn();
            tb.DataPropertyName = RaltaTec.OfferServiceBase.DN_COMMENT;
            tb.HeaderText = "Примечание";
            tb.ReadOnly = true;
            dataGridView1.Columns.Add(tb);

            _ignoreColumnWidthChange = false;
            GingerWinForms.GridUtils.StyleGingerGridDefault(dataGridView1);
        }

        void ResetTotalSum() {
            // The count is the document's full row count, not the filtered count; the sum comes
            // from GetOrderNativeSum, e.g. 12345.6 shows as 12 345.60.
            decimal dec = _document.GetOrderNativeSum();
            lblTotalInfo.Text = "Число записей: " + _document.Rows.Count.ToString("### ### ##0") + ". Сумма заказа: " + dec.ToString("### ### ##0.00") + ".";
        }

        void SetDocument(IOfferDocument doc) {
            // Unsubscribes from the previous document first, so an old document no longer repaints
            // this grid.
            if (_document != null) {
                _document.DataSourceChanged -= Document_DataSourceChanged;
            }
            _ignoreColumnWidthChange = true;
            _document = doc;
            lblTotalInfo.Text = string.Empty;
            // With a null document the total is cleared and the method stops with
            // _ignoreColumnWidthChange still set, so later width changes are not saved while no
            // document is assigned.
            if (_document == null) {
                SetOfferRows(null);
                return;
            }
            // Configured columns are added before Reset fills the rows; the sale-price column
            // found by ColumnOfSalePrice is visible only when the service uses averages.
            AddConfiguratedColumns();
            DataGridViewColumn dgvc = ColumnOfSalePrice();
            if (dgvc != null) {
                dgvc.Visible = _document.Service.UseAverages;
            }
            Reset();
            // Saved widths for this document type are applied only after all columns exist; a null
            // default is passed for when nothing was saved.
            GingerWinForms.GridUtils.SetColumnsWithSerializeString(dataGridView1, _document.Service.AppManager.Settings.ReadStringProperty(_document.DocumentTypeID, COLUMNS_WITH_KEY, (string)null));

            _ignoreColumnWidthChange = false;
            _document.DataSourceChanged += Document_DataSourceChanged;

            // Toolbar items follow the service's capabilities: email needs a mail service, the
            // new-items filter needs an is-new marker, and the request button needs CanRequest.
            emailToolStripMenuItem.Enabled = _document.Service.MailService != null;

            tsbFilterNew.Visible = _document.Service.HaveIsNewMarker;
            tsbSaveRequest.Visible = _document.Service.CanRequest;

            if (tsbSaveRequest.Visible)
            {
                // The request button's icon comes from the document config whose ID is read from
                // the service's RequestDocumentConfigID extended property, converted to an integer
                // with 0 as fallback; if the config item or that property is missing, the button
                // gets no image.
                Image im = null;
                GingerCore.Config.ConfigItem ci = _document.Service.AppManager.ConfigManager.Find(new GingerCore.Config.ConfigLocator(typeof(GingerCore.Config.ConfigService), _document.Service.ConfigID));
                if (ci != null)
                {
                    System.Reflection.PropertyInfo pi = ci.GetExtendedPropertyInfo("RequestDocumentConfigID");
                    if (pi != null)
                    {
                        int docConfigId = ValueUtils.ValueAsInteger(pi.GetValue(_document.Service), 0);
                        im = GingerWinForms.VisualComponentManagerWinForms.GetImageSmall(_document.Service.AppManager.ConfigManager.Documents.Find(docConfigId));
                    }
                }
                tsbSaveRequest.Image = im;
            }

            ApplyAppVisualStyles(_document.Service.AppManager);
        }

        /// <summary>
        /// A data-source change only repaints the grid, so cells are pulled again, but the
        /// displayed row list and the total are not rebuilt.
        /// </summary>
        private void Document_DataSourceChanged(object sender, GingerCore.DataControllerEventArgs e) {
            dataGridView1.Invalidate();
        }

        /// <summary>
        /// An empty filter text shows all document rows and returns false; any other text shows the
        /// lexem index's selection for that text and returns true.
        /// </summary>
        bool ExecuteFilter() {
            string s = toolStripTextBox1.Text;
            if (string.IsNullOrEmpty(s))
            {
                SetOfferRows(OfferDocument.Rows);
                return false;
            }
            else
            {                
                SetOfferRows(OfferDocument.IndexLexem.Select(s));
                return true;
            }
        }

        void SetEnableContextSending(bool value) {
            // The bell icon shows the sending state; Checked is what the EnableContextSending
            // getter reads back.
            if (value) {
                tsbAutoSearch.Image = res.bell_go_16;
            } else {
                tsbAutoSearch.Image = res.bell_16;
            }
            tsbAutoSearch.Checked = value;
        }

        /// <summary>
        /// Clears the filter text, shows all rows, reloads autocomplete lexems and recomputes the
        /// total; expects a document to be set.
        /// </summary>
        public void Reset() {
            toolStripTextBox1.Text = string.Empty;
            SetOfferRows(_document.Rows);
            SetSuggestions(_document.IndexLexem.GetLexems());
            ResetTotalSum();
        }

        /// <summary>
        /// Returns null when nothing is shown, no cell is current, or the current row index falls
        /// outside the displayed list.
        /// </summary>
        public IOfferRow GetCurrentOfferRow()
        {
            if (_displayRowsList.Count == 0)
            {
                return null;
            }
            if (dataGridView1.CurrentCell == null)
            {
                return null;
            }
            if (dataGridView1.CurrentCell.RowIndex < 0 || dataGridView1.CurrentCell.RowIndex >= _displayRowsList.Count)
            {
                return null;
            }
            return _displayRowsList[dataGridView1.CurrentCell.RowIndex];
        }

        /// <summary>
        /// The index is a grid row index into the displayed subset, not into the document's full
        /// row list; out of range gives null.
        /// </summary>
        public IOfferRow GetOfferRow(int index)
        {
            if (index < 0 || index >= _displayRowsList.Count)
            {
                return null;
            }
            return _displayRowsList[index];
        }

        /// <summary>
        /// Each cell is resolved by comparing its column's DataPropertyName with the fixed names in
        /// order; the first match supplies that property of the displayed row.
        /// </summary>
        private void dataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
            if (e.RowIndex < 0 || e.RowIndex >= _displayRowsList.Count)
            {
                return;
            }
            if (e.ColumnIndex < 0)
            {
                return;
            }
            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_NATIVE_NAME))
            {
                e.Value = _displayRowsList[e.RowIndex].NativeName;
                     return;
            }

            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_QUANT))
            {
                e.Value = _displayRowsList[e.RowIndex].OrderQuantaty;
                return;
            }

            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_NATIVE_PRICE))
            {
                e.Value = _displayRowsList[e.RowIndex].NativePrice;
                return;
            }

            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_PRICE))
            {
                e.Value = _displayRowsList[e.RowIndex].Price;
                return;
            }

            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_SALE_PRICE))
            {
                e.Value = _displayRowsList[e.RowIndex].SalePrice;
                return;
            }

            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_COMMENT))
            {
                e.Value = _displayRowsList[e.RowIndex].Comment;
                return;
            }

            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_DEFINED))
            {
                // Defined rows show the lit bulb and others the unlit one; clicking this column in
                // CellContentClick sends the row to context.
                if (_displayRowsList[e.RowIndex].Defined == true)
                {
                    e.Value = res.lightbulb_on;
                }
                else
                {
                    e.Value = res.lightbulb;
                }
                return;
            }

            // Columns matching no fixed name are treated as configured fields: the row set maps
            // the name to an internal ID, a non-zero ID yields the row's string value for it, and
            // ID 0 leaves the cell empty.
            int id = OfferDocument.Rows.GetInternalMappingID(dataGridView1.Columns[e.ColumnIndex].DataPropertyName);
            if (id != 0)
            {
                e.Value = _displayRowsList[e.RowIndex].GetStringValue(id);
            }
        }

        private void toolStripTextBox1_KeyDown(object sender, KeyEventArgs e) {
            // Enter applies the filter; marking the key handled and suppressed keeps it from
            // reaching the text box.
            if (e.KeyCode == Keys.Return) {
                e.SuppressKeyPress = true;
                e.Handled = true;
                ExecuteFilter();
            }
        }

        /// <summary>
        /// Clearing the text before filtering makes ExecuteFilter show all rows.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e) {
            toolStripTextBox1.Text = string.Empty;
            ExecuteFilter();
        }

        private void dataGridView1_CellValuePushed(object sender, DataGridViewCellValueEventArgs e) {
            if (e.RowIndex < 0 || e.RowIndex >= _displayRowsList.Count)
            {
                return;
            }
            if (e.ColumnIndex < 0)
            {
                return;
            }

            // Only the quantity column is written back. The value goes through
            // ValueUtils.ValueAsDecimal with the row's current quantity passed as the default, the
            // row object is changed in place, and the total label is recomputed.
            if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_QUANT))
            {
                decimal dec = ValueUtils.ValueAsDecimal(e.Value, _displayRowsList[e.RowIndex].OrderQuantaty);

                _displayRowsList[e.RowIndex].OrderQuantaty = dec;
                ResetTotalSum();
                return;
            }
        }

        private void toolStripButton3_Click(object sender, EventArgs e) {
            // Shows only ordered rows; the filter text is cleared so the box matches what is
            // shown.
            toolStripTextBox1.Text = string.Empty;
            SetOfferRows(_document.GetOrderedRows());
        }

        private void toolStripButton2_Click(object sender, EventArgs e) {
            // Clears the order through the service and recomputes the total; if no ordered rows
            // remain, the display falls back to all rows, otherwise the current display is kept.
            _document.Service.ClearOrderDocument(_document, true);
            ResetTotalSum();
            List<IOfferRow> lst = _document.GetOrderedRows();
            if (lst.Count == 0) {
                toolStripTextBox1.Text = string.Empty;
                ExecuteFilter();
            }
        }
     
        private void toolStripButton4_Click(object sender, EventArgs e) {
        }

        private void toolStripButton4_DropDownOpening(object sender, EventArgs e) {
            originalExportOrderTsb.Enabled = false;
            // Original-format export is enabled only when the source file name ends in xlsx or
            // xls, ignoring case: 'price.XLS' enables it, 'price.csv' does not.
            originalExportOrderTsb.Enabled = _document.SourceFileName.EndsWith("xlsx", StringComparison.CurrentCultureIgnoreCase);
            if (!originalExportOrderTsb.Enabled) {
                originalExportOrderTsb.Enabled = _document.SourceFileName.EndsWith("xls", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        private void standartExportOrderTsb_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Стандартный заказ";
            sfd.Filter = "MS Excel 2007|*.xlsx";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // Uses the first file exporter from the app manager; on success the saved file is
                // opened with its associated program through the shell.
                IExporter exp = _document.Service.AppManager.GetFileExporters()[0];
                if (_document.Service.ExportOrderSimple(_document, exp, sfd.FileName))
                {
                    ShellUtils.OpenFile(sfd.FileName);
                }
            }
            sfd.Dispose();
        }

        private void originalExportOrderTsb_Click(object sender, EventArgs e) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Стандартный заказ";
            sfd.Filter = "MS Excel 2007|*.xlsx";
            // Proposes the source name with an .xlsx extension and looks up an exporter for xlsx
            // and the source extension without its dot, e.g. 'offer.xls' gives 'offer.xlsx' and
            // 'xls'. With no exporter a warning is sent and no dialog is shown.
            sfd.FileName = System.IO.Path.ChangeExtension(_document.SourceFileName, ".xlsx");
            string ext = System.IO.Path.GetExtension(_document.SourceFileName).Substring(1);
            IExporter exp = _document.Service.AppManager.GetFileExporter("xlsx", ext);
            if (exp == null) {
                _document.Service.AppManager.SendMessage("Не найден подходящий экспорт", _document.Service.GetDisplayName(), MessageLevel.Warning);
                return;
            }
            if (sfd.ShowDialog() == DialogResult.OK) {
                if (_document.Service.ExportOrderNative(_document, exp, sfd.FileName)) {
                    ShellUtils.OpenFile(sfd.FileName);
                }
            }
            sfd.Dispose();
        }

        /// <summary>
        /// Every user resize saves the serialized widths of all columns under the document type;
        /// skipped while the flag is raised during column rebuilds.
        /// </summary>
        private void dataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) {
            if (_ignoreColumnWidthChange || _document == null)
            {
                return;
            }
            _document.Service.AppManager.Settings.SaveStringProperty(_document.DocumentTypeID, COLUMNS_WITH_KEY, GingerWinForms.GridUtils.GetColumnsWidthSerializeString(dataGridView1));
        }

        /// <summary>
        /// Only clicks on the defined-marker column act: a defined row's product ID is added to the
        /// global context under the service's product-ID field name, and in every case the row's
        /// name is sent as a search.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex < 0 || e.RowIndex >= _displayRowsList.Count)
            {
                return;
            }
            if (e.ColumnIndex < 0)
            {
                return;
            }
            if (!dataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals(DATA_PROPERTY_DEFINED))
            {
                return;
            }

            if (_displayRowsList[e.RowIndex].Defined)
            {
                OfferDocument.Service.AppManager.GlobalContextAdd(OfferDocument.Service.FieldNameProductID, _displayRowsList[e.RowIndex].ProductID);
            }
            OfferDocument.Service.SendSearchName(_displayRowsList[e.RowIndex].NativeName);
            return;
        }

        private void emailToolStripMenuItem_Click(object sender, EventArgs e) {
            // When the visual manager reports the order sent, the user may clear the ordered
            // quantities; the total and the full row list are then refreshed.
            if (OfferDocument.Service.VisualManager.SendOrder(OfferDocument))
            {
                if (MessageBox.Show("Заказ отправлен. Очистить заказанные позиции в предложении?", "Отправка", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    OfferDocument.ClearOrder();
                    ResetTotalSum();
                    toolStripTextBox1.Text = string.Empty;
                    ExecuteFilter();
                }
            }
        }

        /// <summary>
        /// Writes all document rows, not only displayed ones, to XML with its schema and a table
        /// named by the document ID, then empties and disposes the table and opens the folder
        /// holding the file.
        /// </summary>
        private void ExportXML() {
            using (SaveFileDialog sfd = new SaveFileDialog()) {
                sfd.Filter = "XML files|*.xml";
                sfd.DefaultExt = ".xml";
                if (sfd.ShowDialog() == DialogResult.OK) {
                    DataTable tbl = OfferDocument.Rows.ToDataTable(OfferDocument.DocumentID.ToString(), OfferDocument.Service.GetOfferRowsDataFieldSetForTable());
                    tbl.WriteXml(sfd.FileName, XmlWriteMode.WriteSchema);
                    DataUtils.EmptyDataTable(tbl);
                    tbl.Dispose();
                    ShellUtils.OpenFile(System.IO.Path.GetDirectoryName(sfd.FileName));
                }
            }
        }

        /// <summary>
        /// Sends the current row's name as a search; does nothing when no row is current.
        /// </summary>
        private void SendSearch() {
            IOfferRow or = GetCurrentOfferRow();
            if (or == null) {
                return;
            }
            OfferDocument.Service.SendSearchName(or.NativeName);
        }

        private void tsbRefresh_Click(object sender, EventArgs e) {
            // RowCount is zeroed before reloading so the grid asks for no values while rows are
            // replaced; Reset then rebuilds the list, lexems and total.
            dataGridView1.RowCount = 0;
            _document.ReloadOfferRows();
            Reset();
        }

        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // When the service marks new items, the text of new rows is drawn dark red; indexes
            // outside the displayed list are skipped.
            if (e.RowIndex < 0 || e.RowIndex >= _displayRowsList.Count || !_document.Service.HaveIsNewMarker)
            {
                return;
            }

            if (_displayRowsList[e.RowIndex].IsNew)
            {
                e.CellStyle.ForeColor = Color.DarkRed;
            }
        }

        private void tsbFilterNew_Click(object sender, EventArgs e)
        {
            // Shows only rows flagged as new, taken from the full document in document order
            // regardless of the current filter.
            toolStripTextBox1.Text = string.Empty;
            List<IOfferRow> lst = new List<IOfferRow>();
            foreach (IOfferRow or in _document.Rows)
            {
                if (or.IsNew)
                {
                    lst.Add(or);
                }
            }
            SetOfferRows(lst);
        }

        private void tsbAutoSearch_Click(object sender, EventArgs e)
        {
            // Toggles context sending; turning it on puts the current row into context at once
            // rather than waiting for the next row change.
            EnableContextSending = !EnableContextSending;
            if (EnableContextSending)
            {
                IOfferRow or = GetCurrentOfferRow();
                if (or != null)
                {
                    or.Document.Service.SetOfferRowInContext(or, true);
                }
            }
        }

        private void dataGridView1_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Indexes outside the displayed list are dropped before the overridable RowEntering is
            // called.
            if (e.RowIndex < 0 || e.RowIndex >= _displayRowsList.Count)
            {
                return;
            }
            RowEntering(e.RowIndex);
        }

        private void copyNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the current row's native name to the clipboard; does nothing without a
            // current row inside the displayed list.
            if (dataGridView1.CurrentCell == null)
            {
                return;
            }
            if (dataGridView1.CurrentCell.RowIndex < 0 || dataGridView1.CurrentCell.RowIndex >= _displayRowsList.Count)
            {
                return;
            }
            Clipboard.SetText(_displayRowsList[dataGridView1.CurrentCell.RowIndex].NativeName);
        }

        private void tsbSaveRequest_Click(object sender, EventArgs e)
        {
            // The question comes first: Cancel aborts, Yes clears the order after the request is
            // created, No keeps it. If creating the request fails, nothing is cleared or shown; on
            // success the new request document is opened.
            YesNoCancel confRes = _document.AppManager.ConfirmOrCancel("Очистить текущий заказ в прайс-листе после переноса?");
            if (confRes == YesNoCancel.Cancel)
            {
                return;
            }
            IRequestDocument reqDoc;
            if (!_document.Service.CreateRequestDocumentFromOrder(_document, out reqDoc))
            {
                return;
            }
            if (confRes == YesNoCancel.Yes)
            {
                _document.Service.ClearOrderDocument(_document, false);
                ResetTotalSum();
            }
            _document.AppManager.ShowDocument(reqDoc);
        }

    }
}
