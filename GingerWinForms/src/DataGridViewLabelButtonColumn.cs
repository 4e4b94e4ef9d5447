/*
 * Cells of this column paint their text as usual and then draw small buttons packed against the
 * right edge; a derived cell chooses the buttons through GetButtons. The area covered by the
 * buttons is reported as the cell's content bounds, so clicks on a button raise CellContentClick
 * and clicks on the text do not.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Колонка: текст значения и кнопка редактирования справа (нажатие - CellContentClick)
    /// </summary>
    public class DataGridViewLabelButtonColumn : DataGridViewColumn
    {
        public DataGridViewLabelButtonColumn()
            : base(new DataGridViewLabelButtonCell())
        {
        }
    }

    public class DataGridViewLabelButtonCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// One button for select, drawn with the "..." text.
        /// </summary>
        static readonly EntityAction[] _editButton = new[] { EntityAction.select };

        protected virtual EntityAction[] GetButtons()
        {
            return _editButton;
        }

        protected static string GetButtonText(EntityAction action)
        {
            if (action == EntityAction.create)
                return "+";
            if (action == EntityAction.dismiss)
                return "x";
            return "...";
        }

        /// <summary>
        /// Buttons are square up to 20 pixels and sit flush right, first button leftmost. Example:
        /// a cell 100 wide at x 0 and 22 high gives w = 20; with 3 buttons, index 0 starts at 100 -
        /// 60 - 1 = 39 and index 2 at 79, each 19 high.
        /// </summary>
        protected static Rectangle GetButtonBounds(Rectangle cellBounds, int index, int count)
        {
            int w = Math.Min(cellBounds.Height, 20);
            return new Rectangle(cellBounds.Right - (count - index) * w - 1, cellBounds.Top + 1, w, cellBounds.Height - 3);
        }

        /// <summary>
        /// Cell-relative rectangle at the origin, matching content bounds and mouse coordinates;
        /// the row height comes from the shared row, so unshared virtual-mode rows are not created.
        /// </summary>
        protected Rectangle GetCellRectangle(int rowIndex)
        {
            return new Rectangle(0, 0, OwningColumn.Width, DataGridView.Rows.SharedRow(rowIndex).Height);
        }

        protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
        {
            int count = GetButtons().Length;
            // No grid, no column, a header row or no buttons gives empty content bounds, so
            // content clicks are not raised.
            if (DataGridView == null || OwningColumn == null || rowIndex < 0 || count == 0)
                return Rectangle.Empty;
            Rectangle r = GetCellRectangle(rowIndex);
            // The buttons touch each other, so the union of the first and last covers all of them.
            return Rectangle.Union(GetButtonBounds(r, 0, count), GetButtonBounds(r, count - 1, count));
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The base text is painted first and the buttons drawn over it.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            EntityAction[] buttons = GetButtons();
            for (int i = 0; i < buttons.Length; i++)
            {
                ButtonRenderer.DrawButton(graphics, GetButtonBounds(cellBounds, i, buttons.Length), GetButtonText(buttons[i]), cellStyle.Font, false, PushButtonState.Normal);
            }
        }
    }
}
