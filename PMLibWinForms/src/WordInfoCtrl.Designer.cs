namespace PMLibWinForms
{
    partial class WordInfoCtrl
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
            this.pnlCheckBox = new System.Windows.Forms.Panel();
            this.virtualButtonClose = new GingerWinForms.VirtualButton();
            this.virtualButton2 = new GingerWinForms.VirtualButton();
            this.SuspendLayout();
            // 
            // pnlCheckBox
            // 
            this.pnlCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlCheckBox.Location = new System.Drawing.Point(0, 0);
            this.pnlCheckBox.Name = "pnlCheckBox";
            this.pnlCheckBox.Size = new System.Drawing.Size(25, 26);
            this.pnlCheckBox.TabIndex = 0;
            this.pnlCheckBox.VisibleChanged += new System.EventHandler(this.pnlCheckBox_VisibleChanged);
            this.pnlCheckBox.Click += new System.EventHandler(this.pnlCheckBox_Click);
            this.pnlCheckBox.Paint += new System.Windows.Forms.PaintEventHandler(this.PnlCheckBox_Paint);
            this.pnlCheckBox.MouseEnter += new System.EventHandler(this.PnlCheckBox_MouseEnter);
            this.pnlCheckBox.MouseLeave += new System.EventHandler(this.PnlCheckBox_MouseLeave);
            this.pnlCheckBox.MouseHover += new System.EventHandler(this.PnlCheckBox_MouseHover);
            // 
            // virtualButtonClose
            // 
            this.virtualButtonClose.AutoWidth = false;
            this.virtualButtonClose.Checked = false;
            this.virtualButtonClose.ContentAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.virtualButtonClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.virtualButtonClose.Image = null;
            this.virtualButtonClose.Location = new System.Drawing.Point(289, 0);
            this.virtualButtonClose.Name = "virtualButtonClose";
            this.virtualButtonClose.NormalAsLabel = false;
            this.virtualButtonClose.SelectedFrameColor = System.Drawing.SystemColors.WindowText;
            this.virtualButtonClose.Size = new System.Drawing.Size(27, 26);
            this.virtualButtonClose.TabIndex = 1;
            this.virtualButtonClose.Text = "X";
            this.virtualButtonClose.UseChecking = false;
            this.virtualButtonClose.VisibleChanged += new System.EventHandler(this.virtualButtonClose_VisibleChanged);
            this.virtualButtonClose.Click += new System.EventHandler(this.virtualButtonClose_Click);
            // 
            // virtualButton2
            // 
            this.virtualButton2.AutoWidth = false;
            this.virtualButton2.Checked = false;
            this.virtualButton2.ContentAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            this.virtualButton2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.virtualButton2.Image = null;
            this.virtualButton2.Location = new System.Drawing.Point(25, 0);
            this.virtualButton2.Name = "virtualButton2";
            this.virtualButton2.NormalAsLabel = true;
            this.virtualButton2.SelectedFrameColor = System.Drawing.SystemColors.WindowText;
            this.virtualButton2.Size = new System.Drawing.Size(264, 26);
            this.virtualButton2.TabIndex = 2;
            this.virtualButton2.Text = "virtualButton2";
            this.virtualButton2.UseChecking = false;
            this.virtualButton2.Click += new System.EventHandler(this.virtualButton2_Click);
            // 
            // WordInfoCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.virtualButton2);
            this.Controls.Add(this.virtualButtonClose);
            this.Controls.Add(this.pnlCheckBox);
            this.Name = "WordInfoCtrl";
            this.Size = new System.Drawing.Size(316, 26);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel pnlCheckBox;
        private GingerWinForms.VirtualButton virtualButtonClose;
        private GingerWinForms.VirtualButton virtualButton2;
    }
}
