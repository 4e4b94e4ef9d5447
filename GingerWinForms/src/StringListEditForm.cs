using System;
using System.Linq;
using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Edits a list of strings, one a line; the list comes in and goes out joined by a separator.
    /// </summary>
    public class StringListEditForm : Form
    {
        private readonly TextBox _text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, AcceptsReturn = true };

        public StringListEditForm()
        {
            Width = 400;
            Height = 450;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(_text);
            Controls.Add(new PanelDialogResult { Height = 35, Dock = DockStyle.Bottom });
        }

        public void SetValues(string values, string separator)
        {
            _text.Lines = (values ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string GetValues(string separator)
        {
            return string.Join(separator, _text.Lines.Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}
