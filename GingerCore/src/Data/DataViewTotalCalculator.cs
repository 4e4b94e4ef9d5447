/*
 * Keeps sum, average, minimum and maximum totals for chosen numeric columns of a DataView. Add or
 * AddRange picks a typed total item from each column's data type and stores it both by column and
 * in an ordered list. Calculate resets every item, then feeds each row of the view to each item,
 * but only when it is enabled, has columns and has a view. Changes to the column set raise
 * SetChanged, a changed type or format raises ItemChanged, and a finished pass raises Calculated.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GingerCore.Data
{
    public class DataViewTotalCalculator : ITotalCalculator
    {
        /// <summary>
        /// The view is shared with all items: SetView pushes a new view to every registered item,
        /// and AddColumn gives the current one to each new item.
        /// </summary>
        private DataView _view = null;

        /// <summary>
        /// _dict finds an item by its column, and _list holds the same items in the order they were
        /// added, which the indexer, GetTotalStrings and the ItemChanged index rely on; the two
        /// must always change together.
        /// </summary>
        private readonly Dictionary<DataColumn, DataViewTotalItemBase> _dict = new Dictionary<DataColumn, DataViewTotalItemBase>();
        private List<DataViewTotalItemBase> _list = new List<DataViewTotalItemBase>();

        private bool _enable;

        private void SetView(DataView view)
        {
            // A null view is ignored, so the setter can never clear the view; only Release does
            // that.
            if (view == null) return;
            _view = view;
            foreach (DataColumn key in _dict.Keys)
            {
                _dict[key].View = _view;
            }
        }
        /// <summary>
        /// Setting Enable, even to its current value, recalculates at once; turning it off only
        /// stops later passes, so the items keep their last totals.
        /// </summary>
        private void SetEnable(bool value)
        {
            _enable = value;
            Calculate();
        }

        private DataViewTotalItemBase AddColumn(DataColumn column)
        {
            // A column that is already registered returns its existing item, so adding it twice
            // does not duplicate it.
            if (_dict.ContainsKey(column)) return _dict[column];

            // The data type picks the item: integer types, decimal, float, double, or object,
            // which is parsed as text; any other type, such as string, gets no item and null is
            // returned.
            if (ReflectionUtils.IsIntegerDataType(column.DataType))
            {
                var item = new DataViewTotalInt()
                {
                    Column = column,
                    View = _view
                };
                _dict.Add(column, item);
                _list.Add(item);
                return item;
            }
            if (column.DataType.Equals(typeof(decimal)))
            {
                var item = new DataViewTotalDecimal()
                {
                    Column = column,
                    View = _view
                };
                _dict.Add(column, item);
                _list.Add(item);
                return item;
            }
            if (column.DataType.Equals(typeof(float)))
            {
                var item = new DataViewTotalFloat()
                {
                    Column = column,
                    View = _view
                };
                _dict.Add(column, item);
                _list.Add(item);
                return item;
            }
            if (column.DataType.Equals(typeof(double)))
            {
                var item = new DataViewTotalDouble()
                {
                    Column = column,
                    View = _view
                };
                _dict.Add(column, item);
                _list.Add(item);
                return item;
            }

            if (column.DataType.Equals(typeof(object)))
            {
                var item = new DataViewTotalUnkown()
                {
                    Column = column,
                    View = _view
                };
                _dict.Add(column, item);
                _list.Add(item);
                return item;
            }

            return null;
        }
        private void RemoveColumn(DataColumn column)
        {
            if (_dict.ContainsKey(column))
            {
                var item = _dict[column];
                _dict.Remove(column);
                _list.Remove(item);
            }
        }

        public void Add(DataColumn column, TotalType t = TotalType.sum, string format = "")
        {
            // An unsupported column yields null, so nothing is set and SetChanged is not raised.
            var item = AddColumn(column);
            if (item == null) return;
            item.TypeTotal = t;
            item.Format = format;
            // With no explicit format, the column's data field is attached so that the decimal,
            // float and double items can display the sum through it.
            if (string.IsNullOrWhiteSpace(item.Format))
            {
                item.Field = DataUtils.GetDataColumnDataFieldExtendedProperty(column);
            }
            SetChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Columns added here keep the default total type and an empty format, and SetChanged fires
        /// once even if no column was supported.
        /// </summary>
        public void AddRange(DataColumn[] columns)
        {
            for (var i = 0; i < columns.Length; i++)
            {
                AddColumn(columns[i]);
            }
            SetChanged?.Invoke(this, new EventArgs());
        }
        public void Remove(DataColumn column)
        {
            if (_dict.ContainsKey(column))
            {
                RemoveColumn(column);
                SetChanged?.Invoke(this, new EventArgs());
            }
        }
        public void Clear()
        {
            if (_list.Count > 0 || _dict.Keys.Count > 0)
            {
                _dict.Clear();
                _list.Clear();
                SetChanged?.Invoke(this, new EventArgs());
            }
        }

        public DataView CalculatedView { get { return _view; } set { SetView(value); } }
        public void Calculate()
        {
            // With no columns, the calculator disabled, or no view, no pass runs and Calculated is
            // not raised.
            if (_dict.Keys.Count == 0) return;
            if (Enable == false) return;
            if (CalculatedView == null) return;

            //init sum, min, max
            foreach (DataColumn key in _dict.Keys)
            {
                // The reset is required because Read only accumulates; without it, each pass would
                // add onto the previous totals.
                _dict[key].SetZero();
            }

            for (var rowIndex = 0; rowIndex < CalculatedView.Count; rowIndex++)
            {
                foreach (DataColumn key in _dict.Keys)
                {
                    _dict[key].Read(rowIndex);
                }
            }

            Calculated?.Invoke(this, new EventArgs());
        }

        public event EventHandler Calculated;
        public event EventHandler SetChanged;
        public event EventHandler<DataViewTotalEventArgs> ItemChanged;

        public string GetTotal(DataColumn column, TotalType t, string format)
        {
            if (_dict.ContainsKey(column))
            {
                return _dict[column].GetTotalString(t, format);
            }
            return string.Empty;
        }

        public void SetColumnTotalType(DataColumn column, TotalType t)
        {
            if (_dict.ContainsKey(column))
            {
                _dict[column].TypeTotal = t;
                // The index is the item's position in add order; nothing is recalculated, because
                // the total type only affects how the stored totals are formatted.
                ItemChanged?.Invoke(this, new DataViewTotalEventArgs(_dict[column], _list.IndexOf(_dict[column])));
            }
        }
        public void SetColumnTotalFormat(DataColumn column, string format)
        {
            if (_dict.ContainsKey(column))
            {
                _dict[column].Format = format;
                ItemChanged?.Invoke(this, new DataViewTotalEventArgs(_dict[column], _list.IndexOf(_dict[column])));
            }
        }

        public bool Enable { get { return _enable; } set { SetEnable(value); } }
        public int Count { get { return _list.Count; } }
        public DataViewTotalItemBase this[int index] { get { return _list[index]; } }

        /// <summary>
        /// Drops every item and the view without raising any event, so Calculate does nothing until
        /// columns and a view are set again.
        /// </summary>
        public void Release()
        {
            _dict.Clear();
            _list.Clear();
            _view = null;
        }

        public string[] GetTotalStrings()
        {
            var items = new string[_list.Count];
            for (var i = 0; i < _list.Count; i++)
            {
                // Each line uses the item's own TypeTotal and Format, as in "Amount: 12.50".
                items[i] = _list[i].Column.Caption + ": " + _list[i].GetTotalString();
            }
            return items;
        }
    }
}
