/*
 * Shows an IGingerObjectList in a read-only virtual-mode grid, with a tool strip above it and a
 * panel with two buttons below it. Assigning List rebuilds the columns from the list's field set
 * and sets the row count from the list's size. The grid then asks for each cell through
 * CellValueNeeded, which maps the column's DataPropertyName back to a field and reads the value
 * from the list. Derived classes extend the control through InitializeCustom,
 * InitializeCustomColumns and AddNavigationButtons, and the ObjectsListChanged subscription keeps
 * the row count in step with the list.
 */
using System;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms.Grids;

namespace GingerWinForms
{
    /// <summary>
    /// Таблица над списком объектов (IGingerObjectList): колонки по набору полей списка,
    /// строки - элементы списка; панель инструментов сверху и кнопки OK/Отмена снизу
    /// </summary>
    public class ListObjectGridControl : UserControl
    {
        private IGingerObjectList _list;
        /// <summary>
        /// Field set of the current list, refreshed on every column rebuild; it is null while there
        /// is no list, which makes GetField return null for every cell.
        /// </summary>
        private DataFieldSet _fields;

        protected GingerAppManager _appManager;
        /// <summary>
        /// True only while ResetColumns rebuilds the columns, so code that reads it can tell width
        /// changes caused by the rebuild from the user's.
        /// </summary>
        protected bool _ignoreColumnWidthChangeEvent;
        protected ToolStrip toolStrip1;
        public Panel BottomPanel;
        protected Button btnOK;
        protected Button btnCancel;

        public ListObjectGridControl()
        {
            Grid = new GingerDataGridView() { Dock = DockStyle.Fill, VirtualMode = true, ReadOnly = true };
            GridUtils.StyleGingerGridDefault(Grid);
            toolStrip1 = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            btnOK = new Button() { Text = "OK", Dock = DockStyle.Right };
            btnCancel = new Button() { Text = "Отмена", Dock = DockStyle.Right };
            BottomPanel = new Panel() { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(3) };
            BottomPanel.Controls.Add(btnOK);
            BottomPanel.Controls.Add(btnCancel);
            Controls.Add(Grid);
            Controls.Add(toolStrip1);
            Controls.Add(BottomPanel);
            Grid.CellValueNeeded += Grid_CellValueNeeded;
            Grid.CellFormatting += Grid_CellFormatting;
            InitializeCustom();
        }

        public GingerDataGridView Grid { get; }

        public IGingerObjectList List
        {
            get { return _list; }
            set
            {
                // Unsubscribes from the old list first, so that only the list currently shown can
                // reset the rows.
                if (_list != null)
                    _list.ObjectsListChanged -= List_ObjectsListChanged;
                _list = value;
                if (_list != null)
                    _list.ObjectsListChanged += List_ObjectsListChanged;
                ResetColumns();
                ResetRows();
            }
        }

        protected virtual void InitializeCustom()
        {
        }

        protected virtual void InitializeCustomColumns()
        {
        }

        /// <summary>
        /// Колонки по полям списка, затем InitializeCustomColumns
        /// </summary>
        protected virtual void ResetColumns()
        {
            _ignoreColumnWidthChangeEvent = true;
            // Rows are dropped before the columns, so the grid holds no rows while its columns are
            // replaced.
            Grid.RowCount = 0;
            Grid.Columns.Clear();
            _fields = _list?.GetDataFieldSet(_appManager);
            if (_fields != null)
                GridUtils.ResetColumnsByDataFields(Grid, _fields, false);
            InitializeCustomColumns();
            _ignoreColumnWidthChangeEvent = false;
        }

        private void ResetRows()
        {
            // RowCount is set only once columns exist, because DataGridView refuses rows when it
            // has no columns; Invalidate makes the virtual grid ask again for every visible cell.
            if (Grid.Columns.Count > 0)
                Grid.RowCount = _list == null ? 0 : _list.Count;
            Grid.Invalidate();
        }

        private void List_ObjectsListChanged(object sender, EventArgs e)
        {
            ResetRows();
        }

        private DataField GetField(int columnIndex, int rowIndex)
        {
            // Header cells (index -1), rows past the list's end and columns without a
            // DataPropertyName give no field, so those cells keep their default value and
            // formatting.
            if (_fields == null || columnIndex < 0 || rowIndex < 0 || rowIndex >= _list.Count)
                return null;
            string dataProperty = Grid.Columns[columnIndex].DataPropertyName;
            return string.IsNullOrEmpty(dataProperty) ? null : _fields.Find(dataProperty);
        }

        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            DataField df = GetField(e.ColumnIndex, e.RowIndex);
            if (df != null)
                e.Value = _list.GetValue(df, e.RowIndex);
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataField df = GetField(e.ColumnIndex, e.RowIndex);
            // The field's formatter is used only when the field allows formatting, has a formatter
            // and the column is not one that GridUtils marks as unformatted; FormattingApplied
            // stops the grid from formatting the value again.
            if (df != null && df.IsFormatable && df.Formatter != null && !GridUtils.IsNotFormattedColumn(Grid.Columns[e.ColumnIndex]))
            {
                e.Value = df.Formatter.GetDisplayValue(e.Value);
                e.FormattingApplied = true;
            }
        }

        private void MoveToRow(int rowIndex)
        {
            if (Grid.RowCount == 0 || Grid.CurrentCell == null)
                return;
            // Clamps the target into the grid and keeps the current column: with 10 rows, -1
            // becomes 0 and 12 becomes 9.
            rowIndex = Math.Max(0, Math.Min(rowIndex, Grid.RowCount - 1));
            Grid.CurrentCell = Grid[Grid.CurrentCell.ColumnIndex, rowIndex];
        }

        /// <summary>
        /// Кнопки перехода к первой, предыдущей, следующей и последней строке
        /// </summary>
        protected void AddNavigationButtons()
        {
            toolStrip1.Items.Add("|<", null, (s, e) => MoveToRow(0)).ToolTipText = "Первая запись";
            // The null test only avoids dereferencing CurrentCell; MoveToRow itself does nothing
            // when there is no current cell.
            toolStrip1.Items.Add("<", null, (s, e) => MoveToRow(Grid.CurrentCell == null ? 0 : Grid.CurrentCell.RowIndex - 1)).ToolTipText = "Предыдущая запись";
            toolStrip1.Items.Add(">", null, (s, e) => MoveToRow(Grid.CurrentCell == null ? 0 : Grid.CurrentCell.RowIndex + 1)).ToolTipText = "Следующая запись";
            toolStrip1.Items.Add(">|", null, (s, e) => MoveToRow(Grid.RowCount - 1)).ToolTipText = "Последняя запись";
        }
    }
}
