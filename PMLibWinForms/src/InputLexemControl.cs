/*
 * Single-line input for a search word, with an icon on the left and auto-complete from suggestions
 * added through AddSuggest. Enter raises OnApply only when the trimmed text is non-empty, Escape
 * raises OnCancel, and the owner reads the result from Lexem.
 */
using System;
using System.Windows.Forms;

namespace PMLibWinForms
{
    /// <summary>
    /// Поле ввода слова условия (или исключения) поиска: Enter - применить, Esc - отменить
    /// </summary>
    public class InputLexemControl : UserControl
    {
        private PictureBox pictureBox1 = new PictureBox { Dock = DockStyle.Left, Width = 20, SizeMode = PictureBoxSizeMode.CenterImage, Image = Properties.Resources.add_16 };
        private TextBox textBox1 = new TextBox { Dock = DockStyle.Fill, AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.CustomSource };

        public event EventHandler OnApply;
        public event EventHandler OnCancel;

        public InputLexemControl()
        {
            Dock = DockStyle.Top;
            // The height follows the text box plus two pixels, so the control fits exactly one
            // line of input.
            Height = textBox1.Height + 2;
            Controls.Add(textBox1);
            Controls.Add(pictureBox1);
            textBox1.KeyDown += TextBox1_KeyDown;
        }

        private void TextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && Lexem.Length > 0)
            {
                // Suppressing the key press keeps Enter or Escape from reaching the text box after
                // the event has been raised.
                e.SuppressKeyPress = true;
                OnApply?.Invoke(this, EventArgs.Empty);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                OnCancel?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Lexem { get { return textBox1.Text.Trim(); } }

        public void AddSuggest(string[] lexems)
        {
            // AddRange appends, so repeated calls build up the suggestion list, and duplicates are
            // not filtered here.
            textBox1.AutoCompleteCustomSource.AddRange(lexems);
        }

        public void SetFocusToTextBox()
        {
            textBox1.Focus();
        }

        /// <summary>
        /// Вводится исключение
        /// </summary>
        public void SetMinusImage()
        {
            pictureBox1.Image = Properties.Resources.minus_16;
        }
    }
}
