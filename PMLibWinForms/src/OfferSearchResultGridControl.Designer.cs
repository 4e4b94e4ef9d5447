namespace PMLibWinForms
{
    partial class OfferSearchResultGridControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.btnEditLimitResults = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.lblTotal = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.gingerDataGridView1 = new GingerWinForms.Grids.GingerDataGridView();
            this.columnCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.priceColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnOrder = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPartner = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnNamtiveName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDefine = new GingerWinForms.DataGridViewLableEntityActionButtonsColumn();
            this.columnNativeID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnNativePrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnOutputExratePrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnQuickOrder = new System.Windows.Forms.DataGridViewButtonColumn();
            this.columnBasket = new System.Windows.Forms.DataGridViewButtonColumn();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.excludeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.copyNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.joinLexemsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.mnuResultRules = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlInfo.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackColor = System.Drawing.SystemColors.Control;
            this.pnlInfo.Controls.Add(this.btnEditLimitResults);
            this.pnlInfo.Controls.Add(this.button3);
            this.pnlInfo.Controls.Add(this.button2);
            this.pnlInfo.Controls.Add(this.lblTotal);
            this.pnlInfo.Controls.Add(this.button1);
            this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlInfo.Location = new System.Drawing.Point(0, 317);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(784, 22);
            this.pnlInfo.TabIndex = 0;
            // 
            // btnEditLimitResults
            // 
            this.btnEditLimitResults.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnEditLimitResults.Image = global::PMLibWinForms.Properties.Resources.row_delete;
            this.btnEditLimitResults.Location = new System.Drawing.Point(608, 0);
            this.btnEditLimitResults.Name = "btnEditLimitResults";
            this.btnEditLimitResults.Size = new System.Drawing.Size(44, 22);
            this.btnEditLimitResults.TabIndex = 4;
            this.toolTip1.SetToolTip(this.btnEditLimitResults, "Ограничитель количества записей для результата выборки");
            this.btnEditLimitResults.UseVisualStyleBackColor = true;
            this.btnEditLimitResults.Click += new System.EventHandler(this.btnEditLimitResults_Click);
            // 
            // button3
            // 
            this.button3.Dock = System.Windows.Forms.DockStyle.Right;
            this.button3.Image = global::PMLibWinForms.Properties.Resources.calculator;
            this.button3.Location = new System.Drawing.Point(652, 0);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(44, 22);
            this.button3.TabIndex = 3;
            this.toolTip1.SetToolTip(this.button3, "Курс умножения учетной цены");
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.Dock = System.Windows.Forms.DockStyle.Right;
            this.button2.Image = global::PMLibWinForms.Properties.Resources.preferences;
            this.button2.Location = new System.Drawing.Point(696, 0);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(44, 22);
            this.button2.TabIndex = 2;
            this.toolTip1.SetToolTip(this.button2, "Настройка колонок");
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // lblTotal
            // 
            this.lblTotal.AutoSize = true;
            this.lblTotal.Location = new System.Drawing.Point(3, 4);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(0, 13);
            this.lblTotal.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Dock = System.Windows.Forms.DockStyle.Right;
            this.button1.Image = global::PMLibWinForms.Properties.Resources.excel_16;
            this.button1.Location = new System.Drawing.Point(740, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(44, 22);
            this.button1.TabIndex = 0;
            this.toolTip1.SetToolTip(this.button1, "Экспорт в Excel");
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.gingerDataGridView1);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(784, 317);
            this.pnlMain.TabIndex = 1;
            // 
            // gingerDataGridView1
            // 
            this.gingerDataGridView1.AllowUserToAddRows = false;
            this.gingerDataGridView1.AllowUserToDeleteRows = false;
            this.gingerDataGridView1.AllowUserToResizeRows = false;
            this.gingerDataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gingerDataGridView1.BoldUnsavedRows = false;
            this.gingerDataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gingerDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnCheck,
            this.columnState,
            this.priceColumn,
            this.columnOrder,
            this.columnPartner,
            this.columnNamtiveName,
            this.columnDefine,
            this.columnNativeID,
            this.columnNativePrice,
            this.columnOutputExratePrice,
            this.columnDate,
            this.columnQuickOrder,
            this.columnBasket});
            this.gingerDataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gingerDataGridView1.DefaultCellStyle = dataGridViewCellStyle1;
            this.gingerDataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridView1.DoubleBuffered = true;
            this.gingerDataGridView1.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridView1.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridView1.Name = "gingerDataGridView1";
            this.gingerDataGridView1.RowHeadersVisible = false;
            this.gingerDataGridView1.SelectedCellBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.gingerDataGridView1.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEnable = true;
            this.gingerDataGridView1.SelectedCellForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.gingerDataGridView1.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridView1.Size = new System.Drawing.Size(784, 317);
            this.gingerDataGridView1.TabIndex = 0;
            this.gingerDataGridView1.VirtualMode = true;
            this.gingerDataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridView1_CellContentClick);
            this.gingerDataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gingerDataGridView1_CellFormatting);
            this.gingerDataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.gingerDataGridView1_CellPainting);
            this.gingerDataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
            this.gingerDataGridView1.CellValuePushed += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValuePushed);
            this.gingerDataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gingerDataGridView1_ColumnHeaderMouseClick);
            this.gingerDataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gingerDataGridView1_KeyDown);
            this.gingerDataGridView1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.gingerDataGridView1_KeyPress);
            // 
            // columnCheck
            // 
            this.columnCheck.Frozen = true;
            this.columnCheck.HeaderText = "";
            this.columnCheck.Name = "columnCheck";
            this.columnCheck.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnCheck.Width = 25;
            // 
            // columnState
            // 
            this.columnState.Frozen = true;
            this.columnState.HeaderText = "";
            this.columnState.Name = "columnState";
            this.columnState.ReadOnly = true;
            this.columnState.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnState.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnState.Width = 25;
            // 
            // priceColumn
            // 
            dataGridViewCellStyle2.Format = "N2";
            dataGridViewCellStyle2.NullValue = null;
            this.priceColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.priceColumn.Frozen = true;
            this.priceColumn.HeaderText = "Цена";
            this.priceColumn.Name = "priceColumn";
            this.priceColumn.ReadOnly = true;
            this.priceColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.priceColumn.ToolTipText = "Учетная цена";
            this.priceColumn.Width = 75;
            // 
            // columnOrder
            // 
            this.columnOrder.HeaderText = "Заказ";
            this.columnOrder.Name = "columnOrder";
            this.columnOrder.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnOrder.ToolTipText = "Заказ поставщику";
            this.columnOrder.Width = 75;
            // 
            // columnPartner
            // 
            this.columnPartner.HeaderText = "Поставщик";
            this.columnPartner.Name = "columnPartner";
            this.columnPartner.ReadOnly = true;
            this.columnPartner.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnNamtiveName
            // 
            this.columnNamtiveName.HeaderText = "Название";
            this.columnNamtiveName.Name = "columnNamtiveName";
            this.columnNamtiveName.ReadOnly = true;
            this.columnNamtiveName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnNamtiveName.ToolTipText = "Название товара в прайс-листе";
            this.columnNamtiveName.Width = 250;
            // 
            // columnDefine
            // 
            this.columnDefine.AllowDismiss = false;
            this.columnDefine.AllowNew = false;
            this.columnDefine.AllowSelect = false;
            this.columnDefine.HeaderText = "Сопоставление";
            this.columnDefine.Name = "columnDefine";
            this.columnDefine.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnDefine.ToolTipText = "Сопоставление с номенклатурой";
            this.columnDefine.Width = 200;
            // 
            // columnNativeID
            // 
            this.columnNativeID.HeaderText = "Артикул";
            this.columnNativeID.Name = "columnNativeID";
            this.columnNativeID.ReadOnly = true;
            this.columnNativeID.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnNativeID.ToolTipText = "Артикул товара в прайс-листе";
            // 
            // columnNativePrice
            // 
            dataGridViewCellStyle3.Format = "N2";
            dataGridViewCellStyle3.NullValue = null;
            this.columnNativePrice.DefaultCellStyle = dataGridViewCellStyle3;
            this.columnNativePrice.HeaderText = "Источник";
            this.columnNativePrice.Name = "columnNativePrice";
            this.columnNativePrice.ReadOnly = true;
            this.columnNativePrice.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnNativePrice.ToolTipText = "Цена товара в прайс-листе";
            // 
            // columnOutputExratePrice
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle4.Format = "C2";
            dataGridViewCellStyle4.NullValue = null;
            this.columnOutputExratePrice.DefaultCellStyle = dataGridViewCellStyle4;
            this.columnOutputExratePrice.HeaderText = "По курсу";
            this.columnOutputExratePrice.Name = "columnOutputExratePrice";
            this.columnOutputExratePrice.ReadOnly = true;
            this.columnOutputExratePrice.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnOutputExratePrice.ToolTipText = "Перерасчет учетной цены на курс";
            // 
            // columnDate
            // 
            dataGridViewCellStyle5.Format = "d";
            dataGridViewCellStyle5.NullValue = null;
            this.columnDate.DefaultCellStyle = dataGridViewCellStyle5;
            this.columnDate.HeaderText = "Дата";
            this.columnDate.Name = "columnDate";
            this.columnDate.ReadOnly = true;
            this.columnDate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnDate.ToolTipText = "Дата предложения";
            // 
            // columnQuickOrder
            // 
            this.columnQuickOrder.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.columnQuickOrder.HeaderText = "";
            this.columnQuickOrder.Name = "columnQuickOrder";
            this.columnQuickOrder.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnQuickOrder.ToolTipText = "Заказать по почте";
            this.columnQuickOrder.Width = 25;
            // 
            // columnBasket
            // 
            this.columnBasket.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.columnBasket.HeaderText = "";
            this.columnBasket.Name = "columnBasket";
            this.columnBasket.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnBasket.ToolTipText = "Отложить в корзину";
            this.columnBasket.Width = 25;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.excludeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.copyNameToolStripMenuItem,
            this.joinLexemsToolStripMenuItem,
            this.mnuResultRules});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(220, 120);
            // 
            // excludeToolStripMenuItem
            // 
            this.excludeToolStripMenuItem.Image = global::PMLibWinForms.Properties.Resources.minus_16;
            this.excludeToolStripMenuItem.Name = "excludeToolStripMenuItem";
            this.excludeToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.excludeToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.excludeToolStripMenuItem.Text = "Исключить ";
            this.excludeToolStripMenuItem.Click += new System.EventHandler(this.excludeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(216, 6);
            // 
            // copyNameToolStripMenuItem
            // 
            this.copyNameToolStripMenuItem.Image = global::PMLibWinForms.Properties.Resources.copy;
            this.copyNameToolStripMenuItem.Name = "copyNameToolStripMenuItem";
            this.copyNameToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.copyNameToolStripMenuItem.Text = "Копировать название";
            this.copyNameToolStripMenuItem.ToolTipText = "Скопировать название товара в буфер обмена";
            this.copyNameToolStripMenuItem.Click += new System.EventHandler(this.copyNameToolStripMenuItem_Click);
            // 
            // joinLexemsToolStripMenuItem
            // 
            this.joinLexemsToolStripMenuItem.Image = global::PMLibWinForms.Properties.Resources.elements_selection;
            this.joinLexemsToolStripMenuItem.Name = "joinLexemsToolStripMenuItem";
            this.joinLexemsToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.joinLexemsToolStripMenuItem.Text = "Добавить словосочетание";
            this.joinLexemsToolStripMenuItem.Click += new System.EventHandler(this.joinLexemsToolStripMenuItem_Click);
            // 
            // mnuResultRules
            // 
            this.mnuResultRules.Name = "mnuResultRules";
            this.mnuResultRules.Size = new System.Drawing.Size(219, 22);
            this.mnuResultRules.Text = "Правила результата";
            this.mnuResultRules.Click += new System.EventHandler(this.mnuResultRules_Click);
            // 
            // OfferSearchResultGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlInfo);
            this.Name = "OfferSearchResultGridControl";
            this.Size = new System.Drawing.Size(784, 339);
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Panel pnlMain;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridView1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button btnEditLimitResults;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnState;
        private System.Windows.Forms.DataGridViewTextBoxColumn priceColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnOrder;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPartner;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnNamtiveName;
        private GingerWinForms.DataGridViewLableEntityActionButtonsColumn columnDefine;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnNativeID;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnNativePrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnOutputExratePrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDate;
        private System.Windows.Forms.DataGridViewButtonColumn columnQuickOrder;
        private System.Windows.Forms.DataGridViewButtonColumn columnBasket;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem copyNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem joinLexemsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem excludeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem mnuResultRules;
    }
}
