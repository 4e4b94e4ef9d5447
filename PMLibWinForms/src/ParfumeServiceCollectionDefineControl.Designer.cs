namespace PMLibWinForms
{
    partial class ParfumeServiceCollectionDefineControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParfumeServiceCollectionDefineControl));
            this.parfumServiceAromatSelectControl1 = new PMLibWinForms.ParfumServiceAromatSelectControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.gingerDataGridViewItems = new GingerWinForms.Grids.GingerDataGridView();
            this.gingerDataGridViewExceptionLexems = new GingerWinForms.Grids.GingerDataGridView();
            this.colExceptionWordEnable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colExceptionWordImage = new System.Windows.Forms.DataGridViewImageColumn();
            this.colExceptionWord = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colExceptionWordRemove = new System.Windows.Forms.DataGridViewButtonColumn();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnSaveExceptionsList = new System.Windows.Forms.Button();
            this.buttonAddException = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCloseExceptionList = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonListByTemplate = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonListByAromat = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUseSex = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowExceptionList = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonViewAllItems = new System.Windows.Forms.ToolStripButton();
            this.tsbAutoDetect = new System.Windows.Forms.ToolStripButton();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewExceptionLexems)).BeginInit();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // parfumServiceAromatSelectControl1
            // 
            this.parfumServiceAromatSelectControl1.AromatID = 0;
            this.parfumServiceAromatSelectControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.parfumServiceAromatSelectControl1.Location = new System.Drawing.Point(0, 0);
            this.parfumServiceAromatSelectControl1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.parfumServiceAromatSelectControl1.Name = "parfumServiceAromatSelectControl1";
            this.parfumServiceAromatSelectControl1.ParfumService = null;
            this.parfumServiceAromatSelectControl1.Size = new System.Drawing.Size(913, 58);
            this.parfumServiceAromatSelectControl1.TabIndex = 0;
            this.parfumServiceAromatSelectControl1.Template = null;
            this.parfumServiceAromatSelectControl1.OnAromatChanged += new System.EventHandler(this.parfumServiceAromatSelectControl1_OnAromatChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 58);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(913, 483);
            this.panel1.TabIndex = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 27);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.gingerDataGridViewItems);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.gingerDataGridViewExceptionLexems);
            this.splitContainer1.Panel2.Controls.Add(this.panel4);
            this.splitContainer1.Panel2.Controls.Add(this.panel3);
            this.splitContainer1.Size = new System.Drawing.Size(913, 412);
            this.splitContainer1.SplitterDistance = 698;
            this.splitContainer1.TabIndex = 2;
            // 
            // gingerDataGridViewItems
            // 
            this.gingerDataGridViewItems.BoldUnsavedRows = false;
            this.gingerDataGridViewItems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewItems.DoubleBuffered = true;
            this.gingerDataGridViewItems.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewItems.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridViewItems.Name = "gingerDataGridViewItems";
            this.gingerDataGridViewItems.RowHeadersWidth = 51;
            this.gingerDataGridViewItems.RowTemplate.Height = 24;
            this.gingerDataGridViewItems.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewItems.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewItems.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewItems.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewItems.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewItems.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewItems.SelectedCellEnable = true;
            this.gingerDataGridViewItems.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewItems.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewItems.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gingerDataGridViewItems.Size = new System.Drawing.Size(698, 412);
            this.gingerDataGridViewItems.TabIndex = 0;
            this.gingerDataGridViewItems.VirtualMode = true;
            this.gingerDataGridViewItems.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewItems_CellContentClick);
            this.gingerDataGridViewItems.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gingerDataGridViewItems_CellFormatting);
            this.gingerDataGridViewItems.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.gingerDataGridViewItems_CellToolTipTextNeeded);
            this.gingerDataGridViewItems.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewItems_CellValueNeeded);
            // 
            // gingerDataGridViewExceptionLexems
            // 
            this.gingerDataGridViewExceptionLexems.AllowUserToAddRows = false;
            this.gingerDataGridViewExceptionLexems.AllowUserToDeleteRows = false;
            this.gingerDataGridViewExceptionLexems.BoldUnsavedRows = false;
            this.gingerDataGridViewExceptionLexems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridViewExceptionLexems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colExceptionWordEnable,
            this.colExceptionWordImage,
            this.colExceptionWord,
            this.colExceptionWordRemove});
            this.gingerDataGridViewExceptionLexems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridViewExceptionLexems.DoubleBuffered = true;
            this.gingerDataGridViewExceptionLexems.EditableCellBorderStyleAdvanced = false;
            this.gingerDataGridViewExceptionLexems.Location = new System.Drawing.Point(0, 22);
            this.gingerDataGridViewExceptionLexems.Name = "gingerDataGridViewExceptionLexems";
            this.gingerDataGridViewExceptionLexems.ReadOnly = true;
            this.gingerDataGridViewExceptionLexems.RowHeadersVisible = false;
            this.gingerDataGridViewExceptionLexems.RowHeadersWidth = 51;
            this.gingerDataGridViewExceptionLexems.RowTemplate.Height = 24;
            this.gingerDataGridViewExceptionLexems.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewExceptionLexems.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridViewExceptionLexems.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewExceptionLexems.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewExceptionLexems.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridViewExceptionLexems.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridViewExceptionLexems.SelectedCellEnable = false;
            this.gingerDataGridViewExceptionLexems.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewExceptionLexems.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridViewExceptionLexems.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridViewExceptionLexems.Size = new System.Drawing.Size(211, 364);
            this.gingerDataGridViewExceptionLexems.TabIndex = 2;
            this.gingerDataGridViewExceptionLexems.VirtualMode = true;
            this.gingerDataGridViewExceptionLexems.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewExceptionLexems_CellContentClick);
            this.gingerDataGridViewExceptionLexems.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewExceptionLexems_CellValueNeeded);
            // 
            // colExceptionWordEnable
            // 
            this.colExceptionWordEnable.HeaderText = "";
            this.colExceptionWordEnable.MinimumWidth = 6;
            this.colExceptionWordEnable.Name = "colExceptionWordEnable";
            this.colExceptionWordEnable.ReadOnly = true;
            this.colExceptionWordEnable.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colExceptionWordEnable.ToolTipText = "Включить минус";
            this.colExceptionWordEnable.Width = 30;
            // 
            // colExceptionWordImage
            // 
            this.colExceptionWordImage.HeaderText = "";
            this.colExceptionWordImage.MinimumWidth = 6;
            this.colExceptionWordImage.Name = "colExceptionWordImage";
            this.colExceptionWordImage.ReadOnly = true;
            this.colExceptionWordImage.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colExceptionWordImage.Width = 30;
            // 
            // colExceptionWord
            // 
            this.colExceptionWord.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colExceptionWord.HeaderText = "Слово";
            this.colExceptionWord.MinimumWidth = 6;
            this.colExceptionWord.Name = "colExceptionWord";
            this.colExceptionWord.ReadOnly = true;
            this.colExceptionWord.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colExceptionWordRemove
            // 
            this.colExceptionWordRemove.HeaderText = "";
            this.colExceptionWordRemove.MinimumWidth = 6;
            this.colExceptionWordRemove.Name = "colExceptionWordRemove";
            this.colExceptionWordRemove.ReadOnly = true;
            this.colExceptionWordRemove.Text = "X";
            this.colExceptionWordRemove.ToolTipText = "Удалить";
            this.colExceptionWordRemove.UseColumnTextForButtonValue = true;
            this.colExceptionWordRemove.Width = 30;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.btnSaveExceptionsList);
            this.panel4.Controls.Add(this.buttonAddException);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel4.Location = new System.Drawing.Point(0, 386);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(211, 26);
            this.panel4.TabIndex = 1;
            // 
            // btnSaveExceptionsList
            // 
            this.btnSaveExceptionsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSaveExceptionsList.Location = new System.Drawing.Point(86, 0);
            this.btnSaveExceptionsList.Name = "btnSaveExceptionsList";
            this.btnSaveExceptionsList.Size = new System.Drawing.Size(125, 26);
            this.btnSaveExceptionsList.TabIndex = 1;
            this.btnSaveExceptionsList.Text = "Сохранить";
            this.btnSaveExceptionsList.UseVisualStyleBackColor = true;
            // 
            // buttonAddException
            // 
            this.buttonAddException.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonAddException.Location = new System.Drawing.Point(0, 0);
            this.buttonAddException.Name = "buttonAddException";
            this.buttonAddException.Size = new System.Drawing.Size(86, 26);
            this.buttonAddException.TabIndex = 0;
            this.buttonAddException.Text = "Добавить";
            this.buttonAddException.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.buttonCloseExceptionList);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(211, 22);
            this.panel3.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(187, 22);
            this.label1.TabIndex = 1;
            this.label1.Text = "Минус - слова";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonCloseExceptionList
            // 
            this.buttonCloseExceptionList.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonCloseExceptionList.Location = new System.Drawing.Point(187, 0);
            this.buttonCloseExceptionList.Name = "buttonCloseExceptionList";
            this.buttonCloseExceptionList.Size = new System.Drawing.Size(24, 22);
            this.buttonCloseExceptionList.TabIndex = 0;
            this.buttonCloseExceptionList.Text = "X";
            this.buttonCloseExceptionList.UseVisualStyleBackColor = true;
            this.buttonCloseExceptionList.Click += new System.EventHandler(this.buttonCloseExceptionList_Click);
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 439);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(913, 44);
            this.panel2.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonListByTemplate,
            this.toolStripButtonListByAromat,
            this.toolStripSeparator1,
            this.toolStripButtonUseSex,
            this.toolStripButtonShowExceptionList,
            this.toolStripButtonViewAllItems,
            this.tsbAutoDetect});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(913, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonListByTemplate
            // 
            this.toolStripButtonListByTemplate.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonListByTemplate.Image")));
            this.toolStripButtonListByTemplate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonListByTemplate.Name = "toolStripButtonListByTemplate";
            this.toolStripButtonListByTemplate.Size = new System.Drawing.Size(90, 24);
            this.toolStripButtonListByTemplate.Text = "Шаблон";
            this.toolStripButtonListByTemplate.ToolTipText = "Сформировать выборку по шаблону";
            // 
            // toolStripButtonListByAromat
            // 
            this.toolStripButtonListByAromat.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonListByAromat.Image")));
            this.toolStripButtonListByAromat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonListByAromat.Name = "toolStripButtonListByAromat";
            this.toolStripButtonListByAromat.Size = new System.Drawing.Size(86, 28);
            this.toolStripButtonListByAromat.Text = "Аромат";
            this.toolStripButtonListByAromat.ToolTipText = "Сформировать выборку по названию аромата";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonUseSex
            // 
            this.toolStripButtonUseSex.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonUseSex.Image")));
            this.toolStripButtonUseSex.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUseSex.Name = "toolStripButtonUseSex";
            this.toolStripButtonUseSex.Size = new System.Drawing.Size(115, 28);
            this.toolStripButtonUseSex.Text = "Исп. гендер";
            this.toolStripButtonUseSex.ToolTipText = "Формировать список с учетом гендерной принадлежности аромата";
            this.toolStripButtonUseSex.Click += new System.EventHandler(this.toolStripButtonUseSex_Click);
            // 
            // toolStripButtonShowExceptionList
            // 
            this.toolStripButtonShowExceptionList.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowExceptionList.Image")));
            this.toolStripButtonShowExceptionList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowExceptionList.Name = "toolStripButtonShowExceptionList";
            this.toolStripButtonShowExceptionList.Size = new System.Drawing.Size(120, 28);
            this.toolStripButtonShowExceptionList.Text = "Исключения";
            this.toolStripButtonShowExceptionList.ToolTipText = "Показать список слов исключений из выборки";
            // 
            // toolStripButtonViewAllItems
            // 
            this.toolStripButtonViewAllItems.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonViewAllItems.Image")));
            this.toolStripButtonViewAllItems.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonViewAllItems.Name = "toolStripButtonViewAllItems";
            this.toolStripButtonViewAllItems.Size = new System.Drawing.Size(57, 28);
            this.toolStripButtonViewAllItems.Text = "Все";
            this.toolStripButtonViewAllItems.ToolTipText = "Отображать в том числе и уже сопоставленные записи";
            this.toolStripButtonViewAllItems.Click += new System.EventHandler(this.toolStripButtonViewAllItems_Click);
            // 
            // tsbAutoDetect
            // 
            this.tsbAutoDetect.Image = ((System.Drawing.Image)(resources.GetObject("tsbAutoDetect.Image")));
            this.tsbAutoDetect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAutoDetect.Name = "tsbAutoDetect";
            this.tsbAutoDetect.Size = new System.Drawing.Size(117, 24);
            this.tsbAutoDetect.Text = "Определить";
            this.tsbAutoDetect.ToolTipText = "Автоматичски определить поля предложений";
            // 
            // ParfumeServiceCollectionDefineControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.parfumServiceAromatSelectControl1);
            this.Name = "ParfumeServiceCollectionDefineControl";
            this.Size = new System.Drawing.Size(913, 541);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridViewExceptionLexems)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ParfumServiceAromatSelectControl parfumServiceAromatSelectControl1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonListByAromat;
        private System.Windows.Forms.ToolStripButton toolStripButtonListByTemplate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowExceptionList;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewItems;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button buttonCloseExceptionList;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewExceptionLexems;
        private System.Windows.Forms.ToolStripButton toolStripButtonViewAllItems;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button buttonAddException;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colExceptionWordEnable;
        private System.Windows.Forms.DataGridViewImageColumn colExceptionWordImage;
        private System.Windows.Forms.DataGridViewTextBoxColumn colExceptionWord;
        private System.Windows.Forms.DataGridViewButtonColumn colExceptionWordRemove;
        private System.Windows.Forms.ToolStripButton toolStripButtonUseSex;
        private System.Windows.Forms.Button btnSaveExceptionsList;
        private System.Windows.Forms.ToolStripButton tsbAutoDetect;
    }
}
