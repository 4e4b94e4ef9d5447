/*
 * Dialog for the settings that split names into words: a delimiter string and three flags for
 * separating letters from digits. Each property maps straight onto its control with no validation,
 * so the caller fills them, shows the form and reads them back.
 */
using System.Windows.Forms;
using GingerWinForms;

namespace PMLibWinForms
{
    /// <summary>
    /// Настройка разбора названий на слова
    /// </summary>
    public class FormParserSettings : Form
    {
        private TextBox tbDelimeters;
        private CheckBox cbLetterOrDigit;
        private CheckBox cbLetterBeforeDigit;
        private CheckBox cbLetterAfterDigit;

        public FormParserSettings()
        {
            Text = "Настройка разбора названий";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            // No start position is set, so the form opens at the default location.
            ClientSize = new System.Drawing.Size(380, 170);
            cbLetterAfterDigit = new CheckBox { Text = "Отделять букву после цифры", Dock = DockStyle.Top };
            cbLetterBeforeDigit = new CheckBox { Text = "Отделять букву перед цифрой", Dock = DockStyle.Top };
            cbLetterOrDigit = new CheckBox { Text = "Отделять буквы от цифр", Dock = DockStyle.Top };
            tbDelimeters = new TextBox { Dock = DockStyle.Top };
            // Top-docked controls added later sit higher, so the screen order is caption,
            // delimiters, letters from digits, letter before digit, letter after digit, with the
            // OK/Cancel panel docked at the bottom.
            Controls.Add(cbLetterAfterDigit);
            Controls.Add(cbLetterBeforeDigit);
            Controls.Add(cbLetterOrDigit);
            Controls.Add(tbDelimeters);
            Controls.Add(new Label { Text = "Разделители слов", Dock = DockStyle.Top });
            Controls.Add(new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 });
        }

        public string DelimeterString
        {
            // Returned exactly as typed, spaces included; nothing here splits or checks the
            // characters.
            get { return tbDelimeters.Text; }
            set { tbDelimeters.Text = value; }
        }

        public bool SeparateLetterOrDigit
        {
            get { return cbLetterOrDigit.Checked; }
            set { cbLetterOrDigit.Checked = value; }
        }

        public bool SeparateLetterBeforeDigit
        {
            get { return cbLetterBeforeDigit.Checked; }
            set { cbLetterBeforeDigit.Checked = value; }
        }

        public bool SeparateLetterAfterDigit
        {
            get { return cbLetterAfterDigit.Checked; }
            set { cbLetterAfterDigit.Checked = value; }
        }
    }
}
