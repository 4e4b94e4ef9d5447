/*
 * Adds to the label-button cell a set of buttons chosen by the column's flags, and on mouse down
 * records which button lies under the pointer in the column's Action, so a CellContentClick
 * handler can read it back from the cell. Select is on by default, create and dismiss are off.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Колонка ссылки на сущность: текст и кнопки выбора, создания и сброса значения.
    /// Нажатая кнопка - Action ячейки в обработчике CellContentClick.
    /// </summary>
    public class DataGridViewLableEntityActionButtonsColumn : DataGridViewColumn
    {
        public DataGridViewLableEntityActionButtonsColumn()
            : base(new DataGridViewLableEntityActionButtonCell())
        {
        }

        public bool AllowSelect { get; set; } = true;
        public bool AllowNew { get; set; }
        public bool AllowDismiss { get; set; }

        /// <summary>
        /// Последняя нажатая кнопка (общая для ячеек колонки: строки в VirtualMode разделяемые)
        /// </summary>
        internal EntityAction Action { get; set; } = EntityAction.undefined;

        /// <summary>
        /// Order is fixed as select, create, dismiss, which is also the left-to-right drawing
        /// order; with all flags off the array is empty and the cell reports no content area.
        /// </summary>
        internal EntityAction[] GetButtons()
        {
            List<EntityAction> lst = new List<EntityAction>();
            if (AllowSelect)
                lst.Add(EntityAction.select);
            if (AllowNew)
                lst.Add(EntityAction.create);
            if (AllowDismiss)
                lst.Add(EntityAction.dismiss);
            return lst.ToArray();
        }
    }

    public class DataGridViewLableEntityActionButtonCell : DataGridViewLabelButtonCell
    {
        public EntityAction Action
        {
            // Undefined when the cell is not in such a column.
            get { return (OwningColumn as DataGridViewLableEntityActionButtonsColumn)?.Action ?? EntityAction.undefined; }
        }

        protected override EntityAction[] GetButtons()
        {
            DataGridViewLableEntityActionButtonsColumn c = OwningColumn as DataGridViewLableEntityActionButtonsColumn;
            // An empty array for other columns, so nothing is drawn or clickable.
            return c == null ? new EntityAction[0] : c.GetButtons();
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            DataGridViewLableEntityActionButtonsColumn c = OwningColumn as DataGridViewLableEntityActionButtonsColumn;
            if (c != null && e.RowIndex >= 0)
            {
                // Reset first, so a press outside every button leaves undefined instead of the
                // previous button.
                c.Action = EntityAction.undefined;
                EntityAction[] buttons = c.GetButtons();
                // Mouse coordinates are relative to the cell, hence the origin-based rectangle.
                Rectangle r = GetCellRectangle(e.RowIndex);
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (GetButtonBounds(r, i, buttons.Length).Contains(e.X, e.Y))
                        c.Action = buttons[i];
                }
            }
            // The base runs after Action is set, so the click events raised later see the pressed
            // button.
            base.OnMouseDown(e);
        }
    }
}
