/*
 * Presents the rows of a table controller as an ordered list that can be filtered, sorted,
 * selected from, colored and totalled. SetController attaches the controller once and registers
 * the view as its listener. PerfomSelection rebuilds the list by asking the controller's DataTable
 * for filtered, sorted rows, and rebuilds and edits recalculate totals and raise
 * ObjectsListChanged. Edits go through the controller by row index, and selection is kept as a set
 * of primary keys, so it survives resorting and refiltering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using GingerCore.Config;
using GingerCore.Data;
using GingerCore.DataObjects;

namespace GingerCore
{
    /// <summary>
    /// Универсальный класс представления данных типа DataRow 
    /// Является представлением таблицы из DataContext, Контроллера данных и т.п.
    /// Реализует функции выбора, фильтрации, сортировки и подсчета итогов
    /// </summary>
    public class GingerDataRowsView : List<DataRow>, IGingerTableControllerDataRowsCollection, IGingerDataRowsArraySelector,
        IDataListErrorProducer, ISortable, IFilterable, IColorFormatEditable, IControllable
    {

        #region events list

        public event EventHandler ObjectsListChanged;

        public event EventHandler FilteredChange;

        public event EventHandler SelectionArrayChanged;

        #endregion

        /// <summary>
        /// Whether the filter builder's expression is applied on the next selection; it changes
        /// only through Filtered.
        /// </summary>
        private bool _filtered = false;

        #region private methods

        //внутренние процедуры установки и сброса фильтра

        private void filterRowsOn()
        {
            _filtered = true;
            PerfomSelection();
        }
        private void filterRowsOff()
        {
            _filtered = false;
            PerfomSelection();
        }

        /// <summary>
        /// A failing filter is reported and the flag is reset to false. FilteredChange and the
        /// list-changed notification are raised in both branches.
        /// </summary>
        private void setFilterRows(bool value)
        {
            if (value)
            {
                try
                {
                    filterRowsOn();
                }
                catch (Exception ex)
                {
                    _controller.AppManager.SendMessage(ex, _controller.GetDisplayName(), MessageLevel.critical);
                    _filtered = false;
                }
            }
            else
            {
                filterRowsOff();
            }
            if (FilteredChange != null)
            {
                FilteredChange(this, new EventArgs());
            }
            RaiseListChanged();
        }

        #endregion

        private System.Data.DataTable _table = null;

        /// <summary>
        /// Before a controller is set the table is taken from the first row, or is null when the
        /// list is empty.
        /// </summary>
        private System.Data.DataTable getTable()
        {
            if (_table == null)
            {
                if (Count > 0)
                {
                    return this[0].Table;
                }
                else
                {
                    return null;
                }
            }
            return _table;
        }

        #region public props

        public System.Data.DataTable Table
        {
            get
            {
                return getTable();
            }
        }

        public IGingerFilterEngine Filter
        {
            get { return GetFilterEngine(); }
        }

        public ITotalCalculator TotalCalculator
        {
            get { return GetTotalCalculator(); }
        }

        public DataFieldSet DataFields
        {
            get { return GetDataFieldSet(); }
        }

        public ConditionCheckerSet ConditionManager
        {
            get { return _colorFormater; }
        }

        public bool GlobalContextExists
        { get; private set; }

        #endregion

        #region public

        public bool Filtered
        {
            get
            {
                return _filtered;
            }
            set
            {
                setFilterRows(value);
            }
        }

        public bool AllowAdd
        {
            get
            {
                return GetAllowAdd();
            }
        }

        public bool AllowUpdate
        {
            get
            {
                return GetAllowUpdate();
            }
        }

        public bool AllowRemove
        {
            get
            {
                return GetAllowDelete();
            }
        }

        public bool IsEditable
        {
            get
            {
                return true;
            }
        }

        public bool IsRefreshable
        {
            get
            {
                return true;
            }
        }

        public bool SortDescendant
        {
            get
            {
                return _sortDesc;
            }
        }

        public string SortFieldName
        {
            get
            {
                return GetCurrentSortFieldName();
            }
        }

        public bool AllowFilter
        {
            get
            {
                return GetAllowFilter();
            }
        }

        /// <summary>
        /// Changes are held for a later save whenever the controller does not save automatically.
        /// </summary>
        public bool DelayedSave
        {
            get
            {
                return !_controller.AutoSave;
            }
        }


        public IDataTableController TableController
        {
            get
            {
                return _controller;
            }
        }

        protected virtual bool ReloadSourceRequied()
        {
            return true;
        }


        protected virtual void ExecAfterControllerSet()
        {

        }

        /// <summary>
        /// The controller can be attached only once and cannot be null. The steps run in order:
        /// table and listener registration first, then the subclass hook, then the filter and
        /// totals, which read the controller's fields, and finally the first selection, which fills
        /// the list.
        /// </summary>
        public virtual void SetController(IDataTableController controller)
        {
            if (_controller != null)
            {
                throw new Exception("Контроллер уже упределен в объекте");
            }
            if (controller == null) throw new Exception("Нельзя установить пустой контроллер для объекта");
            _table = controller.Table;
            _controller = controller;
            _controller.AddListenCollection(this);
            // Cached once here; GetContext uses it to decide whether to add virtual field values.
            _haveVirtualFields = _controller.DataFields.HasVirtualFields;
            ExecAfterControllerSet();
            InitFilter();
            InitTotalCalculator();
            PerfomSelection();
        }
        #endregion;

        protected IDataTableController _controller = null;


        private ConditionCheckerSet _colorFormater = new ConditionCheckerSet();
        /// <summary>
        /// Holds the keys of selected rows, not their positions, so a selection keeps pointing at
        /// the same records after the list is rebuilt.
        /// </summary>
        private SelectedKeySet _selectedKeySet = new SelectedKeySet();

        #region virtuals

        /// <summary>
        /// Name of the field the list is sorted by, or null; _sortDesc gives its direction.
        /// </summary>
        protected string _currentSortField = null;
        protected bool _sortDesc = false;

        private string GetCurrentSortFieldName()
        {
            if (String.IsNullOrWhiteSpace(_currentSortField)) { return String.Empty; }
            return _currentSortField;
        }


        public GingerDataRowsView()
        {
        }

        /// <summary>
        /// Preallocates the list for the table's current row count before attaching the controller.
        /// </summary>
        public GingerDataRowsView(IDataTableController controller) : base(controller.Table.Rows.Count)
        {
            SetController(controller);
        }

        protected GingerCore.Data.DataFieldsFilterBuilder _filterBuilder;

        protected virtual void InitFilter()
        {
            _filterBuilder = new GingerCore.Data.DataFieldsFilterBuilder(this);
            _filterBuilder.SetDataFields(_controller);
            _filterBuilder.FilterChanged += _filterBuilder_FilterChanged;
        }

        protected virtual IGingerFilterEngine GetFilterEngine()
        {
            return _filterBuilder;
        }
        private DataObjectsTotalCalculator _totalCalculator;


        /// <summary>
        /// A filter the DataTable cannot evaluate is reported with its text and replaced by no
        /// filter, so the view shows all rows with the same sort instead of none. Any other failure
        /// is reported the same way, without the filter text.
        /// </summary>
        protected virtual DataRow[] SelectRows(string filter, string sort)
        {
            try
            {
                return _controller.Table.Select(filter, sort);
            }
            catch (EvaluateException ee)
            {
                _controller.AppManager.SendMessage(ee.Message + "\r\n " + filter, _controller.GetDisplayName(), MessageLevel.warning, false, false);
                return _controller.Table.Select(string.Empty, sort);
            }
            catch (Exception ex)
            {
                _controller.AppManager.SendMessage(ex, _controller.GetDisplayName(), MessageLevel.warning);
                return _controller.Table.Select(string.Empty, sort);
            }
        }


        /// <summary>
        /// Only fields whose Total is not none get an entry; the calculator then works over this
        /// view's rows.
        /// </summary>
        protected virtual void InitTotalCalculator()
        {
            _totalCalculator = new DataObjectsTotalCalculator();
            foreach (DataField df in TableController.DataFields)
            {
                if (df.Total != TotalType.none)
                {
                    _totalCalculator.Add(df, df.Total, df.Format);
                }
            }
            _totalCalculator.CalculatedView = this;
            _totalCalculator.Enable = true;
        }

        protected virtual ITotalCalculator GetTotalCalculator()
        {
            return _totalCalculator;
        }

        /// <summary>
        /// Skipped when nothing is totalled or the calculator has not been created yet.
        /// </summary>
        protected virtual void RecalcTotal()
        {
            if (_totalCalculator == null) return;
            if (_totalCalculator.Count > 0)
            {
                _totalCalculator.Calculate();
            }
        }

        protected virtual DataFieldSet GetDataFieldSet()
        {
            if (_controller == null) return null;
            return _controller.DataFields;
        }

        protected virtual bool GetAllowAdd()
        {
            return _controller.AllowAdd;
        }

        protected virtual bool GetAllowUpdate()
        {
            return _controller.AllowUpdate;
        }

        protected virtual bool GetAllowDelete()
        {
            return _controller.AllowDelete;
        }

        protected virtual bool GetDisallowSort()
        {
            return false;
        }

        protected virtual bool GetAllowFilter()
        {
            return true;
        }

        protected virtual bool GetVirtualFieldsExists()
        {
            return _controller.DataFields.HasVirtualFields;
        }


        private GingerCore.Data.DataFieldsColorFormatBuilder _colorFormatBuilder;

        /// <summary>
        /// DataTable.Select cannot sort by a virtual field. For such a field the filtered rows are
        /// fetched unsorted, sorted with the field itself as the comparer, and reversed for
        /// descending order; real fields are sorted by the select expression. The list is then
        /// replaced as a whole and listeners are notified.
        /// </summary>
        protected virtual void PerfomSelection()
        {
            DataRow[] drs;
            DataField df = GetSortDataField();
            if (df == null)
            {
                string filterString = GetFilterStringIfExist();
                drs = SelectRows(filterString, string.Empty);
            }
            else
            {
                if (df.IsVirtual)
                {
                    drs = SelectRows(GetFilterStringIfExist(), string.Empty);
                    Array.Sort(drs, df);
                    if (SortDescendant)
                    {
                        Array.Reverse(drs);
                    }
                }
                else
                {
                    drs = SelectRows(
                        GetFilterStringIfExist(),
                        GetSortExpressionIfExist()
                        );
                }
            }

            Clear();
            AddRange(drs);
            RaiseListChanged();

        }

        /// <summary>
        /// The filter text is applied only while Filtered is true.
        /// </summary>
        protected virtual string GetFilterStringIfExist()
        {
            if (Filtered)
            {
                return _filterBuilder.GetFilterString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Example: field "Name" in descending order gives "Name DESC".
        /// </summary>
        protected virtual string GetSortExpressionIfExist()
        {
            if (String.IsNullOrWhiteSpace(_currentSortField)) { return String.Empty; }
            return _sortDesc ? _currentSortField + " DESC" : _currentSortField;
        }

        protected virtual DataField GetSortDataField()
        {
            if (String.IsNullOrWhiteSpace(_currentSortField)) { return null; }
            return DataFields.Find(_currentSortField);
        }

        /// <summary>
        /// Rebuilds the list on each filter change; the new filter text only takes effect while
        /// Filtered is true.
        /// </summary>
        private void _filterBuilder_FilterChanged(object sender, EventArgs e)
        {
            PerfomSelection();
        }

        /// <summary>
        /// Sorts the rows already in the list rather than reselecting them. Choosing the current
        /// sort field again just reverses the list and flips the direction. Another field sorts
        /// ascending with the field as comparer, and a failing sort is reported and clears the sort
        /// state. Example: "Name" twice leaves Name descending, and a later rebuild selects with
        /// "Name DESC". An unknown field name returns false and changes nothing.
        /// </summary>
        public bool ApplySort(string dataPropertyName)
        {
            DataField df = DataFields.Find(dataPropertyName);
            if (df != null)
            {
                if (dataPropertyName.Equals(_currentSortField))
                {
                    this.Reverse();
                    _sortDesc = !_sortDesc;
                }
                else
                {
                    try
                    {
                        Sort(df);
                        _currentSortField = dataPropertyName;
                        _sortDesc = false;
                    }
                    catch (Exception ex)
                    {
                        _controller.AppManager.SendMessage(ex, _controller.GetDisplayName(), MessageLevel.warning);
                        _currentSortField = null;
                        _sortDesc = false;
                    }
                }
                RaiseListChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// An out-of-range index gives null, which several members below check before acting.
        /// </summary>
        public DataRow GetRow(int index)
        {
            if (index < 0 || index >= Count) return null;
            return base[index];
        }

        public virtual DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return _controller.DataFields;
        }

        public object GetValue(DataField df, int rowIndex)
        {
            DataRow dr = GetRow(rowIndex);
            if (dr == null)
            {
                return null;
            }
            return df.GetValue(dr);
        }

        public void RaiseListChanged()
        {
            RecalcTotal();
            if (ObjectsListChanged != null)
            {
                ObjectsListChanged(this, new EventArgs());
            }
        }


        public object GetValue(string dataPropertyName, int rowIndex)
        {
            DataField df = _controller.DataFields.Find(dataPropertyName);
            return GetValue(df, rowIndex);
        }

        public object GetObject(int rowIndex)
        {
            return GetRow(rowIndex);
        }

        private bool _haveVirtualFields = false;


        /// <summary>
        /// Without virtual fields the row is wrapped directly. With them, a context built from the
        /// row also receives each virtual field's value under its FieldName.
        /// </summary>
        public virtual IGingerValuesContext GetContext(int rowIndex)
        {
            DataRow dr = GetRow(rowIndex);
            if (dr == null)
            {
                return null;
            }
            if (_haveVirtualFields)
            {
                GingerContext gc = new GingerContext(dr);
                for (int i = 0; i < DataFields.Count; i++)
                {
                    if (DataFields[i].IsVirtual)
                    {
                        gc.Add(DataFields[i].FieldName, DataFields[i].GetValue(dr));
                    }
                }
                return gc;
            }
            return new Data.GingerDataRowContext(dr);
        }

        /// <summary>
        /// Collects the values of fields marked as application context senders under their Notion
        /// names, skipping null and DBNull so that absent values stay out of the context.
        /// </summary>
        public GingerContext GetGlobalContext(int index)
        {
            GingerContext gc = new GingerContext();
            foreach (DataField df in DataFields)
            {
                if (df.IsAppContextSender)
                {
                    object v = GetValue(df, index);
                    if (!ValueUtils.IsNullOrDBNull(v))
                    {
                        gc.Add(df.Notion, v);
                    }
                }
            }
            return gc;
        }
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// Writes through the controller. Returns false when the row index or field name is unknown
        /// or the controller rejects the value, and recalculates totals only on success.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            DataRow dr = GetRow(rowIndex);
            if (dr == null)
            {
                return false;
            }
            DataField df = _controller.DataFields.Find(dataProperty);
            if (df == null)
            {
                return false;
            }
            bool result = _controller.SetValue(dr, df, value);
            if (result)
            {
                RecalcTotal();
            }
            return result;
        }

        /// <summary>
        /// Optional parameters are merged into the controller's select context before the data is
        /// loaded again; the list is then rebuilt with the current filter and sort.
        /// </summary>
        public virtual void ReloadSource(GingerContext parametersContext = null)
        {
            Clear();
            if (parametersContext != null)
            {
                _controller.SelectContext.Join(parametersContext, true);
            }
            _controller.LoadData();
            PerfomSelection();
        }


        /// параметры добавляемой записи
        public virtual ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context, IGingerValuesContext requiedContext = null)
        {
            // Required values are registered first, then defaults are applied, and the values from
            // context are applied last, after the defaults.
            ValueControllerSet attr = new ValueControllerSet(_controller.GetDataFieldsForAdd());
            if (requiedContext != null)
            {
                foreach (string key in requiedContext.Keys)
                {
                    attr.AddRequiedValue(key, requiedContext[key]);
                }
            }
            attr.ResetToDefaultValues();
            if (context != null)
            {
                attr.SetContextValues(context);
            }
            return attr;
        }


        /// параметры добавляемой записи
        public virtual ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return GetValuesControllerAdd(context, null);
        }

        /// <summary>
        /// Null when the row index is unknown or the controller offers no fields for editing;
        /// otherwise the editors start from the row's current values.
        /// </summary>
        public virtual ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            DataRow dr = GetRow(rowIndex);
            if (dr == null)
            {
                return null;
            }
            DataFieldSet dfs = _controller.GetDataFieldsForEdit();
            if (dfs == null) { return null; }

            ValueControllerSet attr = new ValueControllerSet(dfs);
            attr.SetRowValues(dr);
            return attr;
        }


        /// контекст вновь создаваемого объекта
        /// индекс созданного объекта
        public virtual int ExecuteAppend(IGingerValuesContext context)
        {
            // Returns -1 when the controller creates no row. The row is added only if the list
            // does not already hold it, and the result is the list's last position.
            DataRow dr = _controller.AddRow(context);
            if (dr == null)
            {
                return -1;
            }
            if (!Contains(dr)) Add(dr);
            RaiseListChanged();
            return Count - 1;
        }

        /// контекст из AttributeController или GetContext
        /// да или нет
        public virtual bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            // The index only checks that the row exists; the update itself is identified by the
            // values in context.
            if (GetRow(rowIndex) == null)
            {
                return false;
            }
            bool r = _controller.Update(new GingerContext(context));
            if (r) RecalcTotal();
            return r;
        }

        public bool ExecuteRemove(int rowIndex)
        {
            // The controller identifies the record from the row's context; on success only that
            // position is removed, without reselecting.
            if (_controller.Delete(new GingerContext(GetContext(rowIndex))))
            {
                RemoveAt(rowIndex);
                RaiseListChanged();
                return true;
            }
            return false;
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            // The position of the removed record is not known here, so the whole list is rebuilt.
            if (_controller.Delete(new GingerContext(context)))
            {
                PerfomSelection();
                return true;
            }
            return false;
        }


        public virtual bool ExecuteRefresh(int rowIndex = -1)
        {
            // A nonnegative index whose row the controller refreshes only recalculates totals. A
            // negative index or a failed row refresh falls back to reloading everything, and a
            // failing reload is reported and returns false.
            if ((rowIndex >= 0) && (_controller.RefreshRow(GetRow(rowIndex)))) { RecalcTotal(); return true; }
            try
            {
                ReloadSource();
            }
            catch (Exception ex)
            {
                _controller.AppManager.SendMessage(ex, _controller.GetDisplayName(), MessageLevel.critical);
                return false;
            }
            RecalcTotal();
            return true;
        }

        /// <summary>
        /// Looks the key up by the table's primary key, then finds that row's position in the view.
        /// Returns -1 when the lookup throws, when the key is absent or when the row is filtered
        /// out of the view.
        /// </summary>
        public int IndexOf(object key)
        {
            DataRow dr = null;
            try { dr = _controller.Table.Rows.Find(key); }
            catch { return -1; }
            if (dr == null) return -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Equals(dr)) return i;
            }
            return -1;
        }

        public DataField[] GetFormatConditionFields()
        {
            if (_controller == null) return new DataField[0];
            List<DataField> r = new List<DataField>();
            for (int i = 0; i < _controller.DataFields.Count; i++)
            {
                if (_controller.DataFields[i].IsComparer) r.Add(_controller.DataFields[i]);
            }
            return r.ToArray();
        }

        public IDataTableController GetTableController()
        {
            return _controller;
        }

        /// <summary>
        /// Empties the list and, when a controller is attached, unregisters the view from it.
        /// </summary>
        public virtual void Release()
        {
            Clear();
            if (_controller == null) { return; }
            _controller.RemoveListenCollection(this);
        }

        public void ResetList()
        {
            PerfomSelection();
        }

        public string SelectionString
        {
            get { return _selectedKeySet.StringValue; }
            set { SetSelectionArrayValue(value); }
        }

        /// <summary>
        /// Replacing the whole selection raises SelectionArrayChanged; AddSelection and
        /// RemoveSelection do not.
        /// </summary>
        private void SetSelectionArrayValue(string value)
        {
            _selectedKeySet.StringValue = value;
            if (SelectionArrayChanged != null)
            {
                SelectionArrayChanged(this, new EventArgs());
            }
        }

        public string Delimeter
        {
            get { return _selectedKeySet.Delimeter.ToString(); }
            // Blank input resets the delimiter to ';'; otherwise only the first character is kept,
            // so ", " gives ','.
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    _selectedKeySet.Delimeter = ';';
                    return;
                }
                _selectedKeySet.Delimeter = value[0];
            }
        }

        public IGingerDataObjectsCollection OwnerDataList
        {
            get { return this; }
        }

        public bool DisallowSort
        {
            get
            {
                return GetDisallowSort();
            }
        }

        public Data.DataFieldsColorFormatBuilder ColorFormatBuilder
        {
            get { return _colorFormatBuilder; }
            set { _colorFormatBuilder = value; }
        }

        public IDataController Controller
        {
            get
            {
                return _controller;
            }
            // The controller can only be attached through SetController, so assignment always
            // throws.
            set
            {
                throw new Exception("Прямое присвоение контроллера не допускается");
            }
        }
        #endregion

        #region IGingerDataRowsArraySelector 
        public virtual void AddSelection(int index)
        {
            DataRow dr = GetRow(index);
            if (dr == null) return;
            _selectedKeySet.Add(DataUtils.PrimaryKeyValue(dr));
        }
        public virtual void RemoveSelection(int index)
        {
            DataRow dr = GetRow(index);
            if (dr == null) return;
            _selectedKeySet.Remove(DataUtils.PrimaryKeyValue(dr));
        }
        public virtual bool IsSelected(int index)
        {
            DataRow dr = GetRow(index);
            if (dr == null) return false;
            return _selectedKeySet.Contains(DataUtils.PrimaryKeyValue(dr));
        }

        /// <summary>
        /// Returns only the selected rows still present in the view, in view order. Keys of rows
        /// filtered out are kept but not returned, so GetSelectionCount can be larger than this
        /// array's length.
        /// </summary>
        public DataRow[] GetRowsSelection()
        {
            List<DataRow> r = new List<DataRow>(_selectedKeySet.Count);
            for (int i = 0; i < Count; i++)
            {
                DataRow dr = GetRow(i);
                if (dr == null) continue;
                if (!_selectedKeySet.Contains(DataUtils.PrimaryKeyValue(dr))) continue;
                r.Add(dr);
            }
            return r.ToArray();
        }

        public object[] GetSelectionArray()
        {
            return GetRowsSelection();
        }

        public object GetKey(int rowIndex)
        {
            return DataUtils.PrimaryKeyValue(GetRow(rowIndex));
        }


        /// <summary>
        /// Only controllers derived from TableControllerCommands supply suggested reference IDs;
        /// others give an empty array.
        /// </summary>
        public virtual int[] GetAcceptableReferenceBooksID()
        {
            if (_controller == null) return new int[0];
            if (ReflectionUtils.IsTypeOrSubClass(_controller.GetType(), typeof(GingerCore.Data.TableControllerCommands)))
            {
                return ((GingerCore.Data.TableControllerCommands)_controller).GetSuugestReferenceID();
            }
            return new int[0];
        }

        public int GetSelectionIndex(object item)
        {
            DataRow dr = item as DataRow;
            if (dr == null) return -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Equals(dr)) return i;
            }
            return -1;
        }

        public int GetSelectionCount()
        {
            return _selectedKeySet.Count;
        }

        public ConfigItem GetOwnerConfiguration()
        {
            if (_controller == null) return null;
            return _controller.Configuration;
        }

        public bool CheckColors(DataField field, int rowIndex, ColorsValue defaultColors, out ColorsValue formatColors)
        {
            // formatColors starts as a copy of the defaults, so callers get usable colors even
            // when false is returned.
            formatColors = new ColorsValue(defaultColors);
            if (_colorFormatBuilder == null) { return false; }
            if (!_colorFormatBuilder.Contains(field)) { return false; }
            DataRow dr = GetRow(rowIndex);
            if (dr == null) { return false; }
            return _colorFormatBuilder.Check(field, dr, defaultColors, out formatColors);
        }

        public bool IsFieldColorFormating(DataField df)
        {
            if (_colorFormatBuilder == null)
            {
                return false;
            }

            return _colorFormatBuilder.Contains(df);
        }

        public bool HasError(int rowIndex)
        {
            // The table-wide error flag is checked first, so the row is inspected only when the
            // table has errors.
            if (Table.HasErrors)
            {
                if (this[rowIndex].HasErrors)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetErrorText(int rowIndex, string fieldName)
        {
            DataRow dr = GetRow(rowIndex);
            if (dr != null)
            {
                // Returns an empty string when the row index or the column name is unknown.
                int i = dr.Table.Columns.IndexOf(fieldName);
                if (i >= 0) { return dr.GetColumnError(i); }
            }
            return string.Empty;
        }

        public object GetController()
        {
            return _controller;
        }

        #endregion
    }
}
