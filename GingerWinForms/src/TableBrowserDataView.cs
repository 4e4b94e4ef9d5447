using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Data;
using GingerWinForms.Grids;

namespace GingerWinForms
{
    /// <summary>
    /// Просмотр таблицы (DataView) с быстрым фильтром и строкой итогов.
    /// Раскладка колонок сохраняется при закрытии (Release) под GetOwnerConfigID().
    /// </summary>
    public class TableBrowserDataView : UserControl
    {
        private DataFieldsFilterBuilder _filter;
        private readonly ToolStripTextBox _tbFilter = new ToolStripTextBox();
        private readonly ToolStripButton _btnAdd;
        private readonly ToolStripButton _btnDelete;
        private bool _allowAdd = true;
        private bool _allowDelete = true;

        public TableBrowserDataView()
        {
            GridView = new DataViewGridControl() { Dock = DockStyle.Fill };
            _tbFilter.ToolTipText = "Фильтр: слова через пробел";
            _tbFilter.TextChanged += (s, e) => _filter?.QuickFilter(_tbFilter.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            _btnAdd = new ToolStripButton("Добавить", null, (s, e) => GridView.AddRow());
            _btnDelete = new ToolStripButton("Удалить", null, (s, e) => GridView.DeleteCurrentRow());
            ToolStrip toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Фильтр"), _tbFilter, new ToolStripSeparator(), _btnAdd, _btnDelete });
            Controls.Add(GridView);
            Controls.Add(toolStrip);
        }

        public DataViewGridControl GridView { get; }

        public GingerDataGridView Grid
        {
            get { return GridView.Grid; }
        }

        public bool AllowAdd
        {
            get { return _allowAdd; }
            set { _allowAdd = value; _btnAdd.Visible = value; }
        }

        public bool AllowEdit
        {
            get { return !Grid.ReadOnly; }
            set { Grid.ReadOnly = !value; }
        }

        public bool AllowDelete
        {
            get { return _allowDelete; }
            set { _allowDelete = value; _btnDelete.Visible = value; }
        }

        public bool DelayedSave { get; set; }

        public void SetFilterBuilder(DataFieldsFilterBuilder builder)
        {
            _filter = builder;
            _filter.FilterChanged += (s, e) => GridView.SetRowFilter(_filter.GetFilterString());
        }

        public void ApplyAppVisualStyles(GingerAppManager appManager)
        {
            VisualStyler.TryGetVisualStyler(appManager)?.Apply(Grid);
        }

        protected virtual int GetOwnerConfigID()
        {
            return 0;
        }

        protected virtual GingerAppManager GetAppManager()
        {
            return null;
        }

        protected virtual string GetCaption()
        {
            return Text;
        }

        public bool Closeable
        {
            get { return true; }
        }

        public string Caption
        {
            get { return GetCaption(); }
        }

        public void Release()
        {
            GingerAppManager appManager = GetAppManager();
            if (appManager == null || GetOwnerConfigID() == 0)
                return;
            SettingFieldsSet sfs = new SettingFieldsSet(GetOwnerConfigID());
            GridUtils.ColumnsLayoutSave(Grid, sfs);
            appManager.Settings.SettingFieldsStore(sfs);
        }
    }

    /// <summary>
    /// Таблица над DataView в VirtualMode: колонки по набору полей, итоги по полям с суммой
    /// </summary>
    public class DataViewGridControl : UserControl
    {
        private DataView _view;
        private DataFieldSet _fields;
        private readonly Label _lblTotal = new Label() { Dock = DockStyle.Bottom, Height = 20 };

        public DataViewGridControl()
        {
            Grid = new GingerDataGridView() { Dock = DockStyle.Fill, VirtualMode = true };
            GridUtils.StyleGingerGridDefault(Grid);
            Grid.CellValueNeeded += Grid_CellValueNeeded;
            Grid.CellValuePushed += Grid_CellValuePushed;
            Grid.CellFormatting += Grid_CellFormatting;
            Controls.Add(Grid);
            Controls.Add(_lblTotal);
        }

        public GingerDataGridView Grid { get; }

        public bool TotalVisible
        {
            get { return _lblTotal.Visible; }
            set { _lblTotal.Visible = value; }
        }

        public void SetDataFields(DataFieldSet dfs)
        {
            _fields = dfs;
            Grid.RowCount = 0;
            GridUtils.ResetColumnsByDataFields(Grid, dfs, false);
        }

        public void SetDataView(DataView view)
        {
            if (_view != null)
                _view.ListChanged -= View_ListChanged;
            _view = view;
            _view.ListChanged += View_ListChanged;
            ResetRows();
        }

        internal void SetRowFilter(string filter)
        {
            if (_view != null)
                _view.RowFilter = filter;
        }

        internal void AddRow()
        {
            if (_view == null)
                return;
            _view.AddNew().EndEdit();
        }

        internal void DeleteCurrentRow()
        {
            if (_view != null && Grid.CurrentCell != null && Grid.CurrentCell.RowIndex < _view.Count)
                _view[Grid.CurrentCell.RowIndex].Delete();
        }

        private void View_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            ResetRows();
        }

        private void ResetRows()
        {
            if (Grid.Columns.Count > 0 && Grid.RowCount != _view.Count)
                Grid.RowCount = _view.Count;
            Grid.Invalidate();
            StringBuilder sb = new StringBuilder("Записей: " + _view.Count);
            if (_fields != null)
            {
                foreach (DataField df in _fields)
                {
                    if (!df.IsTotal || !_view.Table.Columns.Contains(df.FieldName))
                        continue;
                    decimal sum = 0;
                    foreach (DataRowView r in _view)
                        sum += ValueUtils.ValueAsDecimal(r[df.FieldName], 0);
                    sb.Append("; ").Append(df.Caption).Append(": ").Append(sum.ToString("N2"));
                }
            }
            _lblTotal.Text = sb.ToString();
        }

        private string GetColumnName(int columnIndex, int rowIndex)
        {
            if (_view == null || columnIndex < 0 || rowIndex < 0 || rowIndex >= _view.Count)
                return null;
            string name = Grid.Columns[columnIndex].DataPropertyName;
            return _view.Table.Columns.Contains(name) ? name : null;
        }

        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            string name = GetColumnName(e.ColumnIndex, e.RowIndex);
            if (name != null)
                e.Value = _view[e.RowIndex][name];
        }

        private void Grid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            string name = GetColumnName(e.ColumnIndex, e.RowIndex);
            if (name != null)
                _view[e.RowIndex][name] = e.Value ?? DBNull.Value;
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            string name = GetColumnName(e.ColumnIndex, e.RowIndex);
            DataField df = name == null || _fields == null ? null : _fields.Find(name);
            if (df != null && df.IsFormatable && df.Formatter != null && !GridUtils.IsNotFormattedColumn(Grid.Columns[e.ColumnIndex]))
            {
                e.Value = df.Formatter.GetDisplayValue(e.Value);
                e.FormattingApplied = true;
            }
        }
    }
}
