using System;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Редактор набора значений (например, шапки документа): строка на каждое видимое поле,
    /// кнопка в строке открывает редактор значения
    /// </summary>
    public class ValueControllerSetGridEditor : UserControl
    {
        private readonly DataGridView _grid = new DataGridView();
        private readonly DataGridViewTextBoxColumn _colCaption = new DataGridViewTextBoxColumn();
        private readonly DataGridViewLabelButtonColumn _colValue = new DataGridViewLabelButtonColumn();
        private ValueControllerSet _values;
        private ValueController[] _controllers = new ValueController[0];

        public event EventHandler<ValueControllerBeforeEditEventArgs> BeforeStandartEdit;

        public ValueControllerSetGridEditor()
        {
            _colCaption.ReadOnly = true;
            _colCaption.Width = 200;
            _colValue.ReadOnly = true;
            _colValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _grid.Columns.AddRange(new DataGridViewColumn[] { _colCaption, _colValue });
            _grid.Dock = DockStyle.Fill;
            _grid.VirtualMode = true;
            _grid.ReadOnly = true;
            _grid.ColumnHeadersVisible = false;
            _grid.RowHeadersVisible = false;
            GridUtils.StyleGingerGridDefault(_grid);
            _grid.CellValueNeeded += Grid_CellValueNeeded;
            _grid.CellContentClick += (s, e) => { if (e.ColumnIndex == 1) EditRow(e.RowIndex); };
            Controls.Add(_grid);
        }

        public ValueControllerSet ValuesController
        {
            get { return _values; }
            set
            {
                if (_values != null)
                    _values.ControllerValueChanged -= Values_ControllerValueChanged;
                _values = value;
                _controllers = _values == null ? new ValueController[0] : _values.GetVisibleControllers();
                if (_values != null)
                    _values.ControllerValueChanged += Values_ControllerValueChanged;
                _grid.RowCount = _controllers.Length;
                _grid.Invalidate();
            }
        }

        /// <summary>
        /// Высота, при которой видны все строки
        /// </summary>
        public int GetHeight()
        {
            return _controllers.Length * _grid.RowTemplate.Height + Padding.Vertical + 4;
        }

        private void Values_ControllerValueChanged(object sender, ValueControllerEventArgs e)
        {
            _grid.Invalidate();
        }

        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _controllers.Length)
                return;
            e.Value = e.ColumnIndex == 0 ? _controllers[e.RowIndex].Caption : _controllers[e.RowIndex].DisplayValue;
        }

        private void EditRow(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _controllers.Length)
                return;
            ValueController vc = _controllers[rowIndex];
            ValueControllerBeforeEditEventArgs args = new ValueControllerBeforeEditEventArgs(vc);
            BeforeStandartEdit?.Invoke(this, args);
            if (!args.IgnoreStandartProcedure && _values.AppManager != null)
                _values.AppManager.EditValueController(vc);
            _grid.InvalidateRow(rowIndex);
        }
    }
}
