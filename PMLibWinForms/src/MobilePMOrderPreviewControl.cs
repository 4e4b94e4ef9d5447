/*
 * Shows one MobilePMOrderDocument in a virtual-mode grid that reads each cell from the document on
 * demand. SetMobilePMOrder rebuilds the columns, fills the header and total labels and sets
 * RowCount; Reload refreshes the same document from its source. Every toolbar action that changes
 * rows first sets RowCount to zero, lets the document change, then sets RowCount to the new row
 * count, so the grid holds no rows while the document changes. CheckToolStripButtons then decides
 * again which actions are enabled. Import and cancel are passed to the host through events, and
 * Service must be set before SetMobilePMOrder because InitGrid reads it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using RaltaTec;
using PMLibWinForms.Properties;
using GingerCore;
using System.Drawing;
using GingerWinForms;
using GingerWinForms.Grids;

namespace PMLibWinForms
{
    public partial class MobilePMOrderPreviewControl : UserControl, IVisualGingerElement
    {
        /// <summary>
        /// The order being shown. Null means no order: the grid callbacks return at once and
        /// CheckToolStripButtons disables every action.
        /// </summary>
        protected MobilePMOrderDocument _orderDoc;
        /// <summary>
        /// The column references let CellValueNeeded and CellFormatting find a column by reference
        /// instead of by index. InitGrid creates new instances on every call.
        /// </summary>
        protected DataGridViewTextBoxColumn _colPrice;
        protected DataGridViewTextBoxColumn _colNativeName;
        protected DataGridViewImageColumn _colSendGlobalContext;
        DataGridViewImageColumn _colExistance;
        DataGridViewLableEntityActionButtonsColumn _colProductID;
        DataGridViewTextBoxColumn _colQuant;
        DataGridViewTextBoxColumn _colSum;
        DataGridViewTextBoxColumn _colPostav;
        /// <summary>
        /// Reload does nothing but show an error while this is null. InitGrid inspects it through
        /// reflection to decide whether the product column appears.
        /// </summary>
        public IOfferService Service { get; set; }
        /// <summary>
        /// Assigned only in InitGrid. While it is null, CellFormatting leaves the raw ProductID
        /// value in the cell.
        /// </summary>
        public IGingerFormatter ProductFormatter { get; private set; }

        public MobilePMOrderDocument OrderMobilePM
        {
            get
            {
                return _orderDoc;
            }
        }

        /// <summary>
        /// Rebuilds every column on each SetMobilePMOrder call. The order of the Add calls is the
        /// order the columns are displayed: two fixed 25-pixel icon columns, then supplier, name,
        /// product, quantity, price and sum.
        /// </summary>
        void InitGrid()
        {
            gingerDataGridView1.Columns.Clear();

            gingerDataGridView1.RowHeadersVisible = false;


            _colExistance = new DataGridViewImageColumn();
            _colExistance.Width = 25;
            _colExistance.Resizable = DataGridViewTriState.False;
            gingerDataGridView1.Columns.Add(_colExistance);

            _colSendGlobalContext = new DataGridViewImageColumn();
            _colSendGlobalContext.Width = 25;
            _colSendGlobalContext.Resizable = DataGridViewTriState.False;
            gingerDataGridView1.Columns.Add(_colSendGlobalContext);

            _colPostav = new DataGridViewTextBoxColumn();
            _colPostav.HeaderText = "Поставщик";
            _colPostav.ReadOnly = true;
            gingerDataGridView1.Columns.Add(_colPostav);

            _colNativeName = new DataGridViewTextBoxColumn();
            _colNativeName.HeaderText = "Название";
            _colNativeName.ReadOnly = true;
            gingerDataGridView1.Columns.Add(_colNativeName);

            _colProductID = new DataGridViewLableEntityActionButtonsColumn();
            _colProductID.HeaderText = "Номенклатура";
            gingerDataGridView1.Columns.Add(_colProductID);


            _colQuant = new DataGridViewTextBoxColumn();
            _colQuant.HeaderText = "Количество";
            _colQuant.ReadOnly = true;
            _colQuant.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gingerDataGridView1.Columns.Add(_colQuant);

            _colPrice = new DataGridViewTextBoxColumn();
            _colPrice.HeaderText = "Цена";
            _colPrice.ReadOnly = true;
            // Custom numeric format with two decimal places and at least one digit before the
            // separator, so 0.5 shows ending in 0.50.
            _colPrice.DefaultCellStyle.Format = "### ### ##0.00";
            _colPrice.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            gingerDataGridView1.Columns.Add(_colPrice);

            _colSum = new DataGridViewTextBoxColumn();
            _colSum.HeaderText = "Сумма";
            _colSum.ReadOnly = true;
            _colSum.DefaultCellStyle.Format = "### ### ##0.00";
            _colSum.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            gingerDataGridView1.Columns.Add(_colSum);

            GridUtils.StyleGingerGridDefault(gingerDataGridView1);

            // The product column starts hidden with all its actions off. It is revealed only if a
            // formatter is obtained below.
            DataGridViewLableEntityActionButtonsColumn c = _colProductID;
            c.Visible = false;
            c.AllowNew = false;
            c.AllowSelect = false;
            c.AllowDismiss = false;

            // Looks up a public property named "SericeProduct" on the service's runtime type.
            // GetProperty returns null when that type has none, and the column then stays hidden.
            var srv = Service == null ? null : Service.GetType().GetProperty("SericeProduct");
            if (srv != null)
            {
                // The as cast gives null when the property value is not a ProductService, which
                // also keeps the column hidden.
                var pservice = srv.GetValue(Service) as ProductService;
                if (pservice != null)
                {
                    ProductFormatter = pservice.CreateFormatter();
                    if (ProductFormatter != null)
                    {
                        c.Visible = true;
                        c.AllowNew = false;
                        c.AllowSelect = true;
                        c.AllowDismiss = true;
                    }
                }
            }

            // The lightbulb column is shown only together with the product column, since both
            // describe ProductID.
            _colSendGlobalContext.Visible = _colProductID.Visible;
        }

        /// <summary>
        /// Caption returns whatever this returns on every read, so a subclass that overrides it
        /// changes the caption.
        /// </summary>
        protected virtual string GetCaption()
        {
            return "ZenlaTo.Online - импорт заказа";
        }
        /// <summary>
        /// Raises OnOkBtnClick with the current document. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        protected virtual void OkButtonClick()
        {
            if (OnOkBtnClick != null)
            {
                OnOkBtnClick(this, new MobilePMOrderDocumentEventArgs(_orderDoc));
            }
        }

        public event EventHandler<MobilePMOrderDocumentEventArgs> OnOkBtnClick;
        public event EventHandler OnCancelBtnClick;


        /// <summary>
        /// With an order, Reload and Clear are enabled. If any row lacks an offer, only removing
        /// those rows is offered, and distributing is disabled. Otherwise distributing needs at
        /// least one row: a document with 3 rows that all have offers enables it, and an empty one
        /// does not.
        /// </summary>
        protected virtual void CheckToolStripButtons()
        {
            if (_orderDoc == null)
            {
                tsbRemoveUnkownRows.Enabled = false;
                btnRemove.Enabled = false;
                btnSetToPrices.Enabled = false;
                tsbReload.Enabled = false;
            }
            else
            {
                tsbReload.Enabled = true;
                if (_orderDoc.HaveRowsNotExistsOffer())
                {
                    tsbRemoveUnkownRows.Enabled = true;
                    btnSetToPrices.Enabled = false;
                    btnRemove.Enabled = true;
                }
                else
                {
                    tsbRemoveUnkownRows.Enabled = false;
                    btnSetToPrices.Enabled = _orderDoc.Rows.Count > 0;
                    btnRemove.Enabled = true;
                }
            }
            // Adding to existing orders follows the same rule as distributing.
            tsbAddToOrder.Enabled = btnSetToPrices.Enabled;
        }

        /// <summary>
        /// The action buttons stay disabled until a document is set. Reload keeps its designer
        /// default.
        /// </summary>
        public MobilePMOrderPreviewControl()
        {
            InitializeComponent();
            tsbRemoveUnkownRows.Enabled = false;
            btnRemove.Enabled = false;
            btnSetToPrices.Enabled = false;
            tsbAddToOrder.Enabled = false;
        }

        public bool Closeable => true;

        public string Caption => GetCaption();
        /// <summary>
        /// Drops the service reference. After this, Reload reports a missing service and the next
        /// InitGrid hides the product column.
        /// </summary>
        public void Release()
        {
            if (Service != null)
            {
                Service = null;
            }
        }

        /// <summary>
        /// The bottom panel holds the total label and the Import and Cancel buttons. This property
        /// is the inverse of that panel's visibility.
        /// </summary>
        public bool HideBottomPanel
        {
            get
            {
                return !panelBottom.Visible;
            }
            set
            {
                panelBottom.Visible = !value;
            }
        }

        /// <summary>
        /// Main entry point. It rebuilds the columns, fills the labels, sets RowCount and then
        /// decides the button states, also for a null document.
        /// </summary>
        public void SetMobilePMOrder(MobilePMOrderDocument doc)
        {
            _orderDoc = doc;

            InitGrid();
            if (_orderDoc == null)
            {
                lblUser.Text = "Нет заказа";
                lblTotal.Text = string.Empty;
                labelRecieveDate.Text = string.Empty;
                gingerDataGridView1.RowCount = 0;
                btnOk.Enabled = false;
            }
            else
            {
                // A non-empty LastError replaces the user name with red error text and disables
                // Import.
                if (string.IsNullOrWhiteSpace(_orderDoc.LastError))
                {
                    lblUser.ForeColor = SystemColors.ControlText;
                    // An empty SubscriberID shows the account's UserID. Otherwise it shows the
                    // subscriber login.
                    if (string.IsNullOrEmpty(_orderDoc.SubscriberID))
                    {
                        lblUser.Text = doc.Account.UserID;
                    }
                    else
                    {
                        lblUser.Text = _orderDoc.SubscriberLogin;
                    }
                    btnOk.Enabled = true;
                }
                else
                {
                    lblUser.ForeColor = Color.Red;
                    lblUser.Text = _orderDoc.LastError;
                    btnOk.Enabled = false;
                }
                labelRecieveDate.Text = doc.RecieveDate.ToString();
                // The total is formatted with the current culture and placed into the resource
                // format string.
                lblTotal.Text = string.Format(Resources.strTotalFormat, doc.Rows.Total.ToString(NumberFormatInfo.CurrentInfo));
                gingerDataGridView1.RowCount = _orderDoc.Rows.Count;
                gingerDataGridView1.Invalidate();
            }
            CheckToolStripButtons();
        }

        /// <summary>
        /// Changes only the labels and the grid row count. It leaves the document, the label colour
        /// and the buttons as they are, so callers such as Reload set the colour themselves.
        /// </summary>
        public void Clear(string errMes)
        {
            lblUser.Text = errMes;
            lblTotal.Text = string.Empty;
            labelRecieveDate.Text = string.Empty;
            gingerDataGridView1.RowCount = 0;
        }

        /// <summary>
        /// Called by the grid for each cell it draws in virtual mode. The bounds check ignores
        /// requests for rows outside the document's current row count.
        /// </summary>
        private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (_orderDoc == null)
            {
                return;
            }
            if ((e.RowIndex < 0) || (e.RowIndex >= _orderDoc.Rows.Count)) return;

            DataGridViewColumn c = gingerDataGridView1.Columns[e.ColumnIndex];
            if (c.Equals(_colNativeName))
            {
                e.Value = _orderDoc.Rows[e.RowIndex].NativeName;
            }
            else if (c.Equals(_colProductID))
            {
                e.Value = _orderDoc.Rows[e.RowIndex].ProductID;
            }
            else if (c.Equals(_colQuant))
            {
                e.Value = _orderDoc.Rows[e.RowIndex].Quantaty;
            }
            else if (c.Equals(_colPrice))
            {
                e.Value = _orderDoc.Rows[e.RowIndex].Price;
            }
            else if (c.Equals(_colSum))
            {
                e.Value = _orderDoc.Rows[e.RowIndex].Summa;
            }
            else if (c.Equals(_colSendGlobalContext))
            {
                // ProductID 0 shows the plain lightbulb icon; any other value shows the lit one.
                if (_orderDoc.Rows[e.RowIndex].ProductID == 0)
                {
                    e.Value = Properties.Resources.lightbulb;
                }
                else
                {
                    e.Value = Properties.Resources.lightbulb_on;
                }
            }
            else if (c.Equals(_colExistance))
            {
                // A row with no OfferRow shows the delete2 icon, and one with an OfferRow shows
                // check2.
                if (_orderDoc.Rows[e.RowIndex].OfferRow == null)
                {
                    e.Value = Properties.Resources.delete2;
                }
                else
                {
                    e.Value = Properties.Resources.check2;
                }
            }
            else if (c.Equals(_colPostav))
            {
                e.Value = GetPartnerName(_orderDoc.Rows[e.RowIndex]);
            }
        }

        /// <summary>
        /// Without an OfferRow, the supplier column shows the numeric PartnerID as text. Otherwise
        /// it shows the partner name of the offer row's document.
        /// </summary>
        private string GetPartnerName(MobilePMOrderRow row)
        {
            if (row.OfferRow == null)
            {
                return row.PartnerID.ToString();
            }
            return row.OfferRow.Document.PartnerName;
        }

        /// <summary>
        /// Replaces the raw ProductID that CellValueNeeded supplied with the formatter's display
        /// value. The other columns rely on their DefaultCellStyle formats.
        /// </summary>
        private void gingerDataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (_orderDoc == null)
            {
                return;
            }
            if ((e.RowIndex < 0) || (e.RowIndex >= _orderDoc.Rows.Count)) return;

            DataGridViewColumn c = gingerDataGridView1.Columns[e.ColumnIndex];
            if (c.Equals(_colProductID))
            {
                if (ProductFormatter != null)
                {
                    e.Value = ProductFormatter.GetDisplayValue(e.Value);
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            OkButtonClick();
        }

        /// <summary>
        /// Wired to btnCancel in the designer. It only raises OnCancelBtnClick.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (OnCancelBtnClick != null)
            {
                OnCancelBtnClick(this, new EventArgs());
            }

        }

        private void tsbRemoveUnkownRows_Click(object sender, EventArgs e)
        {

            // Asks for confirmation. Cancel leaves the document unchanged.
            if (MessageBox.Show("Записи для которых предложение не найденo в текущих прайс-листах будут удалены. Продолжить?", "Требуется подтверждение", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;

            gingerDataGridView1.RowCount = 0;
            _orderDoc.RemoveRowsNotExistsOffer();
            gingerDataGridView1.RowCount = _orderDoc.Rows.Count;
            lblTotal.Text = string.Format(Resources.strTotalFormat, _orderDoc.Rows.Total.ToString(NumberFormatInfo.CurrentInfo));
            CheckToolStripButtons();
        }

        /// <summary>
        /// Calls SetOrderToOfferRow on every row, even after one fails, and counts the failures.
        /// With 5 rows and 1 failure, errCount is 1: a warning appears, the server prompt is
        /// skipped, and the 4 rows that succeeded are not undone here.
        /// </summary>
        private void btnSetToPrices_Click(object sender, EventArgs e)
        { 
            if (_orderDoc == null)
            {
                return;
            }

            int errCount = 0;
            foreach (MobilePMOrderRow r in _orderDoc.Rows)
            {
                if (!r.SetOrderToOfferRow())
                {
                    errCount++;
                }
            }
            if (errCount == 0)
            {

                // The grid is emptied before the optional server clear and refilled afterwards,
                // whether or not the user agrees to the clear.
                gingerDataGridView1.RowCount = 0;
                if (MessageBox.Show("Удалить заказ с сайта?", "Подтвердите", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    _orderDoc.ClearOrderRows(_orderDoc.SubscriberID);
                }
                gingerDataGridView1.RowCount = _orderDoc.Rows.Count;
            }
            else
            {
                MessageBox.Show("Не все записи распределены", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            CheckToolStripButtons();
        }

        /// <summary>
        /// Same flow as btnSetToPrices_Click, but each row calls AddOrderToOfferRow.
        /// </summary>
        private void tsbAddToOrder_Click(object sender, EventArgs e)
        {
            if (_orderDoc == null)
            {
                return;
            }

            int errCount = 0;
            foreach (MobilePMOrderRow r in _orderDoc.Rows)
            {
                if (!r.AddOrderToOfferRow())
                {
                    errCount++;
                }
            }
            if (errCount == 0)
            {

                gingerDataGridView1.RowCount = 0;
                if (MessageBox.Show("Удалить заказ с сайта?", "Подтвердите", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    _orderDoc.ClearOrderRows(_orderDoc.SubscriberID);
                }
                gingerDataGridView1.RowCount = _orderDoc.Rows.Count;
            }
            else
            {
                MessageBox.Show("Не все записи распределены", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            CheckToolStripButtons();
        }

        /// <summary>
        /// After a Yes, clears the order rows and refreshes the grid and buttons. On No, nothing
        /// changes.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {

            if (MessageBox.Show("Удалить заказ?\r\n ИНФОРМАЦИЯ: Он будет автоматически удален при следующей загрузке данных на сайт.", "Подтвердите", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                gingerDataGridView1.RowCount = 0;
                _orderDoc.ClearOrderRows(_orderDoc.SubscriberID);
                gingerDataGridView1.RowCount = _orderDoc.Rows.Count;
                CheckToolStripButtons();
            }
        }


        /// <summary>
        /// Refreshes the current document in place. Unlike SetMobilePMOrder, it does not rebuild
        /// the columns, recheck the buttons or change whether Import is enabled.
        /// </summary>
        public void Reload()
        {
            if (Service == null)
            {
                lblUser.Text = "Не подключен сервис прайс-листов";
                lblUser.ForeColor = Color.Red;
                labelRecieveDate.Text = string.Empty;
                return;
            }
            if (_orderDoc == null)
            {
                lblUser.Text = "Нет заказа";
                labelRecieveDate.Text = string.Empty;
                return;
            }
            // The grid is emptied before the document reloads, so it shows no rows while they are
            // replaced. On failure it stays empty and the red LastError is shown.
            gingerDataGridView1.RowCount = 0;
            if (!_orderDoc.Reload())
            {
                lblUser.ForeColor = Color.Red;
                Clear(_orderDoc.LastError);
                return;
            }
            lblUser.ForeColor = SystemColors.ControlText;
            // Same choice of user text as in SetMobilePMOrder.
            if (string.IsNullOrEmpty(_orderDoc.SubscriberID))
            {
                lblUser.Text = _orderDoc.Account.UserID;
            }
            else
            {
                lblUser.Text = _orderDoc.SubscriberLogin;
            }
            labelRecieveDate.Text = _orderDoc.RecieveDate.ToString();
            lblTotal.Text = string.Format(Resources.strTotalFormat, _orderDoc.Rows.Total.ToString(NumberFormatInfo.CurrentInfo));
            gingerDataGridView1.RowCount = _orderDoc.Rows.Count;
            gingerDataGridView1.Invalidate();
        }

        /// <summary>
        /// The toolbar Reload button, which simply calls Reload.
        /// </summary>
        private void tsbReload_Click(object sender, EventArgs e)
        {
            Reload();
        }
    }
}
