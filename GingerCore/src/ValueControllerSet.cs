/*
 * Keeps an ordered list of ValueControllers, one per field name, and serves as the shared context
 * they read from and report to. Each added controller gets a back-reference to the set, may
 * receive its field's default value, and registers the field it depends on as a master. When a
 * master's value changes, each dependent is recomputed by running its default-value command
 * through AppManager with the set's current context. Bulk loads mark their values original and
 * suppress ControllerValueChanged, though PrimaryKeyChanged still fires. The set also exports its
 * values as contexts or data rows, filters visible controllers and validates values by field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using GingerCore.Data;
using GingerCore.Config;

namespace GingerCore
{
    public class ValueControllerSet : IEnumerable<ValueController>
    {
        #region // Private

        /// <summary>
        /// Controllers in display order; SortByValueControllersOrder reorders it, and every index
        /// lookup reads it.
        /// </summary>
        private readonly List<ValueController> _list = new List<ValueController>();

        /// <summary>
        /// Names of fields that at least one other field depends on, compared case-insensitively;
        /// only Clear empties it.
        /// </summary>
        private readonly List<string> _masterDataPropertiesList = new List<string>();

        /// <summary>
        /// While true, RaiseControllerValueChanged skips ControllerValueChanged; it is set only
        /// during bulk loads.
        /// </summary>
        private bool _ignoreValueChangedEvent = false;

        /// <summary>
        /// Extra name-value pairs appended by GetContext; keys use the dictionary's default
        /// case-sensitive comparison.
        /// </summary>
        private Dictionary<string, object> _requiedValues = new Dictionary<string, object>();
        #endregion // Private

        #region // Statics

        /// <summary>
        /// Orders controllers ascending by Order.
        /// </summary>
        private static int compare_value_controller_order(ValueController vc1, ValueController vc2)
        {
            return vc1.Order.CompareTo(vc2.Order);            
        }

        #endregion // Statics

        #region // Events

        public event EventHandler<ValueControllerEventArgs> ControllerValueChanged;
        public event EventHandler  PrimaryKeyChanged;
        public event EventHandler<MessageEventArgs> Error;
        /// <summary>
        /// Raised with the context that is about to be passed to a dependent field's default-value
        /// command.
        /// </summary>
        public event EventHandler<GingerContextEventArgs> ContextForDefaultValuesNeed;

        #endregion

        #region // Private

        /// <summary>
        /// Skips names already present under a case-insensitive compare, so "Country" and "country"
        /// register once.
        /// </summary>
        private void AddMasterDataProperty(string val)
        {
            foreach (string s in _masterDataPropertiesList)
            {
                if (s.Equals(val, System.StringComparison.CurrentCultureIgnoreCase))
                    return;
            }

            _masterDataPropertiesList.Add(val);
        }

        /// <summary>
        /// The event arguments wrap the same context instance that is returned and passed to the
        /// command.
        /// </summary>
        private GingerContext GetDefaultValueContext()
        {
            GingerContext localContext = GetContext();

            if (ContextForDefaultValuesNeed != null)
                ContextForDefaultValuesNeed(this, new GingerContextEventArgs(localContext));

            return localContext;
        }

        #endregion // Private

        #region // Public

        /// <summary>
        /// Case-insensitive match of the controller's field name against the registered master
        /// names.
        /// </summary>
        public bool IsMaster(ValueController vc)
        {
            if (_masterDataPropertiesList.Count == 0)
                return false;

            foreach (string s in _masterDataPropertiesList)
            {
                if (vc.DataPropertyName.Equals(s, System.StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For each other controller whose field depends on vc's field name, runs that dependent's
        /// default-value command and assigns the result only when the id is positive and
        /// ExecuteScalar reports success. The assignment goes through Value, so a dependent that is
        /// also a master updates its own dependents. The context is rebuilt per dependent, so later
        /// dependents see values written by earlier ones.
        /// </summary>
        public void UpdateValueInDependControllers(ValueController vc)
        {
            foreach (ValueController valueController in _list)
            {
                if (valueController.Equals(vc))
                    continue;

                if (valueController.Field != null)
                {
                    if (vc.DataPropertyName.Equals(valueController.Field.GetContextDependenceName(), System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        int id = valueController.Field.GetDefaultValueCommandID();

                        object newValue;
                        if (id > 0 && AppManager.ExecuteScalar(id, GetDefaultValueContext(), out newValue))
                            valueController.Value = newValue;
                    }
                }
            }
        }

        #endregion // Public

        #region // Constructors

        public ValueControllerSet(GingerAppManager appManager)
        {
            AppManager = appManager;
        }

        /// <summary>
        /// Uses Add, so each controller receives its field's default value.
        /// </summary>
        public ValueControllerSet(DataFieldSet dataFields)
        {
            AppManager = dataFields.AppManager;

            for (int i = 0; i < dataFields.Count; i++)
                Add(dataFields[i]);
        }

        /// <summary>
        /// A field named in dataContext takes the context value, marked original, in place of its
        /// default; the others get their default through Add.
        /// </summary>
        public ValueControllerSet(DataFieldSet dataFields, IGingerValuesContext dataContext)
        {
            AppManager = dataFields.AppManager;

            for (int i = 0; i < dataFields.Count; i++)
            {
                if (dataContext.Contains(dataFields[i].FieldName))
                    AddWithValue(dataFields[i], dataContext[dataFields[i].FieldName]);
                else
                    Add(dataFields[i]);
            }
        }

        /// <summary>
        /// Config fields for which the manager creates no DataField are skipped.
        /// </summary>
        public ValueControllerSet(GingerAppManager appManager, ConfigDataFieldSet configFields)
        {
            AppManager = appManager;

            for (int i = 0; i < configFields.Count; i++)
            {
                DataField df = appManager.CreateDataField(configFields[i]);
                if (df != null)
                    Add(df);
            }
        }

        #endregion // Constructors

        #region // Private

        private ValueController GetValueControllerByField(DataField df)
        {
            int i = IndexOf(df);

            if (i < 0)
                return null;

            return _list[i];
        }
        
        private ValueController GetValueControllerByDataProperty(string dataProperty)
        {
            int i = IndexOf(dataProperty);
            
            if (i < 0)
                return null;

            return _list[i];
        }

        /// <summary>
        /// Virtual fields are computed from a context over this set, so they see the values just
        /// loaded, and each result is marked original.
        /// </summary>
        private void CalculateValuesVirtualFields()
        {
            foreach (ValueController vc in _list)
            {
                if (vc.Field.IsVirtual)
                {
                    vc.Value = vc.Field.GetValue(new ValueControllerSetContext(this));
                    vc.SetValueStateOriginal();
                }
            }
        }

        #endregion // Private

        #region // Internal        

        /// <summary>
        /// PrimaryKeyChanged fires for key fields even while a bulk load suppresses
        /// ControllerValueChanged.
        /// </summary>
        internal void RaiseControllerValueChanged(ValueController vc)
        {
            if (vc.Field.IsKey && PrimaryKeyChanged != null)
                PrimaryKeyChanged(this, new EventArgs());

            if (_ignoreValueChangedEvent)
                return;
                        
            if (ControllerValueChanged != null)
                ControllerValueChanged(this, new ValueControllerEventArgs(vc));
        }

        /// <summary>
        /// Overwrites an existing key; blank keys and null or DBNull values are ignored, so a null
        /// cannot clear an earlier entry.
        /// </summary>
        public void AddRequiedValue(string key, object val)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;

            if (ValueUtils.IsNullOrDBNull(val))
                return;

            if (_requiedValues.ContainsKey(key))
                _requiedValues[key] = val;
            else
                _requiedValues.Add(key, val);
        }

        #endregion // Internal

        #region // Public

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Replace template text in string using display values of ValueControllers
        /// </summary>
        public string ReplaceTemplateByFieldsDisplayValues(string sourceString)
        {
            // Each extracted entry whose key names a controller gets that controller's display
            // value; other entries are left as extracted.
            StringEntry[] seList = StringEntry.Extract(sourceString);

            for (int i = 0; i < seList.Length; i++)
            {                
                int index = IndexOf(seList[i].KeyEntry);

                if (index >= 0)
                    seList[i].ReplaceValue = _list[index].DisplayValue;
            }

            return StringEntry.Replace(sourceString, seList);
        }

        /// <summary>
        /// Matching here is ordinal and case-sensitive, unlike Contains and IndexOf(string). A
        /// same-named controller is replaced in place, keeping its position, and master
        /// registration and default value are skipped for it.
        /// </summary>
        public void Add(ValueController vc)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].DataPropertyName.Equals(vc.DataPropertyName))
                {
                    _list[i] = vc;
                    vc.ValueControllers = this;
                    return;
                }
            }

            if (vc.Field != null)
            {
                string contextDependenceName = vc.Field.GetContextDependenceName();
                if (!string.IsNullOrWhiteSpace(contextDependenceName))
                    AddMasterDataProperty(contextDependenceName);

                // The default is assigned before the back-reference is set, so for a controller
                // not yet in a set only its listeners hear it; a null default leaves the value
                // untouched.
                object val = vc.Field.GetDefaultValue(AppManager);

                if (val != null)
                {
                    vc.Value = val;
                    vc.SetValueStateOriginal();
                }
            }

            vc.ValueControllers = this;
            _list.Add(vc);
        }

        public ValueController Add(DataField df)
        {
            ValueController vc = new ValueController(df);

            Add(vc);

            return vc;
        }

        public ValueController Add(ConfigDataField cdf)
        {
            ValueController vc = new ValueController(cdf);

            Add(vc);

            return vc;
        }

        public ValueController Add(DataColumn column)
        {
            DataField df = GingerAppManager.CreateDataField(column);

            return Add(df);
        }

        /// <summary>
        /// Add may apply the field default first; the given value then overrides it with the
        /// back-reference already set, so set events and dependent updates run before the value is
        /// marked original.
        /// </summary>
        public ValueController AddWithValue(DataField df, object val)
        {            
            ValueController vc = new ValueController(df);

            Add(vc);
            vc.Value = val;
            vc.SetValueStateOriginal();

            return vc;
        }

        /// <summary>
        /// The back-reference is cleared only while it still points to this set; master names
        /// registered for the controller remain.
        /// </summary>
        public void Remove(ValueController vc)
        {
            if (_list.Contains(vc))
            {
                _list.Remove(vc);

                if (this.Equals(vc.ValueControllers))
                    vc.ValueControllers = null;
            }
        }

        public void Remove(string dataProperty)
        {
            ValueController vc = GetValueControllerByDataProperty(dataProperty);

            if (vc != null)
                Remove(vc);
        }

        /// <summary>
        /// Controllers and master names are dropped; required values and the removed controllers'
        /// back-references are kept.
        /// </summary>
        public void Clear()
        {
            _masterDataPropertiesList.Clear();
            _list.Clear();            
        }

        /// <summary>
        /// Only ControllerValueChanged is suppressed: listeners, PrimaryKeyChanged and dependent
        /// updates still run. So a dependent loaded before its master is recomputed when the master
        /// loads, while one loaded after keeps its context value. The finally block restores the
        /// flag even if an assignment throws.
        /// </summary>
        public void SetContextValues(IGingerValuesContext context)
        {
            if (context == null)
                return;

            _ignoreValueChangedEvent = true;

            try
            {

            for (int i = 0; i < _list.Count; i++)
            {
                if (context.Contains(_list[i].DataPropertyName))
                {
                    _list[i].Value = context[_list[i].DataPropertyName];
                    _list[i].SetValueStateOriginal();
                }
            }

            CalculateValuesVirtualFields();
            }
            finally
            {
                _ignoreValueChangedEvent = false;
            }
        }

        public void SetRowValues(DataRow row)
        {           
            SetContextValues(new GingerCore.Data.GingerDataRowContext(row));
        }

        /// <summary>
        /// Writes key values, not display values; without clearBefore the entries are added to what
        /// the context already holds.
        /// </summary>
        public void FillContext(GingerContext context, bool clearBefore = false)
        {
            if (clearBefore)
                context.Clear();

            for (int i = 0; i < _list.Count; i++)
                context.Add(_list[i].DataPropertyName, _list[i].KeyValue);
        }

        /// <summary>
        /// Controller key values go in first, and a required value is added only for a name not
        /// already present, so controller values win on conflicts.
        /// </summary>
        public GingerContext GetContext()
        {
            GingerContext context = new GingerContext();

            for (int i = 0; i < _list.Count; i++)
                context.Add(_list[i].DataPropertyName, _list[i].KeyValue);

            foreach (string s in _requiedValues.Keys)
            {
                if (!context.Contains(s))
                    context.Add(s, _requiedValues[s]);
            }

            return context;
        }

        /// <summary>
        /// Get context with objects
        /// </summary>
        /// <returns></returns>
        public GingerContext GetContextWithObjects()
        {
            GingerContext context = new GingerContext();

            for (int i = 0; i < _list.Count; i++)
                context.Add(_list[i].DataPropertyName, _list[i].Value);

            return context;
        }

        /// <summary>
        /// Only editable fields are included, and fields flagged IsInEdit are left out unless
        /// includeInEditFields is true.
        /// </summary>
        public GingerContext GetUpdateContext(bool includeInEditFields = false)
        {
            GingerContext context = new GingerContext();

            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].Field.Editable)
                {
                    if (includeInEditFields || !_list[i].Field.IsInEdit)
                        context.Add(_list[i].DataPropertyName, _list[i].KeyValue);
                }
            }

            return context;
        }

        public int Count => _list.Count;

        public bool Contains(string dataPropertyName)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].DataPropertyName.Equals(dataPropertyName, System.StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches through IsDataPropertyEqual, so a blank name always returns -1.
        /// </summary>
        public int IndexOf(string dataPropertyName)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if ( _list[i].IsDataPropertyEqual(dataPropertyName))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Matching relies on DataField.Equals.
        /// </summary>
        public int IndexOf(DataField df)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].Field.Equals(df))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The int indexer throws for an out-of-range index, while the name and field indexers
        /// return null when nothing matches.
        /// </summary>
        public ValueController this[int index] => _list[index];

        public ValueController this[string dataPropertyName] => GetValueControllerByDataProperty(dataPropertyName);

        public ValueController this[DataField df] => GetValueControllerByField(df);

        /// <summary>
        /// Applies the same filter as GetVisibleControllers, so the count equals that array's
        /// length; with skipSeparate true, adding GetSeparateVisibleControllers covers every
        /// visible controller.
        /// </summary>
        public int GetVisibleCount(bool skipSeparate = false)
        {
            int count = 0;
            
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].State != ValueControllerState.hidden)
                    if (!skipSeparate || !_list[i].Field.IsSeparate)
                        count++;
            }

            return count;
        }

        public ValueController[] GetVisibleControllers(bool skipSeparate = false)
        {
            List<ValueController> vcList = new List<ValueController>();

            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].State != ValueControllerState.hidden)
                    if (!skipSeparate || !_list[i].Field.IsSeparate)
                        vcList.Add(_list[i]);
            }

            return vcList.ToArray();
        }

        /// <summary>
        /// Returns visible fields with Separate flag
        /// </summary>
        /// <returns></returns>
        public ValueController[] GetSeparateVisibleControllers()
        {
            List<ValueController> vcList = new List<ValueController>();

            for (int i = 0; i < _list.Count; i++)
            {
                if ((_list[i].State != ValueControllerState.hidden) && (_list[i].Field.IsSeparate))
                    vcList.Add(_list[i]);
            }

            return vcList.ToArray();
        }

        /// <summary>
        /// Validate value by data propery name. 
        /// Optimistic if no fount data property - true
        /// </summary>
        /// <param name="dataPropertyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ValidateValue(string dataPropertyName, object value)
        {
            // Only the first match under an invariant-culture, case-insensitive compare is
            // validated, and its error text is discarded.
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].DataPropertyName.Equals(dataPropertyName, System.StringComparison.InvariantCultureIgnoreCase))
                {                    
                    string errorMessage;
                    return _list[i].ValidateValue(value, out errorMessage);
                }
            }

            return true;
        }

        /// <summary>
        /// Applies only each field's own rules, not the null check or Validator used by
        /// ValueController.ValidateValue, and checks every controller instead of stopping at the
        /// first failure. Failures are joined by a carriage return and line feed as Caption, colon,
        /// message.
        /// </summary>
        public bool CheckValidValues(out string errors)
        {
            bool valid = true;

            StringBuilder errBuilder = new StringBuilder();

            foreach (ValueController vc in _list)
            {
                string err;
                if (!vc.Field.ValidateValue(vc.Value, out err))
                {
                    valid = false;

                    if (errBuilder.Length > 0)
                        errBuilder.Append("\r\n");

                    errBuilder.Append(vc.Field.Caption);
                    errBuilder.Append(": ");

                    errBuilder.Append(err);
                }
            }

            errors = errBuilder.ToString();

            return valid;
        }

        /// <summary>
        /// Returns false when no field matches or the assignment throws; the exception, whether
        /// from conversion, listeners or dependent updates, is reported through Error as critical
        /// and not rethrown.
        /// </summary>
        public bool SetValue(string dataPropertyName, object value)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].DataPropertyName.Equals(dataPropertyName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        _list[i].Value = value;
                    }
                    catch (Exception e)
                    {
                        if (Error != null)
                            Error(this, new MessageEventArgs(e.Message, _list[i].Caption, MessageLevel.critical, false));

                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null both for an unknown name and for a field whose value is null.
        /// </summary>
        public object GetValue(string dataPropertyName)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].DataPropertyName.Equals(dataPropertyName, System.StringComparison.CurrentCultureIgnoreCase))
                    return _list[i].Value;
            }

            return null;
        }

        /// <summary>
        /// Sort value controllers by order
        /// </summary>
        public void SortByValueControllersOrder()
        {
            // List.Sort is not stable, so controllers with equal Order may change their relative
            // position.
            _list.Sort(compare_value_controller_order);
        }

        /// <summary>
        /// GetValue cannot tell the two cases apart, so notFoundValue also replaces a null value of
        /// an existing field.
        /// </summary>
        public object TryGetValue(string dataPropertyName, object notFoundValue)
        {
            object result = GetValue(dataPropertyName);

            if (result == null)
                result = notFoundValue;

            return result;
        }

        #region // DataFieldSet

        /// <summary>
        /// Replaces the controllers directly, with no default values or master registration; master
        /// names from earlier controllers are kept.
        /// </summary>
        public void RetrieveDataFieldSet(DataFieldSet dfs)
        {
            _list.Clear();

            for (int i = 0; i < dfs.Count; i++)
            {
                ValueController vc = new ValueController(dfs[i]);
                vc.ValueControllers = this;
                _list.Add(vc);
            }
        }

        /// <summary>
        /// Adds controllers only for names not yet present (case-insensitive), and no default value
        /// is applied.
        /// </summary>
        public void UpdateFromDataFieldSet(DataFieldSet dfs)
        {
            for (int i = 0; i < dfs.Count; i++)
            {
                if (!this.Contains(dfs[i].FieldName))
                {
                    ValueController vc = new ValueController(dfs[i]);
                    vc.ValueControllers = this;
                    _list.Add(vc);
                }
            }
        }

        /// <summary>
        /// Unlike Add, a null default is assigned as well, clearing the value; every field ends up
        /// marked original.
        /// </summary>
        public void ResetToDefaultValues()
        {
            _ignoreValueChangedEvent = true;

            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].Field != null)
                {
                    _list[i].Value = _list[i].Field.GetDefaultValue(AppManager);
                    _list[i].SetValueStateOriginal();
                }
            }

            _ignoreValueChangedEvent = false;
        }

        #endregion // DataFieldSet       
        
        /// <summary>
        /// Columns are matched by field name; missing and auto-increment columns are skipped, and
        /// the key value is written.
        /// </summary>
        public void FillDataRow(DataRow row)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                int columnIndex = row.Table.Columns.IndexOf(_list[i].Field.FieldName);

                if (columnIndex >= 0)
                    if (!row.Table.Columns[columnIndex].AutoIncrement)
                        row[columnIndex] = _list[i].KeyValue;
            }
        }

        /// <summary>
        /// Enumerates the live list, so adding or removing controllers inside a foreach throws.
        /// </summary>
        public IEnumerator<ValueController> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion
    }
}
