namespace PMLibWinForms.CustomControls
{
    partial class ParfumServiceOfferWizard
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelDescription = new System.Windows.Forms.Panel();
            this.lblSelectedAromatName = new System.Windows.Forms.Label();
            this.lblSelectedBrandName = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.panelNavigate = new System.Windows.Forms.Panel();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageBrand = new System.Windows.Forms.TabPage();
            this.panel6 = new System.Windows.Forms.Panel();
            this.gingerDataGridViewBrands = new GingerWinForms.Grids.GingerDataGridView();
            this.colBrandAddSynonim = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colBrandName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCountry = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSelectBrand = new System.Windows.Forms.DataGridViewButtonColumn();
            this.panelBrandNavigate = new System.Windows.Forms.Panel();
            this.btnIgnoreBrand = new System.Windows.Forms.Button();
            this.panelBrandFilter = new System.Windows.Forms.Panel();
            this.textBoxBrandSearch = new System.Windows.Forms.TextBox();
            this.btnShowAllBrands = new System.Windows.Forms.Button();
            this.btnExecBrandSearch = new System.Windows.Forms.Button();
            this.tabPageLine = new System.Windows.Forms.TabPage();
            this.panel8 = new System.Windows.Forms.Panel();
            this.gingerDataGridViewLines = new GingerWinForms.Grids.GingerDataGridView();
            this.colAppendLineSynonim = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colLineBaseExists = new System.Windows.Forms.DataGridViewImageColumn();
            this.colGenderLine = new System.Windows.Forms.DataGridViewImageColumn();
            this.colLineName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLineLink = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colYear = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colVariantsLineCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSelOffersToApply = new System.Windows.Forms.DataGridViewButtonColumn();
            this.panelAromatNavigate = new System.Windows.Forms.Panel();
            this.btnReloadLinesFromSite = new System.Windows.Forms.Button();
            this.btnSendQueryPM = new System.Windows.Forms.Button();
            this.btnBackToBrands = new System.Windows.Forms.Button();
            this.btnSkipLine = new System.Windows.Forms.Button();
            this.panelLineFilter = new System.Windows.Forms.Panel();
            this.nameByWordsViewControlLines = new PMLibWinForms.NameByWordsViewControl();
            this.btnShowAllLines = new System.Windows.Forms.Button();
            this.btnAutoFillLines = new System.Windows.Forms.Button();
            this.tabPageOffers = new System.Windows.Forms.TabPage();
            this.panelOffersList = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.gingerDataGridViewOffers = new GingerWinForms.Grids.GingerDataGridView();
            this.colOfferAromatStatus = new System.Windows.Forms.DataGridViewImageColumn();
            this.colOfferName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colOfferPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPostav = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colOfferGlobalFlanker = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colDelete = new System.Windows.Forms.DataGridViewButtonColumn();
            this.panelOffersNavigate = new System.Windows.Forms.Panel();
            this.checkBoxShowLinked = new System.Windows.Forms.CheckBox();
            this.btnBackToAromat = new System.Windows.Forms.Button();
            this.btnSelectedOffersNext = new System.Windows.Forms.Button();
            this.panelOfferFilter = new System.Windows.Forms.Panel();
            this.nameByWordsViewControlOffers = new PMLibWinForms.NameByWordsViewControl();
            this.btnAddMinusOffers = new System.Windows.Forms.Button();
            this.btnSaveLineInPM = new System.Windows.Forms.Button();
            this.btnSwitchToNativeNameWords = new System.Windows.Forms.Button();
            this.tabPageSpecifications = new System.Windows.Forms.TabPage();
            this.panelSpecifications = new System.Windows.Forms.Panel();
            this.gingerDataGridViewSpecifications = new GingerWinForms.Grids.GingerDataGridView();
            this.colRemoveOfferSpec = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colOfferModelPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colOfferNativeName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colParfumType = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colVolume = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colPack = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colOfferSpec = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colOfferModelPartner = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panelSpecificationNavigate = new System.Windows.Forms.Panel();
            this.btnModelApplyAndReturnLines = new System.Windows.Forms.Button();
            this.btnModelsApply = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.labelSelectedBaseAromat = new System.Windows.Forms.Label();
            this.btnSelectAromat = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panelDescription.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelNavigate.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageBrand.SuspendLayout();
            this.panel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewBrands)).BeginInit();
            this.panelBrandNavigate.SuspendLayout();
            this.panelBrandFilter.SuspendLayout();
            this.tabPageLine.SuspendLayout();
            this.panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewLines)).BeginInit();
            this.panelAromatNavigate.SuspendLayout();
            this.panelLineFilter.SuspendLayout();
            this.tabPageOffers.SuspendLayout();
            this.panelOffersList.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewOffers)).BeginInit();
            this.panelOffersNavigate.SuspendLayout();
            this.panelOfferFilter.SuspendLayout();
            this.tabPageSpecifications.SuspendLayout();
            this.panelSpecifications.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewSpecifications)).BeginInit();
            this.panelSpecificationNavigate.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelDescription
            // 
            this.panelDescription.Controls.Add(this.lblSelectedAromatName);
            this.panelDescription.Controls.Add(this.lblSelectedBrandName);
            this.panelDescription.Controls.Add(this.pictureBox1);
            this.panelDescription.Controls.Add(this.labelDescription);
            this.panelDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDescription.Location = new System.Drawing.Point(0, 0);
            this.panelDescription.Margin = new System.Windows.Forms.Padding(4);
            this.panelDescription.Name = "panelDescription";
            this.panelDescription.Size = new System.Drawing.Size(1201, 82);
            this.panelDescription.TabIndex = 0;
            // 
            // lblSelectedAromatName
            // 
            this.lblSelectedAromatName.AutoSize = true;
            this.lblSelectedAromatName.Location = new System.Drawing.Point(100, 62);
            this.lblSelectedAromatName.Name = "lblSelectedAromatName";
            this.lblSelectedAromatName.Size = new System.Drawing.Size(44, 16);
            this.lblSelectedAromatName.TabIndex = 3;
            this.lblSelectedAromatName.Text = "label2";
            // 
            // lblSelectedBrandName
            // 
            this.lblSelectedBrandName.AutoSize = true;
            this.lblSelectedBrandName.Location = new System.Drawing.Point(100, 41);
            this.lblSelectedBrandName.Name = "lblSelectedBrandName";
            this.lblSelectedBrandName.Size = new System.Drawing.Size(44, 16);
            this.lblSelectedBrandName.TabIndex = 2;
            this.lblSelectedBrandName.Text = "label1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::PMLibWinForms.Properties.Resources.fragrantica_32;
            this.pictureBox1.Location = new System.Drawing.Point(19, 16);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(61, 52);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(100, 16);
            this.labelDescription.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(44, 16);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "label1";
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelNavigate
            // 
            this.panelNavigate.Controls.Add(this.button3);
            this.panelNavigate.Controls.Add(this.button2);
            this.panelNavigate.Controls.Add(this.button1);
            this.panelNavigate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelNavigate.Location = new System.Drawing.Point(0, 597);
            this.panelNavigate.Margin = new System.Windows.Forms.Padding(4);
            this.panelNavigate.Name = "panelNavigate";
            this.panelNavigate.Size = new System.Drawing.Size(1201, 53);
            this.panelNavigate.TabIndex = 1;
            this.panelNavigate.Visible = false;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(19, 15);
            this.button3.Margin = new System.Windows.Forms.Padding(4);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(100, 28);
            this.button3.TabIndex = 2;
            this.button3.Text = "Назад";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Location = new System.Drawing.Point(1049, 15);
            this.button2.Margin = new System.Windows.Forms.Padding(4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 28);
            this.button2.TabIndex = 1;
            this.button2.Text = "Отмена";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(920, 15);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 28);
            this.button1.TabIndex = 0;
            this.button1.Text = "Далее";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageBrand);
            this.tabControl1.Controls.Add(this.tabPageLine);
            this.tabControl1.Controls.Add(this.tabPageOffers);
            this.tabControl1.Controls.Add(this.tabPageSpecifications);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 82);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl1.Multiline = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1201, 515);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPageBrand
            // 
            this.tabPageBrand.Controls.Add(this.panel6);
            this.tabPageBrand.Controls.Add(this.panelBrandNavigate);
            this.tabPageBrand.Controls.Add(this.panelBrandFilter);
            this.tabPageBrand.Location = new System.Drawing.Point(4, 25);
            this.tabPageBrand.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageBrand.Name = "tabPageBrand";
            this.tabPageBrand.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageBrand.Size = new System.Drawing.Size(1193, 486);
            this.tabPageBrand.TabIndex = 0;
            this.tabPageBrand.Text = "Бренд";
            this.tabPageBrand.UseVisualStyleBackColor = true;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.gingerDataGridViewBrands);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(4, 44);
            this.panel6.Margin = new System.Windows.Forms.Padding(4);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(1185, 407);
            this.panel6.TabIndex = 2;
            // 
            // gingerDataGridViewBrands
            // 
            this.gingerDataGridViewBrands.AllowUserToAddRows = false;
            this.gingerDataGridViewBrands.AllowUserToDeleteRows = false;
            this.gingerDataGridViewBrands.AllowUserToResizeRows = false;
            this.gingerDataGridViewBrands.BoldUnsavedRows = false;
            this.gingerDataGridViewBrands.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewBrands.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colBrandAddSynonim,
            this.colBrandName,
            this.colCountry,
            this.colSelectBrand});
            this.gingerDataGridViewBrands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewBrands.DoubleBuffered = true;
            this.gingerDataGridViewBrands.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewBrands.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewBrands.Margin = new System.Windows.Forms.Padding(4);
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
            this.gingerDataGridViewBrands.Size = new System.Drawing.Size(1185, 407);
            this.gingerDataGridViewBrands.TabIndex = 1;
            this.gingerDataGridViewBrands.VirtualMode = true;
            this.gingerDataGridViewBrands.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewBrands_CellContentClick);
            this.gingerDataGridViewBrands.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.gingerDataGridViewBrands_CellToolTipTextNeeded);
            this.gingerDataGridViewBrands.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewBrands_CellValueNeeded);
            // 
            // colBrandAddSynonim
            // 
            this.colBrandAddSynonim.HeaderText = "";
            this.colBrandAddSynonim.MinimumWidth = 6;
            this.colBrandAddSynonim.Name = "colBrandAddSynonim";
            this.colBrandAddSynonim.ReadOnly = true;
            this.colBrandAddSynonim.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colBrandAddSynonim.Text = "[...]";
            this.colBrandAddSynonim.UseColumnTextForButtonValue = true;
            this.colBrandAddSynonim.Width = 50;
            // 
            // colBrandName
            // 
            this.colBrandName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colBrandName.DataPropertyName = "BrandName";
            this.colBrandName.HeaderText = "Бренды";
            this.colBrandName.MinimumWidth = 6;
            this.colBrandName.Name = "colBrandName";
            this.colBrandName.ReadOnly = true;
            // 
            // colCountry
            // 
            this.colCountry.DataPropertyName = "CountryName";
            this.colCountry.HeaderText = "Страна";
            this.colCountry.MinimumWidth = 6;
            this.colCountry.Name = "colCountry";
            this.colCountry.ReadOnly = true;
            this.colCountry.Width = 150;
            // 
            // colSelectBrand
            // 
            this.colSelectBrand.HeaderText = "";
            this.colSelectBrand.MinimumWidth = 6;
            this.colSelectBrand.Name = "colSelectBrand";
            this.colSelectBrand.ReadOnly = true;
            this.colSelectBrand.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSelectBrand.Text = "Выбрать>>";
            this.colSelectBrand.UseColumnTextForButtonValue = true;
            this.colSelectBrand.Width = 125;
            // 
            // panelBrandNavigate
            // 
            this.panelBrandNavigate.BackColor = System.Drawing.SystemColors.Control;
            this.panelBrandNavigate.Controls.Add(this.btnIgnoreBrand);
            this.panelBrandNavigate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBrandNavigate.Location = new System.Drawing.Point(4, 451);
            this.panelBrandNavigate.Margin = new System.Windows.Forms.Padding(4);
            this.panelBrandNavigate.Name = "panelBrandNavigate";
            this.panelBrandNavigate.Size = new System.Drawing.Size(1185, 31);
            this.panelBrandNavigate.TabIndex = 1;
            // 
            // btnIgnoreBrand
            // 
            this.btnIgnoreBrand.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnIgnoreBrand.FlatAppearance.BorderColor = System.Drawing.Color.Yellow;
            this.btnIgnoreBrand.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.btnIgnoreBrand.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.btnIgnoreBrand.Location = new System.Drawing.Point(1052, 0);
            this.btnIgnoreBrand.Margin = new System.Windows.Forms.Padding(4);
            this.btnIgnoreBrand.Name = "btnIgnoreBrand";
            this.btnIgnoreBrand.Size = new System.Drawing.Size(133, 31);
            this.btnIgnoreBrand.TabIndex = 2;
            this.btnIgnoreBrand.Text = "Пропустить>>";
            this.toolTip1.SetToolTip(this.btnIgnoreBrand, "Пропустить выбор аромата из PM Online");
            this.btnIgnoreBrand.Click += new System.EventHandler(this.btnIgnoreBrand_Click);
            // 
            // panelBrandFilter
            // 
            this.panelBrandFilter.Controls.Add(this.textBoxBrandSearch);
            this.panelBrandFilter.Controls.Add(this.btnShowAllBrands);
            this.panelBrandFilter.Controls.Add(this.btnExecBrandSearch);
            this.panelBrandFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelBrandFilter.Location = new System.Drawing.Point(4, 4);
            this.panelBrandFilter.Margin = new System.Windows.Forms.Padding(4);
            this.panelBrandFilter.Name = "panelBrandFilter";
            this.panelBrandFilter.Size = new System.Drawing.Size(1185, 40);
            this.panelBrandFilter.TabIndex = 0;
            // 
            // textBoxBrandSearch
            // 
            this.textBoxBrandSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxBrandSearch.Location = new System.Drawing.Point(40, 0);
            this.textBoxBrandSearch.Multiline = true;
            this.textBoxBrandSearch.Name = "textBoxBrandSearch";
            this.textBoxBrandSearch.Size = new System.Drawing.Size(1105, 40);
            this.textBoxBrandSearch.TabIndex = 5;
            this.textBoxBrandSearch.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxBrandSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxBrandSearch_KeyDown);
            // 
            // btnShowAllBrands
            // 
            this.btnShowAllBrands.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnShowAllBrands.Image = global::PMLibWinForms.Properties.Resources.view;
            this.btnShowAllBrands.Location = new System.Drawing.Point(0, 0);
            this.btnShowAllBrands.Name = "btnShowAllBrands";
            this.btnShowAllBrands.Size = new System.Drawing.Size(40, 40);
            this.btnShowAllBrands.TabIndex = 4;
            this.btnShowAllBrands.UseVisualStyleBackColor = true;
            this.btnShowAllBrands.Click += new System.EventHandler(this.btnShowAllBrands_Click);
            // 
            // btnExecBrandSearch
            // 
            this.btnExecBrandSearch.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnExecBrandSearch.Image = global::PMLibWinForms.Properties.Resources.funnel;
            this.btnExecBrandSearch.Location = new System.Drawing.Point(1145, 0);
            this.btnExecBrandSearch.Name = "btnExecBrandSearch";
            this.btnExecBrandSearch.Size = new System.Drawing.Size(40, 40);
            this.btnExecBrandSearch.TabIndex = 3;
            this.btnExecBrandSearch.UseVisualStyleBackColor = true;
            this.btnExecBrandSearch.Click += new System.EventHandler(this.btnExecBrandSearch_Click);
            // 
            // tabPageLine
            // 
            this.tabPageLine.Controls.Add(this.panel8);
            this.tabPageLine.Controls.Add(this.panelAromatNavigate);
            this.tabPageLine.Controls.Add(this.panelLineFilter);
            this.tabPageLine.Location = new System.Drawing.Point(4, 25);
            this.tabPageLine.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageLine.Name = "tabPageLine";
            this.tabPageLine.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageLine.Size = new System.Drawing.Size(1193, 486);
            this.tabPageLine.TabIndex = 1;
            this.tabPageLine.Text = "Линия";
            this.tabPageLine.UseVisualStyleBackColor = true;
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.gingerDataGridViewLines);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel8.Location = new System.Drawing.Point(4, 44);
            this.panel8.Margin = new System.Windows.Forms.Padding(4);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(1185, 407);
            this.panel8.TabIndex = 3;
            // 
            // gingerDataGridViewLines
            // 
            this.gingerDataGridViewLines.AllowUserToAddRows = false;
            this.gingerDataGridViewLines.AllowUserToDeleteRows = false;
            this.gingerDataGridViewLines.AllowUserToResizeRows = false;
            this.gingerDataGridViewLines.BoldUnsavedRows = false;
            this.gingerDataGridViewLines.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewLines.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colAppendLineSynonim,
            this.colLineBaseExists,
            this.colGenderLine,
            this.colLineName,
            this.colLineLink,
            this.colYear,
            this.colVariantsLineCount,
            this.colSelOffersToApply});
            this.gingerDataGridViewLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewLines.DoubleBuffered = true;
            this.gingerDataGridViewLines.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewLines.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewLines.Margin = new System.Windows.Forms.Padding(4);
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
            this.gingerDataGridViewLines.Size = new System.Drawing.Size(1185, 407);
            this.gingerDataGridViewLines.TabIndex = 4;
            this.gingerDataGridViewLines.VirtualMode = true;
            this.gingerDataGridViewLines.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewLines_CellContentClick);
            this.gingerDataGridViewLines.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewLines_CellValueNeeded);
            // 
            // colAppendLineSynonim
            // 
            this.colAppendLineSynonim.HeaderText = "";
            this.colAppendLineSynonim.MinimumWidth = 6;
            this.colAppendLineSynonim.Name = "colAppendLineSynonim";
            this.colAppendLineSynonim.ReadOnly = true;
            this.colAppendLineSynonim.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colAppendLineSynonim.Text = "[...]";
            this.colAppendLineSynonim.UseColumnTextForButtonValue = true;
            this.colAppendLineSynonim.Width = 50;
            // 
            // colLineBaseExists
            // 
            this.colLineBaseExists.HeaderText = "";
            this.colLineBaseExists.MinimumWidth = 6;
            this.colLineBaseExists.Name = "colLineBaseExists";
            this.colLineBaseExists.ReadOnly = true;
            this.colLineBaseExists.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colLineBaseExists.Width = 25;
            // 
            // colGenderLine
            // 
            this.colGenderLine.HeaderText = "";
            this.colGenderLine.MinimumWidth = 6;
            this.colGenderLine.Name = "colGenderLine";
            this.colGenderLine.ReadOnly = true;
            this.colGenderLine.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colGenderLine.Width = 25;
            // 
            // colLineName
            // 
            this.colLineName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLineName.HeaderText = "Линия";
            this.colLineName.MinimumWidth = 6;
            this.colLineName.Name = "colLineName";
            this.colLineName.ReadOnly = true;
            // 
            // colLineLink
            // 
            this.colLineLink.HeaderText = "";
            this.colLineLink.MinimumWidth = 6;
            this.colLineLink.Name = "colLineLink";
            this.colLineLink.ReadOnly = true;
            this.colLineLink.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colLineLink.Text = "Сайт";
            this.colLineLink.UseColumnTextForButtonValue = true;
            this.colLineLink.Width = 125;
            // 
            // colYear
            // 
            this.colYear.HeaderText = "Год";
            this.colYear.MinimumWidth = 6;
            this.colYear.Name = "colYear";
            this.colYear.ReadOnly = true;
            this.colYear.Width = 150;
            // 
            // colVariantsLineCount
            // 
            this.colVariantsLineCount.HeaderText = "В";
            this.colVariantsLineCount.MinimumWidth = 6;
            this.colVariantsLineCount.Name = "colVariantsLineCount";
            this.colVariantsLineCount.ReadOnly = true;
            this.colVariantsLineCount.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colVariantsLineCount.Width = 25;
            // 
            // colSelOffersToApply
            // 
            this.colSelOffersToApply.HeaderText = "";
            this.colSelOffersToApply.MinimumWidth = 6;
            this.colSelOffersToApply.Name = "colSelOffersToApply";
            this.colSelOffersToApply.ReadOnly = true;
            this.colSelOffersToApply.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSelOffersToApply.Text = "Выбрать>>";
            this.colSelOffersToApply.UseColumnTextForButtonValue = true;
            this.colSelOffersToApply.Width = 125;
            // 
            // panelAromatNavigate
            // 
            this.panelAromatNavigate.BackColor = System.Drawing.SystemColors.Control;
            this.panelAromatNavigate.Controls.Add(this.btnReloadLinesFromSite);
            this.panelAromatNavigate.Controls.Add(this.btnSendQueryPM);
            this.panelAromatNavigate.Controls.Add(this.btnBackToBrands);
            this.panelAromatNavigate.Controls.Add(this.btnSkipLine);
            this.panelAromatNavigate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelAromatNavigate.Location = new System.Drawing.Point(4, 451);
            this.panelAromatNavigate.Margin = new System.Windows.Forms.Padding(4);
            this.panelAromatNavigate.Name = "panelAromatNavigate";
            this.panelAromatNavigate.Size = new System.Drawing.Size(1185, 31);
            this.panelAromatNavigate.TabIndex = 2;
            // 
            // btnReloadLinesFromSite
            // 
            this.btnReloadLinesFromSite.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnReloadLinesFromSite.Location = new System.Drawing.Point(964, 0);
            this.btnReloadLinesFromSite.Margin = new System.Windows.Forms.Padding(4);
            this.btnReloadLinesFromSite.Name = "btnReloadLinesFromSite";
            this.btnReloadLinesFromSite.Size = new System.Drawing.Size(44, 31);
            this.btnReloadLinesFromSite.TabIndex = 6;
            this.btnReloadLinesFromSite.Text = "!";
            this.toolTip1.SetToolTip(this.btnReloadLinesFromSite, "Обновить данные с сайта");
            this.btnReloadLinesFromSite.UseVisualStyleBackColor = true;
            this.btnReloadLinesFromSite.Click += new System.EventHandler(this.btnReloadLinesFromSite_Click);
            // 
            // btnSendQueryPM
            // 
            this.btnSendQueryPM.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSendQueryPM.Location = new System.Drawing.Point(1008, 0);
            this.btnSendQueryPM.Margin = new System.Windows.Forms.Padding(4);
            this.btnSendQueryPM.Name = "btnSendQueryPM";
            this.btnSendQueryPM.Size = new System.Drawing.Size(44, 31);
            this.btnSendQueryPM.TabIndex = 5;
            this.btnSendQueryPM.Text = "?";
            this.toolTip1.SetToolTip(this.btnSendQueryPM, "Отправить запрос в PM для повторного сканирования бренда. Результат будет  обновле" +
        "н через 15-30 мин.");
            this.btnSendQueryPM.UseVisualStyleBackColor = true;
            this.btnSendQueryPM.Click += new System.EventHandler(this.btnSendQueryPM_Click);
            // 
            // btnBackToBrands
            // 
            this.btnBackToBrands.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnBackToBrands.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.btnBackToBrands.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.btnBackToBrands.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.btnBackToBrands.Location = new System.Drawing.Point(0, 0);
            this.btnBackToBrands.Margin = new System.Windows.Forms.Padding(4);
            this.btnBackToBrands.Name = "btnBackToBrands";
            this.btnBackToBrands.Size = new System.Drawing.Size(71, 31);
            this.btnBackToBrands.TabIndex = 4;
            this.btnBackToBrands.Text = "<<";
            this.toolTip1.SetToolTip(this.btnBackToBrands, "Выбрать другой бренд");
            this.btnBackToBrands.Click += new System.EventHandler(this.btnBackToBrands_Click);
            // 
            // btnSkipLine
            // 
            this.btnSkipLine.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSkipLine.FlatAppearance.BorderColor = System.Drawing.Color.Yellow;
            this.btnSkipLine.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.btnSkipLine.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.btnSkipLine.Location = new System.Drawing.Point(1052, 0);
            this.btnSkipLine.Margin = new System.Windows.Forms.Padding(4);
            this.btnSkipLine.Name = "btnSkipLine";
            this.btnSkipLine.Size = new System.Drawing.Size(133, 31);
            this.btnSkipLine.TabIndex = 3;
            this.btnSkipLine.Text = "Пропустить>>";
            this.toolTip1.SetToolTip(this.btnSkipLine, "Пропустить выбор аромата из PM Online");
            this.btnSkipLine.Click += new System.EventHandler(this.btnSkipLine_Click);
            // 
            // panelLineFilter
            // 
            this.panelLineFilter.Controls.Add(this.nameByWordsViewControlLines);
            this.panelLineFilter.Controls.Add(this.btnShowAllLines);
            this.panelLineFilter.Controls.Add(this.btnAutoFillLines);
            this.panelLineFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLineFilter.Location = new System.Drawing.Point(4, 4);
            this.panelLineFilter.Margin = new System.Windows.Forms.Padding(4);
            this.panelLineFilter.Name = "panelLineFilter";
            this.panelLineFilter.Size = new System.Drawing.Size(1185, 40);
            this.panelLineFilter.TabIndex = 1;
            // 
            // nameByWordsViewControlLines
            // 
            this.nameByWordsViewControlLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nameByWordsViewControlLines.DrawAsLabel = false;
            this.nameByWordsViewControlLines.HideFlowLayoutPanelOnResetInfos = false;
            this.nameByWordsViewControlLines.Location = new System.Drawing.Point(134, 0);
            this.nameByWordsViewControlLines.Margin = new System.Windows.Forms.Padding(5);
            this.nameByWordsViewControlLines.MinimumSize = new System.Drawing.Size(0, 40);
            this.nameByWordsViewControlLines.Name = "nameByWordsViewControlLines";
            this.nameByWordsViewControlLines.ShowDetail = false;
            this.nameByWordsViewControlLines.ShowDetailButtonVisible = false;
            this.nameByWordsViewControlLines.Size = new System.Drawing.Size(1051, 40);
            this.nameByWordsViewControlLines.TabIndex = 4;
            this.nameByWordsViewControlLines.Resize += new System.EventHandler(this.nameByWordsViewControlLines_Resize);
            // 
            // btnShowAllLines
            // 
            this.btnShowAllLines.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnShowAllLines.Image = global::PMLibWinForms.Properties.Resources.view;
            this.btnShowAllLines.Location = new System.Drawing.Point(67, 0);
            this.btnShowAllLines.Margin = new System.Windows.Forms.Padding(4);
            this.btnShowAllLines.Name = "btnShowAllLines";
            this.btnShowAllLines.Size = new System.Drawing.Size(67, 40);
            this.btnShowAllLines.TabIndex = 3;
            this.btnShowAllLines.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolTip1.SetToolTip(this.btnShowAllLines, "Показать список всех ароматов бренда");
            this.btnShowAllLines.UseVisualStyleBackColor = true;
            this.btnShowAllLines.Click += new System.EventHandler(this.btnShowAllLines_Click);
            // 
            // btnAutoFillLines
            // 
            this.btnAutoFillLines.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnAutoFillLines.Image = global::PMLibWinForms.Properties.Resources.gear_refresh;
            this.btnAutoFillLines.Location = new System.Drawing.Point(0, 0);
            this.btnAutoFillLines.Margin = new System.Windows.Forms.Padding(4);
            this.btnAutoFillLines.Name = "btnAutoFillLines";
            this.btnAutoFillLines.Size = new System.Drawing.Size(67, 40);
            this.btnAutoFillLines.TabIndex = 1;
            this.btnAutoFillLines.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolTip1.SetToolTip(this.btnAutoFillLines, "Заполнить список подходящими ароматами автоматически");
            this.btnAutoFillLines.UseVisualStyleBackColor = true;
            this.btnAutoFillLines.Click += new System.EventHandler(this.btnAutoFillLines_Click);
            // 
            // tabPageOffers
            // 
            this.tabPageOffers.Controls.Add(this.panelOffersList);
            this.tabPageOffers.Controls.Add(this.panelOfferFilter);
            this.tabPageOffers.Location = new System.Drawing.Point(4, 25);
            this.tabPageOffers.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageOffers.Name = "tabPageOffers";
            this.tabPageOffers.Size = new System.Drawing.Size(1193, 486);
            this.tabPageOffers.TabIndex = 2;
            this.tabPageOffers.Text = "Предложения";
            this.tabPageOffers.UseVisualStyleBackColor = true;
            // 
            // panelOffersList
            // 
            this.panelOffersList.Controls.Add(this.panel5);
            this.panelOffersList.Controls.Add(this.panelOffersNavigate);
            this.panelOffersList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelOffersList.Location = new System.Drawing.Point(0, 40);
            this.panelOffersList.Margin = new System.Windows.Forms.Padding(4);
            this.panelOffersList.Name = "panelOffersList";
            this.panelOffersList.Size = new System.Drawing.Size(1193, 446);
            this.panelOffersList.TabIndex = 2;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.gingerDataGridViewOffers);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Margin = new System.Windows.Forms.Padding(4);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(1193, 415);
            this.panel5.TabIndex = 1;
            // 
            // gingerDataGridViewOffers
            // 
            this.gingerDataGridViewOffers.AllowUserToAddRows = false;
            this.gingerDataGridViewOffers.AllowUserToDeleteRows = false;
            this.gingerDataGridViewOffers.AllowUserToResizeRows = false;
            this.gingerDataGridViewOffers.BoldUnsavedRows = false;
            this.gingerDataGridViewOffers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewOffers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colOfferAromatStatus,
            this.colOfferName,
            this.colOfferPrice,
            this.colPostav,
            this.colOfferGlobalFlanker,
            this.colDelete});
            this.gingerDataGridViewOffers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewOffers.DoubleBuffered = true;
            this.gingerDataGridViewOffers.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewOffers.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewOffers.Margin = new System.Windows.Forms.Padding(4);
            this.gingerDataGridViewOffers.Name = "gingerDataGridViewOffers";
            this.gingerDataGridViewOffers.ReadOnly = true;
            this.gingerDataGridViewOffers.RowHeadersVisible = false;
            this.gingerDataGridViewOffers.RowHeadersWidth = 51;
            this.gingerDataGridViewOffers.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewOffers.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewOffers.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewOffers.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewOffers.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewOffers.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewOffers.SelectedCellEnable = false;
            this.gingerDataGridViewOffers.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewOffers.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewOffers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridViewOffers.Size = new System.Drawing.Size(1193, 415);
            this.gingerDataGridViewOffers.TabIndex = 1;
            this.gingerDataGridViewOffers.VirtualMode = true;
            this.gingerDataGridViewOffers.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewOffers_CellContentClick);
            this.gingerDataGridViewOffers.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.gingerDataGridViewOffers_CellToolTipTextNeeded);
            this.gingerDataGridViewOffers.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewOffers_CellValueNeeded);
            // 
            // colOfferAromatStatus
            // 
            this.colOfferAromatStatus.HeaderText = "";
            this.colOfferAromatStatus.MinimumWidth = 6;
            this.colOfferAromatStatus.Name = "colOfferAromatStatus";
            this.colOfferAromatStatus.ReadOnly = true;
            this.colOfferAromatStatus.Width = 25;
            // 
            // colOfferName
            // 
            this.colOfferName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colOfferName.HeaderText = "Предложение";
            this.colOfferName.MinimumWidth = 6;
            this.colOfferName.Name = "colOfferName";
            this.colOfferName.ReadOnly = true;
            // 
            // colOfferPrice
            // 
            this.colOfferPrice.HeaderText = "Цена";
            this.colOfferPrice.MinimumWidth = 6;
            this.colOfferPrice.Name = "colOfferPrice";
            this.colOfferPrice.ReadOnly = true;
            this.colOfferPrice.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colOfferPrice.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colOfferPrice.Width = 125;
            // 
            // colPostav
            // 
            this.colPostav.HeaderText = "Поставщик";
            this.colPostav.MinimumWidth = 6;
            this.colPostav.Name = "colPostav";
            this.colPostav.ReadOnly = true;
            this.colPostav.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colPostav.Width = 150;
            // 
            // colOfferGlobalFlanker
            // 
            this.colOfferGlobalFlanker.HeaderText = "";
            this.colOfferGlobalFlanker.MinimumWidth = 6;
            this.colOfferGlobalFlanker.Name = "colOfferGlobalFlanker";
            this.colOfferGlobalFlanker.ReadOnly = true;
            this.colOfferGlobalFlanker.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colOfferGlobalFlanker.Text = "-";
            this.colOfferGlobalFlanker.UseColumnTextForButtonValue = true;
            this.colOfferGlobalFlanker.Width = 50;
            // 
            // colDelete
            // 
            this.colDelete.HeaderText = "";
            this.colDelete.MinimumWidth = 6;
            this.colDelete.Name = "colDelete";
            this.colDelete.ReadOnly = true;
            this.colDelete.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colDelete.Text = "X";
            this.colDelete.UseColumnTextForButtonValue = true;
            this.colDelete.Width = 50;
            // 
            // panelOffersNavigate
            // 
            this.panelOffersNavigate.BackColor = System.Drawing.SystemColors.Control;
            this.panelOffersNavigate.Controls.Add(this.checkBoxShowLinked);
            this.panelOffersNavigate.Controls.Add(this.btnBackToAromat);
            this.panelOffersNavigate.Controls.Add(this.btnSelectedOffersNext);
            this.panelOffersNavigate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelOffersNavigate.Location = new System.Drawing.Point(0, 415);
            this.panelOffersNavigate.Margin = new System.Windows.Forms.Padding(4);
            this.panelOffersNavigate.Name = "panelOffersNavigate";
            this.panelOffersNavigate.Size = new System.Drawing.Size(1193, 31);
            this.panelOffersNavigate.TabIndex = 0;
            // 
            // checkBoxShowLinked
            // 
            this.checkBoxShowLinked.AutoSize = true;
            this.checkBoxShowLinked.Location = new System.Drawing.Point(99, 6);
            this.checkBoxShowLinked.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxShowLinked.Name = "checkBoxShowLinked";
            this.checkBoxShowLinked.Size = new System.Drawing.Size(111, 20);
            this.checkBoxShowLinked.TabIndex = 6;
            this.checkBoxShowLinked.Text = "Выбрать все";
            this.toolTip1.SetToolTip(this.checkBoxShowLinked, "Если отмечено то будут показываться уже  обработанные ранее предложения");
            this.checkBoxShowLinked.UseVisualStyleBackColor = true;
            this.checkBoxShowLinked.CheckedChanged += new System.EventHandler(this.checkBoxShowLinked_CheckedChanged);
            // 
            // btnBackToAromat
            // 
            this.btnBackToAromat.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnBackToAromat.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.btnBackToAromat.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.btnBackToAromat.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.btnBackToAromat.Location = new System.Drawing.Point(0, 0);
            this.btnBackToAromat.Margin = new System.Windows.Forms.Padding(4);
            this.btnBackToAromat.Name = "btnBackToAromat";
            this.btnBackToAromat.Size = new System.Drawing.Size(71, 31);
            this.btnBackToAromat.TabIndex = 5;
            this.btnBackToAromat.Text = "<<";
            this.toolTip1.SetToolTip(this.btnBackToAromat, "Выбрать другой бренд");
            this.btnBackToAromat.Click += new System.EventHandler(this.btnBackToAromat_Click);
            // 
            // btnSelectedOffersNext
            // 
            this.btnSelectedOffersNext.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSelectedOffersNext.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.btnSelectedOffersNext.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.btnSelectedOffersNext.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.btnSelectedOffersNext.Location = new System.Drawing.Point(1060, 0);
            this.btnSelectedOffersNext.Margin = new System.Windows.Forms.Padding(4);
            this.btnSelectedOffersNext.Name = "btnSelectedOffersNext";
            this.btnSelectedOffersNext.Size = new System.Drawing.Size(133, 31);
            this.btnSelectedOffersNext.TabIndex = 3;
            this.btnSelectedOffersNext.Text = "Далее >>";
            this.toolTip1.SetToolTip(this.btnSelectedOffersNext, "Перейти к спецификации товаров");
            this.btnSelectedOffersNext.Click += new System.EventHandler(this.btnSelectedOffersNext_Click);
            // 
            // panelOfferFilter
            // 
            this.panelOfferFilter.Controls.Add(this.nameByWordsViewControlOffers);
            this.panelOfferFilter.Controls.Add(this.btnAddMinusOffers);
            this.panelOfferFilter.Controls.Add(this.btnSaveLineInPM);
            this.panelOfferFilter.Controls.Add(this.btnSwitchToNativeNameWords);
            this.panelOfferFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelOfferFilter.Location = new System.Drawing.Point(0, 0);
            this.panelOfferFilter.Margin = new System.Windows.Forms.Padding(4);
            this.panelOfferFilter.Name = "panelOfferFilter";
            this.panelOfferFilter.Size = new System.Drawing.Size(1193, 40);
            this.panelOfferFilter.TabIndex = 1;
            // 
            // nameByWordsViewControlOffers
            // 
            this.nameByWordsViewControlOffers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nameByWordsViewControlOffers.DrawAsLabel = false;
            this.nameByWordsViewControlOffers.HideFlowLayoutPanelOnResetInfos = false;
            this.nameByWordsViewControlOffers.Location = new System.Drawing.Point(67, 0);
            this.nameByWordsViewControlOffers.Margin = new System.Windows.Forms.Padding(5);
            this.nameByWordsViewControlOffers.MinimumSize = new System.Drawing.Size(0, 40);
            this.nameByWordsViewControlOffers.Name = "nameByWordsViewControlOffers";
            this.nameByWordsViewControlOffers.ShowDetail = false;
            this.nameByWordsViewControlOffers.ShowDetailButtonVisible = false;
            this.nameByWordsViewControlOffers.Size = new System.Drawing.Size(992, 40);
            this.nameByWordsViewControlOffers.TabIndex = 5;
            this.nameByWordsViewControlOffers.WordInfoDetail += new System.EventHandler<RaltaTec.ZenlaToCore.WordInfoEventArgs>(this.nameByWordsViewControlOffers_WordInfoDetail);
            this.nameByWordsViewControlOffers.Resize += new System.EventHandler(this.nameByWordsViewControlOffers_Resize);
            // 
            // btnAddMinusOffers
            // 
            this.btnAddMinusOffers.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnAddMinusOffers.Image = global::PMLibWinForms.Properties.Resources.minus_16;
            this.btnAddMinusOffers.Location = new System.Drawing.Point(1059, 0);
            this.btnAddMinusOffers.Margin = new System.Windows.Forms.Padding(4);
            this.btnAddMinusOffers.Name = "btnAddMinusOffers";
            this.btnAddMinusOffers.Size = new System.Drawing.Size(67, 40);
            this.btnAddMinusOffers.TabIndex = 4;
            this.toolTip1.SetToolTip(this.btnAddMinusOffers, "Добавить исключение");
            this.btnAddMinusOffers.UseVisualStyleBackColor = true;
            this.btnAddMinusOffers.Click += new System.EventHandler(this.btnAddMinusOffers_Click);
            // 
            // btnSaveLineInPM
            // 
            this.btnSaveLineInPM.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSaveLineInPM.Image = global::PMLibWinForms.Properties.Resources.disk_blue;
            this.btnSaveLineInPM.Location = new System.Drawing.Point(1126, 0);
            this.btnSaveLineInPM.Margin = new System.Windows.Forms.Padding(4);
            this.btnSaveLineInPM.Name = "btnSaveLineInPM";
            this.btnSaveLineInPM.Size = new System.Drawing.Size(67, 40);
            this.btnSaveLineInPM.TabIndex = 3;
            this.toolTip1.SetToolTip(this.btnSaveLineInPM, "Сохранить правило");
            this.btnSaveLineInPM.UseVisualStyleBackColor = true;
            this.btnSaveLineInPM.Click += new System.EventHandler(this.btnSaveLineInPM_Click);
            // 
            // btnSwitchToNativeNameWords
            // 
            this.btnSwitchToNativeNameWords.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnSwitchToNativeNameWords.Image = global::PMLibWinForms.Properties.Resources.refresh;
            this.btnSwitchToNativeNameWords.Location = new System.Drawing.Point(0, 0);
            this.btnSwitchToNativeNameWords.Margin = new System.Windows.Forms.Padding(4);
            this.btnSwitchToNativeNameWords.Name = "btnSwitchToNativeNameWords";
            this.btnSwitchToNativeNameWords.Size = new System.Drawing.Size(67, 40);
            this.btnSwitchToNativeNameWords.TabIndex = 2;
            this.toolTip1.SetToolTip(this.btnSwitchToNativeNameWords, "Переключение названия аромата / исходного");
            this.btnSwitchToNativeNameWords.UseVisualStyleBackColor = true;
            this.btnSwitchToNativeNameWords.Click += new System.EventHandler(this.btnSwitchToNativeNameWords_Click);
            // 
            // tabPageSpecifications
            // 
            this.tabPageSpecifications.Controls.Add(this.panelSpecifications);
            this.tabPageSpecifications.Controls.Add(this.panelSpecificationNavigate);
            this.tabPageSpecifications.Controls.Add(this.panel3);
            this.tabPageSpecifications.Location = new System.Drawing.Point(4, 25);
            this.tabPageSpecifications.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageSpecifications.Name = "tabPageSpecifications";
            this.tabPageSpecifications.Size = new System.Drawing.Size(1193, 486);
            this.tabPageSpecifications.TabIndex = 3;
            this.tabPageSpecifications.Text = "Спецификации";
            this.tabPageSpecifications.UseVisualStyleBackColor = true;
            // 
            // panelSpecifications
            // 
            this.panelSpecifications.Controls.Add(this.gingerDataGridViewSpecifications);
            this.panelSpecifications.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSpecifications.Location = new System.Drawing.Point(0, 54);
            this.panelSpecifications.Margin = new System.Windows.Forms.Padding(4);
            this.panelSpecifications.Name = "panelSpecifications";
            this.panelSpecifications.Size = new System.Drawing.Size(1193, 401);
            this.panelSpecifications.TabIndex = 2;
            // 
            // gingerDataGridViewSpecifications
            // 
            this.gingerDataGridViewSpecifications.AllowUserToAddRows = false;
            this.gingerDataGridViewSpecifications.AllowUserToDeleteRows = false;
            this.gingerDataGridViewSpecifications.AllowUserToResizeRows = false;
            this.gingerDataGridViewSpecifications.BoldUnsavedRows = false;
            this.gingerDataGridViewSpecifications.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewSpecifications.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colRemoveOfferSpec,
            this.colOfferModelPrice,
            this.colOfferNativeName,
            this.colParfumType,
            this.colVolume,
            this.colPack,
            this.colOfferSpec,
            this.colOfferModelPartner});
            this.gingerDataGridViewSpecifications.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewSpecifications.DoubleBuffered = true;
            this.gingerDataGridViewSpecifications.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewSpecifications.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewSpecifications.Margin = new System.Windows.Forms.Padding(4);
            this.gingerDataGridViewSpecifications.Name = "gingerDataGridViewSpecifications";
            this.gingerDataGridViewSpecifications.RowHeadersVisible = false;
            this.gingerDataGridViewSpecifications.RowHeadersWidth = 51;
            this.gingerDataGridViewSpecifications.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewSpecifications.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewSpecifications.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewSpecifications.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewSpecifications.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewSpecifications.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewSpecifications.SelectedCellEnable = true;
            this.gingerDataGridViewSpecifications.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewSpecifications.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewSpecifications.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gingerDataGridViewSpecifications.Size = new System.Drawing.Size(1193, 401);
            this.gingerDataGridViewSpecifications.TabIndex = 0;
            this.gingerDataGridViewSpecifications.VirtualMode = true;
            this.gingerDataGridViewSpecifications.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewSpecifications_CellContentClick);
            this.gingerDataGridViewSpecifications.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gingerDataGridViewSpecifications_CellMouseDown);
            this.gingerDataGridViewSpecifications.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.gingerDataGridViewSpecifications_CellToolTipTextNeeded);
            this.gingerDataGridViewSpecifications.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewSpecifications_CellValueNeeded);
            this.gingerDataGridViewSpecifications.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gingerDataGridViewSpecifications_ColumnHeaderMouseClick);
            // 
            // colRemoveOfferSpec
            // 
            this.colRemoveOfferSpec.HeaderText = "";
            this.colRemoveOfferSpec.MinimumWidth = 6;
            this.colRemoveOfferSpec.Name = "colRemoveOfferSpec";
            this.colRemoveOfferSpec.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colRemoveOfferSpec.Text = "X";
            this.colRemoveOfferSpec.UseColumnTextForButtonValue = true;
            this.colRemoveOfferSpec.Width = 50;
            // 
            // colOfferModelPrice
            // 
            this.colOfferModelPrice.HeaderText = "Цена";
            this.colOfferModelPrice.MinimumWidth = 6;
            this.colOfferModelPrice.Name = "colOfferModelPrice";
            this.colOfferModelPrice.ReadOnly = true;
            this.colOfferModelPrice.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colOfferModelPrice.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colOfferModelPrice.Width = 75;
            // 
            // colOfferNativeName
            // 
            this.colOfferNativeName.HeaderText = "Название в предложении";
            this.colOfferNativeName.MinimumWidth = 6;
            this.colOfferNativeName.Name = "colOfferNativeName";
            this.colOfferNativeName.ReadOnly = true;
            this.colOfferNativeName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colOfferNativeName.Width = 200;
            // 
            // colParfumType
            // 
            this.colParfumType.HeaderText = "Концентрация";
            this.colParfumType.MinimumWidth = 6;
            this.colParfumType.Name = "colParfumType";
            this.colParfumType.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colParfumType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colParfumType.Width = 125;
            // 
            // colVolume
            // 
            this.colVolume.HeaderText = "Объем / Вес";
            this.colVolume.MinimumWidth = 6;
            this.colVolume.Name = "colVolume";
            this.colVolume.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colVolume.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colVolume.Width = 125;
            // 
            // colPack
            // 
            this.colPack.HeaderText = "Упаковка";
            this.colPack.MinimumWidth = 6;
            this.colPack.Name = "colPack";
            this.colPack.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colPack.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colPack.Width = 125;
            // 
            // colOfferSpec
            // 
            this.colOfferSpec.HeaderText = "Доп. описание";
            this.colOfferSpec.MinimumWidth = 6;
            this.colOfferSpec.Name = "colOfferSpec";
            this.colOfferSpec.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colOfferSpec.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colOfferSpec.Width = 200;
            // 
            // colOfferModelPartner
            // 
            this.colOfferModelPartner.HeaderText = "Поставщик";
            this.colOfferModelPartner.MinimumWidth = 6;
            this.colOfferModelPartner.Name = "colOfferModelPartner";
            this.colOfferModelPartner.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colOfferModelPartner.Width = 125;
            // 
            // panelSpecificationNavigate
            // 
            this.panelSpecificationNavigate.BackColor = System.Drawing.SystemColors.Control;
            this.panelSpecificationNavigate.Controls.Add(this.btnModelApplyAndReturnLines);
            this.panelSpecificationNavigate.Controls.Add(this.btnModelsApply);
            this.panelSpecificationNavigate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSpecificationNavigate.Location = new System.Drawing.Point(0, 455);
            this.panelSpecificationNavigate.Margin = new System.Windows.Forms.Padding(4);
            this.panelSpecificationNavigate.Name = "panelSpecificationNavigate";
            this.panelSpecificationNavigate.Size = new System.Drawing.Size(1193, 31);
            this.panelSpecificationNavigate.TabIndex = 1;
            // 
            // btnModelApplyAndReturnLines
            // 
            this.btnModelApplyAndReturnLines.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnModelApplyAndReturnLines.Location = new System.Drawing.Point(793, 0);
            this.btnModelApplyAndReturnLines.Margin = new System.Windows.Forms.Padding(4);
            this.btnModelApplyAndReturnLines.Name = "btnModelApplyAndReturnLines";
            this.btnModelApplyAndReturnLines.Size = new System.Drawing.Size(200, 31);
            this.btnModelApplyAndReturnLines.TabIndex = 1;
            this.btnModelApplyAndReturnLines.Text = "Применить и вернуться";
            this.toolTip1.SetToolTip(this.btnModelApplyAndReturnLines, "Записать спецификациии и вернуться к выбору линий");
            this.btnModelApplyAndReturnLines.UseVisualStyleBackColor = true;
            this.btnModelApplyAndReturnLines.Click += new System.EventHandler(this.btnModelApplyAndReturnLines_Click);
            // 
            // btnModelsApply
            // 
            this.btnModelsApply.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnModelsApply.Location = new System.Drawing.Point(993, 0);
            this.btnModelsApply.Margin = new System.Windows.Forms.Padding(4);
            this.btnModelsApply.Name = "btnModelsApply";
            this.btnModelsApply.Size = new System.Drawing.Size(200, 31);
            this.btnModelsApply.TabIndex = 0;
            this.btnModelsApply.Text = "Применить";
            this.toolTip1.SetToolTip(this.btnModelsApply, "Записать спецификациии");
            this.btnModelsApply.UseVisualStyleBackColor = true;
            this.btnModelsApply.Click += new System.EventHandler(this.btnModelsApply_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.labelSelectedBaseAromat);
            this.panel3.Controls.Add(this.btnSelectAromat);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1193, 54);
            this.panel3.TabIndex = 0;
            // 
            // labelSelectedBaseAromat
            // 
            this.labelSelectedBaseAromat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSelectedBaseAromat.Location = new System.Drawing.Point(0, 0);
            this.labelSelectedBaseAromat.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelSelectedBaseAromat.Name = "labelSelectedBaseAromat";
            this.labelSelectedBaseAromat.Size = new System.Drawing.Size(1140, 54);
            this.labelSelectedBaseAromat.TabIndex = 3;
            this.labelSelectedBaseAromat.Text = "label1";
            this.labelSelectedBaseAromat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnSelectAromat
            // 
            this.btnSelectAromat.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSelectAromat.Location = new System.Drawing.Point(1140, 0);
            this.btnSelectAromat.Margin = new System.Windows.Forms.Padding(4);
            this.btnSelectAromat.Name = "btnSelectAromat";
            this.btnSelectAromat.Size = new System.Drawing.Size(53, 54);
            this.btnSelectAromat.TabIndex = 2;
            this.btnSelectAromat.Text = "...";
            this.toolTip1.SetToolTip(this.btnSelectAromat, "Выбрать аромат из справочника");
            this.btnSelectAromat.UseVisualStyleBackColor = true;
            this.btnSelectAromat.Click += new System.EventHandler(this.btnSelectAromat_Click);
            // 
            // ParfumServiceOfferWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panelNavigate);
            this.Controls.Add(this.panelDescription);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "ParfumServiceOfferWizard";
            this.Size = new System.Drawing.Size(1201, 650);
            this.panelDescription.ResumeLayout(false);
            this.panelDescription.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelNavigate.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPageBrand.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewBrands)).EndInit();
            this.panelBrandNavigate.ResumeLayout(false);
            this.panelBrandFilter.ResumeLayout(false);
            this.panelBrandFilter.PerformLayout();
            this.tabPageLine.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewLines)).EndInit();
            this.panelAromatNavigate.ResumeLayout(false);
            this.panelLineFilter.ResumeLayout(false);
            this.tabPageOffers.ResumeLayout(false);
            this.panelOffersList.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewOffers)).EndInit();
            this.panelOffersNavigate.ResumeLayout(false);
            this.panelOffersNavigate.PerformLayout();
            this.panelOfferFilter.ResumeLayout(false);
            this.tabPageSpecifications.ResumeLayout(false);
            this.panelSpecifications.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewSpecifications)).EndInit();
            this.panelSpecificationNavigate.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelDescription;
        private System.Windows.Forms.Panel panelNavigate;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageBrand;
        private System.Windows.Forms.TabPage tabPageLine;
        private System.Windows.Forms.TabPage tabPageOffers;
        private System.Windows.Forms.TabPage tabPageSpecifications;
        private System.Windows.Forms.Panel panelBrandFilter;
        private System.Windows.Forms.Panel panelLineFilter;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Panel panelOffersList;
        private System.Windows.Forms.Panel panelOfferFilter;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel5;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewOffers;
        private System.Windows.Forms.Panel panelOffersNavigate;
        private System.Windows.Forms.Button btnSelectedOffersNext;
        private System.Windows.Forms.Button btnAutoFillLines;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnShowAllLines;
        private System.Windows.Forms.Panel panelBrandNavigate;
        private System.Windows.Forms.Panel panel6;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewBrands;
        private System.Windows.Forms.Button btnIgnoreBrand;
        private System.Windows.Forms.Panel panel8;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewLines;
        private System.Windows.Forms.Panel panelAromatNavigate;
        private System.Windows.Forms.Button btnSkipLine;
        private System.Windows.Forms.Button btnBackToBrands;
        private System.Windows.Forms.DataGridViewButtonColumn colBrandAddSynonim;
        private System.Windows.Forms.DataGridViewTextBoxColumn colBrandName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCountry;
        private System.Windows.Forms.DataGridViewButtonColumn colSelectBrand;
        private System.Windows.Forms.Button btnSwitchToNativeNameWords;
        private System.Windows.Forms.Button btnAddMinusOffers;
        private System.Windows.Forms.Button btnSaveLineInPM;
        private System.Windows.Forms.Panel panelSpecifications;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewSpecifications;
        private System.Windows.Forms.Panel panelSpecificationNavigate;
        private System.Windows.Forms.Label labelSelectedBaseAromat;
        private System.Windows.Forms.Button btnSelectAromat;
        private System.Windows.Forms.Button btnModelsApply;
        private System.Windows.Forms.DataGridViewImageColumn colOfferAromatStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPostav;
        private System.Windows.Forms.DataGridViewButtonColumn colOfferGlobalFlanker;
        private System.Windows.Forms.DataGridViewButtonColumn colDelete;
        private System.Windows.Forms.Button btnSendQueryPM;
        private NameByWordsViewControl nameByWordsViewControlLines;
        private System.Windows.Forms.CheckBox checkBoxShowLinked;
        private System.Windows.Forms.Button btnBackToAromat;
        private System.Windows.Forms.DataGridViewButtonColumn colAppendLineSynonim;
        private System.Windows.Forms.DataGridViewImageColumn colLineBaseExists;
        private System.Windows.Forms.DataGridViewImageColumn colGenderLine;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLineName;
        private System.Windows.Forms.DataGridViewButtonColumn colLineLink;
        private System.Windows.Forms.DataGridViewTextBoxColumn colYear;
        private System.Windows.Forms.DataGridViewTextBoxColumn colVariantsLineCount;
        private System.Windows.Forms.DataGridViewButtonColumn colSelOffersToApply;
        private System.Windows.Forms.Button btnReloadLinesFromSite;
        private NameByWordsViewControl nameByWordsViewControlOffers;
        private System.Windows.Forms.DataGridViewButtonColumn colRemoveOfferSpec;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferModelPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferNativeName;
        private GingerWinForms.DataGridViewLabelButtonColumn colParfumType;
        private GingerWinForms.DataGridViewLabelButtonColumn colVolume;
        private GingerWinForms.DataGridViewLabelButtonColumn colPack;
        private GingerWinForms.DataGridViewLabelButtonColumn colOfferSpec;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferModelPartner;
        private System.Windows.Forms.Button btnModelApplyAndReturnLines;
        private System.Windows.Forms.Label lblSelectedAromatName;
        private System.Windows.Forms.Label lblSelectedBrandName;
        private System.Windows.Forms.Button btnExecBrandSearch;
        private System.Windows.Forms.Button btnShowAllBrands;
        private System.Windows.Forms.TextBox textBoxBrandSearch;
    }
}
