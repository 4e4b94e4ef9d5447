namespace PMLibWinForms
{
    partial class WordInfoSetCtrl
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
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.virtualButtonScrollRight = new GingerWinForms.VirtualButtonScroll();
            this.virtualButtonScrollLeft = new GingerWinForms.VirtualButtonScroll();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.virtualButtonScrollRight);
            this.splitContainer1.Panel1.Controls.Add(this.virtualButtonScrollLeft);
            this.splitContainer1.Panel1Collapsed = true;
            this.splitContainer1.Panel1MinSize = 40;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel1);
            this.splitContainer1.Size = new System.Drawing.Size(547, 32);
            this.splitContainer1.SplitterDistance = 40;
            this.splitContainer1.TabIndex = 0;
            // 
            // virtualButtonScrollRight
            // 
            this.virtualButtonScrollRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.virtualButtonScrollRight.Checked = false;
            this.virtualButtonScrollRight.Direction = System.Windows.Forms.ArrowDirection.Right;
            this.virtualButtonScrollRight.Location = new System.Drawing.Point(22, 3);
            this.virtualButtonScrollRight.Name = "virtualButtonScrollRight";
            this.virtualButtonScrollRight.Size = new System.Drawing.Size(16, 24);
            this.virtualButtonScrollRight.TabIndex = 1;
            this.virtualButtonScrollRight.UseChecking = false;
            this.virtualButtonScrollRight.Click += new System.EventHandler(this.virtualButtonScrollRight_Click);
            // 
            // virtualButtonScrollLeft
            // 
            this.virtualButtonScrollLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.virtualButtonScrollLeft.Checked = false;
            this.virtualButtonScrollLeft.Direction = System.Windows.Forms.ArrowDirection.Left;
            this.virtualButtonScrollLeft.Location = new System.Drawing.Point(3, 3);
            this.virtualButtonScrollLeft.Name = "virtualButtonScrollLeft";
            this.virtualButtonScrollLeft.Size = new System.Drawing.Size(16, 24);
            this.virtualButtonScrollLeft.TabIndex = 0;
            this.virtualButtonScrollLeft.UseChecking = false;
            this.virtualButtonScrollLeft.Click += new System.EventHandler(this.virtualButtonScrollLeft_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(541, 26);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.WrapContents = false;
            this.flowLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.flowLayoutPanel1_Paint);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 100;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "В поиске:";
            // 
            // WordInfoSetCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.MinimumSize = new System.Drawing.Size(100, 0);
            this.Name = "WordInfoSetCtrl";
            this.Size = new System.Drawing.Size(547, 32);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private GingerWinForms.VirtualButtonScroll virtualButtonScrollRight;
        private GingerWinForms.VirtualButtonScroll virtualButtonScrollLeft;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
