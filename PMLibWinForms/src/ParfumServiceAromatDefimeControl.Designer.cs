namespace PMLibWinForms
{
    partial class ParfumServiceAromatDefimeControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlHead = new System.Windows.Forms.Panel();
            this.nameByWordsViewControl1 = new PMLibWinForms.NameByWordsViewControl();
            this.splitContainerMainHorizont = new System.Windows.Forms.SplitContainer();
            this.gingerDataGridView1 = new GingerWinForms.Grids.GingerDataGridView();
            this.colApply = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colSourceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSupplyName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDelete = new System.Windows.Forms.DataGridViewButtonColumn();
            this.splitContainerVertData = new System.Windows.Forms.SplitContainer();
            this.panel3 = new System.Windows.Forms.Panel();
            this.gingerDataGridViewBrands = new GingerWinForms.Grids.GingerDataGridView();
            this.colBrandName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBoxFilter = new System.Windows.Forms.TextBox();
            this.btnClearBrandsFilter = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.gingerDataGridViewLines = new GingerWinForms.Grids.GingerDataGridView();
            this.colSex = new System.Windows.Forms.DataGridViewImageColumn();
            this.colLineName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colYear = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel2 = new System.Windows.Forms.Panel();
            this.button2 = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.contextMenuStripLexemRole = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.findBrandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterAromatsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editRoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlHead.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMainHorizont)).BeginInit();
            this.splitContainerMainHorizont.Panel1.SuspendLayout();
            this.splitContainerMainHorizont.Panel2.SuspendLayout();
            this.splitContainerMainHorizont.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerVertData)).BeginInit();
            this.splitContainerVertData.Panel1.SuspendLayout();
            this.splitContainerVertData.Panel2.SuspendLayout();
            this.splitContainerVertData.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewBrands)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewLines)).BeginInit();
            this.panel2.SuspendLayout();
            this.contextMenuStripLexemRole.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHead
            // 
            this.pnlHead.Controls.Add(this.nameByWordsViewControl1);
            this.pnlHead.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHead.Location = new System.Drawing.Point(0, 0);
            this.pnlHead.Name = "pnlHead";
            this.pnlHead.Size = new System.Drawing.Size(868, 39);
            this.pnlHead.TabIndex = 0;
            // 
            // nameByWordsViewControl1
            // 
            this.nameByWordsViewControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameByWordsViewControl1.DrawAsLabel = false;
            this.nameByWordsViewControl1.HideFlowLayoutPanelOnResetInfos = false;
            this.nameByWordsViewControl1.Location = new System.Drawing.Point(3, 3);
            this.nameByWordsViewControl1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nameByWordsViewControl1.Name = "nameByWordsViewControl1";
            this.nameByWordsViewControl1.ShowDetail = false;
            this.nameByWordsViewControl1.ShowDetailButtonVisible = false;
            this.nameByWordsViewControl1.Size = new System.Drawing.Size(862, 25);
            this.nameByWordsViewControl1.TabIndex = 0;
            this.nameByWordsViewControl1.WordInfoDetail += new System.EventHandler<RaltaTec.ZenlaToCore.WordInfoEventArgs>(this.nameByWordsViewControl1_WordInfoDetail);
            // 
            // splitContainerMainHorizont
            // 
            this.splitContainerMainHorizont.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMainHorizont.Location = new System.Drawing.Point(0, 39);
            this.splitContainerMainHorizont.Name = "splitContainerMainHorizont";
            this.splitContainerMainHorizont.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerMainHorizont.Panel1
            // 
            this.splitContainerMainHorizont.Panel1.Controls.Add(this.gingerDataGridView1);
            // 
            // splitContainerMainHorizont.Panel2
            // 
            this.splitContainerMainHorizont.Panel2.Controls.Add(this.splitContainerVertData);
            this.splitContainerMainHorizont.Size = new System.Drawing.Size(868, 472);
            this.splitContainerMainHorizont.SplitterDistance = 205;
            this.splitContainerMainHorizont.TabIndex = 1;
            // 
            // gingerDataGridView1
            // 
            this.gingerDataGridView1.AllowUserToAddRows = false;
            this.gingerDataGridView1.AllowUserToDeleteRows = false;
            this.gingerDataGridView1.AllowUserToResizeRows = false;
            this.gingerDataGridView1.BoldUnsavedRows = false;
            this.gingerDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colApply,
            this.colSourceName,
            this.colSupplyName,
            this.colDelete});
            this.gingerDataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridView1.DoubleBuffered = true;
            this.gingerDataGridView1.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridView1.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridView1.Name = "gingerDataGridView1";
            this.gingerDataGridView1.ReadOnly = true;
            this.gingerDataGridView1.RowHeadersVisible = false;
            this.gingerDataGridView1.RowHeadersWidth = 51;
            this.gingerDataGridView1.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEnable = false;
            this.gingerDataGridView1.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridView1.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridView1.Size = new System.Drawing.Size(868, 205);
            this.gingerDataGridView1.TabIndex = 0;
            this.gingerDataGridView1.VirtualMode = true;
            this.gingerDataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridView1_CellContentClick);
            this.gingerDataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
            // 
            // colApply
            // 
            this.colApply.HeaderText = "";
            this.colApply.MinimumWidth = 6;
            this.colApply.Name = "colApply";
            this.colApply.ReadOnly = true;
            this.colApply.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colApply.Width = 50;
            // 
            // colSourceName
            // 
            this.colSourceName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colSourceName.HeaderText = "Название в прайс-листе";
            this.colSourceName.MinimumWidth = 6;
            this.colSourceName.Name = "colSourceName";
            this.colSourceName.ReadOnly = true;
            // 
            // colSupplyName
            // 
            this.colSupplyName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colSupplyName.HeaderText = "Поставщик";
            this.colSupplyName.MinimumWidth = 6;
            this.colSupplyName.Name = "colSupplyName";
            this.colSupplyName.ReadOnly = true;
            this.colSupplyName.Width = 90;
            // 
            // colDelete
            // 
            this.colDelete.HeaderText = "";
            this.colDelete.MinimumWidth = 6;
            this.colDelete.Name = "colDelete";
            this.colDelete.ReadOnly = true;
            this.colDelete.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colDelete.Text = "X";
            this.colDelete.ToolTipText = "Удалить из выборки";
            this.colDelete.UseColumnTextForButtonValue = true;
            this.colDelete.Width = 50;
            // 
            // splitContainerVertData
            // 
            this.splitContainerVertData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerVertData.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerVertData.Location = new System.Drawing.Point(0, 0);
            this.splitContainerVertData.Name = "splitContainerVertData";
            // 
            // splitContainerVertData.Panel1
            // 
            this.splitContainerVertData.Panel1.Controls.Add(this.panel3);
            this.splitContainerVertData.Panel1.Controls.Add(this.panel1);
            // 
            // splitContainerVertData.Panel2
            // 
            this.splitContainerVertData.Panel2.Controls.Add(this.panel4);
            this.splitContainerVertData.Panel2.Controls.Add(this.panel2);
            this.splitContainerVertData.Size = new System.Drawing.Size(868, 263);
            this.splitContainerVertData.SplitterDistance = 188;
            this.splitContainerVertData.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.gingerDataGridViewBrands);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(188, 219);
            this.panel3.TabIndex = 1;
            // 
            // gingerDataGridViewBrands
            // 
            this.gingerDataGridViewBrands.AllowUserToAddRows = false;
            this.gingerDataGridViewBrands.AllowUserToDeleteRows = false;
            this.gingerDataGridViewBrands.AllowUserToResizeRows = false;
            this.gingerDataGridViewBrands.BoldUnsavedRows = false;
            this.gingerDataGridViewBrands.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewBrands.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colBrandName});
            this.gingerDataGridViewBrands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewBrands.DoubleBuffered = true;
            this.gingerDataGridViewBrands.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewBrands.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewBrands.MultiSelect = false;
            this.gingerDataGridViewBrands.Name = "gingerDataGridViewBrands";
            this.gingerDataGridViewBrands.ReadOnly = true;
            this.gingerDataGridViewBrands.RowHeadersVisible = false;
            this.gingerDataGridViewBrands.RowHeadersWidth = 51;
            this.gingerDataGridViewBrands.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewBrands.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewBrands.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewBrands.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewBrands.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewBrands.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewBrands.SelectedCellEnable = false;
            this.gingerDataGridViewBrands.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewBrands.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewBrands.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridViewBrands.Size = new System.Drawing.Size(188, 219);
            this.gingerDataGridViewBrands.TabIndex = 0;
            this.gingerDataGridViewBrands.VirtualMode = true;
            this.gingerDataGridViewBrands.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewBrands_CellContentClick);
            this.gingerDataGridViewBrands.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewBrands_CellValueNeeded);
            // 
            // colBrandName
            // 
            this.colBrandName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colBrandName.HeaderText = "Бренд";
            this.colBrandName.MinimumWidth = 6;
            this.colBrandName.Name = "colBrandName";
            this.colBrandName.ReadOnly = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBoxFilter);
            this.panel1.Controls.Add(this.btnClearBrandsFilter);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 219);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(188, 44);
            this.panel1.TabIndex = 0;
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFilter.Location = new System.Drawing.Point(3, 13);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Size = new System.Drawing.Size(149, 20);
            this.textBoxFilter.TabIndex = 1;
            this.textBoxFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxFilter_KeyDown);
            // 
            // btnClearBrandsFilter
            // 
            this.btnClearBrandsFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearBrandsFilter.Location = new System.Drawing.Point(158, 9);
            this.btnClearBrandsFilter.Name = "btnClearBrandsFilter";
            this.btnClearBrandsFilter.Size = new System.Drawing.Size(27, 26);
            this.btnClearBrandsFilter.TabIndex = 0;
            this.btnClearBrandsFilter.Text = "X";
            this.btnClearBrandsFilter.UseVisualStyleBackColor = true;
            this.btnClearBrandsFilter.Click += new System.EventHandler(this.btnClearBrandsFilter_Click);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.gingerDataGridViewLines);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(676, 219);
            this.panel4.TabIndex = 1;
            // 
            // gingerDataGridViewLines
            // 
            this.gingerDataGridViewLines.AllowUserToAddRows = false;
            this.gingerDataGridViewLines.AllowUserToDeleteRows = false;
            this.gingerDataGridViewLines.AllowUserToResizeRows = false;
            this.gingerDataGridViewLines.BoldUnsavedRows = false;
            this.gingerDataGridViewLines.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewLines.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSex,
            this.colLineName,
            this.colYear});
            this.gingerDataGridViewLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewLines.DoubleBuffered = true;
            this.gingerDataGridViewLines.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewLines.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewLines.Name = "gingerDataGridViewLines";
            this.gingerDataGridViewLines.ReadOnly = true;
            this.gingerDataGridViewLines.RowHeadersVisible = false;
            this.gingerDataGridViewLines.RowHeadersWidth = 51;
            this.gingerDataGridViewLines.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewLines.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewLines.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewLines.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewLines.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewLines.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewLines.SelectedCellEnable = false;
            this.gingerDataGridViewLines.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewLines.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewLines.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridViewLines.Size = new System.Drawing.Size(676, 219);
            this.gingerDataGridViewLines.TabIndex = 0;
            this.gingerDataGridViewLines.VirtualMode = true;
            this.gingerDataGridViewLines.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewLines_CellValueNeeded);
            this.gingerDataGridViewLines.CurrentCellChanged += new System.EventHandler(this.gingerDataGridViewLines_CurrentCellChanged);
            // 
            // colSex
            // 
            this.colSex.FillWeight = 50F;
            this.colSex.HeaderText = "";
            this.colSex.MinimumWidth = 6;
            this.colSex.Name = "colSex";
            this.colSex.ReadOnly = true;
            this.colSex.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSex.Width = 50;
            // 
            // colLineName
            // 
            this.colLineName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLineName.HeaderText = "Аромат";
            this.colLineName.MinimumWidth = 6;
            this.colLineName.Name = "colLineName";
            this.colLineName.ReadOnly = true;
            // 
            // colYear
            // 
            this.colYear.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colYear.HeaderText = "Год выпуска";
            this.colYear.MinimumWidth = 6;
            this.colYear.Name = "colYear";
            this.colYear.ReadOnly = true;
            this.colYear.Width = 96;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.button2);
            this.panel2.Controls.Add(this.btnApply);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 219);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(676, 44);
            this.panel2.TabIndex = 0;
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Location = new System.Drawing.Point(543, 9);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(119, 27);
            this.button2.TabIndex = 1;
            this.button2.Text = "Закрыть";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.Enabled = false;
            this.btnApply.Image = global::PMLibWinForms.Properties.Resources.fra_16;
            this.btnApply.Location = new System.Drawing.Point(13, 9);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(507, 28);
            this.btnApply.TabIndex = 0;
            this.btnApply.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // contextMenuStripLexemRole
            // 
            this.contextMenuStripLexemRole.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStripLexemRole.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.findBrandToolStripMenuItem,
            this.filterAromatsToolStripMenuItem,
            this.editRoleToolStripMenuItem});
            this.contextMenuStripLexemRole.Name = "contextMenuStripLexemRole";
            this.contextMenuStripLexemRole.Size = new System.Drawing.Size(172, 70);
            // 
            // findBrandToolStripMenuItem
            // 
            this.findBrandToolStripMenuItem.Name = "findBrandToolStripMenuItem";
            this.findBrandToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.findBrandToolStripMenuItem.Text = "Фильтр брендов";
            this.findBrandToolStripMenuItem.Click += new System.EventHandler(this.findBrandToolStripMenuItem_Click);
            // 
            // filterAromatsToolStripMenuItem
            // 
            this.filterAromatsToolStripMenuItem.Name = "filterAromatsToolStripMenuItem";
            this.filterAromatsToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.filterAromatsToolStripMenuItem.Text = "Найти в ароматах";
            this.filterAromatsToolStripMenuItem.Visible = false;
            // 
            // editRoleToolStripMenuItem
            // 
            this.editRoleToolStripMenuItem.Name = "editRoleToolStripMenuItem";
            this.editRoleToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.editRoleToolStripMenuItem.Text = "Синонимы";
            this.editRoleToolStripMenuItem.Click += new System.EventHandler(this.editRoleToolStripMenuItem_Click);
            // 
            // ParfumServiceAromatDefimeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerMainHorizont);
            this.Controls.Add(this.pnlHead);
            this.Name = "ParfumServiceAromatDefimeControl";
            this.Size = new System.Drawing.Size(868, 511);
            this.pnlHead.ResumeLayout(false);
            this.splitContainerMainHorizont.Panel1.ResumeLayout(false);
            this.splitContainerMainHorizont.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMainHorizont)).EndInit();
            this.splitContainerMainHorizont.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).EndInit();
            this.splitContainerVertData.Panel1.ResumeLayout(false);
            this.splitContainerVertData.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerVertData)).EndInit();
            this.splitContainerVertData.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewBrands)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewLines)).EndInit();
            this.panel2.ResumeLayout(false);
            this.contextMenuStripLexemRole.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlHead;
        private NameByWordsViewControl nameByWordsViewControl1;
        private System.Windows.Forms.SplitContainer splitContainerMainHorizont;
        private System.Windows.Forms.SplitContainer splitContainerVertData;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridView1;
        private System.Windows.Forms.Panel panel3;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewBrands;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel4;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewLines;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.DataGridViewTextBoxColumn colBrandName;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripLexemRole;
        private System.Windows.Forms.ToolStripMenuItem findBrandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterAromatsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editRoleToolStripMenuItem;
        private System.Windows.Forms.Button btnClearBrandsFilter;
        private System.Windows.Forms.DataGridViewImageColumn colSex;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLineName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colYear;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colApply;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSourceName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSupplyName;
        private System.Windows.Forms.DataGridViewButtonColumn colDelete;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.TextBox textBoxFilter;
    }
}
