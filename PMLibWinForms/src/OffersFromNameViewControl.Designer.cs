namespace PMLibWinForms {
    partial class OffersFromNameViewControl {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent() {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.pnlLexemGridHolder = new System.Windows.Forms.Panel();
            this.gridWordInfos = new System.Windows.Forms.DataGridView();
            this.offerSearchResultGridControl1 = new PMLibWinForms.OfferSearchResultGridControl();
            this.nameByWordsViewControl1 = new PMLibWinForms.NameByWordsViewControl();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pnlLexemGridHolder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWordInfos)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 48);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(371, 400);
            this.panel1.TabIndex = 2;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.pnlLexemGridHolder);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.offerSearchResultGridControl1);
            this.splitContainer1.Size = new System.Drawing.Size(371, 400);
            this.splitContainer1.SplitterDistance = 184;
            this.splitContainer1.TabIndex = 1;
            // 
            // pnlLexemGridHolder
            // 
            this.pnlLexemGridHolder.Controls.Add(this.gridWordInfos);
            this.pnlLexemGridHolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLexemGridHolder.Location = new System.Drawing.Point(0, 0);
            this.pnlLexemGridHolder.Margin = new System.Windows.Forms.Padding(2);
            this.pnlLexemGridHolder.Name = "pnlLexemGridHolder";
            this.pnlLexemGridHolder.Size = new System.Drawing.Size(371, 184);
            this.pnlLexemGridHolder.TabIndex = 1;
            // 
            // gridWordInfos
            // 
            this.gridWordInfos.AllowUserToAddRows = false;
            this.gridWordInfos.AllowUserToDeleteRows = false;
            this.gridWordInfos.AllowUserToResizeColumns = false;
            this.gridWordInfos.AllowUserToResizeRows = false;
            this.gridWordInfos.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridWordInfos.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gridWordInfos.ColumnHeadersVisible = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridWordInfos.DefaultCellStyle = dataGridViewCellStyle1;
            this.gridWordInfos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridWordInfos.Location = new System.Drawing.Point(0, 0);
            this.gridWordInfos.Margin = new System.Windows.Forms.Padding(2);
            this.gridWordInfos.Name = "gridWordInfos";
            this.gridWordInfos.RowHeadersVisible = false;
            this.gridWordInfos.RowHeadersWidth = 62;
            this.gridWordInfos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridWordInfos.Size = new System.Drawing.Size(371, 184);
            this.gridWordInfos.TabIndex = 0;
            this.gridWordInfos.VirtualMode = true;
            this.gridWordInfos.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridWordInfos_CellContentClick);
            this.gridWordInfos.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridWordInfos_CellFormatting);
            this.gridWordInfos.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.gridWordInfos_CellPainting);
            this.gridWordInfos.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gridWordInfos_CellValueNeeded);
            // 
            // offerSearchResultGridControl1
            // 
            this.offerSearchResultGridControl1.CheckResultForOtherKeys = false;
            this.offerSearchResultGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.offerSearchResultGridControl1.EnableAddExceptions = false;
            this.offerSearchResultGridControl1.EnableBasket = true;
            this.offerSearchResultGridControl1.EnableCheck = true;
            this.offerSearchResultGridControl1.EnableColumnsSetup = true;
            this.offerSearchResultGridControl1.EnableEditLimitResults = true;
            this.offerSearchResultGridControl1.EnableExport = true;
            this.offerSearchResultGridControl1.EnableQuickOrder = true;
            this.offerSearchResultGridControl1.EnableRowHeaders = true;
            this.offerSearchResultGridControl1.EnableState = true;
            this.offerSearchResultGridControl1.Location = new System.Drawing.Point(0, 0);
            this.offerSearchResultGridControl1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.offerSearchResultGridControl1.Name = "offerSearchResultGridControl1";
            this.offerSearchResultGridControl1.PriceColumnIsFirst = false;
            this.offerSearchResultGridControl1.ProductFormatter = null;
            this.offerSearchResultGridControl1.SettingID = 0;
            this.offerSearchResultGridControl1.Size = new System.Drawing.Size(371, 212);
            this.offerSearchResultGridControl1.SortByNativePrice = false;
            this.offerSearchResultGridControl1.TabIndex = 0;
            this.offerSearchResultGridControl1.NeedRequery += new System.EventHandler(this.offerSearchResultGridControl1_NeedRequery);
            // 
            // nameByWordsViewControl1
            // 
            this.nameByWordsViewControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.nameByWordsViewControl1.DrawAsLabel = false;
            this.nameByWordsViewControl1.HideFlowLayoutPanelOnResetInfos = false;
            this.nameByWordsViewControl1.Location = new System.Drawing.Point(0, 0);
            this.nameByWordsViewControl1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.nameByWordsViewControl1.Name = "nameByWordsViewControl1";
            this.nameByWordsViewControl1.ShowDetail = false;
            this.nameByWordsViewControl1.ShowDetailButtonVisible = true;
            this.nameByWordsViewControl1.Size = new System.Drawing.Size(371, 48);
            this.nameByWordsViewControl1.TabIndex = 1;
            this.nameByWordsViewControl1.WordInfoDetail += new System.EventHandler<RaltaTec.ZenlaToCore.WordInfoEventArgs>(this.nameByWordsViewControl1_WordInfoDetail);
            // 
            // OffersFromNameViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.nameByWordsViewControl1);
            this.Name = "OffersFromNameViewControl";
            this.Size = new System.Drawing.Size(371, 448);
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.pnlLexemGridHolder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridWordInfos)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private NameByWordsViewControl nameByWordsViewControl1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel pnlLexemGridHolder;
        private System.Windows.Forms.DataGridView gridWordInfos;
        private OfferSearchResultGridControl offerSearchResultGridControl1;
    }
}
