/*
 * Shows supplier offer rows in a virtual-mode grid. The control holds a list of IOfferRow, and the
 * grid gets each cell's value through CellValueNeeded, which reads straight from that list, so
 * every change to the list must be followed by resetting the grid's row count or invalidating it.
 * SetService binds the fixed columns to the service's field names, adds its extra fields, reads
 * its exchange rate and decides whether the product-mapping column can be used. RestoreColumns
 * then puts the check, state, price and button columns in place. Rows arrive through
 * SetResultList, SetRows, Add or AddRange, and header clicks re-sort the same list in place. Cell
 * clicks and context-menu items call into each row's own service for orders, the basket, product
 * mapping and word rules, while other actions are handed to the host through events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using GingerWinForms;
using PMLibWinForms.Properties;

namespace PMLibWinForms
{
    public partial class OfferSearchResultGridControl : UserControl
    {
        /// <summary>
        /// Sets alignment for the numeric and order columns and lets the mapping column select and
        /// dismiss. SetService hides and locks the mapping column again unless the service supplies
        /// a product formatter, so these flags hold only until a service is set.
        /// </summary>
        public OfferSearchResultGridControl()
        {
            InitializeComponent();

            priceColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            columnNativePrice.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            columnOrder.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            columnDefine.AllowSelect = true;
            columnDefine.AllowDismiss = true;

            GridUtils.StyleGingerGridDefault(gingerDataGridView1);
        }

        /// <summary>
        /// Backing list that CellValueNeeded reads by row index. SetResultList replaces it with the
        /// caller's own list rather than a copy, so a later Clear or Add also changes the caller's
        /// list.
        /// </summary>
        private List<IOfferRow> _resultList = new List<IOfferRow>();

        public GingerWinForms.Grids.GingerDataGridView Grid
        {
            get
            {
                return gingerDataGridView1;
            }
        }

        /// <summary>
        /// When true, CellFormatting asks the CheckForOtherKeysEvent handlers about each row and
        /// greys its text when they report a match.
        /// </summary>
        private bool _checkResult = false;
        /// <summary>
        /// Zero hides the column setup button and any other value shows it; see SetSettingID.
        /// </summary>
        private int _settingID = 0;

        public int SettingID
        {
            get { return _settingID; }
            set
            {
                SetSettingID(value);
            }
        }

        public List<IOfferRow> ResultList
        {
            get
            {
                return _resultList;
            }
        }

        /// <summary>
        /// Example: SettingID = 5 shows the column setup button, and SettingID = 0 hides it. The
        /// value itself is only stored here.
        /// </summary>
        private void SetSettingID(int value)
        {
            _settingID = value;
            EnableColumnsSetup = (_settingID != 0);
        }

        /// <summary>
        /// Multiplier for the rate column: each cell shows Price times this value. At 1.0 that
        /// column matches the price column until SetService reads the service's rate or the user
        /// enters one through button3.
        /// </summary>
        decimal _outputExrate = 1.0M;

        public bool EnableCheck
        {
            get { return columnCheck.Visible; }
            set
            {
                columnCheck.Visible = value;
            }
        }

        public bool EnableState
        {
            get { return columnState.Visible; }
            set
            {
                columnState.Visible = value;
            }
        }

        public bool EnableRowHeaders
        {
            get { return gingerDataGridView1.RowHeadersVisible; }
            set
            {
                gingerDataGridView1.RowHeadersVisible = value;
            }
        }

        public bool EnableQuickOrder
        {
            get { return columnQuickOrder.Visible; }
            set
            {
                columnQuickOrder.Visible = value;
            }
        }

        public bool EnableBasket
        {
            get { return columnBasket.Visible; }
            set
            {
                columnBasket.Visible = value;
            }
        }

        /// <summary>
        /// Enables or disables the exclude menu item, which also carries the Delete shortcut.
        /// </summary>
        public bool EnableAddExceptions
        {
            get
            {
                return excludeToolStripMenuItem.Enabled;
            }
            set
            {
                excludeToolStripMenuItem.Enabled = value;
            }
        }

        /// <summary>
        /// The repaint is needed because greying happens only in CellFormatting, and that runs
        /// again only when cells are redrawn.
        /// </summary>
        private void SetCheckResult(bool value)
        {
            _checkResult = value;
            gingerDataGridView1.Invalidate();
        }

        public IGingerFormatter ProductFormatter { get; set; }

        /// <summary>
        /// button1 is the Excel export button in the bottom panel.
        /// </summary>
        public bool EnableExport
        {
            get
            {
                return button1.Visible;
            }
            set
            {
                button1.Visible = value;
            }
        }

        /// <summary>
        /// button2 is the column setup button; SetSettingID also switches it.
        /// </summary>
        public bool EnableColumnsSetup
        {
            get
            {
                return button2.Visible;
            }
            set
            {
                button2.Visible = value;
            }
        }

        public bool EnableEditLimitResults
        {
            get
            {
                return btnEditLimitResults.Visible;
            }
            set
            {
                btnEditLimitResults.Visible = value;
            }
        }


        /// <summary>
        /// Read only by RestoreColumns, which then moves the price column right after the check and
        /// state columns.
        /// </summary>
        public bool PriceColumnIsFirst { get; set; }

        public void ApplyVisualStyles(VisualStyler vs)
        {
            if(vs != null)
            {
                vs.Apply(gingerDataGridView1);
            }
            
        }

        /// <summary>
        /// Chooses the key SetResultList uses to sort a new list; header clicks can re-sort it
        /// afterwards whatever this value is.
        /// </summary>
        [Configurable]
        public bool SortByNativePrice { get; set; }

        public bool CheckResultForOtherKeys
        {
            get { return _checkResult; }
            set
            {
                SetCheckResult(value);
            }
        }

        /// <summary>
        /// Raised from CellFormatting for every formatted cell while CheckResultForOtherKeys is
        /// true, so handlers run on each repaint. A true Result on the event args greys that row's
        /// text.
        /// </summary>
        public event EventHandler<OfferRowEventArgs> CheckForOtherKeysEvent;

        public event EventHandler ChangeColumnsLayoutWanted;

        public event EventHandler EditLimitResults;

        /// <summary>
        /// Raised from the exclude menu with the words the user picked, and only when at least one
        /// word was picked.
        /// </summary>
        public event EventHandler<StringArrayEventArgs> AddExceptions;

        /// <summary>
        /// Raised after a word combination or a word rule is saved from the context menu, so the
        /// host can run the search again.
        /// </summary>
        public event EventHandler NeedRequery;

        /// <summary>
        /// The fixed columns are bound to the service's data names before the null check, so they
        /// are bound even when the service has no extra field set.
        /// </summary>
        private void UpdateColumns(ConfigDataFieldSet cdf)
        {
            columnNamtiveName.DataPropertyName = OfferServiceBase.DN_NATIVE_NAME;
            columnNativeID.DataPropertyName = OfferServiceBase.DN_NATIVE_ID;
            columnOrder.DataPropertyName = OfferServiceBase.DN_ORDER;
            columnNativePrice.DataPropertyName = OfferServiceBase.DN_NATIVE_PRICE;            
            priceColumn.DataPropertyName = OfferServiceBase.DN_PRICE;
            columnDate.DataPropertyName = OfferServiceBase.DF_DOCDATE;
            columnPartner.DataPropertyName = OfferServiceBase.DF_PARTNERNAME;

            this.columnDefine.DataPropertyName = OfferServiceBase.DN_PRODUCT_ID;

            if (cdf == null)
            {
                return;
            }

            // For each extra field, an existing column bound to the same data name gets a new
            // caption and read-only flag; otherwise a new column is added for it.
            for (int index = 0; index < cdf.Count; index++)
            {
                DataGridViewColumn cl = GridUtils.GetGridColumnByDataProperty(this.Grid, cdf[index].ColumnName);
                if (cl == null)
                {
                    DataGridViewColumn col = GridUtils.AddColumn(Grid, cdf[index]);
                    col.ReadOnly = cdf[index].ReadOnly;
                }
                else
                {
                    cl.HeaderText = cdf[index].Caption;
                    cl.ReadOnly = cdf[index].ReadOnly;
                }
            }
        }


        /// <summary>
        /// A null service is ignored entirely, so the previous columns, rate and mapping state
        /// stay.
        /// </summary>
        public void SetService(IOfferService service)
        {
            if (service == null)
            {
                return;
            }

            UpdateColumns(service.GetConfigDataFieldSet());

            // Only OfferServiceBase carries an output rate; for other service types the rate
            // already held in _outputExrate stays.
            if (ReflectionUtils.IsTypeOrSubClass(service.GetType(), typeof(OfferServiceBase), null))
            {
                _outputExrate = ((OfferServiceBase)service).OutputPriceExrate;
            }

            EnableBasket = service.UseBasket;

            // The mapping column starts hidden with every action off. It is switched on below only
            // when a product formatter can be built, because CellFormatting needs that formatter
            // to show a product instead of a bare ID.
            columnDefine.Visible = false;
            columnDefine.AllowNew = false;
            columnDefine.AllowSelect = false;
            columnDefine.AllowDismiss = false;

            // The product service is found by this exact property name through reflection. A
            // service without such a property, or one whose value is not a ProductService, leaves
            // mapping off.
            System.Reflection.PropertyInfo pi = service.GetType().GetProperty("SericeProduct");
            if(pi != null)
            {
                ProductService pm = pi.GetValue(service) as ProductService;
                if(pm != null)
                {
                    ProductFormatter = pm.CreateFormatter();
                    if(ProductFormatter != null)
                    {
                        columnDefine.Visible = true;
                        columnDefine.AllowNew = false;
                        columnDefine.AllowSelect = true;
                        columnDefine.AllowDismiss = true;
                    }
                }
            }


            // Styles are applied only when the application's visual component manager is the
            // WinForms one.
            if(ReflectionUtils.IsTypeOrSubClass(service.AppManager.VisualComponentsManager.GetType(),typeof(VisualComponentManagerWinForms),null))
            {
                VisualStyler vs = ((VisualComponentManagerWinForms)service.AppManager.VisualComponentsManager).GetVisualStyler();
                if(vs != null)
                {
                    ApplyVisualStyles(vs);
                }
            }
        }

        /// <summary>
        /// Call after SetService and after the Enable flags are set. The saved layout is restored
        /// first, and then the fixed columns are forced into place on top of it. Example: with
        /// check and state on and PriceColumnIsFirst set, check goes to 0, state to 1 and price to
        /// 2. With only state on, state goes to 0 and price to 1.
        /// </summary>
        public void RestoreColumns(SettingFieldsSet sfs)
        {
            GridUtils.ColumnsLayoutRestore(gingerDataGridView1, sfs);
            int columnIndex = 0;
            if (EnableCheck)
            {
                columnCheck.Visible = true;
                columnCheck.DisplayIndex = 0;
                columnIndex = 1;
            }
            else
            {
                columnCheck.Visible = false;
            }

            if (EnableState)
            {
                columnState.Visible = true;
                columnState.DisplayIndex = columnIndex;
                columnIndex++;
            }
            else
            {
                columnState.Visible = false;
            }

            if (PriceColumnIsFirst)
            {
                priceColumn.DisplayIndex = columnIndex;
            }

            // Both button columns are moved to the last display position. When both are on, the
            // basket is moved second, so it ends up last with quick order just before it.
            if (EnableQuickOrder)
            {
                columnQuickOrder.Visible = true;
                columnQuickOrder.DisplayIndex = gingerDataGridView1.ColumnCount - 1;
            }
            else
            {
                columnQuickOrder.Visible = false;
            }

            if (EnableBasket)
            {
                columnBasket.Visible = true;
                columnBasket.DisplayIndex = gingerDataGridView1.ColumnCount - 1;
            }
            else
            {
                columnBasket.Visible = false;
            }

        }

        public void Clear()
        {
            // The row count is zeroed before the list is cleared, so the grid stops asking for
            // rows that no longer exist.
            Grid.RowCount = 0;
            ResultList.Clear();
            lblTotal.Text = string.Empty;
        }

        public void Add(IOfferRow row)
        {
            // Zeroing and then restoring the row count makes the virtual grid rebuild its rows and
            // request every value again. AddRange works the same way, and neither one sorts or
            // updates the total label.
            Grid.RowCount = 0;
            ResultList.Add(row);
            Grid.RowCount = ResultList.Count;
        }

        public void AddRange(IOfferRow[] rows)
        {
            Grid.RowCount = 0;
            ResultList.AddRange(rows);
            Grid.RowCount = ResultList.Count;
        }

        /// <summary>
        /// Null clears the control. Otherwise the list is kept as it is, sorted in place by native
        /// price or by price according to SortByNativePrice, and its count is shown in the total
        /// label.
        /// </summary>
        public void SetResultList(List<IOfferRow> lst,bool resultsAreLimit = false)
        {
            if (lst == null)
            {
                Clear();
                return;
            }

            this.Grid.RowCount = 0;
            this._resultList = lst;
            if(SortByNativePrice)
            {
                RaltaTec.OfferServiceBase.SortOfferRowsByNativePrice(this._resultList);
            }
            else
            {
                RaltaTec.OfferServiceBase.SortOfferRowsByPrice(this._resultList);
            }
            
            this.Grid.RowCount = _resultList.Count;

            lblTotal.Text = String.Format(Resources.strSearchResultTotal, _resultList.Count);
            // The colour is reset to normal here in case an earlier limited result turned it red;
            // a limited result adds a warning prefix and turns it red again.
            lblTotal.ForeColor = SystemColors.ControlText;

            if(resultsAreLimit)
            {
                lblTotal.Text = "Ограничение результатов! " + lblTotal.Text;
                lblTotal.ForeColor = Color.Red;
            }
            
        }

        /// <summary>
        /// Unlike SetResultList, this copies the rows into the current list, does not sort them and
        /// does not zero the row count first.
        /// </summary>
        public void SetRows(IOfferRow[] rows)
        {
            _resultList.Clear();
            _resultList.AddRange(rows);
            this.Grid.RowCount = _resultList.Count;
            lblTotal.Text = "Всего записей: " + _resultList.Count.ToString();
        }

        /// <summary>
        /// Finds a cell's value by comparing the column object itself with each fixed column, so
        /// changing a fixed column's name or binding does not change what it shows. A row outside
        /// the list gives null.
        /// </summary>
        private object GetValueByIndex(int columnIndex, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= ResultList.Count)
            {
                return null;
            }

            if (Grid.Columns[columnIndex].Equals(columnCheck))
            {
                return false;
            }

            if (Grid.Columns[columnIndex].Equals(columnState))
            {
                return null;
            }

            if (Grid.Columns[columnIndex].Equals(priceColumn))
            {
                return ResultList[rowIndex].Price;
            }

            if (Grid.Columns[columnIndex].Equals(columnNamtiveName))
            {
                return ResultList[rowIndex].NativeName;
            }

            if (Grid.Columns[columnIndex].Equals(columnNativePrice))
            {
                return ResultList[rowIndex].NativePrice;
            }

            if (Grid.Columns[columnIndex].Equals(columnOrder))
            {
                return ResultList[rowIndex].OrderQuantaty;
            }

            if (Grid.Columns[columnIndex].Equals(columnDate))
            {
                return ResultList[rowIndex].Document.DocumentDate;
            }

            if (Grid.Columns[columnIndex].Equals(columnPartner))
            {
                return ResultList[rowIndex].Document.PartnerName;
            }

            if (Grid.Columns[columnIndex].Equals(columnNativeID))
            {
                return ResultList[rowIndex].NativeID;
            }

            if (Grid.Columns[columnIndex].Equals(columnDefine))
            {
                return ResultList[rowIndex].ProductID;
            }

            // The value is computed rather than stored. With Price 120 and a rate of 0.5 the cell
            // shows 60, so a change of rate only needs a repaint.
            if(Grid.Columns[columnIndex].Equals(this.columnOutputExratePrice))
            {
                return this.ResultList[rowIndex].Price * this._outputExrate;
            }

            // Any other column bound to a data name, such as the service's extra fields, is
            // resolved through the document's mapping. An ID of 0 means the document has no such
            // field, and the cell shows an empty string.
            string n = Grid.Columns[columnIndex].DataPropertyName;

            if (!string.IsNullOrEmpty(n))
            {
                int id = ResultList[rowIndex].Document.Rows.GetInternalMappingID(Grid.Columns[columnIndex].DataPropertyName);
                if (id == 0)
                {
                    return string.Empty;
                }

                return ResultList[rowIndex].GetStringValue(id);
            }

            return null;
        }

        private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            e.Value = GetValueByIndex(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// Sorts the shared list in place and repaints; the row count does not change, so no rows
        /// need rebuilding. The rate column sorts by price, because its values are price times one
        /// rate. Columns not listed here keep their current order but are still repainted.
        /// </summary>
        private void SortResultByColumnIndex(int columnIndex)
        {
            if (Grid.Columns[columnIndex].Equals(priceColumn))
            {
                RaltaTec.OfferServiceBase.SortOfferRowsByPrice(_resultList);
            }
            else
            {
                if (Grid.Columns[columnIndex].Equals(columnNamtiveName))
                {
                    RaltaTec.OfferServiceBase.SortOfferRowsByNativeName(_resultList);
                }
                else
                {
                    if (Grid.Columns[columnIndex].Equals(columnNativePrice))
                    {
                        RaltaTec.OfferServiceBase.SortOfferRowsByNativePrice(_resultList);
                    }
                    else
                    {
                        if (Grid.Columns[columnIndex].Equals(columnDate))
                        {
                            RaltaTec.OfferServiceBase.SortOfferRowsByDocumentDate(_resultList);
                        }
                        else
                        {
                            if (Grid.Columns[columnIndex].Equals(columnPartner))
                            {
                                RaltaTec.OfferServiceBase.SortOfferRowsByDocumentPartnerName(_resultList);
                            }
                            else
                            {
                                if(Grid.Columns[columnIndex].Equals(this.columnOutputExratePrice))
                                {
                                    RaltaTec.OfferServiceBase.SortOfferRowsByPrice(_resultList);
                                }
                            }
                        }
                    }
                }
            }

            gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// Only the order column writes back: the typed text is parsed as a decimal and stored as
        /// the row's order quantity. Text that fails to parse, a null value or a row outside the
        /// list leaves the row unchanged.
        /// </summary>
        private void gingerDataGridView1_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= ResultList.Count)
            {
                return;
            }

            if (e.Value == null)
            {
                return;
            }

            if (Grid.Columns[e.ColumnIndex].Equals(columnOrder))
            {
                decimal val;
                if (decimal.TryParse(e.Value.ToString(), out val))
                {
                    ResultList[e.RowIndex].OrderQuantaty = val;
                }
                
            }
            
        }
        
        private void gingerDataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            SortResultByColumnIndex(e.ColumnIndex);
        }

        /// <summary>
        /// This runs for every cell being painted, so the other-keys check is raised once per cell,
        /// not once per row.
        /// </summary>
        private void gingerDataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.RowIndex < ResultList.Count)
            {
                if (CheckResultForOtherKeys)
                {
                    OfferRowEventArgs ea = new OfferRowEventArgs(ResultList[e.RowIndex]);
                    if (CheckForOtherKeysEvent != null)
                    {
                        CheckForOtherKeysEvent(this, ea);
                    }

                    if (ea.Result)
                    {
                        e.CellStyle.ForeColor = System.Drawing.SystemColors.GrayText;
                    }
                }

                // The mapping column's raw value is a product ID from CellValueNeeded. Here the
                // formatter turns it into display text; without a formatter the ID is shown as it
                // is.
                if(Grid.Columns[e.ColumnIndex].Equals(this.columnDefine))
                {
                    if (ProductFormatter != null)
                    {
                        e.Value = this.ProductFormatter.GetDisplayValue(this.ResultList[e.RowIndex].ProductID);
                    }
                }
                
            }
        }

        /// <summary>
        /// Button and mapping cells act on the row's own service. Clicks on header cells or on rows
        /// outside the list are ignored.
        /// </summary>
        private void gingerDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= ResultList.Count)
            {
                return;
            }

            if (e.ColumnIndex >= 0)
            {
                if (Grid.Columns[e.ColumnIndex].Equals(columnQuickOrder))
                {
                    IOfferRow row = ResultList[e.RowIndex];
                    row.Document.Service.VisualManager.SendOrderFromRow(row);
                    return;
                }

                // Adds one unit of the offer to the service's basket. A basket view is then opened
                // in the console only if none is already shown there, so repeated clicks do not
                // open more views.
                if (Grid.Columns[e.ColumnIndex].Equals(columnBasket))
                {
                    IOfferRow row = ResultList[e.RowIndex];
                    row.Document.Service.Basket.Add(row, 1);

                    IVisualGingerElement vge = row.Document.Service.AppManager.VisualComponentsManager.FindVisualElement(typeof(BasketViewControl), VisualElementLocation.Console, new GingerContext());
                    if (vge == null)
                    {
                        BasketViewControl bvc = new BasketViewControl();
                        bvc.BottomPanel.Visible = false;
                        bvc.Basket = row.Document.Service.Basket;
                        row.Document.Service.AppManager.VisualComponentsManager.Show(bvc, VisualElementLocation.Console);
                    }
                }
                else
                {
                    if (Grid.Columns[e.ColumnIndex].Equals(columnDefine))
                    {
                        IOfferRow row = ResultList[e.RowIndex];
                        DataGridViewLableEntityActionButtonCell cell = (DataGridViewLableEntityActionButtonCell)Grid[e.ColumnIndex, e.RowIndex];

                        // New asks the service to pick a product, and the row is repainted only if
                        // both the pick and the assignment succeed. Dismiss clears the mapping by
                        // assigning 0 and always repaints.
                        if (cell.Action == EntityAction.New)
                        {
                            object childProduct;

                            if (row.Document.Service.VisualManager.SelectProductForDefine(row, out childProduct))
                            {
                                if (row.SetDefineProduct(childProduct))
                                {
                                    Grid.InvalidateRow(e.RowIndex);
                                }
                            }
                        }
                        else
                        {
                            if (cell.Action == EntityAction.Dismiss)
                            {
                                row.SetDefineProduct(0);
                                Grid.InvalidateRow(e.RowIndex);
                            }
                        }

                    }
                }

            }

        }

        /// <summary>
        /// The first row's service supplies both the exporter and the export call, so every row
        /// goes through that one service. An empty list or a missing xlsx exporter does nothing,
        /// and on success the saved file is opened with the shell's default program.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (ResultList.Count == 0)
            {
                return;
            }
            IOfferRow row = ResultList[0];
            IExporter exp = row.Document.Service.AppManager.GetFileExporter("xlsx");
            if (exp == null)
            {
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = exp.ExportFilter;
                sfd.DefaultExt = ".xlsx";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    if (row.Document.Service.ExportOfferRows(ResultList, exp, "Results", sfd.FileName))
                    {
                        ShellUtils.OpenFile(sfd.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the mail and basket icons on the two button columns. Header cells and rows outside
        /// the list are left to default painting.
        /// </summary>
        private void gingerDataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= ResultList.Count)
            {
                return;
            }

            if (e.ColumnIndex < 0)
            {
                return;
            }

            if (Grid.Columns[e.ColumnIndex].Equals(columnQuickOrder))
            {
                GingerWinForms.GraphicUtils.DrawImageOnButtonCell(gingerDataGridView1, Resources.mail_edit, e);
                return;
            }

            if (Grid.Columns[e.ColumnIndex].Equals(columnBasket))
            {
                GingerWinForms.GraphicUtils.DrawImageOnButtonCell(gingerDataGridView1, Resources.shoppingcart, e);
                return;
            }
            
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (ChangeColumnsLayoutWanted != null)
            {
                ChangeColumnsLayoutWanted(this, new EventArgs());
            }
        }

        #region Key Handling

        private void gingerDataGridView1_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Ctrl+C copies only the current cell's formatted text instead of using the grid's own
        /// copy. The key is swallowed even when the text is blank and nothing is copied.
        /// </summary>
        private void gingerDataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C && e.Control && gingerDataGridView1.CurrentCell != null && gingerDataGridView1.CurrentCell.EditedFormattedValue != null)
            {
                string s = gingerDataGridView1.CurrentCell.EditedFormattedValue.ToString();
                if (!string.IsNullOrWhiteSpace(s))
                {
                    Clipboard.SetText(s);
                }

                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Lets the user enter a new rate and repaints, so the rate column recalculates. When rows
        /// exist, the rate is also stored on the first row's service, and that service's user
        /// properties are saved.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            decimal exrate;
            if (InputUtils.EditDecimal(this._outputExrate, "Курс для пересчета", "Введите курс на который будут умножаться учетные цены", out exrate))
            {
                this._outputExrate = exrate;
                gingerDataGridView1.Invalidate();

                if (ResultList.Count > 0)
                {
                    IOfferService serv = ResultList[0].Document.Service;
                    if (ReflectionUtils.IsTypeOrSubClass(serv.GetType(), typeof(OfferServiceBase), (Type)null))
                    {
                        ((OfferServiceBase)serv).OutputPriceExrate = exrate;
                        //Сохранение в настройки
                        serv.AppManager.Settings.SaveGingerComponentUserProperties(serv);
                    }
                }
            }

        }

        private void btnEditLimitResults_Click(object sender, EventArgs e)
        {
            if (this.EditLimitResults != null)
            {
                EditLimitResults(this, new EventArgs());
            }
        }

        /// <summary>
        /// Every context-menu item acts on the row of the current cell, not the row under the
        /// mouse. It does nothing when there is no current cell or when that cell lies outside the
        /// list.
        /// </summary>
        private void copyNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Grid.CurrentCell == null)
            {
                return;
            }

            int nIndex = Grid.CurrentCell.RowIndex;

            if (nIndex < 0 || nIndex >= ResultList.Count)
            {
                return;
            }

            Clipboard.SetText(ResultList[nIndex].NativeName);
        }

        /// <summary>
        /// Passes the row's native name to the service to define a word combination. A true result
        /// means something was saved, and the host is asked to run the search again.
        /// </summary>
        private void joinLexemsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Grid.CurrentCell == null)
            {
                return;
            }

            int nIndex = Grid.CurrentCell.RowIndex;

            if (nIndex < 0 || nIndex >= ResultList.Count)
            {
                return;
            }

            IOfferRow row = ResultList[nIndex];
            
            if(row.Document.Service.InputCombination(row.NativeName, false))
            {
                if (NeedRequery != null)
                {
                    NeedRequery(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The row's words are offered for selection, and the picks are turned into strings and
        /// passed to the host through AddExceptions. This control does not store them.
        /// </summary>
        private void excludeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Grid.CurrentCell == null)
            {
                return;
            }

            int nIndex = Grid.CurrentCell.RowIndex;

            if (nIndex < 0 || nIndex >= ResultList.Count)
            {
                return;
            }

            IOfferRow row = ResultList[nIndex];

            object[] arr = row.GetLexems(false);

            List<object> res;
            if(InputUtils.SelectItems(arr,"Добавить исключения","Выберите минус-слова",out res))
            {
                string[] exceptionWords = new string[res.Count];
                for(int i = 0; i<res.Count; i++)
                {
                    exceptionWords[i] = res[i].ToString();
                }

                if (exceptionWords.Length > 0)
                {
                    if (AddExceptions != null)
                    {
                        AddExceptions(this, new StringArrayEventArgs(exceptionWords));
                    }
                }
            }
        }

        /// <summary>
        /// The user picks one word of the row and the engine builds its word info. If the edit
        /// dialog reports a change, the host is asked to run the search again.
        /// </summary>
        private void mnuResultRules_Click(object sender, EventArgs e)
        {
            if (Grid.CurrentCell == null) return;
            if (Grid.CurrentCell.RowIndex < 0 || Grid.CurrentCell.RowIndex >= ResultList.Count) return;
            IOfferRow row = ResultList[Grid.CurrentCell.RowIndex];
            string[] arr = row.GetLexems(false);
            IOfferService serv = row.Document.Service;

            String lexem;
            if (serv.AppManager.VisualComponentsManager.SelectString(arr, out lexem))
            {
                RaltaTec.ZenlaToCore.WordInfo wi = serv.Engine.ProduceWordInfo(lexem);
                if(serv.EditWordInfoDialog(wi))
                {
                    if (NeedRequery != null)
                    {
                        NeedRequery(this, new EventArgs());
                    }
                }
            }
        }
    }
}
