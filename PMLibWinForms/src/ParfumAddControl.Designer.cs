namespace PMLibWinForms
{
    partial class ParfumAddControl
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            label1 = new System.Windows.Forms.Label();
            tbBrand = new DMControls2.DMTextBoxWithButtonAndKeyValue();
            btnImportBrand = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            button1 = new System.Windows.Forms.Button();
            tbLine = new DMControls2.DMTextBoxWithButtonAndKeyValue();
            gingerDataGridView1 = new GingerWinForms.Grids.GingerDataGridView();
            label4 = new System.Windows.Forms.Label();
            tbType = new DMControls2.DMTextBoxWithButtonAndKeyValue();
            label5 = new System.Windows.Forms.Label();
            numericTextBoxVol = new GingerWinForms.NumericTextBox();
            label6 = new System.Windows.Forms.Label();
            textBoxSpec = new System.Windows.Forms.TextBox();
            label7 = new System.Windows.Forms.Label();
            tbPack = new DMControls2.DMTextBoxWithButtonAndKeyValue();
            button2 = new System.Windows.Forms.Button();
            labelSample = new System.Windows.Forms.Label();
            comboBoxLettersChange = new System.Windows.Forms.ComboBox();
            label3 = new System.Windows.Forms.Label();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            button3 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)gingerDataGridView1).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(26, 20);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(38, 13);
            label1.TabIndex = 0;
            label1.Text = "Бренд";
            // 
            // tbBrand
            // 
            tbBrand.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tbBrand.EnableAdd = false;
            tbBrand.KeyValue = null;
            tbBrand.Location = new System.Drawing.Point(88, 17);
            tbBrand.Name = "tbBrand";
            tbBrand.Size = new System.Drawing.Size(343, 20);
            tbBrand.TabIndex = 1;
            toolTip1.SetToolTip(tbBrand, "Выбрать бранд из БД");
            // 
            // btnImportBrand
            // 
            btnImportBrand.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnImportBrand.Image = Properties.Resources.environment;
            btnImportBrand.Location = new System.Drawing.Point(437, 12);
            btnImportBrand.Name = "btnImportBrand";
            btnImportBrand.Size = new System.Drawing.Size(48, 29);
            btnImportBrand.TabIndex = 2;
            toolTip1.SetToolTip(btnImportBrand, "Импорт брнеда из PM");
            btnImportBrand.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(26, 53);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(39, 13);
            label2.TabIndex = 3;
            label2.Text = "Линия";
            // 
            // button1
            // 
            button1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button1.Image = Properties.Resources.environment;
            button1.Location = new System.Drawing.Point(437, 45);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(48, 29);
            button1.TabIndex = 5;
            toolTip1.SetToolTip(button1, "Импорт линии из PM");
            button1.UseVisualStyleBackColor = true;
            // 
            // tbLine
            // 
            tbLine.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tbLine.EnableAdd = false;
            tbLine.KeyValue = null;
            tbLine.Location = new System.Drawing.Point(88, 50);
            tbLine.Name = "tbLine";
            tbLine.Size = new System.Drawing.Size(343, 20);
            tbLine.TabIndex = 4;
            toolTip1.SetToolTip(tbLine, "Выбрать линию (аромат) из БД");
            // 
            // gingerDataGridView1
            // 
            gingerDataGridView1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            gingerDataGridView1.BoldUnsavedRows = false;
            gingerDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gingerDataGridView1.DoubleBuffered = true;
            gingerDataGridView1.EditableCellBorderStyleAdvanced = false;
            gingerDataGridView1.Location = new System.Drawing.Point(29, 214);
            gingerDataGridView1.Name = "gingerDataGridView1";
            gingerDataGridView1.SelectedCellBackColor = System.Drawing.SystemColors.Highlight;
            gingerDataGridView1.SelectedCellBackColorReadOnly = System.Drawing.SystemColors.Highlight;
            gingerDataGridView1.SelectedCellEditabletBorderStyleBottom = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            gingerDataGridView1.SelectedCellEditabletBorderStyleLeft = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            gingerDataGridView1.SelectedCellEditabletBorderStyleRight = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Outset;
            gingerDataGridView1.SelectedCellEditabletBorderStyleTop = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Inset;
            gingerDataGridView1.SelectedCellEnable = false;
            gingerDataGridView1.SelectedCellForeColor = System.Drawing.SystemColors.HighlightText;
            gingerDataGridView1.SelectedCellForeColorReadOnly = System.Drawing.SystemColors.HighlightText;
            gingerDataGridView1.Size = new System.Drawing.Size(456, 243);
            gingerDataGridView1.TabIndex = 7;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(220, 83);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(26, 13);
            label4.TabIndex = 8;
            label4.Text = "Тип";
            // 
            // tbType
            // 
            tbType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tbType.EnableAdd = false;
            tbType.KeyValue = null;
            tbType.Location = new System.Drawing.Point(252, 80);
            tbType.Name = "tbType";
            tbType.Size = new System.Drawing.Size(233, 20);
            tbType.TabIndex = 9;
            toolTip1.SetToolTip(tbType, "Выбрать тип (концентрацию или вид парфюма)");
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(26, 115);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(42, 13);
            label5.TabIndex = 10;
            label5.Text = "Объем";
            // 
            // numericTextBoxVol
            // 
            numericTextBoxVol.Format = null;
            numericTextBoxVol.IntegerValue = false;
            numericTextBoxVol.Location = new System.Drawing.Point(88, 112);
            numericTextBoxVol.Name = "numericTextBoxVol";
            numericTextBoxVol.Size = new System.Drawing.Size(81, 20);
            numericTextBoxVol.TabIndex = 11;
            toolTip1.SetToolTip(numericTextBoxVol, "Объем (число) (обяязателльное еслинет описания)");
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(175, 115);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(42, 13);
            label6.TabIndex = 12;
            label6.Text = "и / или";
            // 
            // textBoxSpec
            // 
            textBoxSpec.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textBoxSpec.Location = new System.Drawing.Point(223, 112);
            textBoxSpec.Name = "textBoxSpec";
            textBoxSpec.Size = new System.Drawing.Size(262, 20);
            textBoxSpec.TabIndex = 13;
            toolTip1.SetToolTip(textBoxSpec, "Описание строка (обязательное если объем = 0");
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(26, 146);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(57, 13);
            label7.TabIndex = 14;
            label7.Text = "Упаковка";
            // 
            // tbPack
            // 
            tbPack.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tbPack.EnableAdd = false;
            tbPack.KeyValue = null;
            tbPack.Location = new System.Drawing.Point(88, 143);
            tbPack.Name = "tbPack";
            tbPack.Size = new System.Drawing.Size(301, 20);
            tbPack.TabIndex = 15;
            toolTip1.SetToolTip(tbPack, "Необязательное поле для указания тесторов отливантов и т.д.");
            // 
            // button2
            // 
            button2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button2.Image = Properties.Resources.arrow_down_green;
            button2.Location = new System.Drawing.Point(395, 141);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(90, 67);
            button2.TabIndex = 16;
            button2.Text = "Добавить";
            button2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            toolTip1.SetToolTip(button2, "Внести элемент в список добавления");
            button2.UseVisualStyleBackColor = true;
            // 
            // labelSample
            // 
            labelSample.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelSample.Location = new System.Drawing.Point(26, 180);
            labelSample.Name = "labelSample";
            labelSample.Size = new System.Drawing.Size(363, 31);
            labelSample.TabIndex = 17;
            labelSample.Text = "Образец";
            // 
            // comboBoxLettersChange
            // 
            comboBoxLettersChange.FormattingEnabled = true;
            comboBoxLettersChange.Items.AddRange(new object[] { "Не менять", "Первая  заглавная", "Все заглавные", "Все прописные" });
            comboBoxLettersChange.Location = new System.Drawing.Point(88, 80);
            comboBoxLettersChange.Name = "comboBoxLettersChange";
            comboBoxLettersChange.Size = new System.Drawing.Size(126, 21);
            comboBoxLettersChange.TabIndex = 18;
            toolTip1.SetToolTip(comboBoxLettersChange, "Преобразовать название");
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(26, 83);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(48, 13);
            label3.TabIndex = 19;
            label3.Text = "Регистр";
            // 
            // button3
            // 
            button3.Location = new System.Drawing.Point(29, 473);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(134, 39);
            button3.TabIndex = 20;
            button3.Text = "Записать";
            toolTip1.SetToolTip(button3, "Внести список в БД");
            button3.UseVisualStyleBackColor = true;
            // 
            // ParfumAddControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(button3);
            Controls.Add(label3);
            Controls.Add(comboBoxLettersChange);
            Controls.Add(labelSample);
            Controls.Add(button2);
            Controls.Add(tbPack);
            Controls.Add(label7);
            Controls.Add(textBoxSpec);
            Controls.Add(label6);
            Controls.Add(numericTextBoxVol);
            Controls.Add(label5);
            Controls.Add(tbType);
            Controls.Add(label4);
            Controls.Add(gingerDataGridView1);
            Controls.Add(button1);
            Controls.Add(tbLine);
            Controls.Add(label2);
            Controls.Add(btnImportBrand);
            Controls.Add(tbBrand);
            Controls.Add(label1);
            Name = "ParfumAddControl";
            Size = new System.Drawing.Size(502, 527);
            ((System.ComponentModel.ISupportInitialize)gingerDataGridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private DMControls2.DMTextBoxWithButtonAndKeyValue tbBrand;
        private System.Windows.Forms.Button btnImportBrand;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
        private DMControls2.DMTextBoxWithButtonAndKeyValue tbLine;
        private GingerWinForms.Grids.GingerDataGridView gingerDataGridView1;
        private System.Windows.Forms.Label label4;
        private DMControls2.DMTextBoxWithButtonAndKeyValue tbType;
        private System.Windows.Forms.Label label5;
        private GingerWinForms.NumericTextBox numericTextBoxVol;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBoxSpec;
        private System.Windows.Forms.Label label7;
        private DMControls2.DMTextBoxWithButtonAndKeyValue tbPack;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label labelSample;
        private System.Windows.Forms.ComboBox comboBoxLettersChange;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button3;
    }
    }
