/*
 * A Windows Forms control that lists the rows of the order tied to an offer document in a
 * virtual-mode grid, and lets the user delete a row or search by its name. Setup has to happen in
 * order. SetAppManager stores the config, resolves the offer service and builds the columns.
 * SetDocument then loads the rows, and it returns early while no service is set. The rows are
 * copied into a private list, and the grid is given only a row count. Cell text is pulled from
 * that list on demand through CellValueNeeded, and a delete saves the order and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using GingerCore;
using GingerCore.Config;
using GingerWinForms.Grids;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    public class OfferOrderRowsViewer : UserControl, IGingerDocumentVisualComponent
    {
        private ConfigGingerComponent _config;

        private IOfferDocument _document = null;

        private IOfferService _service;

        /// <summary>
        /// Read in SetAppManager right after the extended config properties are applied, to look up
        /// the offer service.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        public IGingerDocument Document { get { return _document; } }

        /// <summary>
        /// Valid only once SetAppManager has accepted a ConfigGingerComponent, since _config is
        /// null until then.
        /// </summary>
        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Snapshot of the order rows for the current document; the grid's RowCount is always set
        /// from its count, so both are cleared and refilled together.
        /// </summary>
        List<OfferOrderRow> _lst = new List<OfferOrderRow>();

        /// <summary>
        /// Kept as a field so that clicks are matched to this column by reference rather than by
        /// position.
        /// </summary>
        DataGridViewButtonColumn _colBtnDelete;

        DataGridViewButtonColumn _colBtnFind;

        private IContainer components = null;

        private ToolStrip toolStrip1;

        private GingerDataGridView gingerDataGridView1;

        public OfferOrderRowsViewer()
        {
            this.InitializeComponent();
        }
        
        public OfferOrderRowsViewer(IContainer container)
        {
            container.Add((Component)this);
            this.InitializeComponent();
        }

        /// <summary>
        /// Clears first so that a repeated SetAppManager does not add the columns twice.
        /// DataPropertyName serves only as the lookup key in CellValueNeeded, because the grid is
        /// in virtual mode and has no data source.
        /// </summary>
        void InitColumns()
        {
            this.gingerDataGridView1.Columns.Clear();

            DataGridViewTextBoxColumn col1 = new DataGridViewTextBoxColumn();
            col1.DataPropertyName = "NativeName";
            col1.HeaderText = "Название";
            col1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.gingerDataGridView1.Columns.Add(col1);
            col1.ReadOnly = true;

            _colBtnFind = new DataGridViewButtonColumn();
            _colBtnFind.HeaderText = "";
            _colBtnFind.UseColumnTextForButtonValue = true;
            _colBtnFind.Width = 25;
            _colBtnFind.Resizable = DataGridViewTriState.False;
            _colBtnFind.Text = "=";
            this.gingerDataGridView1.Columns.Add(_colBtnFind);

            DataGridViewTextBoxColumn col2 = new DataGridViewTextBoxColumn();
            col2.DataPropertyName = "Quant";
            col2.HeaderText = "Количество";
            col2.ReadOnly = true;
            col2.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.gingerDataGridView1.Columns.Add(col2);
            
            DataGridViewTextBoxColumn col3 = new DataGridViewTextBoxColumn();
            col3.DataPropertyName = "NativePrice";
            col3.HeaderText = "Цена";
            col3.ReadOnly = true;
            // Spaces are literal group separators: 1234567.5 shows as "1 234 567.50", while
            // 1234567890 shows as "1234 567 890.00", because extra digits go to the first group.
            col3.DefaultCellStyle.Format = "### ### ##0.00";
            col3.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            this.gingerDataGridView1.Columns.Add(col3);

            DataGridViewTextBoxColumn col4 = new DataGridViewTextBoxColumn();
            col4.DataPropertyName = "Presence";
            col4.HeaderText = "Наличие";
            col4.ReadOnly = true;
            this.gingerDataGridView1.Columns.Add(col4);

            _colBtnDelete = new DataGridViewButtonColumn();
            _colBtnDelete.HeaderText = "";
            _colBtnDelete.UseColumnTextForButtonValue = true;
            _colBtnDelete.Width = 25;
            _colBtnDelete.Resizable = DataGridViewTriState.False;
            _colBtnDelete.Text = "X";
            this.gingerDataGridView1.Columns.Add(_colBtnDelete);
        }

        /// <summary>
        /// Reloads the list from the order manager for the current document; a null collection
        /// leaves the grid empty.
        /// </summary>
        void ResetRows()
        {
            _lst.Clear();
            this.gingerDataGridView1.RowCount = 0;
            OfferOrderRowsCollection coll = _service.OrderManager.GetOrderRowsCollection(_document);
            if (coll == null)
                return;
            _lst.AddRange(coll.GetOrderRows());
            this.gingerDataGridView1.RowCount = _lst.Count;
        }

        public void SetDocument(IGingerDocument value)
        {
            // Clearing comes first, so every early return below leaves an empty grid.
            _lst.Clear();
            this.gingerDataGridView1.RowCount = 0;

            if (value == null)
                return;
            if (_service == null)
                return;

            // A document without IOfferDocument is reported and not stored, so _document keeps
            // whatever value it had before.
            if (ReflectionUtils.InterfaceImplemented(value.GetType(), typeof(IOfferDocument)))
                _document = (IOfferDocument)value;
            else
            {
                AppManager.SendConfigurationError(value.GetDisplayName() + " is not IOfferDocument");
                return;
            }
            OfferOrderRowsCollection coll = _service.OrderManager.GetOrderRowsCollection(_document);
            if (coll == null)
                return;
            _lst.AddRange(coll.GetOrderRows());
            this.gingerDataGridView1.RowCount = _lst.Count;
        }

        /// <summary>
        /// Returns false at the first failed step; columns are only built once every step succeeds.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;

            if (config is ConfigGingerComponent)
                _config = (ConfigGingerComponent)config;
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // Applied before the lookup below, which reads OfferServiceID.
            _config.GetExtendedConfigProperties().Apply(this);

            _service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_service == null)
            {
                AppManager.SendMessage("Unable to connect offer service", this.GetDisplayName(), MessageLevel.Critical, false, false);
                return false;
            }

            InitColumns();
            GridUtils.StyleGingerGridDefault(this.gingerDataGridView1);
            return true;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        /// <summary>
        /// Drops only the service and the manager; the row list and the document stay as they are.
        /// </summary>
        public void Release()
        {
            if (_service != null)
                _service = null;
            if (AppManager != null)
                AppManager = null;
        }

        private void gingerDataGridView1_CellValueNeeded(object sender,
                                                         DataGridViewCellValueEventArgs e)
        {
            // The grid can ask for cells while the list is being reset, so out-of-range rows get
            // no value.
            if (e.RowIndex < 0 || e.RowIndex >= _lst.Count)
                return;
            // Button columns have no DataPropertyName and match none of these checks; their
            // caption comes from the column Text.
            if (gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals("NativeName"))
            {
                e.Value = _lst[e.RowIndex].NativeName;
                return;
            }
            if (gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals("Quant"))
            {
                e.Value = _lst[e.RowIndex].Quantaty;
                return;
            }
            if (gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals("NativePrice"))
            {
                e.Value = _lst[e.RowIndex].NativePrice;
                return;
            }
            if (gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName.Equals("Presence"))
            {
                if (GetPresence(e.RowIndex))
                    e.Value = "Есть";
                else 
                    e.Value = "Нет";
                return;
            }
        }

        /// <summary>
        /// True when any document row has exactly the same NativeName, compared case-sensitively.
        /// For example, an order row "Bolt" is present if the document holds "Bolt" but not if it
        /// holds only "bolt". The scan runs once for each Presence cell that is drawn.
        /// </summary>
        bool GetPresence(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _lst.Count)
                return false;
            if (_document == null)
                return false;
            foreach (IOfferRow row in _document.Rows)
            {
                if (row.NativeName.Equals(_lst[rowIndex].NativeName))
                    return true;
            }
            return false;
        }

        private void gingerDataGridView1_CellContentClick(object sender,
                                                          DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _lst.Count)
                return;
            // Columns are compared with the fields set up in InitColumns, so moving the columns
            // does not change which action runs.
            if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colBtnDelete))
            {
                // The row is removed by name and the order is saved before the reload, so the list
                // shows the saved order.
                _service.OrderManager.GetOrderRowsCollection(_document).Remove(_lst[e.RowIndex].NativeName);
                _service.OrderManager.Save(_document);
                ResetRows();
                return;
            }
            if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colBtnFind))
            {
                // Only the name is sent, not the quantity or the price.
                _service.SendSearchName(_lst[e.RowIndex].NativeName);
                return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// VirtualMode is set on the grid here and both handlers are attached, so every cell value
        /// passes through CellValueNeeded.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.gingerDataGridView1 = new GingerDataGridView();
            ((ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(652, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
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
            this.gingerDataGridView1.ReadOnly = true;
            this.gingerDataGridView1.RowHeadersVisible = false;
            this.gingerDataGridView1.SelectedCellBackColor = SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEnable = false;
            this.gingerDataGridView1.SelectedCellForeColor = SystemColors.HighlightText;
            this.gingerDataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridView1.Size = new Size(652, 354);
            this.gingerDataGridView1.TabIndex = 1;
            this.gingerDataGridView1.VirtualMode = true;
            this.gingerDataGridView1.CellContentClick += new DataGridViewCellEventHandler(this.gingerDataGridView1_CellContentClick);
            this.gingerDataGridView1.CellValueNeeded += new DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
            // 
            // OfferOrderRowsViewer
            // 
            this.Controls.Add(this.gingerDataGridView1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "OfferOrderRowsViewer";
            this.Size = new Size(652, 379);
            ((ISupportInitialize)(this.gingerDataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
