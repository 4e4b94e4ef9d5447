/*
 * A DataGridView that can give the current cell its own selection colours and, when that cell is
 * editable, its own border style. Both are off by default: SelectedCellEnable switches on the
 * colours and EditableCellBorderStyleAdvanced switches on the border. Colours are set during cell
 * formatting and borders just before cell painting, and each applies only to the cell at
 * CurrentCellAddress. A cell counts as read-only when the whole grid or its column is read-only,
 * and read-only cells get the *ReadOnly colours and no special border.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GingerWinForms.Grids
{
    /// <summary>
    /// Таблица (обычно в VirtualMode) с отдельным оформлением текущей ячейки
    /// </summary>
    public class GingerDataGridView : DataGridView
    {
        /// <summary>
        /// Makes the protected Control.DoubleBuffered public, so code that owns the grid can switch
        /// buffered painting on.
        /// </summary>
        public new bool DoubleBuffered
        {
            get { return base.DoubleBuffered; }
            set { base.DoubleBuffered = value; }
        }

        public bool BoldUnsavedRows { get; set; }

        /// <summary>
        /// Рамка текущей редактируемой ячейки задается свойствами SelectedCellEditabletBorderStyle*
        /// </summary>
        public bool EditableCellBorderStyleAdvanced { get; set; }

        /// <summary>
        /// Текущая ячейка выделяется цветами SelectedCell* (для ячеек только для чтения - *ReadOnly)
        /// </summary>
        public bool SelectedCellEnable { get; set; }

        /// <summary>
        /// By default these equal the system highlight colours, so enabling SelectedCellEnable
        /// changes nothing visible until they are set.
        /// </summary>
        public Color SelectedCellBackColor { get; set; } = SystemColors.Highlight;
        public Color SelectedCellForeColor { get; set; } = SystemColors.HighlightText;
        public Color SelectedCellBackColorReadOnly { get; set; } = SystemColors.Highlight;
        public Color SelectedCellForeColorReadOnly { get; set; } = SystemColors.HighlightText;

        /// <summary>
        /// Used only when EditableCellBorderStyleAdvanced is set and the current cell is editable.
        /// </summary>
        public DataGridViewAdvancedCellBorderStyle SelectedCellEditabletBorderStyleTop { get; set; } = DataGridViewAdvancedCellBorderStyle.Inset;
        public DataGridViewAdvancedCellBorderStyle SelectedCellEditabletBorderStyleLeft { get; set; } = DataGridViewAdvancedCellBorderStyle.Inset;
        public DataGridViewAdvancedCellBorderStyle SelectedCellEditabletBorderStyleRight { get; set; } = DataGridViewAdvancedCellBorderStyle.Outset;
        public DataGridViewAdvancedCellBorderStyle SelectedCellEditabletBorderStyleBottom { get; set; } = DataGridViewAdvancedCellBorderStyle.Outset;

        public DataGridViewColumn GetColumnByDataProperty(string dataPropertyName)
        {
            return GridUtils.GetGridColumnByDataProperty(this, dataPropertyName);
        }

        private bool IsCurrentCell(int columnIndex, int rowIndex)
        {
            // CurrentCellAddress is (-1, -1) when there is no current cell, so no cell matches
            // then.
            return CurrentCellAddress.X == columnIndex && CurrentCellAddress.Y == rowIndex;
        }

        private bool IsReadOnlyColumn(int columnIndex)
        {
            return ReadOnly || Columns[columnIndex].ReadOnly;
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            // The base call raises CellFormatting first, so any selection colours that handlers
            // set for the current cell are overridden here.
            base.OnCellFormatting(e);
            // Header cells have negative indices and are left alone.
            if (!SelectedCellEnable || e.RowIndex < 0 || e.ColumnIndex < 0 || !IsCurrentCell(e.ColumnIndex, e.RowIndex))
                return;
            // Only the Selection colours change, so they show only while the current cell is also
            // selected.
            if (IsReadOnlyColumn(e.ColumnIndex))
            {
                e.CellStyle.SelectionBackColor = SelectedCellBackColorReadOnly;
                e.CellStyle.SelectionForeColor = SelectedCellForeColorReadOnly;
            }
            else
            {
                e.CellStyle.SelectionBackColor = SelectedCellBackColor;
                e.CellStyle.SelectionForeColor = SelectedCellForeColor;
            }
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            // The border style is changed before the base call, so CellPainting handlers and the
            // default painting both draw with the new border.
            if (EditableCellBorderStyleAdvanced && e.RowIndex >= 0 && e.ColumnIndex >= 0
                && IsCurrentCell(e.ColumnIndex, e.RowIndex) && !IsReadOnlyColumn(e.ColumnIndex))
            {
                e.AdvancedBorderStyle.Top = SelectedCellEditabletBorderStyleTop;
                e.AdvancedBorderStyle.Left = SelectedCellEditabletBorderStyleLeft;
                e.AdvancedBorderStyle.Right = SelectedCellEditabletBorderStyleRight;
                e.AdvancedBorderStyle.Bottom = SelectedCellEditabletBorderStyleBottom;
            }
            base.OnCellPainting(e);
        }
    }
}
