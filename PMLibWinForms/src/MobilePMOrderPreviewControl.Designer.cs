namespace PMLibWinForms
{
    partial class MobilePMOrderPreviewControl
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

        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbReload = new System.Windows.Forms.ToolStripButton();
            this.tsbRemoveUnkownRows = new System.Windows.Forms.ToolStripButton();
            this.btnSetToPrices = new System.Windows.Forms.ToolStripButton();
            this.tsbAddToOrder = new System.Windows.Forms.ToolStripButton();
            this.btnRemove = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelBody = new System.Windows.Forms.Panel();
            this.gingerDataGridView1 = new GingerWinForms.Grids.GingerDataGridView();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.lblTotal = new System.Windows.Forms.Label();
            this.panelHead = new System.Windows.Forms.Panel();
            this.labelRecieveDate = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panelBody.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.panelHead.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbReload,
            this.tsbRemoveUnkownRows,
            this.btnSetToPrices,
            this.tsbAddToOrder,
            this.btnRemove});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(772, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbReload
            // 
            this.tsbReload.Image = global::PMLibWinForms.Properties.Resources.refresh;
            this.tsbReload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbReload.Name = "tsbReload";
            this.tsbReload.Size = new System.Drawing.Size(81, 22);
            this.tsbReload.Text = "Обновить";
            this.tsbReload.Click += new System.EventHandler(this.tsbReload_Click);
            // 
            // tsbRemoveUnkownRows
            // 
            this.tsbRemoveUnkownRows.Image = global::PMLibWinForms.Properties.Resources.delete2;
            this.tsbRemoveUnkownRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRemoveUnkownRows.Name = "tsbRemoveUnkownRows";
            this.tsbRemoveUnkownRows.Size = new System.Drawing.Size(160, 22);
            this.tsbRemoveUnkownRows.Text = "Удалить отсутствующие";
            this.tsbRemoveUnkownRows.Click += new System.EventHandler(this.tsbRemoveUnkownRows_Click);
            // 
            // btnSetToPrices
            // 
            this.btnSetToPrices.Image = global::PMLibWinForms.Properties.Resources.index_up;
            this.btnSetToPrices.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSetToPrices.Name = "btnSetToPrices";
            this.btnSetToPrices.Size = new System.Drawing.Size(103, 22);
            this.btnSetToPrices.Text = "Распределить";
            this.btnSetToPrices.ToolTipText = "Распределить по прайс-листам";
            this.btnSetToPrices.Click += new System.EventHandler(this.btnSetToPrices_Click);
            // 
            // tsbAddToOrder
            // 
            this.tsbAddToOrder.Image = global::PMLibWinForms.Properties.Resources.index_add;
            this.tsbAddToOrder.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddToOrder.Name = "tsbAddToOrder";
            this.tsbAddToOrder.Size = new System.Drawing.Size(87, 22);
            this.tsbAddToOrder.Text = "Прибавить";
            this.tsbAddToOrder.ToolTipText = "Прибавить к  существующим заказам";
            this.tsbAddToOrder.Click += new System.EventHandler(this.tsbAddToOrder_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Image = global::PMLibWinForms.Properties.Resources.delete;
            this.btnRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(79, 22);
            this.btnRemove.Text = "Очистить";
            this.btnRemove.ToolTipText = "Очистить заказ на сервере";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panelBody);
            this.panel1.Controls.Add(this.panelBottom);
            this.panel1.Controls.Add(this.panelHead);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(772, 401);
            this.panel1.TabIndex = 1;
            // 
            // panelBody
            // 
            this.panelBody.Controls.Add(this.gingerDataGridView1);
            this.panelBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBody.Location = new System.Drawing.Point(0, 33);
            this.panelBody.Name = "panelBody";
            this.panelBody.Size = new System.Drawing.Size(772, 329);
            this.panelBody.TabIndex = 2;
            // 
            // gingerDataGridView1
            // 
            this.gingerDataGridView1.AllowUserToAddRows = false;
            this.gingerDataGridView1.AllowUserToResizeRows = false;
            this.gingerDataGridView1.BoldUnsavedRows = false;
            this.gingerDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gingerDataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gingerDataGridView1.DoubleBuffered = true;
            this.gingerDataGridView1.Location = new System.Drawing.Point(0, 0);
            this.gingerDataGridView1.Name = "gingerDataGridView1";
            this.gingerDataGridView1.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            this.gingerDataGridView1.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            this.gingerDataGridView1.SelectedCellEnable = false;
            this.gingerDataGridView1.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            this.gingerDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gingerDataGridView1.Size = new System.Drawing.Size(772, 329);
            this.gingerDataGridView1.TabIndex = 0;
            this.gingerDataGridView1.VirtualMode = true;
            this.gingerDataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gingerDataGridView1_CellFormatting);
            this.gingerDataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.gingerDataGridView1_CellValueNeeded);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.btnCancel);
            this.panelBottom.Controls.Add(this.btnOk);
            this.panelBottom.Controls.Add(this.lblTotal);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 362);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(772, 39);
            this.panelBottom.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.btnCancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 128, 128);
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(677, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.button2_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.btnOk.FlatAppearance.BorderColor = System.Drawing.Color.Green;
            this.btnOk.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Lime;
            this.btnOk.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Location = new System.Drawing.Point(587, 6);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Импорт";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.Visible = false;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // lblTotal
            // 
            this.lblTotal.AutoSize = true;
            this.lblTotal.Location = new System.Drawing.Point(19, 14);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(35, 13);
            this.lblTotal.TabIndex = 0;
            this.lblTotal.Text = "label1";
            // 
            // panelHead
            // 
            this.panelHead.Controls.Add(this.labelRecieveDate);
            this.panelHead.Controls.Add(this.lblUser);
            this.panelHead.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHead.Location = new System.Drawing.Point(0, 0);
            this.panelHead.Name = "panelHead";
            this.panelHead.Size = new System.Drawing.Size(772, 33);
            this.panelHead.TabIndex = 0;
            // 
            // labelRecieveDate
            // 
            this.labelRecieveDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRecieveDate.Location = new System.Drawing.Point(385, 10);
            this.labelRecieveDate.Name = "labelRecieveDate";
            this.labelRecieveDate.Size = new System.Drawing.Size(367, 13);
            this.labelRecieveDate.TabIndex = 1;
            this.labelRecieveDate.Text = "<дата не указана>";
            this.labelRecieveDate.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(19, 10);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(143, 13);
            this.lblUser.TabIndex = 0;
            this.lblUser.Text = "<пользователь не указан>";
            // 
            // MobilePMOrderPreviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "MobilePMOrderPreviewControl";
            this.Size = new System.Drawing.Size(772, 426);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panelBody.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gingerDataGridView1)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.panelHead.ResumeLayout(false);
            this.panelHead.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelBody;
        private System.Windows.Forms.Panel panelHead;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridView1;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.Label labelRecieveDate;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.ToolStripButton tsbRemoveUnkownRows;
        private System.Windows.Forms.ToolStripButton btnSetToPrices;
        private System.Windows.Forms.ToolStripButton btnRemove;
        private System.Windows.Forms.ToolStripButton tsbAddToOrder;
        private System.Windows.Forms.ToolStripButton tsbReload;
        protected System.Windows.Forms.Button btnCancel;
        protected System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Panel panelBottom;
    }
}
