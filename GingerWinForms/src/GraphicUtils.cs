/*
 * Paints custom content into DataGridView cells from a CellPainting handler. The grid first paints
 * the cell without its foreground, then an image, an image with text, or nothing more is drawn on
 * top. Finally e.Handled is set so the grid skips its own painting of that cell. DrawImageCentered
 * is the shared helper that draws an image at its natural size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Отрисовка кнопок в ячейках таблиц (вызывается из CellPainting)
    /// </summary>
    public static class GraphicUtils
    {
        internal static void DrawImageCentered(Graphics g, Image img, Rectangle bounds)
        {
            // Integer division centres the image: a 16-pixel image in a 24-pixel-high cell starts
            // at Top + 4. An image larger than the bounds gets a negative offset and spills past
            // the cell edges.
            g.DrawImage(img, bounds.Left + (bounds.Width - img.Width) / 2, bounds.Top + (bounds.Height - img.Height) / 2, img.Width, img.Height);
        }

        public static void DrawImageOnButtonCell(DataGridView grid, Image img, DataGridViewCellPaintingEventArgs e)
        {
            e.Paint(e.CellBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
            DrawImageCentered(e.Graphics, img, e.CellBounds);
            e.Handled = true;
        }

        public static void DrawImageAndTextOnButtonCell(DataGridView grid, Image img, string text, DataGridViewCellPaintingEventArgs e)
        {
            e.Paint(e.CellBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
            Rectangle r = e.CellBounds;
            // The image sits 3 pixels from the left edge and is centred vertically.
            e.Graphics.DrawImage(img, r.Left + 3, r.Top + (r.Height - img.Height) / 2, img.Width, img.Height);
            // The text rectangle starts after the image and its margin, so the text is centred in
            // the remaining width, not in the whole cell.
            r.X += img.Width + 3;
            r.Width -= img.Width + 3;
            TextRenderer.DrawText(e.Graphics, text, e.CellStyle.Font ?? grid.Font, r, e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
            e.Handled = true;
        }

        public static void DrawEmptyCell(DataGridView grid, DataGridViewCellPaintingEventArgs e)
        {
            // Only the background is painted, so the cell shows no value, border or content.
            e.PaintBackground(e.CellBounds, true);
            e.Handled = true;
        }
    }
}
