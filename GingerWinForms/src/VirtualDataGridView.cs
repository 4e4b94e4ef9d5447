using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Таблица для VirtualMode с доступной снаружи двойной буферизацией
    /// </summary>
    public class VirtualDataGridView : DataGridView
    {
        public new bool DoubleBuffered
        {
            get { return base.DoubleBuffered; }
            set { base.DoubleBuffered = value; }
        }
    }
}
