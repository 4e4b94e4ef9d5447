/*
 * Sizes its height to the number of visible values, 200 plus 24 each, so 5 values give 320 pixels,
 * stacks an optional description and the button panel around the values grid, and validates only
 * when closing with OK.
 */
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// The values dialog: edits a ValueControllerSet and closes with OK only when its values are valid.
    /// </summary>
    internal class FormValues : Form
    {
        private readonly ValuesGrid _grid = new ValuesGrid { Dock = DockStyle.Fill };

        public FormValues(ValueControllerSet values, string caption, string description)
        {
            Text = caption;
            Width = 500;
            Height = 200 + 24 * values.GetVisibleCount();
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Controls.Add(_grid);
            if (!string.IsNullOrEmpty(description))
            {
                Controls.Add(new Label { Text = description, Dock = DockStyle.Top, Height = 40, Padding = new Padding(4) });
            }
            Controls.Add(new PanelDialogResult { Height = 35, Dock = DockStyle.Bottom });
            _grid.Values = values;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cancel and the close box skip validation.
            if (DialogResult != DialogResult.OK)
            {
                return;
            }
            string errors = "Неверное значение";
            // EndEdit commits a pending cell edit first; if that fails the default message is
            // shown, otherwise CheckValidValues supplies the error text, and cancelling the close
            // keeps the dialog open.
            if (!_grid.EndEdit() || !_grid.Values.CheckValidValues(out errors))
            {
                MessageBox.Show(this, errors, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }
    }
}
