using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Bottom panel with the OK and Cancel buttons of a dialog; placed on a form it becomes the
    /// form's accept and cancel buttons.
    /// </summary>
    public class PanelDialogResult : Panel
    {
        public PanelDialogResult()
        {
            ButtonCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 90 };
            ButtonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 90 };
            Padding = new Padding(4);
            Controls.Add(ButtonOK);
            Controls.Add(ButtonCancel);
        }

        public Button ButtonOK { get; }

        public Button ButtonCancel { get; }

        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent is Form f)
            {
                f.AcceptButton = ButtonOK;
                f.CancelButton = ButtonCancel;
            }
        }
    }
}
