using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// A plain control (text, log, table) wrapped as a visual element so the manager can place it.
    /// </summary>
    internal class ElementPanel : UserControl, IVisualGingerElement
    {
        private readonly string _caption;

        public ElementPanel(string caption, Control content)
        {
            _caption = caption;
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            Content = content;
        }

        public Control Content { get; }

        public bool Closeable => true;

        public string Caption => _caption;

        public void Release()
        {
        }
    }
}
