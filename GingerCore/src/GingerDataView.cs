/*
 * Wraps a DataTable in a DataView that serves the row-collection, selection, filtering and editing
 * interfaces. A view is bound either to a bare table, with DataFields built from its columns, or
 * to an IDataTableController. The controller then owns the table, supplies DataFields and
 * permissions, and performs load, add, update, delete and refresh; without one, those edit calls
 * return false, -1 or null. Filtering joins StaticFilterString with the dynamic string of a
 * DataFieldsFilterBuilder and writes the result into RowFilter. Selection is a set of primary-key
 * values rather than row positions, which change with sorting and filtering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
    public class GingerDataView: DataView, IGingerDataRowsCollection, IGingerDataRowsArraySelector, IGingerDataArraySelector, ITableControllerBased, IFilterable
    {
        #region  Поля
        /// <summary>
        /// True only when the dynamic part of the filter is non-empty; a static filter alone does
        /// not count as filtered.
        /// </summary>
        bool _filtered;
        private DataFieldsFilterBuilder _filterBuilder;
        private DataViewTotalCalculator _totalCalculator = new DataViewTotalCalculator();
        private ConditionCheckerSet _colorFormatter = new ConditionCheckerSet();
        /// <summary>
        /// Holds primary-key values of the selected rows, not their indices.
        /// </summary>
        private SelectedKeySet _selectedKeySet = new SelectedKeySet();

        /// <summary>
        /// Null when the view wraps a bare table; the permission getters then report false.
        /// </summary>
        protected IDataTableController _controller;
        #endregion

        #region  Доступ к свойствам

        #region  ИКоллекция

        /// <summary>
        /// Replaces the whole key set and notifies listeners without comparing against the old
        /// value.
        /// </summary>
        void SetSelectionString(string value)
        {
            _selectedKeySet.StringValue = value;

            if (SelectionArrayChanged != null)
            {
                SelectionArrayChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// DelayedSave is the inverse of the controller's AutoSave; with no controller it is false.
        /// </summary>
        bool GetDelayedSave()
        {
            if (_controller == null)
                return false;
            return !_controller.AutoSave;
        }

        bool GetAllowAdd()
        {
            if (_controller == null)
                return false;
            return _controller.AllowAdd;
        }
        bool GetAllowEdit()
        {
            if (_controller == null)
                return false;
            return _controller.AllowUpdate;
        }
        bool GetAllowDelete()
        {
            if (_controller == null)
                return false;
            return _controller.AllowDelete;
        }

        bool GetFiltered()
        {
            return _filtered;
        }

        /// <summary>
        /// Joins the static and dynamic filters: static "A=1" and dynamic "B&gt;2" give "(A=1) AND
        /// (B&gt;2)", and an empty part leaves the other as it is. The out flag reports only
        /// whether the dynamic part exists.
        /// </summary>
        string GetFilterString(out bool dyynamicFilterExists)
        {
            string dFilterString = _filterBuilder.GetFilterString();
            dyynamicFilterExists = !string.IsNullOrEmpty(dFilterString);

            if (string.IsNullOrWhiteSpace(StaticFilterString))
                return dFilterString;

            if (string.IsNullOrWhiteSpace(dFilterString))
                return StaticFilterString;

            return "(" + StaticFilterString + ") AND (" + dFilterString + ")";
        }

        void SetFiltered(bool value)
        {
            // Enabling applies the combined string. If DataView rejects the expression, the error
            // is reported through the controller registered for the table, when there is one. The
            // view then falls back to the static filter alone and reports itself unfiltered.
            if (value)
            {
                try
                {
                    bool dynamicFilterExists;
                    string filter = GetFilterString(out dynamicFilterExists);
                    this.RowFilter = filter;
                    this._filtered = dynamicFilterExists;
                }
                catch (Exception ex)
                {
                    // здесь не должно быть так плохо... 
                    IDataTableController tc = DataUtils.GetTableController(this.Table);
                    if (tc != null)
                    {
                        tc.AppManager.SendMessage(ex, tc.GetDisplayName(), MessageLevel.critical);
                    }
                    this.RowFilter = StaticFilterString;
                    this._filtered = false;
                }
            }
            else
            {
                // Disabling keeps the static filter in force.
                this._filtered = false;
                this.RowFilter = StaticFilterString;
            }
            // FilteredChange fires when filtering is switched on or off, including after the
            // fallback.
            if (FilteredChange != null)
            {
                FilteredChange(this, new EventArgs());
            }
        }

        /// <summary>
        /// For Sort "Name DESC" the first space-separated token, "Name", is returned as the column.
        /// </summary>
        string GetSortFieldName()
        {
            if (string.IsNullOrEmpty(Sort))
                return string.Empty;
            string[] sfn = Sort.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (sfn.Length < 1)
                return string.Empty;
            return sfn[0];
        }
        /// <summary>
        /// Only a trailing " DESC" counts, compared case-insensitively; "Name ASC" and "Name" both
        /// give false.
        /// </summary>
        bool GetDescendant()
        {
            if (string.IsNullOrEmpty(Sort))
                return false;
            return Sort.EndsWith(" DESC", StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region  ИГингерСпрайт

        public IDataTableController TableController
        {
            get { return _controller; }
        }

        #endregion
        #region  IFilterable

        public IGingerFilterEngine Filter
        {
            get { return this._filterBuilder; }
        }

        public ITotalCalculator TotalCalculator
        {
            get { return _totalCalculator; }
        }

        /// <summary>
        /// Each set re-reads both filter parts, so it also picks up a changed StaticFilterString.
        /// </summary>
        public bool Filtered
        {
            get { return GetFiltered(); }
            set { SetFiltered(value); }
        }

        #endregion
        #region  IConditional

        public DataFieldSet DataFields { get; private set; }

        public ConditionCheckerSet ConditionManager
        {
            get { return _colorFormatter; }
        }
        #endregion
        public bool GlobalContextExists { get; private set; }
        public bool AllowAdd { get { return GetAllowAdd(); } }
        public bool IsEditable { get { return true; } }
        public bool IsRefreshable { get { return true; } }
        public bool AllowUpdate { get { return GetAllowEdit(); } }
        public bool AllowRemove { get { return GetAllowDelete(); } }
        public bool SortDescendant { get { return GetDescendant(); } }
        public string SortFieldName { get { return GetSortFieldName(); } }
        public bool AllowFilter { get { return true; } }

        /// <summary>
        /// Base row filter that every filter path of this class keeps, alone or ANDed with the
        /// dynamic filter.
        /// </summary>
        public string StaticFilterString { get; set; }

        public bool DelayedSave { get { return GetDelayedSave(); } }

        #endregion


        #region События

        public event EventHandler ObjectsListChanged;
        public event EventHandler FilteredChange;
        public event EventHandler SelectionArrayChanged;

        #endregion

        #region Методы

        #region IGingerDataRowsCollection

        /// <summary>
        /// Column-click sorting. An empty name clears the sort, and the column already sorted
        /// ascending switches to descending. Any other existing column is sorted ascending, so Sort
        /// "Name" becomes "Name DESC" and a further call returns to "Name". Unknown columns leave
        /// Sort unchanged and return false.
        /// </summary>
        public bool ApplySort(string dataPropertyName) // для атоматической сортировки по столбцу
        {
            if (string.IsNullOrEmpty(dataPropertyName))
            {
                this.Sort = string.Empty;
                RaiseListChanged();
                return true;
            }
            if (!string.IsNullOrWhiteSpace(this.Sort) && this.Sort.Equals(dataPropertyName))
            {
                this.Sort = dataPropertyName + " DESC";
                RaiseListChanged();
                return true;
            }

            // проверим на существование вообще
            if (this.Table.Columns.IndexOf(dataPropertyName) < 0)
            {
                return false;
            }

            this.Sort = dataPropertyName;
            RaiseListChanged();
            return true;
        }

        /// <summary>
        /// Out-of-range indices return null instead of throwing; the row-based methods below test
        /// this null to stop early.
        /// </summary>
        public DataRow GetRow(int index)
        {
            if ((index < 0) | (this.Count <= index))
                return null;
            return this[index].Row;
        }

        /// <summary>
        /// Linear scan in the view's current order; -1 when the row is filtered out or absent.
        /// </summary>
        public int IndexOf(DataRow row)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Row.Equals(row))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Resolution order: the view's own controller, then a controller registered for the table,
        /// then a new DataFieldSet built from the columns with appManager.
        /// </summary>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            if (this._controller == null)
            {
                IDataTableController tc = DataUtils.GetTableController(this.Table);
                if (tc == null)
                {
                    DataFieldSet dfs = new DataFieldSet(appManager);
                    dfs.RetrieveDataTable(this.Table, false);
                    return dfs;
                }
                return tc.DataFields;
            }
            return this._controller.DataFields;
        }

        public object GetValue(DataField df, int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
                return null;
            return df.GetValue(row);
        }

        public void RaiseListChanged()
        {
            if (ObjectsListChanged != null)
            {
                ObjectsListChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Looks only at the controller registered for the table, not at _controller, and returns
        /// null when there is none.
        /// </summary>
        public virtual DataFieldSet GetDataFieldSet()
        {
            IDataTableController tc = DataUtils.GetTableController(this.Table);
            if (tc == null)
            {
                return null;
            }
            return tc.DataFields;
        }

        /// <summary>
        /// Reads the raw column value by name, without DataField handling; null for a bad index or
        /// an unknown column.
        /// </summary>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
                return null;
            int index = this.Table.Columns.IndexOf(dataPropertyName);
            if (index < 0)
                return null;
            return row[index];
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
                return null;
            return new GingerDataRowContext(row);
        }

        /// <summary>
        /// Gathers, under each field's Notion, the row's values of fields flagged
        /// IsAppContextSender and skips null and DBNull. A bad index makes every value null, so the
        /// context comes back empty.
        /// </summary>
        public GingerContext GetGlobalContext(int index)
        {
            GingerContext gc = new GingerContext();
            foreach (DataField df in this.DataFields)
            {
                if (df.IsAppContextSender)
                {
                    object value = GetValue(df, index);
                    if (!ValueUtils.IsNullOrDBNull(value))
                        gc.Add(df.Notion, value);
                }
            }
            return gc;
        }

        /// <summary>
        /// The controller looks up the DataField by property name and applies the value; false for
        /// no controller, a bad index or an unknown field.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (_controller == null)
                return false;

            DataRow row = GetRow(rowIndex);
            if (row == null)
                return false;

            DataField df = _controller.DataFields.Find(dataProperty);
            if (df == null)
                return false;

            return _controller.SetValue(row, df, value);
        }

        /// <summary>
        /// Parameters are joined into the controller's SelectContext before LoadData, so they take
        /// part in the reload; listeners are told afterwards.
        /// </summary>
        public virtual void ReloadSource(GingerContext parametersContext = null)
        {
            if (_controller == null)
            {
                return;
            }
            if (parametersContext != null)
                _controller.SelectContext.Join(parametersContext, true);
            _controller.LoadData();
            RaiseListChanged();
        }

        /// <summary>
        /// Editors for a new row get defaults first, then context values override them, so this
        /// order decides which value wins.
        /// </summary>
        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            if (_controller == null)
                return null;
            ValueControllerSet vcs = new ValueControllerSet(_controller.GetDataFieldsForAdd());
            vcs.ResetToDefaultValues();
            if (context != null)
                vcs.SetContextValues(context);
            return vcs;
        }

        /// <summary>
        /// Editors for an existing row start from that row's current values.
        /// </summary>
        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
                return null;
            if (_controller == null)
                return null;
            DataFieldSet dfs = _controller.GetDataFieldsForEdit();
            if (dfs == null)
                return null;
            ValueControllerSet vcs = new ValueControllerSet(dfs);
            vcs.SetRowValues(row);
            return vcs;
        }

        /// <summary>
        /// The position is found after the controller adds the row; -1 if the add failed or the new
        /// row is hidden by the current filter.
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            if (_controller == null)
                return -1;
            DataRow newRow = _controller.AddRow(context);
            if (newRow == null)
                return -1;

            return this.IndexOf(newRow);
        }

        /// <summary>
        /// The update is driven by the context values; listeners are notified only on success.
        /// </summary>
        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            if (_controller == null)
                return false;

            bool opResult = _controller.Update(new GingerContext(context));
            if (opResult)
                RaiseListChanged();
            return opResult;
        }

        public bool ExecuteRemove(int rowIndex)
        {
            if (_controller == null)
                return false;

            // The delete context is built from the values of the row at rowIndex.
            bool opResult = _controller.Delete(new GingerContext(GetContext(rowIndex)));
            if (opResult)
                RaiseListChanged();
            return opResult;
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            if (_controller == null)
                return false;
            bool opResult = _controller.Delete(new GingerContext(context));
            if (opResult)
                RaiseListChanged();
            return opResult;
        }

        /// <summary>
        /// обновление кокретной строки
        /// </summary>
        /// <param name="rowIndex">индекс строки при отрицательном значении перезагружается список</param>
        /// <returns></returns>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            // A single-row refresh is tried first. A negative rowIndex, no controller or a false
            // RefreshRow leads to a full reload instead. A reload error is reported through the
            // controller when there is one and returns false.
            if (rowIndex >= 0 && this._controller != null && this._controller.RefreshRow(this.GetRow(rowIndex)))
            {
                return true;
            }
            try
            {
                this.ReloadSource(null);
            }
            catch (Exception ex)
            {
                if (_controller != null)
                {
                    _controller.AppManager.SendMessage(ex, _controller.GetDisplayName(), MessageLevel.critical);
                }
                return false;

            }
            return true;
        }

        /// <summary>
        /// Rows.Find needs a primary key, hence the early -1. The found row is then mapped to its
        /// position in the view; -1 when no row matches or the row is filtered out.
        /// </summary>
        public int IndexOf(object key)
        {
            if (this.Table.PrimaryKey.Length == 0)
                return -1;
            DataRow row = this.Table.Rows.Find(key);
            if (row == null)
                return -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Row.Equals( row))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Only non-virtual fields marked IsComparer are offered for format conditions; with no
        /// DataFields the array is empty.
        /// </summary>
        public DataField[] GetFormatConditionFields()
        {
            if (DataFields == null)
                return new DataField[0];

            List<DataField> retval = new List<DataField>();
            for (int i = 0; i < DataFields.Count; i++)
            {
                if (DataFields[i].IsComparer && !DataFields[i].IsVirtual)
                    retval.Add(DataFields[i]);
            }
            return retval.ToArray();
        }
        #endregion

        /// <summary>
        /// For derived views over a bare table: fields come from the columns, and the builder is
        /// wired so each filter change reapplies RowFilter. Throws if a table is already set.
        /// </summary>
        protected void SetTable(DataTable table)
        {
            if (this.Table != null)
                throw new Exception("Table уже определена");

            this.Table = table;
            this.DataFields = new DataFieldSet(table);
            DataFields.RetrieveDataTable(table, true);
            this._filterBuilder = new DataFieldsFilterBuilder(this);
            this._filterBuilder.SetDataFields(this.DataFields);
            this._filterBuilder.FilterChanged += _filterBuilder_FilterChanged;
        }

        /// <summary>
        /// The view registers itself with the controller and points the total calculator at itself.
        /// A given dfs replaces the controller's field set for this view only, while the filter
        /// builder still takes its fields from the controller. Throws if a table is already set.
        /// </summary>
        protected void SetTableController(IDataTableController controller, DataFieldSet dfs = null)
        {
            if (this.Table != null)
                throw new Exception("Table уже определена");

            _controller = controller;

            // An unnamed table gets a name from the configuration ID; ConfigID 12 gives
            // "Table_12".
            if (string.IsNullOrWhiteSpace(_controller.Table.TableName))
                _controller.Table.TableName = "Table_" + _controller.ConfigID.ToString();

            this.Table = _controller.Table;

            _controller.AddListenCollection(this);
            _filterBuilder = new DataFieldsFilterBuilder(this);
            _filterBuilder.SetDataFields(_controller);
            _totalCalculator.CalculatedView = this;

            if (dfs == null)
            {
                this.DataFields = _controller.DataFields;
            }
            else
            {
                this.DataFields = dfs;
            }
            _filterBuilder.FilterChanged += _filterBuilder_FilterChanged;
        }

        /// <summary>
        /// Undoes the AddListenCollection registration made when binding, then clears Table.
        /// </summary>
        public virtual void Release()
        {
            if (_controller != null)
            {
                _controller.RemoveListenCollection(this);
                _controller = null;
            }
            this.Table = null;
        }

        public void ResetList()
        {
            RaiseListChanged();
        }
        #region Конструкторы

        protected GingerDataView()
        {
        }

        /// <summary>
        /// Uses the controller registered for the table if there is one; otherwise sets up the bare
        /// table the same way SetTable does.
        /// </summary>
        public GingerDataView(DataTable table)
        {
            this._controller = DataUtils.GetTableController(table);

            if (this._controller == null)
            {
                Table = table;
                DataFields = new DataFieldSet(table);
                DataFields.RetrieveDataTable(table, true);
                _filterBuilder = new DataFieldsFilterBuilder(this);
                _filterBuilder.SetDataFields(DataFields);
                _filterBuilder.FilterChanged += _filterBuilder_FilterChanged;
                return;
            }
            SetTableController(this._controller);
        }

        /// <summary>
        /// Reapplies the combined filter on each builder change and raises ObjectsListChanged;
        /// FilteredChange is not raised on this path.
        /// </summary>
        void _filterBuilder_FilterChanged(object sender, EventArgs e)
        {
            bool dynamicFilterExists;
            string filter = GetFilterString(out dynamicFilterExists);
            this.RowFilter = filter;
            this._filtered = dynamicFilterExists;

            RaiseListChanged();
        }

        public GingerDataView(IDataTableController controller)
        {
            this.SetTableController(controller);
        }

        public GingerDataView(IDataTableController controller, DataFieldSet dataFields)
        {
            this.SetTableController(controller, dataFields);
        }

        #endregion
        #region ИГингерВыборка

        public string SelectionString
        {
            get { return _selectedKeySet.StringValue; }
            set { SetSelectionString(value); }
        }

        /// <summary>
        /// Only the first character is used, so "|," sets '|'; blank input resets the delimiter to
        /// ';'.
        /// </summary>
        public string Delimeter
        {
            get { return this._selectedKeySet.Delimeter.ToString(); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    this._selectedKeySet.Delimeter = ';';
                else
                    this._selectedKeySet.Delimeter = value[0];
            }
        }

        public IGingerDataObjectsCollection OwnerDataList
        {
            get { return this; }            
        }

        public bool DisallowSort { get; set; }

        /// <summary>
        /// Stores the row's primary-key value; a bad index is ignored and no event is raised.
        /// </summary>
        public virtual void AddSelection(int index)
        {
            DataRow row = GetRow(index);
            if (row == null)
                return;
            _selectedKeySet.Add(DataUtils.PrimaryKeyValue(row));

            if (SelectionArrayChanged != null)
            {
                SelectionArrayChanged(this, new EventArgs());
            }
        }

        public virtual void RemoveSelection(int index)
        {
            DataRow row = GetRow(index);
            if (row == null)
                return;
            _selectedKeySet.Remove(DataUtils.PrimaryKeyValue(row));
            
            if (SelectionArrayChanged != null)
            {
                SelectionArrayChanged(this, new EventArgs());
            }
        }

        public virtual bool IsSelected(int index)
        {
            DataRow row = GetRow(index);
            if (row == null)
                return false;
            return _selectedKeySet.Contains(DataUtils.PrimaryKeyValue(row));
        }

        /// <summary>
        /// Returns the selected rows in current view order. Keys of rows hidden by the filter stay
        /// in the set but are not returned, so the result can be shorter than GetSelectionCount.
        /// </summary>
        public DataRow[] GetRowsSelection()
        {
            List<DataRow> retval = new List<DataRow>(_selectedKeySet.Count);
            for (int i = 0; i < Count; i++)
            {
                DataRow row = GetRow(i);
                if (row != null && _selectedKeySet.Contains(DataUtils.PrimaryKeyValue(row)))
                {
                    retval.Add(row);
                }
            }
            return retval.ToArray();
        }
        #endregion
        /// <summary>
        /// Same rows as GetRowsSelection, returned as object[] through array covariance.
        /// </summary>
        public object[] GetSelectionArray()
        {
            return GetRowsSelection();
        }

        public object GetKey(int rowIndex)
        {
            return DataUtils.PrimaryKeyValue(GetRow(rowIndex));
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        /// <summary>
        /// Position of a DataRow in the current view; non-row items and hidden rows give -1.
        /// </summary>
        public int GetSelectionIndex(object item)
        {
            DataRow row = item as DataRow;
            if (row == null)
                return -1;
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Row.Equals(row))
                    return i;
            }
            return -1;
        }

        public int GetSelectionCount()
        {
            return this._selectedKeySet.Count;
        }

        public ConfigItem GetOwnerConfiguration()
        {
            if (this._controller == null)
                return null;
            return this._controller.Configuration;
        }

        /// <summary>
        /// Indexes the view directly instead of using GetRow, so an out-of-range index throws
        /// rather than returning null.
        /// </summary>
        public GingerCore.GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this.DataFields, this[index].Row);
        }

        public object GetObject(int rowIndex)
        {
            return this.GetRow(rowIndex);
        }
        #endregion
    }
}
