namespace PMLibWinForms
{
  partial class OffersGridJournal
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
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.tsbAddOffer = new System.Windows.Forms.ToolStripButton();
      this.tsbParserSetup = new System.Windows.Forms.ToolStripButton();
      this.tsbClearLocalCashe = new System.Windows.Forms.ToolStripButton();
      this.pnlBottom = new System.Windows.Forms.Panel();
      this.checkBoxEnableIndexes = new System.Windows.Forms.CheckBox();
      this.btnLoadOffers = new System.Windows.Forms.Button();
      this.pnlBody = new System.Windows.Forms.Panel();
      this.gingerDataGridView1 = new GingerWinForms.Grids.GingerDataGridView();
      this.toolStrip1.SuspendLayout();
      this.pnlBottom.SuspendLayout();
      this.pnlBody.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddOffer,
            this.tsbParserSetup,
            this.tsbClearLocalCashe});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(961, 25);
      this.toolStrip1.TabIndex = 0;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // tsbAddOffer
      // 
      this.tsbAddOffer.Image = global::PMLibWinForms.Properties.Resources.add2;
      this.tsbAddOffer.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbAddOffer.Name = "tsbAddOffer";
      this.tsbAddOffer.Size = new System.Drawing.Size(79, 22);
      this.tsbAddOffer.Text = "Добавить";
      this.tsbAddOffer.Click += new System.EventHandler(this.tsbAddOffer_Click);
      // 
      // tsbParserSetup
      // 
      this.tsbParserSetup.Image = global::PMLibWinForms.Properties.Resources.gear_preferences;
      this.tsbParserSetup.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbParserSetup.Name = "tsbParserSetup";
      this.tsbParserSetup.Size = new System.Drawing.Size(141, 22);
      this.tsbParserSetup.Text = "Настройки парсинга";
      this.tsbParserSetup.Visible = false;
      this.tsbParserSetup.Click += new System.EventHandler(this.tsbParserSetup_Click);
      // 
      // tsbClearLocalCashe
      // 
      this.tsbClearLocalCashe.Image = global::PMLibWinForms.Properties.Resources.refresh;
      this.tsbClearLocalCashe.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbClearLocalCashe.Name = "tsbClearLocalCashe";
      this.tsbClearLocalCashe.Size = new System.Drawing.Size(106, 22);
      this.tsbClearLocalCashe.Text = "Сбросить кэш";
      this.tsbClearLocalCashe.ToolTipText = "Удаляет временные файлы используемые для ускорения загрузки";
      this.tsbClearLocalCashe.Click += new System.EventHandler(this.tsbClearLocalCashe_Click);
      // 
      // pnlBottom
      // 
      this.pnlBottom.Controls.Add(this.checkBoxEnableIndexes);
      this.pnlBottom.Controls.Add(this.btnLoadOffers);
      this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnlBottom.Location = new System.Drawing.Point(0, 395);
      this.pnlBottom.Name = "pnlBottom";
      this.pnlBottom.Size = new System.Drawing.Size(961, 47);
      this.pnlBottom.TabIndex = 1;
      // 
      // checkBoxEnableIndexes
      // 
      this.checkBoxEnableIndexes.AutoSize = true;
      this.checkBoxEnableIndexes.Location = new System.Drawing.Point(23, 16);
      this.checkBoxEnableIndexes.Name = "checkBoxEnableIndexes";
      this.checkBoxEnableIndexes.Size = new System.Drawing.Size(188, 17);
      this.checkBoxEnableIndexes.TabIndex = 1;
      this.checkBoxEnableIndexes.Text = "Использовать поиск по словам";
      this.checkBoxEnableIndexes.UseVisualStyleBackColor = true;
      // 
      // btnLoadOffers
      // 
      this.btnLoadOffers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnLoadOffers.Location = new System.Drawing.Point(730, 6);
      this.btnLoadOffers.Name = "btnLoadOffers";
      this.btnLoadOffers.Size = new System.Drawing.Size(217, 34);
      this.btnLoadOffers.TabIndex = 0;
      this.btnLoadOffers.Text = "Начать работу";
      this.btnLoadOffers.UseVisualStyleBackColor = true;
      this.btnLoadOffers.Click += new System.EventHandler(this.btnLoadOffers_Click);
      // 
      // pnlBody
      // 
      this.pnlBody.Controls.Add(this.gingerDataGridView1);
      this.pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnlBody.Location = new System.Drawing.Point(0, 25);
      this.pnlBody.Name = "pnlBody";
      this.pnlBody.Size = new System.Drawing.Size(961, 370);
      this.pnlBody.TabIndex = 2;
      // 
      // gingerDataGridView1
      // 
      this.gingerDataGridView1.AllowUserToAddRows = false;
      this.gingerDataGridView1.AllowUserToDeleteRows = false;
      this.gingerDataGridView1.AllowUserToResizeRows = false;
      this.gingerDataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
      this.gingerDataGridView1.BoldUnsavedRows = false;
      this.gingerDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.gingerDataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gingerDataGridView1.DoubleBuffered = true;
      this.gingerDataGridView1.Location = new System.Drawing.Point(0, 0);
      this.gingerDataGridView1.Name = "gingerDataGridView1";
      this.gingerDataGridView1.ReadOnly = true;
      this.gingerDataGridView1.RowHeadersVisible = false;
      this.gingerDataGridView1.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
      this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
      this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
      this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
      this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
      this.gingerDataGridView1.SelectedCellEnable = false;
      this.gingerDataGridView1.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
      this.gingerDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.gingerDataGridView1.ShowEditingIcon = false;
      this.gingerDataGridView1.Size = new System.Drawing.Size(961, 370);
      this.gingerDataGridView1.TabIndex = 0;
      this.gingerDataGridView1.VirtualMode = true;
      this.gingerDataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gingerDataGridView1_CellContentClick);
      this.gingerDataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gingerDataGridView1_CellFormatting);
      this.gingerDataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
      this.gingerDataGridView1.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.gingerDataGridView1_ColumnWidthChanged);
      // 
      // OffersGridJournal
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pnlBody);
      this.Controls.Add(this.pnlBottom);
      this.Controls.Add(this.toolStrip1);
      this.Name = "OffersGridJournal";
      this.Size = new System.Drawing.Size(961, 442);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.pnlBottom.ResumeLayout(false);
      this.pnlBottom.PerformLayout();
      this.pnlBody.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripButton tsbAddOffer;
    private System.Windows.Forms.Panel pnlBottom;
    private System.Windows.Forms.Panel pnlBody;
    private GingerWinForms.Grids.GingerDataGridView gingerDataGridView1;
    private System.Windows.Forms.Button btnLoadOffers;
    private System.Windows.Forms.ToolStripButton tsbParserSetup;
    private System.Windows.Forms.CheckBox checkBoxEnableIndexes;
    private System.Windows.Forms.ToolStripButton tsbClearLocalCashe;
  }
}
