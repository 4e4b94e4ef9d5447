/*
 * Presents the items of a data list controller as a filtered, sorted list for display and editing.
 * The list itself holds only the visible rows: ExecSelection refills it from the controller
 * through the filter builder, recalculates totals and reapplies the current sort. Inserts, edits
 * and deletes go to the controller, with row values passed as contexts built from the data fields'
 * properties, and row indexes refer to this view, not to the controller. Totals, key lookup, color
 * formatting and filtering are set up once in initController, which must run before anything else
 * is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore.Config;
using GingerCore.DataObjects;
namespace GingerCore.Data
{
    public class GingerDataListView : List<IGingerData>, IGingerDataObjectsCollection, IGingerObjectList, IGingerElement, ISortable, IFilterable, IColorFormatEditable, IDataListColorFormatter, IControllable
    {
        /// <summary>
        /// Source of all items and target of every edit; assigned only through initController.
        /// </summary>
        protected IDataListController _controller;
        private DataObjectsTotalCalculator _totalCalculator;
        private DataFieldsColorFormatBuilder _colorFormatBuilder;
        private DataField _keyDataField;
        private bool _filtered;
        public bool AllowFilter { get; set; } = true;

        /// <summary>
        /// Leaves the controller unset; initController must be called before any member that
        /// touches it.
        /// </summary>
        internal GingerDataListView() { }

        public GingerDataListView(IDataListController list)
        {
            initController(list);
        }

        protected DataFieldsFilterBuilder _filterBuilder;

        /// <summary>
        /// Reselects rows whenever the filter changes, then tells listeners the list changed,
        /// because ExecSelection raises only FilteredChange.
        /// </summary>
        private void filterBuilder_FilterChanged(object sender, EventArgs e)
        {
            ExecSelection();
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public bool AllowAdd { get { return _controller.CommandsSet.AllowInsert; } }

        public bool AllowUpdate { get { return _controller.CommandsSet.AllowUpdate; } }

        public bool AllowRemove { get { return _controller.CommandsSet.AllowDelete; } }

        public DataFieldSet DataFields { get { return _controller.DataFields; } }

        public ITotalCalculator TotalCalculator { get { return _totalCalculator; } }
        /// <summary>
        /// Returns a new, empty checker set on every access.
        /// </summary>
        public ConditionCheckerSet ConditionManager { get { return new ConditionCheckerSet(); } }
        public bool GlobalContextExists { get; private set; }

        public bool IsEditable { get { return !_controller.IsReadOnly(); } }

        public bool IsRefreshable { get { return true; } }

        public bool DisallowSort { get { return false; } }
        /// <summary>
        /// Any index outside 0..Count-1 yields null, which the public row methods turn into false,
        /// null or an empty context.
        /// </summary>
        private IGingerData getData(int index)
        {
            if (index < 0 || index >= Count)
                return null;
            return this[index];
        }

        /// <summary>
        /// Builds a name-to-value context for one row by reading each data field that maps to a
        /// property through reflection; fields without a property are left out.
        /// </summary>
        private GingerContext getDataContext(IGingerData data)
        {
            GingerContext res = new GingerContext();
            foreach (DataField df in DataFields)
                if (df.GetPropertyInfo() != null)
                    res.Add(df.FieldName, df.GetPropertyInfo().GetValue(data));
            return res;
        }

        public event EventHandler ObjectsListChanged;

        public event EventHandler FilteredChange;

        /// <summary>
        /// Adds through the controller and returns the new item's index in this view, or -1 when
        /// the controller adds nothing. While filtered, the item is appended directly without
        /// testing it against the filter, so it stays visible, and listeners are notified.
        /// Otherwise the whole selection is rebuilt and resorted, and ObjectsListChanged is not
        /// raised here.
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            GingerContext ctx = new GingerContext(context);

            IGingerData data = _controller.Add(ctx);
            if (data != null)
            {
                if (Filtered)
                {
                    Add(data);
                    ObjectsListChanged?.Invoke(this, new EventArgs());
                    return base.IndexOf(data);
                }
                ExecSelection();
                return base.IndexOf(data);
            }
            return -1;
        }

        public bool ExecuteRefresh(int rowIndex = -1)
        {
                return _controller.LoadData();
        }

        public bool ExecuteRemove(int rowIndex)
        {
            IGingerData data = getData(rowIndex);
            if (data == null)
                return false;
            // The controller identifies the row to delete from the context of its current property
            // values.
            return _controller.Delete(getDataContext(data));
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return _controller.Delete(new GingerContext(context));
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            IGingerData data = getData(rowIndex);
            if (data == null)
                return false;
            // Starts from the row's current values and joins the supplied context onto them, so
            // the controller gets the row's values together with the supplied ones.
            GingerContext ctx = getDataContext(data);
            ctx.Join(context, true);
            return _controller.Update(ctx);
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            IGingerData data = getData(rowIndex);
            if (data == null)
                return new GingerContext();
            return getDataContext(data);
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return _controller.DataFields;
        }

        public DataField[] GetFormatConditionFields()
        {
            return new DataField[0];
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// Reads the first key field that initController found; null when the row index is out of
        /// range, no key field exists or the key field has no property.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            IGingerData data = getData(rowIndex);
            if (data == null)
                return null;
            if (_keyDataField == null)
                return null;
            if (_keyDataField.GetPropertyInfo() == null)
                return null;
            return _keyDataField.GetPropertyInfo().GetValue(data);
        }

        public GingerCore.Config.ConfigItem GetOwnerConfiguration()
        {
            return _controller.Configuration;
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            DataField df = DataFields.Find(dataPropertyName);
            if (df == null)
                return null;
            return GetValue(df, rowIndex);
        }

        public object GetValue(DataField df, int rowIndex)
        {
            // Null for an out-of-range row.
            return getData(rowIndex)?.GetValue(df)??null;
        }

        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Count)
                return null;
            return this[rowIndex];
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return new ValueControllerSet(_controller.GetDataFieldsForAdd());
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return new ValueControllerSet( _controller.GetDataFieldsForEdit());
        }

        /// <summary>
        /// Linear scan that compares each row's key with Equals; rows without a key are skipped,
        /// and a null key or no match gives -1.
        /// </summary>
        public int IndexOf(object key)
        {
            if (key == null)    
                return -1;
            for (int i = 0; i < Count; i++)
            {
                if (GetKey(i) == null)
                    continue;
                if (GetKey(i).Equals(key))
                    return i;
            }
            return -1;
        }

        public void RaiseListChanged()
        {
            ExecSelection();
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public virtual void Release()
        {
            _controller.RemoveListenCollection(this);
            this.Clear();
        }

        /// <summary>
        /// Rows that are IGingerDataObject are written directly when the field is editable in the
        /// list, and an exception there is reported and returns false. Every other case goes to the
        /// controller using the row's position in the controller's collection, since the view's
        /// index differs once rows are filtered or sorted. Totals are recalculated after each
        /// successful write. rowIndex is not range-checked here, so it must be valid.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            IGingerData data = this[rowIndex];
            if (data is IGingerDataObject)
            {
                DataField df = DataFields.Find(dataProperty);
                if (df != null && df.EditableInList)
                {
                    try
                    {
                        (data as IGingerDataObject).SetValue(df, value);
                    }
                    catch (Exception ex)
                    {
                        _controller.AppManager.SendMessage(ex, _controller.GetDisplayName(), MessageLevel.critical);
                        return false;
                    }
                    RecalcTotal();
                    return true;
                }
            }
            int index = _controller.IndexOf(data);
            if (_controller.SetValue(value, index, dataProperty))
            {
                RecalcTotal();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Choosing the current sort field again only reverses the rows and flips SortDescendant,
        /// relying on the list already being sorted by that field; a new field sorts ascending.
        /// Example: sorting on Name gives A, B, C, and sorting on Name again gives C, B, A with
        /// SortDescendant true.
        /// </summary>
        public bool ApplySort(string dataPropertyName)
        {
            if (string.IsNullOrWhiteSpace(dataPropertyName))
                return false;
            if (dataPropertyName.Equals(SortFieldName))
            {
                Reverse();
                SortDescendant = !SortDescendant;
                ObjectsListChanged?.Invoke(this, new EventArgs());
                return true;
            }
            SortFieldName = dataPropertyName;
            SortDescendant = false;
            ExecSort();
            ObjectsListChanged?.Invoke(this, new EventArgs());
            return true;
        }
        public bool SortDescendant { get; set; }
        public string SortFieldName { get; set; }

        public bool Filtered
        {
            get { return getFiltered(); }
            set { setFiltered(value); }
        }

        public IGingerFilterEngine Filter { get { return _filterBuilder; } }

        public bool IsFieldColorFormating(DataField df)
        {
            if (_colorFormatBuilder == null)
                return false;
            return _colorFormatBuilder.Contains(df);
        }

        public bool CheckColors(DataField field, int rowIndex, ColorsValue defaultColors, out ColorsValue formatColors)
        {
            formatColors = new ColorsValue(defaultColors);
            if (_colorFormatBuilder == null)
                return false;
            if (!_colorFormatBuilder.Contains(field))
                return false;
            IGingerData data = getData(rowIndex);
            if (data == null)
                return false;
            return _colorFormatBuilder.Check(field, data, defaultColors, out formatColors);
        }

        public DataFieldsColorFormatBuilder ColorFormatBuilder
        {
            get { return _colorFormatBuilder; }
            // Null assignments are ignored, so a builder that has been set cannot be removed this
            // way.
            set { if (value != null) _colorFormatBuilder = value; }
        }

        public IDataController Controller
        {
            get { return _controller; }
            // Always throws; the controller is fixed by the constructor.
            set { throw new Exception("Контроллер присваивается только в конструкторе"); }
        }

        public object GetController()
        {
            return _controller;
        }

        /// <summary>
        /// Reloads every controller item without applying the filter, then reapplies the saved
        /// sort. Listeners are notified after clearing a non-empty list and again after refilling.
        /// </summary>
        private void fillData()
        {
            if (Count > 0)
            {
                this.Clear();
                ObjectsListChanged?.Invoke(this, new EventArgs());
            }
            IEnumerable<IGingerData> rows = _controller.GetItems();
            AddRange(rows);
            if (!string.IsNullOrWhiteSpace(SortFieldName))
            {
                DataField field = DataFields.Find(SortFieldName);
                if (field != null)
                {
                    Sort(field);
                    if (SortDescendant)
                        Reverse();
                }
            }
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        private bool getFiltered()
        {
            return _filtered;
        }

        /// <summary>
        /// Turning filtering off clears the filter conditions before reselecting. Turning it on
        /// only reselects, and ExecSelection sets the flag from whether a filter exists, so setting
        /// true with no filter leaves Filtered false.
        /// </summary>
        private void setFiltered(bool value)
        {
            _filtered = value;
            if (!_filtered)
                _filterBuilder.Clear(false);
            ExecSelection();
        }

        /// <summary>
        /// Rebuilds from scratch: clears the view, copies either the controller items that pass the
        /// filter or all of them, and sets the filtered flag to match. Totals are recalculated over
        /// the new rows before the saved sort is reapplied.
        /// </summary>
        protected virtual void ExecSelection()
        {
            this.Clear();
            if (_filterBuilder.FilterExists)
            {
                // Capacity is the controller's count, the most rows the filter can keep.
                List<IGingerData> result = new List<IGingerData>(_controller.Count);
                foreach (IGingerData data in _controller.GetItems())
                    if (_filterBuilder.Check(data))
                        result.Add(data);
                AddRange(result.ToArray());
                _filtered = true;
            }
            else
            {
                AddRange(_controller.GetItems());
                _filtered = false;
            }
            FilteredChange?.Invoke(this, new EventArgs());
            RecalcTotal();
            ExecSort();
        }

        /// <summary>
        /// Skips calculation when there is no calculator or it has no total fields.
        /// </summary>
        protected virtual void RecalcTotal()
        {
            if (_totalCalculator == null)
                return;
            if (_totalCalculator.Count > 0)
                _totalCalculator.Calculate();
        }

        /// <summary>
        /// Sorts ascending by the saved field, then reverses for descending; does nothing when no
        /// sort field is set or the name matches no field.
        /// </summary>
        protected virtual void ExecSort()
        {
            if (string.IsNullOrWhiteSpace(SortFieldName))
                return;
            DataField field = DataFields.Find(SortFieldName);
            if (field == null)
                return;
            this.Sort(field);
            if (SortDescendant)
                Reverse();
        }

        /// <summary>
        /// Every IsTotal field gets a sum total, and the calculator is enabled, with this view as
        /// its calculated view, only when at least one such field exists. The first IsKey field
        /// becomes the key used by GetKey and IndexOf, and any IsAppContextSender field sets
        /// GlobalContextExists.
        /// </summary>
        internal void initController(IDataListController list)
        {
            _controller = list;
            _totalCalculator = new DataObjectsTotalCalculator();
            _totalCalculator.Enable = false;
            foreach (DataField df in list.DataFields)
            {
                if (df.IsTotal)
                {
                    _totalCalculator.Add(df, DataObjectsTotalType.sum, "");
                    if (_totalCalculator.CalculatedView == null)
                        _totalCalculator.CalculatedView = this;
                    _totalCalculator.Enable = true;
                }
                if (df.IsAppContextSender)
                    GlobalContextExists = true;
                if (df.IsKey && _keyDataField == null)
                    _keyDataField = df;
            }

            // The filter builder must exist before ExecSelection reads it, so the initial
            // selection runs last.
            _filterBuilder = new DataFieldsFilterBuilder(this);
            _filterBuilder.SetDataFields(_controller.DataFields);
            _filterBuilder.FilterChanged += filterBuilder_FilterChanged;
            _colorFormatBuilder = new DataFieldsColorFormatBuilder(_controller.DataFields);
            ExecSelection();
        }
    }
}
