namespace PMLibWinForms.CustomControls
{
  partial class ParfumServiceOfferWizard2
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel panelSourceName;
    private System.Windows.Forms.Panel panelParfumLine;
    private System.Windows.Forms.Panel panelExceptions;
    private System.Windows.Forms.Panel panelBottomActions;
    private System.Windows.Forms.Panel panelGrid;
    private GingerWinForms.Grids.GingerDataGridView gingerDataGridViewSelection;
    private System.Windows.Forms.Button btnClearSource;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.Button buttonSelectProduct;
    private System.Windows.Forms.Panel panelSourceLexems;
    private NameByWordsViewControl nameByWordsViewControlSource;
    private System.Windows.Forms.PictureBox pictureBoxFirst;
    private System.Windows.Forms.Button btnSelectLocalAromat;
    private System.Windows.Forms.Button btnImportAromatPM;
    private System.Windows.Forms.PictureBox pictureBoxSecond;
    private System.Windows.Forms.Button button5;
    private System.Windows.Forms.Button button4;
    private System.Windows.Forms.PictureBox pictureBoxThird;
    private System.Windows.Forms.Panel panelExceptionLexems;
    private NameByWordsViewControl nameByWordsViewControlExceptionLexems;
    private System.Windows.Forms.Button btnSaveData;
    private System.Windows.Forms.Button btnOfferData;
    private System.Windows.Forms.Button btnParfumData;
    private System.Windows.Forms.Button btnBrandData;
    private System.Windows.Forms.Label labelSelectedLocalAromatName;

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panelSourceName = new System.Windows.Forms.Panel();
      this.panelSourceLexems = new System.Windows.Forms.Panel();
      this.pictureBoxFirst = new System.Windows.Forms.PictureBox();
      this.buttonSelectProduct = new System.Windows.Forms.Button();
      this.btnClearSource = new System.Windows.Forms.Button();
      this.panelParfumLine = new System.Windows.Forms.Panel();
      this.btnSelectLocalAromat = new System.Windows.Forms.Button();
      this.btnImportAromatPM = new System.Windows.Forms.Button();
      this.pictureBoxSecond = new System.Windows.Forms.PictureBox();
      this.panelExceptions = new System.Windows.Forms.Panel();
      this.panelExceptionLexems = new System.Windows.Forms.Panel();
      this.button5 = new System.Windows.Forms.Button();
      this.button4 = new System.Windows.Forms.Button();
      this.pictureBoxThird = new System.Windows.Forms.PictureBox();
      this.panelBottomActions = new System.Windows.Forms.Panel();
      this.btnSaveData = new System.Windows.Forms.Button();
      this.btnOfferData = new System.Windows.Forms.Button();
      this.btnParfumData = new System.Windows.Forms.Button();
      this.panelGrid = new System.Windows.Forms.Panel();
      this.gingerDataGridViewSelection = new GingerWinForms.Grids.GingerDataGridView();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.btnBrandData = new System.Windows.Forms.Button();
      this.nameByWordsViewControlExceptionLexems = new NameByWordsViewControl();
      this.nameByWordsViewControlSource = new NameByWordsViewControl();
      this.labelSelectedLocalAromatName = new System.Windows.Forms.Label();
      this.panelSourceName.SuspendLayout();
      this.panelSourceLexems.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) this.pictureBoxFirst).BeginInit();
      this.panelParfumLine.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) this.pictureBoxSecond).BeginInit();
      this.panelExceptions.SuspendLayout();
      this.panelExceptionLexems.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) this.pictureBoxThird).BeginInit();
      this.panelBottomActions.SuspendLayout();
      this.panelGrid.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) this.gingerDataGridViewSelection).BeginInit();
      this.SuspendLayout();
      // 
      // panelSourceName
      // 
      this.panelSourceName.Controls.Add(this.panelSourceLexems);
      this.panelSourceName.Controls.Add(this.pictureBoxFirst);
      this.panelSourceName.Controls.Add(this.buttonSelectProduct);
      this.panelSourceName.Controls.Add(this.btnClearSource);
      this.panelSourceName.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelSourceName.Location = new System.Drawing.Point(0, 0);
      this.panelSourceName.MinimumSize = new System.Drawing.Size(0, 33);
      this.panelSourceName.Name = "panelSourceName";
      this.panelSourceName.Size = new System.Drawing.Size(899, 33);
      this.panelSourceName.TabIndex = 0;
      // 
      // panelSourceLexems
      // 
      this.panelSourceLexems.Controls.Add(this.nameByWordsViewControlSource);
      this.panelSourceLexems.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelSourceLexems.Location = new System.Drawing.Point(42, 0);
      this.panelSourceLexems.Name = "panelSourceLexems";
      this.panelSourceLexems.Size = new System.Drawing.Size(779, 33);
      this.panelSourceLexems.TabIndex = 3;
      // 
      // pictureBoxFirst
      // 
      this.pictureBoxFirst.Dock = System.Windows.Forms.DockStyle.Left;
      this.pictureBoxFirst.Image = global::PMLibWinForms.Properties.Resources.funnel;
      this.pictureBoxFirst.Location = new System.Drawing.Point(0, 0);
      this.pictureBoxFirst.Name = "pictureBoxFirst";
      this.pictureBoxFirst.Size = new System.Drawing.Size(42, 33);
      this.pictureBoxFirst.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pictureBoxFirst.TabIndex = 2;
      this.pictureBoxFirst.TabStop = false;
      this.toolTip1.SetToolTip(this.pictureBoxFirst, "Выберите слова для фильтра ароматов и предложений");
      // 
      // buttonSelectProduct
      // 
      this.buttonSelectProduct.Dock = System.Windows.Forms.DockStyle.Right;
      this.buttonSelectProduct.Location = new System.Drawing.Point(821, 0);
      this.buttonSelectProduct.Name = "buttonSelectProduct";
      this.buttonSelectProduct.Size = new System.Drawing.Size(39, 33);
      this.buttonSelectProduct.TabIndex = 1;
      this.buttonSelectProduct.Text = "...";
      this.toolTip1.SetToolTip(this.buttonSelectProduct, "Выбрать из номенклатуры");
      this.buttonSelectProduct.UseVisualStyleBackColor = true;
      // 
      // btnClearSource
      // 
      this.btnClearSource.Dock = System.Windows.Forms.DockStyle.Right;
      this.btnClearSource.Location = new System.Drawing.Point(860, 0);
      this.btnClearSource.Name = "btnClearSource";
      this.btnClearSource.Size = new System.Drawing.Size(39, 33);
      this.btnClearSource.TabIndex = 0;
      this.btnClearSource.Text = "X";
      this.toolTip1.SetToolTip(this.btnClearSource, "Очистить образец");
      this.btnClearSource.UseVisualStyleBackColor = true;
      // 
      // panelParfumLine
      // 
      this.panelParfumLine.Controls.Add(this.labelSelectedLocalAromatName);
      this.panelParfumLine.Controls.Add(this.btnSelectLocalAromat);
      this.panelParfumLine.Controls.Add(this.btnImportAromatPM);
      this.panelParfumLine.Controls.Add(this.pictureBoxSecond);
      this.panelParfumLine.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelParfumLine.Location = new System.Drawing.Point(0, 33);
      this.panelParfumLine.MinimumSize = new System.Drawing.Size(0, 33);
      this.panelParfumLine.Name = "panelParfumLine";
      this.panelParfumLine.Size = new System.Drawing.Size(899, 33);
      this.panelParfumLine.TabIndex = 1;
      // 
      // btnSelectLocalAromat
      // 
      this.btnSelectLocalAromat.Dock = System.Windows.Forms.DockStyle.Right;
      this.btnSelectLocalAromat.Location = new System.Drawing.Point(821, 0);
      this.btnSelectLocalAromat.Name = "btnSelectLocalAromat";
      this.btnSelectLocalAromat.Size = new System.Drawing.Size(39, 33);
      this.btnSelectLocalAromat.TabIndex = 5;
      this.btnSelectLocalAromat.Text = "...";
      this.toolTip1.SetToolTip(this.btnSelectLocalAromat, "Очистить образец");
      this.btnSelectLocalAromat.UseVisualStyleBackColor = true;
      // 
      // btnImportAromatPM
      // 
      this.btnImportAromatPM.Dock = System.Windows.Forms.DockStyle.Right;
      this.btnImportAromatPM.Location = new System.Drawing.Point(860, 0);
      this.btnImportAromatPM.Name = "btnImportAromatPM";
      this.btnImportAromatPM.Size = new System.Drawing.Size(39, 33);
      this.btnImportAromatPM.TabIndex = 4;
      this.btnImportAromatPM.Text = "X";
      this.toolTip1.SetToolTip(this.btnImportAromatPM, "Очистить образец");
      this.btnImportAromatPM.UseVisualStyleBackColor = true;
      // 
      // pictureBoxSecond
      // 
      this.pictureBoxSecond.Dock = System.Windows.Forms.DockStyle.Left;
      this.pictureBoxSecond.Image = global::PMLibWinForms.Properties.Resources.funnel;
      this.pictureBoxSecond.Location = new System.Drawing.Point(0, 0);
      this.pictureBoxSecond.Name = "pictureBoxSecond";
      this.pictureBoxSecond.Size = new System.Drawing.Size(42, 33);
      this.pictureBoxSecond.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pictureBoxSecond.TabIndex = 3;
      this.pictureBoxSecond.TabStop = false;
      this.toolTip1.SetToolTip(this.pictureBoxSecond, "Выберите слова для фильтра ароматов и предложений");
      // 
      // panelExceptions
      // 
      this.panelExceptions.Controls.Add(this.panelExceptionLexems);
      this.panelExceptions.Controls.Add(this.button5);
      this.panelExceptions.Controls.Add(this.button4);
      this.panelExceptions.Controls.Add(this.pictureBoxThird);
      this.panelExceptions.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelExceptions.Location = new System.Drawing.Point(0, 66);
      this.panelExceptions.Name = "panelExceptions";
      this.panelExceptions.Size = new System.Drawing.Size(899, 56);
      this.panelExceptions.TabIndex = 2;
      // 
      // panelExceptionLexems
      // 
      this.panelExceptionLexems.Controls.Add(this.nameByWordsViewControlExceptionLexems);
      this.panelExceptionLexems.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelExceptionLexems.Location = new System.Drawing.Point(42, 0);
      this.panelExceptionLexems.Name = "panelExceptionLexems";
      this.panelExceptionLexems.Size = new System.Drawing.Size(779, 56);
      this.panelExceptionLexems.TabIndex = 6;
      // 
      // button5
      // 
      this.button5.Dock = System.Windows.Forms.DockStyle.Right;
      this.button5.Location = new System.Drawing.Point(821, 0);
      this.button5.Name = "button5";
      this.button5.Size = new System.Drawing.Size(39, 56);
      this.button5.TabIndex = 5;
      this.button5.Text = "X";
      this.toolTip1.SetToolTip(this.button5, "Очистить образец");
      this.button5.UseVisualStyleBackColor = true;
      // 
      // button4
      // 
      this.button4.Dock = System.Windows.Forms.DockStyle.Right;
      this.button4.Location = new System.Drawing.Point(860, 0);
      this.button4.Name = "button4";
      this.button4.Size = new System.Drawing.Size(39, 56);
      this.button4.TabIndex = 4;
      this.button4.Text = "X";
      this.toolTip1.SetToolTip(this.button4, "Очистить образец");
      this.button4.UseVisualStyleBackColor = true;
      // 
      // pictureBoxThird
      // 
      this.pictureBoxThird.Dock = System.Windows.Forms.DockStyle.Left;
      this.pictureBoxThird.Image = global::PMLibWinForms.Properties.Resources.funnel;
      this.pictureBoxThird.Location = new System.Drawing.Point(0, 0);
      this.pictureBoxThird.Name = "pictureBoxThird";
      this.pictureBoxThird.Size = new System.Drawing.Size(42, 56);
      this.pictureBoxThird.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pictureBoxThird.TabIndex = 3;
      this.pictureBoxThird.TabStop = false;
      this.toolTip1.SetToolTip(this.pictureBoxThird, "Выберите слова для фильтра ароматов и предложений");
      // 
      // panelBottomActions
      // 
      this.panelBottomActions.Controls.Add(this.btnBrandData);
      this.panelBottomActions.Controls.Add(this.btnSaveData);
      this.panelBottomActions.Controls.Add(this.btnOfferData);
      this.panelBottomActions.Controls.Add(this.btnParfumData);
      this.panelBottomActions.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panelBottomActions.Location = new System.Drawing.Point(0, 548);
      this.panelBottomActions.Name = "panelBottomActions";
      this.panelBottomActions.Size = new System.Drawing.Size(899, 47);
      this.panelBottomActions.TabIndex = 3;
      // 
      // btnSaveData
      // 
      this.btnSaveData.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.btnSaveData.Location = new System.Drawing.Point(784, 6);
      this.btnSaveData.Name = "btnSaveData";
      this.btnSaveData.Size = new System.Drawing.Size(112, 36);
      this.btnSaveData.TabIndex = 2;
      this.btnSaveData.Text = "Записать";
      this.toolTip1.SetToolTip(this.btnSaveData, "Сохранить новые данные");
      this.btnSaveData.UseVisualStyleBackColor = true;
      this.btnSaveData.Click += new System.EventHandler(this.btnSaveData_Click);
      // 
      // btnOfferData
      // 
      this.btnOfferData.Location = new System.Drawing.Point(191, 4);
      this.btnOfferData.Name = "btnOfferData";
      this.btnOfferData.Size = new System.Drawing.Size(96, 38);
      this.btnOfferData.TabIndex = 1;
      this.btnOfferData.Text = "Предложения";
      this.toolTip1.SetToolTip(this.btnOfferData, "Выбрать предложения из прайс-листов");
      this.btnOfferData.UseVisualStyleBackColor = true;
      this.btnOfferData.Click += new System.EventHandler(this.btnOfferData_Click);
      // 
      // btnParfumData
      // 
      this.btnParfumData.Location = new System.Drawing.Point(97, 4);
      this.btnParfumData.Name = "btnParfumData";
      this.btnParfumData.Size = new System.Drawing.Size(88, 38);
      this.btnParfumData.TabIndex = 0;
      this.btnParfumData.Text = "Ароматы";
      this.toolTip1.SetToolTip(this.btnParfumData, "Выбрать парфюмерную линию из каталога Zenlato Online");
      this.btnParfumData.UseVisualStyleBackColor = true;
      this.btnParfumData.Click += new System.EventHandler(this.btnParfumData_Click);
      // 
      // panelGrid
      // 
      this.panelGrid.Controls.Add(this.gingerDataGridViewSelection);
      this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelGrid.Location = new System.Drawing.Point(0, 122);
      this.panelGrid.Name = "panelGrid";
      this.panelGrid.Size = new System.Drawing.Size(899, 426);
      this.panelGrid.TabIndex = 4;
      // 
      // gingerDataGridViewSelection
      // 
      this.gingerDataGridViewSelection.AllowUserToAddRows = false;
      this.gingerDataGridViewSelection.AllowUserToDeleteRows = false;
      this.gingerDataGridViewSelection.AllowUserToResizeRows = false;
      this.gingerDataGridViewSelection.BoldUnsavedRows = false;
      this.gingerDataGridViewSelection.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.gingerDataGridViewSelection.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gingerDataGridViewSelection.DoubleBuffered = true;
      this.gingerDataGridViewSelection.EditableCellBorderStyleAdvanced = false;
      this.gingerDataGridViewSelection.Location = new System.Drawing.Point(0, 0);
      this.gingerDataGridViewSelection.Name = "gingerDataGridViewSelection";
      this.gingerDataGridViewSelection.RowHeadersVisible = false;
      this.gingerDataGridViewSelection.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
      this.gingerDataGridViewSelection.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
      this.gingerDataGridViewSelection.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
      this.gingerDataGridViewSelection.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
      this.gingerDataGridViewSelection.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
      this.gingerDataGridViewSelection.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
      this.gingerDataGridViewSelection.SelectedCellEnable = false;
      this.gingerDataGridViewSelection.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
      this.gingerDataGridViewSelection.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
      this.gingerDataGridViewSelection.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.gingerDataGridViewSelection.Size = new System.Drawing.Size(899, 426);
      this.gingerDataGridViewSelection.TabIndex = 0;
      this.gingerDataGridViewSelection.VirtualMode = true;
      this.gingerDataGridViewSelection.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridViewSelection_CellContentClick);
      this.gingerDataGridViewSelection.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.gingerDataGridViewSelection_CellToolTipTextNeeded);
      this.gingerDataGridViewSelection.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridViewSelection_CellValueNeeded);
      // 
      // btnBrandData
      // 
      this.btnBrandData.Location = new System.Drawing.Point(3, 4);
      this.btnBrandData.Name = "btnBrandData";
      this.btnBrandData.Size = new System.Drawing.Size(88, 38);
      this.btnBrandData.TabIndex = 3;
      this.btnBrandData.Text = "Бренды";
      this.toolTip1.SetToolTip(this.btnBrandData, "Выбрать парфюмерный бренд из каталога Zenlato Online");
      this.btnBrandData.UseVisualStyleBackColor = true;
      this.btnBrandData.Click += new System.EventHandler(this.btnBrandData_Click);
      // 
      // nameByWordsViewControlExceptionLexems
      // 
      this.nameByWordsViewControlExceptionLexems.Dock = System.Windows.Forms.DockStyle.Fill;
      this.nameByWordsViewControlExceptionLexems.DrawAsLabel = false;
      this.nameByWordsViewControlExceptionLexems.HideFlowLayoutPanelOnResetInfos = false;
      this.nameByWordsViewControlExceptionLexems.Location = new System.Drawing.Point(0, 0);
      this.nameByWordsViewControlExceptionLexems.Name = "nameByWordsViewControlExceptionLexems";
      this.nameByWordsViewControlExceptionLexems.ShowDetail = false;
      this.nameByWordsViewControlExceptionLexems.ShowDetailButtonVisible = true;
      this.nameByWordsViewControlExceptionLexems.Size = new System.Drawing.Size(779, 56);
      this.nameByWordsViewControlExceptionLexems.TabIndex = 1;
      // 
      // nameByWordsViewControlSource
      // 
      this.nameByWordsViewControlSource.Dock = System.Windows.Forms.DockStyle.Fill;
      this.nameByWordsViewControlSource.DrawAsLabel = false;
      this.nameByWordsViewControlSource.HideFlowLayoutPanelOnResetInfos = false;
      this.nameByWordsViewControlSource.Location = new System.Drawing.Point(0, 0);
      this.nameByWordsViewControlSource.Name = "nameByWordsViewControlSource";
      this.nameByWordsViewControlSource.ShowDetail = false;
      this.nameByWordsViewControlSource.ShowDetailButtonVisible = false;
      this.nameByWordsViewControlSource.Size = new System.Drawing.Size(779, 33);
      this.nameByWordsViewControlSource.TabIndex = 0;
      this.nameByWordsViewControlSource.OnResetHeight += new System.EventHandler(this.nameByWordsViewControlSource_OnResetHeight);
      // 
      // labelSelectedLocalAromatName
      // 
      this.labelSelectedLocalAromatName.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelSelectedLocalAromatName.Location = new System.Drawing.Point(42, 0);
      this.labelSelectedLocalAromatName.Name = "labelSelectedLocalAromatName";
      this.labelSelectedLocalAromatName.Size = new System.Drawing.Size(779, 33);
      this.labelSelectedLocalAromatName.TabIndex = 6;
      this.labelSelectedLocalAromatName.Text = "label1";
      this.labelSelectedLocalAromatName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // ParfumServiceOfferWizard2
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.panelGrid);
      this.Controls.Add(this.panelBottomActions);
      this.Controls.Add(this.panelExceptions);
      this.Controls.Add(this.panelParfumLine);
      this.Controls.Add(this.panelSourceName);
      this.Name = "ParfumServiceOfferWizard2";
      this.Size = new System.Drawing.Size(899, 595);
      this.panelSourceName.ResumeLayout(false);
      this.panelSourceLexems.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize) this.pictureBoxFirst).EndInit();
      this.panelParfumLine.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize) this.pictureBoxSecond).EndInit();
      this.panelExceptions.ResumeLayout(false);
      this.panelExceptionLexems.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize) this.pictureBoxThird).EndInit();
      this.panelBottomActions.ResumeLayout(false);
      this.panelGrid.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize) this.gingerDataGridViewSelection).EndInit();
      this.ResumeLayout(false);
    }
  }
}
