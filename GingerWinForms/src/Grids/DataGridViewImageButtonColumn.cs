/*
 * A button column whose cells show the column's Image centred over an empty button instead of
 * text. The image is held once by the column, and each cell reads it from its owning column at
 * paint time, so changing Image affects all rows at their next repaint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GingerWinForms.Grids
{
    /// <summary>
    /// Колонка кнопок с картинкой (например, ссылка на сайт)
    /// </summary>
    public class DataGridViewImageButtonColumn : DataGridViewButtonColumn
    {
        public DataGridViewImageButtonColumn()
        {
            // New cells for this column are created from this template, so every row paints the
            // image.
            CellTemplate = new DataGridViewImageButtonCell();
        }

        public Image Image { get; set; }
    }

    public class DataGridViewImageButtonCell : DataGridViewButtonCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Passing an empty formatted value makes the base paint a button without text, and the
            // image is then drawn over it. If the owning column is of another type or Image is
            // null, only the empty button is drawn.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, string.Empty, errorText, cellStyle, advancedBorderStyle, paintParts);
            Image img = (OwningColumn as DataGridViewImageButtonColumn)?.Image;
            if (img != null)
                GraphicUtils.DrawImageCentered(graphics, img, cellBounds);
        }
    }
}
