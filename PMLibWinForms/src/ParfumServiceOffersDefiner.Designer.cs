using PMLibWinForms.CustomControls;

namespace PMLibWinForms
{
    partial class ParfumServiceOffersDefiner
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
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.gingerDataGridView1 = new GingerWinForms.Grids.GingerDataGridView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addExceptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.editSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.sendToFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.specificationAutoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.resetTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddConditionPlus = new System.Windows.Forms.ToolStripButton();
            this.tsbAddConditionMinus = new System.Windows.Forms.ToolStripButton();
            this.tsbClearConditions = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveChanges = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbShowNotCompletedOnly = new System.Windows.Forms.ToolStripButton();
            this.tsbShowOnlyEdited = new System.Windows.Forms.ToolStripButton();
            this.toolStripComboBoxSelectedPartner = new System.Windows.Forms.ToolStripComboBox();
            this.colStatus = new System.Windows.Forms.DataGridViewImageColumn();
            this.colOfferSetIgnored = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colOfferName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colOfferNameSendWizard = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colAromat = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colProductType = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colVolume = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colDetail = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colPack = new GingerWinForms.DataGridViewLabelButtonColumn();
            this.colOfferPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPartnerName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tsbTextFilter = new System.Windows.Forms.ToolStripButton();
            this.tsmSetIgnored = new System.Windows.Forms.ToolStripMenuItem();
            this.nameByWordsViewControl1 = new NameByWordsViewControl();
            this.copyTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            this.toolStripContainer1.ContentPanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1155, 608);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(1155, 636);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2Collapsed
            // 
            this.splitContainer1.Panel2Collapsed = true;
            this.splitContainer1.Size = new System.Drawing.Size(1155, 608);
            this.splitContainer1.SplitterDistance = 853;
            this.splitContainer1.TabIndex = 0;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.nameByWordsViewControl1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.gingerDataGridView1);
            this.splitContainer2.Size = new System.Drawing.Size(1155, 608);
            this.splitContainer2.SplitterDistance = 64;
            this.splitContainer2.TabIndex = 0;
            // 
            // gingerDataGridView1
            // 
            this.gingerDataGridView1.AllowUserToAddRows = false;
            this.gingerDataGridView1.AllowUserToDeleteRows = false;
            this.gingerDataGridView1.AllowUserToResizeRows = false;
            this.gingerDataGridView1.BoldUnsavedRows = false;
            this.gingerDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colStatus,
            this.colOfferSetIgnored,
            this.colOfferName,
            this.colOfferNameSendWizard,
            this.colAromat,
            this.colProductType,
            this.colVolume,
            this.colDetail,
            this.colPack,
            this.colOfferPrice,
            this.colPartnerName});
            this.gingerDataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.gingerDataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridView1.DoubleBuffered = true;
            this.gingerDataGridView1.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridView1.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridView1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gingerDataGridView1.Name = "gingerDataGridView1";
            this.gingerDataGridView1.RowHeadersVisible = false;
            this.gingerDataGridView1.RowHeadersWidth = 51;
            this.gingerDataGridView1.RowTemplate.Height = 24;
            this.gingerDataGridView1.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEnable = true;
            this.gingerDataGridView1.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridView1.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridView1.Size = new System.Drawing.Size(1155, 540);
            this.gingerDataGridView1.TabIndex = 0;
            this.gingerDataGridView1.VirtualMode = true;
            this.gingerDataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridView1_CellContentClick);
            this.gingerDataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gingerDataGridView1_CellFormatting);
            this.gingerDataGridView1.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.gingerDataGridView1_CellToolTipTextNeeded);
            this.gingerDataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
            this.gingerDataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gingerDataGridView1_ColumnHeaderMouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addSelectionToolStripMenuItem,
            this.addExceptionToolStripMenuItem,
            this.toolStripMenuItem1,
            this.copyTextToolStripMenuItem,
            this.editSelectedToolStripMenuItem,
            this.toolStripMenuItem2,
            this.sendToFilterToolStripMenuItem,
            this.specificationAutoToolStripMenuItem,
            this.toolStripMenuItem3,
            this.resetTToolStripMenuItem,
            this.tsmSetIgnored});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(286, 258);
            // 
            // addSelectionToolStripMenuItem
            // 
            this.addSelectionToolStripMenuItem.Image = global::PMLibWinForms.Properties.Resources.add2;
            this.addSelectionToolStripMenuItem.Name = "addSelectionToolStripMenuItem";
            this.addSelectionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Oemplus | System.Windows.Forms.Keys.Control)));
            this.addSelectionToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.addSelectionToolStripMenuItem.Text = "Выбрать";
            this.addSelectionToolStripMenuItem.Click += new System.EventHandler(this.tsbAddConditionPlus_Click);
            // 
            // addExceptionToolStripMenuItem
            // 
            this.addExceptionToolStripMenuItem.Image = global::PMLibWinForms.Properties.Resources.minus_16;
            this.addExceptionToolStripMenuItem.Name = "addExceptionToolStripMenuItem";
            this.addExceptionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.OemMinus | System.Windows.Forms.Keys.Control)));
            this.addExceptionToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.addExceptionToolStripMenuItem.Text = "Исключить";
            this.addExceptionToolStripMenuItem.Click += new System.EventHandler(this.tsbAddConditionMinus_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(282, 6);
            // 
            // editSelectedToolStripMenuItem
            // 
            this.editSelectedToolStripMenuItem.Name = "editSelectedToolStripMenuItem";
            this.editSelectedToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.editSelectedToolStripMenuItem.Text = "Изменить значения";
            this.editSelectedToolStripMenuItem.Click += new System.EventHandler(this.editSelectedToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(282, 6);
            // 
            // sendToFilterToolStripMenuItem
            // 
            this.sendToFilterToolStripMenuItem.Image = global::PMLibWinForms.Properties.Resources.funnel_new;
            this.sendToFilterToolStripMenuItem.Name = "sendToFilterToolStripMenuItem";
            this.sendToFilterToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.sendToFilterToolStripMenuItem.Text = "Фильтр по названию";
            this.sendToFilterToolStripMenuItem.Click += new System.EventHandler(this.sendToFilterToolStripMenuItem_Click);
            // 
            // specificationAutoToolStripMenuItem
            // 
            this.specificationAutoToolStripMenuItem.Name = "specificationAutoToolStripMenuItem";
            this.specificationAutoToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.specificationAutoToolStripMenuItem.Text = "Автоспецификация";
            this.specificationAutoToolStripMenuItem.Click += new System.EventHandler(this.specificationAutoToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(282, 6);
            // 
            // resetTToolStripMenuItem
            // 
            this.resetTToolStripMenuItem.Name = "resetTToolStripMenuItem";
            this.resetTToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.resetTToolStripMenuItem.Text = "Сбросить значения";
            this.resetTToolStripMenuItem.Click += new System.EventHandler(this.resetTToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddConditionPlus,
            this.tsbAddConditionMinus,
            this.tsbClearConditions,
            this.tsbSaveChanges,
            this.toolStripSeparator1,
            this.tsbShowNotCompletedOnly,
            this.tsbShowOnlyEdited,
            this.toolStripComboBoxSelectedPartner,
            this.tsbTextFilter});
            this.toolStrip1.Location = new System.Drawing.Point(4, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(636, 28);
            this.toolStrip1.TabIndex = 0;
            // 
            // tsbAddConditionPlus
            // 
            this.tsbAddConditionPlus.Image = global::PMLibWinForms.Properties.Resources.add2;
            this.tsbAddConditionPlus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddConditionPlus.Name = "tsbAddConditionPlus";
            this.tsbAddConditionPlus.Size = new System.Drawing.Size(93, 25);
            this.tsbAddConditionPlus.Text = "Выбрать";
            this.tsbAddConditionPlus.ToolTipText = "Добавить условие для фильтра";
            this.tsbAddConditionPlus.Click += new System.EventHandler(this.tsbAddConditionPlus_Click);
            // 
            // tsbAddConditionMinus
            // 
            this.tsbAddConditionMinus.Image = global::PMLibWinForms.Properties.Resources.minus_16;
            this.tsbAddConditionMinus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddConditionMinus.Name = "tsbAddConditionMinus";
            this.tsbAddConditionMinus.Size = new System.Drawing.Size(120, 25);
            this.tsbAddConditionMinus.Text = "Исключение";
            this.tsbAddConditionMinus.ToolTipText = "Добавить условие для исключения";
            this.tsbAddConditionMinus.Click += new System.EventHandler(this.tsbAddConditionMinus_Click);
            // 
            // tsbClearConditions
            // 
            this.tsbClearConditions.Image = global::PMLibWinForms.Properties.Resources.delete2;
            this.tsbClearConditions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearConditions.Name = "tsbClearConditions";
            this.tsbClearConditions.Size = new System.Drawing.Size(97, 25);
            this.tsbClearConditions.Text = "Очистить";
            this.tsbClearConditions.ToolTipText = "Очистить фильтр по словам";
            this.tsbClearConditions.Click += new System.EventHandler(this.tsbClearConditions_Click);
            // 
            // tsbSaveChanges
            // 
            this.tsbSaveChanges.Image = global::PMLibWinForms.Properties.Resources.disks;
            this.tsbSaveChanges.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveChanges.Name = "tsbSaveChanges";
            this.tsbSaveChanges.Size = new System.Drawing.Size(107, 25);
            this.tsbSaveChanges.Text = "Сохранить";
            this.tsbSaveChanges.ToolTipText = "Сохранить изменения";
            this.tsbSaveChanges.Click += new System.EventHandler(this.tsbSaveChanges_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // tsbShowNotCompletedOnly
            // 
            this.tsbShowNotCompletedOnly.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbShowNotCompletedOnly.Image = global::PMLibWinForms.Properties.Resources.warning;
            this.tsbShowNotCompletedOnly.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowNotCompletedOnly.Name = "tsbShowNotCompletedOnly";
            this.tsbShowNotCompletedOnly.Size = new System.Drawing.Size(29, 25);
            this.tsbShowNotCompletedOnly.Text = "Только незаврешенные";
            this.tsbShowNotCompletedOnly.Click += new System.EventHandler(this.tsbShowNotCompletedOnly_Click);
            // 
            // tsbShowOnlyEdited
            // 
            this.tsbShowOnlyEdited.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbShowOnlyEdited.Image = global::PMLibWinForms.Properties.Resources.shield;
            this.tsbShowOnlyEdited.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowOnlyEdited.Name = "tsbShowOnlyEdited";
            this.tsbShowOnlyEdited.Size = new System.Drawing.Size(29, 25);
            this.tsbShowOnlyEdited.Text = "Только несохраненные";
            this.tsbShowOnlyEdited.Click += new System.EventHandler(this.tsbShowOnlyEdited_Click);
            // 
            // toolStripComboBoxSelectedPartner
            // 
            this.toolStripComboBoxSelectedPartner.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxSelectedPartner.Name = "toolStripComboBoxSelectedPartner";
            this.toolStripComboBoxSelectedPartner.Size = new System.Drawing.Size(121, 28);
            this.toolStripComboBoxSelectedPartner.DropDownClosed += new System.EventHandler(this.toolStripComboBoxSelectedPartner_DropDownClosed);
            // 
            // colStatus
            // 
            this.colStatus.Frozen = true;
            this.colStatus.HeaderText = "";
            this.colStatus.MinimumWidth = 6;
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            this.colStatus.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colStatus.Width = 50;
            // 
            // colOfferSetIgnored
            // 
            this.colOfferSetIgnored.Frozen = true;
            this.colOfferSetIgnored.HeaderText = "";
            this.colOfferSetIgnored.MinimumWidth = 6;
            this.colOfferSetIgnored.Name = "colOfferSetIgnored";
            this.colOfferSetIgnored.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colOfferSetIgnored.Text = "X";
            this.colOfferSetIgnored.UseColumnTextForButtonValue = true;
            this.colOfferSetIgnored.Width = 50;
            // 
            // colOfferName
            // 
            this.colOfferName.Frozen = true;
            this.colOfferName.HeaderText = "Название";
            this.colOfferName.MinimumWidth = 6;
            this.colOfferName.Name = "colOfferName";
            this.colOfferName.ReadOnly = true;
            this.colOfferName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colOfferName.Width = 125;
            // 
            // colOfferNameSendWizard
            // 
            this.colOfferNameSendWizard.Frozen = true;
            this.colOfferNameSendWizard.HeaderText = "";
            this.colOfferNameSendWizard.MinimumWidth = 6;
            this.colOfferNameSendWizard.Name = "colOfferNameSendWizard";
            this.colOfferNameSendWizard.ReadOnly = true;
            this.colOfferNameSendWizard.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colOfferNameSendWizard.Text = "?";
            this.colOfferNameSendWizard.UseColumnTextForButtonValue = true;
            this.colOfferNameSendWizard.Width = 50;
            // 
            // colAromat
            // 
            this.colAromat.HeaderText = "Название аромата";
            this.colAromat.MinimumWidth = 6;
            this.colAromat.Name = "colAromat";
            this.colAromat.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colAromat.Width = 125;
            // 
            // colProductType
            // 
            this.colProductType.HeaderText = "Тип товара";
            this.colProductType.MinimumWidth = 6;
            this.colProductType.Name = "colProductType";
            this.colProductType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colProductType.Width = 125;
            // 
            // colVolume
            // 
            this.colVolume.HeaderText = "Объем";
            this.colVolume.MinimumWidth = 6;
            this.colVolume.Name = "colVolume";
            this.colVolume.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colVolume.Width = 125;
            // 
            // colDetail
            // 
            this.colDetail.HeaderText = "Детали";
            this.colDetail.MinimumWidth = 6;
            this.colDetail.Name = "colDetail";
            this.colDetail.Width = 125;
            // 
            // colPack
            // 
            this.colPack.HeaderText = "Упаковка";
            this.colPack.MinimumWidth = 6;
            this.colPack.Name = "colPack";
            this.colPack.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colPack.Width = 125;
            // 
            // colOfferPrice
            // 
            this.colOfferPrice.HeaderText = "Цена";
            this.colOfferPrice.MinimumWidth = 6;
            this.colOfferPrice.Name = "colOfferPrice";
            this.colOfferPrice.ReadOnly = true;
            this.colOfferPrice.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colOfferPrice.Width = 125;
            // 
            // colPartnerName
            // 
            this.colPartnerName.HeaderText = "Поставшик";
            this.colPartnerName.MinimumWidth = 6;
            this.colPartnerName.Name = "colPartnerName";
            this.colPartnerName.ReadOnly = true;
            this.colPartnerName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colPartnerName.Width = 125;
            // 
            // tsbTextFilter
            // 
            this.tsbTextFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbTextFilter.Image = global::PMLibWinForms.Properties.Resources.funnel;
            this.tsbTextFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTextFilter.Name = "tsbTextFilter";
            this.tsbTextFilter.Size = new System.Drawing.Size(29, 25);
            this.tsbTextFilter.Text = "Фильтр по тексту";
            this.tsbTextFilter.Click += new System.EventHandler(this.tsbTextFilter_Click);
            // 
            // tsmSetIgnored
            // 
            this.tsmSetIgnored.Name = "tsmSetIgnored";
            this.tsmSetIgnored.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Delete | System.Windows.Forms.Keys.Control)));
            this.tsmSetIgnored.Size = new System.Drawing.Size(285, 26);
            this.tsmSetIgnored.Text = "Игнорировать";
            this.tsmSetIgnored.ToolTipText = "Установить отметку \"Не использовать\" на все выбранные строки";
            this.tsmSetIgnored.Click += new System.EventHandler(this.tsmSetIgnored_Click);
            // 
            // nameByWordsViewControl1
            // 
            this.nameByWordsViewControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.nameByWordsViewControl1.DrawAsLabel = false;
            this.nameByWordsViewControl1.HideFlowLayoutPanelOnResetInfos = false;
            this.nameByWordsViewControl1.Location = new System.Drawing.Point(0, 0);
            this.nameByWordsViewControl1.Margin = new System.Windows.Forms.Padding(5);
            this.nameByWordsViewControl1.Name = "nameByWordsViewControl1";
            this.nameByWordsViewControl1.ShowDetail = false;
            this.nameByWordsViewControl1.ShowDetailButtonVisible = false;
            this.nameByWordsViewControl1.Size = new System.Drawing.Size(1155, 41);
            this.nameByWordsViewControl1.TabIndex = 0;
            // 
            // copyTextToolStripMenuItem
            // 
            this.copyTextToolStripMenuItem.Name = "copyTextToolStripMenuItem";
            this.copyTextToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            this.copyTextToolStripMenuItem.Size = new System.Drawing.Size(285, 26);
            this.copyTextToolStripMenuItem.Text = "Копировать текст";
            this.copyTextToolStripMenuItem.Click += new System.EventHandler(this.copyTextToolStripMenuItem_Click);
            // 
            // ParfumServiceOffersDefiner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "ParfumServiceOffersDefiner";
            this.Size = new System.Drawing.Size(1155, 636);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridView1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbAddConditionPlus;
        private System.Windows.Forms.ToolStripButton tsbAddConditionMinus;
        private NameByWordsViewControl nameByWordsViewControl1;
        private System.Windows.Forms.ToolStripButton tsbClearConditions;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem addSelectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addExceptionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem editSelectedToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem sendToFilterToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton tsbShowNotCompletedOnly;
        private System.Windows.Forms.ToolStripButton tsbShowOnlyEdited;
        private System.Windows.Forms.ToolStripButton tsbSaveChanges;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem specificationAutoToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxSelectedPartner;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem resetTToolStripMenuItem;
        private System.Windows.Forms.DataGridViewImageColumn colStatus;
        private System.Windows.Forms.DataGridViewButtonColumn colOfferSetIgnored;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferName;
        private System.Windows.Forms.DataGridViewButtonColumn colOfferNameSendWizard;
        private GingerWinForms.DataGridViewLabelButtonColumn colAromat;
        private GingerWinForms.DataGridViewLabelButtonColumn colProductType;
        private GingerWinForms.DataGridViewLabelButtonColumn colVolume;
        private GingerWinForms.DataGridViewLabelButtonColumn colDetail;
        private GingerWinForms.DataGridViewLabelButtonColumn colPack;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOfferPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPartnerName;
        private System.Windows.Forms.ToolStripButton tsbTextFilter;
        private System.Windows.Forms.ToolStripMenuItem tsmSetIgnored;
        private System.Windows.Forms.ToolStripMenuItem copyTextToolStripMenuItem;
    }
}
