/*
 * Keeps running totals for chosen columns over a row collection. Columns are registered through
 * Add, AddRange or RetrieveTotalDataFields. AddColumn picks an accumulator by the field's data
 * type and stores it in a dictionary keyed by field, for lookup, and in a list, for stable
 * ordering. Calculate resets every accumulator and then feeds it each row of the shared view, but
 * only when Enable is true, a view is set and at least one column is registered. Changes to the
 * column set raise SetChanged, per-column type or format changes raise ItemChanged, and a finished
 * pass raises Calculated.
 */
using System;
using System.Collections.Generic;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalCalculator : ITotalCalculator
    {
        /// <summary>
        /// Holds the same accumulators as _list. Every add, remove and clear updates both so the
        /// two stay in step.
        /// </summary>
        readonly Dictionary<DataField, DataObjectsTotalItemBase> _dict = new Dictionary<DataField, DataObjectsTotalItemBase>();
        List<DataObjectsTotalItemBase> _list = new List<DataObjectsTotalItemBase>();

        /// <summary>
        /// The view is shared by every accumulator. SetView pushes it to existing items, and
        /// AddColumn hands the current value to new ones.
        /// </summary>
        IGingerDataObjectsCollection _view;
        private void SetView(IGingerDataObjectsCollection view)
        {
            // A null view is ignored, so assigning null to CalculatedView keeps the previous view.
            // Only Release drops it.
            if(view == null) return;
            _view = view;
            foreach (DataField df in _dict.Keys)            
                _dict[df].View = _view;
        }

        bool _enable;
        /// <summary>
        /// Setting either value triggers Calculate. When the value is false, Calculate returns at
        /// once and the totals keep their values from the last pass.
        /// </summary>
        private void SetEnable(bool value)
        {
            _enable = value;
            Calculate();
        }

        /// <summary>
        /// A column that is already registered returns its existing accumulator, so it is never
        /// counted twice. Types are checked in this order: integer types as judged by
        /// ReflectionUtils, then decimal, float, double and object. Any other type, such as string,
        /// is not registered.
        /// </summary>
        private DataObjectsTotalItemBase AddColumn(DataField column)
        {
            if (_dict.ContainsKey(column))
                return _dict[column];
            //контроль
            if(ReflectionUtils.IsIntegerDataType(column.DataType))
            {   //интеги
                var t = new DataObjectsTotalInt() { Field = column, View = _view };
                _dict.Add(column, t);
                _list.Add(t);
                return t;
            }
            if (column.DataType.Equals(typeof(decimal)))
            {
                var t = new DataObjectsTotalDecimal() { Field = column, View = _view };
                _dict.Add(column, t);
                _list.Add(t);
                return t;
            }
            if (column.DataType.Equals(typeof(float)))
            {
                var t = new DataObjectsTotalFloat() { Field = column, View = _view };
                _dict.Add(column, t);
                _list.Add(t);
                return t;
            }
            if (column.DataType.Equals(typeof(Double)))
            {
                var t = new DataObjectsTotalDouble() { Field = column, View = _view };
                _dict.Add(column, t);
                _list.Add(t);
                return t;
            }
            if (column.DataType.Equals(typeof(object)))
            {
                var t = new DataObjectsTotalUnkown() { Field = column, View = _view };
                _dict.Add(column, t);
                _list.Add(t);
                return t;
            }
            // Null tells callers that the column's type has no accumulator.
            return null;
        }

        /// <summary>
        /// Removes the accumulator from both collections; an unknown column is a no-op.
        /// </summary>
        private void RemoveColumn(DataField column)
        {
            if(_dict.ContainsKey(column))
            {
                var t = _dict[column];
                _dict.Remove(column);
                _list.Remove(t);
            }
        }

        /// <summary>
        /// Type and format are written even when the column already existed, so adding a column
        /// again overwrites them. An unsupported type returns before SetChanged fires.
        /// </summary>
        public void Add(DataField column, DataObjectsTotalType t = DataObjectsTotalType.sum, string format = "")
        {
            //обрабатываем
            var item = AddColumn(column);
            if (item == null) return;
            item.TypeTotal = t;
            item.Format = format;
            //оповещение
            if (SetChanged != null) SetChanged(this, new EventArgs());
        }

        /// <summary>
        /// Maps the Data.TotalType value through ConvertTotalType and delegates to the overload
        /// above.
        /// </summary>
        public void Add(DataField column, Data.TotalType totalType = Data.TotalType.sum, string format = "")
        {
            Add(column, ConvertTotalType(totalType), format);
        }

        /// <summary>
        /// Type and format are left at each accumulator's defaults. SetChanged fires once, even
        /// when no column had a supported type.
        /// </summary>
        public void AddRange(DataField[] columns)
        {
            //обрабатываем
            for (int i = 0; i < columns.Length; i++)
                AddColumn(columns[i]);
            //оповещение
            if (SetChanged != null) SetChanged(this, new EventArgs());
        }

        /// <summary>
        /// Механизм получения итоговых колонок из совокупности полей
        /// </summary>
        public void RetrieveTotalDataFields(DataFieldSet dfs)
        {
            //обищаем словарь
            _dict.Clear();
            // Replaces the whole set. Every IsTotal field with a supported type gets a sum total
            // and its own Format.
            _list.Clear();
            //добавляем итоговые поля
            foreach (DataField df in dfs)
            {
                //итоги
                if (df.IsTotal)
                {
                    var item = AddColumn(df);
                    if (item != null)
                    {
                        item.TypeTotal = DataObjectsTotalType.sum;
                        item.Format = df.Format;
                    }
                }
            }
            //оповещение
            if (SetChanged != null) SetChanged(this, new EventArgs());
        }

        /// <summary>
        /// SetChanged fires only when something was actually removed.
        /// </summary>
        public void Remove(DataField column)
        {
            if (_dict.ContainsKey(column))
            {
                //обрабатываем
                RemoveColumn(column);
                //оповещаем
                if (SetChanged != null) SetChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Notifies only when there was something to clear.
        /// </summary>
        public void Clear()
        {
            //обрабатываем
            if (_list.Count > 0 || _dict.Keys.Count > 0)
            {
                _dict.Clear();
                _list.Clear();
                //оповещаем
                if (SetChanged != null) SetChanged(this, new EventArgs());
            }
        }

        public IGingerDataObjectsCollection CalculatedView
        {
            get
            {
                return _view;
            }
            set
            {
                SetView(value);
            }
        }

        public void Calculate()
        {
            // Any early return skips both the reset and the Calculated event, so the previous
            // totals stay unchanged.
            if (_dict.Keys.Count == 0) return;
            if (!Enable) return;
            if (CalculatedView == null) return;

            //заполняем первичными значениями
            foreach (DataField df in _dict.Keys)
            {
                // Resetting first stops repeated Calculate calls from adding onto the last pass's
                // totals.
                _dict[df].SetZero();
            }

            //пробежка
            for (int i = 0; i < CalculatedView.Count; i++)
                foreach (DataField df in _dict.Keys)
                {
                    // Reads row by row, with every column inside each row. For example, 3 rows and
                    // 2 columns make 6 Read calls.
                    _dict[df].Read(i);
                }


            // Fires only after a complete pass.
            if (Calculated != null) Calculated(this, new EventArgs());
        }

        public event EventHandler Calculated;

        public event EventHandler SetChanged;

        public event EventHandler<DataObjectsTotalEventArgs> ItemChanged;

        /// <summary>
        /// An unregistered column yields an empty string.
        /// </summary>
        public string GetTotal(DataField column, DataObjectsTotalType t, string format)
        {
            if (_dict.ContainsKey(column))
                return _dict[column].GetTotalString(t, format);
            return string.Empty;
        }

        public void SetColumnTotalType(DataField column, DataObjectsTotalType t)
        {
            if (_dict.ContainsKey(column))
            {
                // Only stores the new type; the item is not recalculated. The ItemChanged event
                // carries the item and its list position.
                _dict[column].TypeTotal = t;
                if (ItemChanged != null)
                    ItemChanged(this, new DataObjectsTotalEventArgs(_dict[column], _list.IndexOf(_dict[column])));
            }
        }

        public void SetColumnTotalFormat(DataField column, string format)
        {
            if (_dict.ContainsKey(column))
            {
                _dict[column].Format = format;
                if (ItemChanged != null)
                    ItemChanged(this, new DataObjectsTotalEventArgs(_dict[column], _list.IndexOf(_dict[column])));
            }
        }

        public bool Enable 
        {
            get { return _enable; }
            set { SetEnable(value); }
        }

        /// <summary>
        /// Count and the indexer follow the list, which is in registration order.
        /// </summary>
        public int Count
        {
            get { return _list.Count;}
        }

        public DataObjectsTotalItemBase this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Clears without raising SetChanged and drops the view. Calculate then returns early until
        /// a new view is assigned.
        /// </summary>
        public void Release()
        {
            _dict.Clear();
            _list.Clear();
            _view = null;
        }

        public string[] GetTotalStrings()
        {
            // Produces one "Caption: total" entry per accumulator, in list order, each rendered
            // with its own TypeTotal and Format.
            string[] res = new string[_list.Count];
            for (int i = 0; i < _list.Count; i++)
                res[i] = _list[i].Field.Caption + ": " + _list[i].GetTotalString();
            return res;
        }

        public static DataObjectsTotalType ConvertTotalType(GingerCore.Data.TotalType tp)
        {
            // Values other than sum, avg, min and max map to none.
            if (tp == GingerCore.Data.TotalType.sum)
                return DataObjectsTotalType.sum;
            else if (tp == GingerCore.Data.TotalType.avg)
                return DataObjectsTotalType.avg;
            else if (tp == GingerCore.Data.TotalType.min)
                return DataObjectsTotalType.min;
            else if (tp == GingerCore.Data.TotalType.max)
                return DataObjectsTotalType.max;
            else
                return DataObjectsTotalType.none;
        }
    }


    /// <summary>
    /// Base accumulator: SetZero resets it, Read adds one row's value, and GetTotalString renders
    /// the result for a chosen total type and format.
    /// </summary>
    public abstract class DataObjectsTotalItemBase
    {
        public abstract void SetZero();
        public abstract void Read(int rowIndex);
        public abstract string GetTotalString(DataObjectsTotalType total, string format);

        public IGingerDataObjectsCollection View{ get; set; }

        public bool Ignore(int rowIndex)
        {
            // True when the field's value in the row is null or DBNull. View is cast to
            // IGingerObjectList, so the view must implement that interface.
            if (ValueUtils.IsNullOrDBNull(((IGingerObjectList)View).GetValue(Field, rowIndex)))
                return true;
            return false;
        }

        /// <summary>
        /// Вычисляемый тип итога - сумма, мин, макс и тд
        /// </summary>
        public DataObjectsTotalType TypeTotal { get; set; }

        /// <summary>
        /// Колока для вычисления
        /// </summary>
        public DataField Field { get; set; }
        /// <summary>
        /// Формат сторки
        /// </summary>
        public string Format { get; set; }

        #region Возможность указать форматную строку для тотала
        /// <summary>
        /// Эти функции становятся доступными, если задан формат строки TupeTotal
        /// </summary>
        public string GetTotalString(string format)
        {
            // The parameterless overload chains GetTotalString() to GetTotalString(Format) and
            // then to GetTotalString(TypeTotal, Format).
            return GetTotalString(TypeTotal, format);
        }

        /// <summary>
        /// Эти функции становятся доступными, если задан формат строки TupeTotal
        /// </summary>
        public string GetTotalString()
        {
            return GetTotalString(Format);
        }
        #endregion
    }
}
