using System.Drawing;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// The look the user chose for the main window (its font), applied to grids and controls
    /// that other parts create.
    /// </summary>
    public class VisualStyler
    {
        public Font Font { get; set; }

        public static VisualStyler TryGetVisualStyler(GingerAppManager appManager)
        {
            return (appManager.VisualComponentsManager as VisualComponentManagerWinForms)?.GetVisualStyler();
        }

        public void Apply(DataGridView grid)
        {
            if (Font != null)
            {
                grid.DefaultCellStyle.Font = Font;
                grid.ColumnHeadersDefaultCellStyle.Font = Font;
            }
        }

        public void ApplyControl(Control control)
        {
            if (Font != null)
            {
                control.Font = Font;
            }
        }
    }
}
