/*
 * Wraps one DataField and holds its current value, converting each assigned value to the field's
 * value type and tracking whether it is unchanged or modified since it was first set. Assigning
 * Value stores the converted value, advances the value state, notifies the registered listeners,
 * then reports to the owning ValueControllerSet. The set raises its change events and, when this
 * field is a master, recomputes the dependent fields. Reads are computed from the whole set when
 * the field needs context. A compound field keeps its key here while a sibling controller holds
 * the display text, and RejectChanges brings back the value saved at the first modification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.Config;

namespace GingerCore
{
    public class ValueController
    {        

        /// <summary>
        /// Returned by State only when the field is visible, editable and not locked; it is set
        /// through SetState.
        /// </summary>
        private ValueControllerState _localState;
        /// <summary>
        /// Value held before the first modification; it is captured once, on the
        /// original-to-modified transition, and restored by RejectChanges.
        /// </summary>
        private object _originalValue;
        private object _value;
        /// <summary>
        /// Each assignment through Value calls ResetValue on these listeners in the order they were
        /// added; AddListener keeps the list free of duplicates.
        /// </summary>
        private List<IValueControllerListener> _listeners = new List<IValueControllerListener>();        

        #region // Constructors

        public ValueController(DataField dataField)
        {
            SetDataField(dataField);
        }

        /// <summary>
        /// Builds the DataField from the parameter's value type, then loads the parameter into it;
        /// a null prm throws on prm.ValueType before SetDataField is reached.
        /// </summary>
        public ValueController(ConfigParameter prm)
        {
            DataField df = GingerAppManager.CreateDataField(prm.ValueType);

            df.RetrieveConfigParameter(prm);

            SetDataField(df);
        }

        public ValueController(ConfigDataField cdf)
        {
            DataField df = GingerAppManager.CreateDataField(cdf.ValueType);

            df.RetrieveConfigField(cdf);

            SetDataField(df);
        }

        public ValueController(System.Data.DataColumn column)
        {
            DataField df = GingerAppManager.CreateDataField(column);
            SetDataField(df);
        }

        #endregion // Constructors

        #region // Local methods

        /// <summary>
        /// Null or DBNull becomes the current time; any other input goes through
        /// ValueUtils.ValueAsDateTime with DateTime.Now as the second argument.
        /// </summary>
        private void SetDateTimeValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))            
                _value = DateTime.Now;            
            else
                _value = ValueUtils.ValueAsDateTime(val, DateTime.Now);
        }
        
        /// <summary>
        /// Null or DBNull stores the literal 0, which is boxed as an int rather than a decimal;
        /// other input is converted by ValueUtils.ValueAsDecimal.
        /// </summary>
        private void SetDecimalValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))
            {
                _value = 0;
            }
            else
            {
                 _value = ValueUtils.ValueAsDecimal(val, 0);
            }
        }

        /// <summary>
        /// Converts and stores the value and advances ValueState, but notifies neither listeners
        /// nor the set, which is why compound display controllers are updated through it. A
        /// gDateTime field keeps null only when AllowDBNull is set, gDecimal and gInt values are
        /// coerced, and any other type stores the input unchanged.
        /// </summary>
        private void SetValueWithoutEvent(object value)
        {
            object previousValue = _value;

            // A CompaundItem stores only its Key here; its Display text goes to the sibling
            // controller named by DisplayFieldName, when the set has one.
            if (value is CompaundItem)
            {
                _value = (value as CompaundItem).Key;

                if (Field is DataFieldCompaund && ValueControllers != null)
                {
                    string compaundDisplayField = (Field as DataFieldCompaund).DisplayFieldName;

                    if (ValueControllers.Contains(compaundDisplayField))
                    {
                        ValueControllers[compaundDisplayField].SetValueWithoutEvent((value as CompaundItem).Display);
                    }                    
                }
            }
            else
                if (Field.ValueType == GingerValueType.gDateTime)
                {
                    if (Field.AllowDBNull)
                    {
                        if (ValueUtils.IsNullOrDBNull(value))
                            _value = value;
                        else
                            SetDateTimeValue(value);
                    }
                    else
                    {
                        SetDateTimeValue(value);
                    }
                }
                else
                    if (Field.ValueType == GingerValueType.gDecimal)
                    {
                        SetDecimalValue(value);
                    }
                    else
                        if (Field.ValueType == GingerValueType.gInt)
                        {
                            // A field whose DataType is long keeps a long; other gInt fields are
                            // converted to int.
                            if (Field.DataType.Equals(typeof(long)))
                            {
                                _value = ValueUtils.ValueAsLong(value, 0);
                            }
                            else
                            {
                                _value = ValueUtils.ValueAsInteger(value, 0);
                            }
                        }
                        else
                        {
                            _value = value;
                        }

            // The first assignment marks the value original, the second saves the previous value
            // into _originalValue and marks it modified, and later ones leave _originalValue
            // alone. Example: setting 5, then 7, then 9 gives value 9, _originalValue 5, state
            // modified.
            if (ValueState == ValueControllerValueState.none)
                ValueState = ValueControllerValueState.original;
            else
                if (ValueState == ValueControllerValueState.original)
                {
                    _originalValue = previousValue;
                    ValueState = ValueControllerValueState.modified;
                }
        }

        /// <summary>
        /// The value is stored before listeners and the set are told, so they read the new value;
        /// dependents are updated last, so their default-value commands see it in the context.
        /// </summary>
        private void SetValue(object value)
        {
            SetValueWithoutEvent(value);

            for (int i = 0; i < _listeners.Count; i++)
                _listeners[i].ResetValue();

            if (ValueControllers != null)
            {
                ValueControllers.RaiseControllerValueChanged(this);

                // A dependent is assigned through its own setter, so a dependent that is itself a
                // master updates its own dependents in turn.
                if (ValueControllers.IsMaster(this))
                    ValueControllers.UpdateValueInDependControllers(this);
            }
        }

        /// <summary>
        /// Restore to initial value
        /// </summary>
        private void RestoreOriginal()
        {
            // Only a modified value has a saved original; in state none or original there is
            // nothing to restore.
            if (ValueState != ValueControllerValueState.modified)
                return;

            _value = _originalValue;

            // The compound display controller is reset straight to its own saved value and marked
            // original, with no events of its own.
            if (Field is DataFieldCompaund && ValueControllers != null)
            {
                string compaundDisplayField = (Field as DataFieldCompaund).DisplayFieldName;

                if (ValueControllers.Contains(compaundDisplayField))
                {
                    ValueControllers[compaundDisplayField]._value = ValueControllers[compaundDisplayField]._originalValue;
                    ValueControllers[compaundDisplayField].ValueState = ValueControllerValueState.original;
                }                
            }

            ValueState = ValueControllerValueState.original;

            // Only the set's change event is raised here; listeners are not called, unlike an
            // assignment through Value.
            if (ValueControllers != null)
                ValueControllers.RaiseControllerValueChanged(this);
        }

        /// <summary>
        /// A formatter takes precedence; otherwise compound fields build the text from sibling
        /// controllers, and other fields format the value themselves.
        /// </summary>
        private string GetDisplayValue()
        {
            if (Field.Formatter != null)
                return Field.Formatter.GetDisplayValue(Value);

            if (Field.IsCompaund)
                return (Field as DataFieldCompaund).GetCompaundDisplayValue(ValueControllers, Value);
            
            return Field.GetDisplayValue(Value);
        }
        
        /// <summary>
        /// Context-dependent fields ignore the stored value and compute it from the owning set on
        /// every read, so the result follows changes in other fields.
        /// </summary>
        private object GetValue()
        {
            if (Field == null)
                return _value;

            if (Field.IsContextRequied)
                return Field.GetValue(ValueControllers);            

            return _value;
        }

        /// <summary>
        /// A stored CompaundItem yields its Key, context-dependent fields compute from the set, and
        /// others pass through Field.GetKeyValue. The ValueAs methods, the set's contexts and
        /// FillDataRow all read this form.
        /// </summary>
        private object GetKeyValue()
        {
            if (GetIsCompaundItem())
                return ((CompaundItem)_value).Key;

            if (Field == null)
                return _value;

            if (Field.IsContextRequied)
                return Field.GetValue(ValueControllers);
            
            return Field.GetKeyValue(_value);
        }

        /// <summary>
        /// True only when _value itself is a CompaundItem; null and DBNull give false.
        /// </summary>
        private bool GetIsCompaundItem()
        {
            if (ValueUtils.IsNullOrDBNull(_value))
                return false;

            return _value.GetType().Equals(typeof(CompaundItem));
        }
        
        /// <summary>
        /// With setNewValue true, a successful parse assigns through Value, so listeners and the
        /// set are notified; a failed parse leaves the value untouched.
        /// </summary>
        private bool ParseBool(string value, bool setNewValue = false)
        {
            bool val;

            if (bool.TryParse(value, out val))
            {
                if (setNewValue)
                    Value = val;

                return true;
            }

            return false;
        }

        /// <summary>
        /// decimal.TryParse and DateTime.TryParse use the current culture, so separators and date
        /// order follow the thread culture.
        /// </summary>
        private bool ParseDecimal(string value, bool setNewValue = false)
        {
            decimal val;

            if (decimal.TryParse(value, out val))
            {
                if (setNewValue)
                    Value = val;

                return true;
            }

            return false;
        }

        private bool ParseInt(string value, bool setNewValue = false)
        {
            int val;

            if (int.TryParse(value, out val))
            {
                if (setNewValue)
                    Value = val;

                return true;
            }

            return false;
        }

        private bool ParseDateTime(string value, bool setNewValue = false)
        {
            DateTime val;

            if (DateTime.TryParse(value, out val))
            {
                if (setNewValue)
                    Value = val;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Field is checked right after assignment, so a null data field aborts construction and
        /// Field is never null on a constructed controller.
        /// </summary>
        private void SetDataField(DataField dataField)
        {
            Field = dataField;

            if (Field == null)
                throw new Exception("Data field requied!");
        }
        
        /// <summary>
        /// A locked or invisible field is hidden and a non-editable one is view; only after those
        /// checks does the state from SetState apply.
        /// </summary>
        private ValueControllerState GetState()
        {
            if (Field.Locked)
                return ValueControllerState.hidden;

            if (!Field.Visible)
                return ValueControllerState.hidden;

            if (!Field.Editable)
                return ValueControllerState.view;

            return _localState;
        }

        #endregion // Local methods

        #region // Public

        public DataField Field { get; private set; }

        public ValueControllerSet ValueControllers { get; set; }
        
        public string DataPropertyName => Field.FieldName;

        public object Value { get { return GetValue(); } set { SetValue(value); } }
        
        public ValueControllerValueState ValueState { get; private set; }

        public bool ValueIsCompaund => GetIsCompaundItem();

        public object KeyValue => GetKeyValue();

        public string DisplayValue => GetDisplayValue();

        public string Caption => Field.Caption;

        public string Description => Field.Description;

        public string Format => Field.Format;

        /// <summary>
        /// The ValueAs methods convert KeyValue, so a compound field yields its key rather than its
        /// display text.
        /// </summary>
        public bool ValueAsBoolean()
        {            
            return ValueUtils.ValueAsBool(KeyValue, false);            
        }

        public int ValueAsInteger()
        {
            return ValueUtils.ValueAsInteger(KeyValue, 0);
        }

        public DateTime ValueAsDateTime()
        {
            return ValueUtils.ValueAsDateTime(KeyValue, DateTime.Now);
        }

        public decimal ValueAsDecimal()
        {
            return ValueUtils.ValueAsDecimal(KeyValue, 0);
        }

        public float ValueAsFloat()
        {
            return ValueUtils.ValueAsFloat(KeyValue, 0);
        }

        /// <summary>
        /// Null and DBNull become an empty string.
        /// </summary>
        public string ValueAsString()
        {
            if (ValueUtils.IsNullOrDBNull(KeyValue))
                return string.Empty;

            return KeyValue.ToString();
        }

        /// <summary>
        /// Non-array fields yield an empty array, not null.
        /// </summary>
        public string[] ValueAsStringArray()
        {
            if (Field == null)
                return new string[0];

            if (!Field.IsArray)
                return new string[0];

            return Field.ToStringArray(KeyValue);
        }

        public int[] ValueAsIntArray()
        {
            return ValueUtils.StringArrayToIntArray(ValueAsStringArray());
        }

        /// <summary>
        /// Typed values are assigned only when parsing succeeds; any other type stores the raw
        /// string and reports true.
        /// </summary>
        public bool Parse(string strValue)
        {
            bool b = true;

            if (ValueType == GingerValueType.gBool)
            {
                b = ParseBool(strValue, true);
            }
            else
                if (ValueType == GingerValueType.gDateTime)
                {
                    b = ParseDateTime(strValue, true);
                }
                else
                    if (ValueType == GingerValueType.gDecimal)
                    {
                        b = ParseDecimal(strValue, true);
                    }
                    else
                        if (ValueType == GingerValueType.gInt)
                        {
                            b = ParseInt(strValue, true);
                        }
                        else
                        {
                            Value = strValue;
                        }

            return b;
        }

        /// <summary>
        /// Checks without assigning: gUnknown accepts any text, the four parsed types report their
        /// parse result, and any other type reports false because b starts false.
        /// </summary>
        public bool TestParse(string strValue)
        {
            bool b = false;

            if (ValueType == GingerValueType.gUnknown)
            {
                b = true;
            }
            else
                if (ValueType == GingerValueType.gBool)
                {
                    b = ParseBool(strValue, false);
                }
                else
                    if (ValueType == GingerValueType.gDateTime)
                    {
                        b = ParseDateTime(strValue, false);
                    }
                    else
                        if (ValueType == GingerValueType.gDecimal)
                        {
                            b = ParseDecimal(strValue, false);
                        }
                        else
                            if (ValueType == GingerValueType.gInt)
                            {
                                b = ParseInt(strValue, false);
                            }

            return b;
        }

        /// <summary>
        /// Goes through the setter, so dismissing counts as a change: listeners and the set are
        /// notified and the state can move to modified.
        /// </summary>
        public void DismissValue()
        {
            if (!Field.AllowDismiss)
                return;
                        
            Value = Field.DismissValue;
        }

        /// <summary>
        /// Null is rejected first, then the field's own rules run, then the optional Validator;
        /// errorMessage is empty on success.
        /// </summary>
        public bool ValidateValue(object value, out string errorMessage)
        {
            if (value == null)
            {
                errorMessage = "Empty value not allowed";
                return false;
            }

            // Check field common validation
            if (!Field.ValidateValue(value, out errorMessage))
                return false;            

            // Check individual field validation
            if (Field.Validator == null)
            {
                errorMessage = string.Empty;
                return true;
            }
            
            if (!Field.Validator.Validate(this, value, out errorMessage))
                return false;

            errorMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Marks the current value original without touching _originalValue; the set calls it after
        /// loads and default values, so these do not count as modifications.
        /// </summary>
        public void SetValueStateOriginal()
        {
            ValueState = ValueControllerValueState.original;
        }

        public void RejectChanges()
        {
            RestoreOriginal();
        }

        /// <summary>
        /// Sort key used by ValueControllerSet.SortByValueControllersOrder, ascending.
        /// </summary>
        public int Order { get; set; }

        public void AddListener(IValueControllerListener listener)
        {
            if (_listeners.Contains(listener))
                return;

            _listeners.Add(listener);
        }

        public void RemoveListener(IValueControllerListener listener)
        {
            if (_listeners.Contains(listener))
                _listeners.Remove(listener);
        }

        public void SetState(ValueControllerState state)
        {
            _localState = state;
        }

        #endregion // Public

        public GingerValueType ValueType => Field.ValueType;

        public ValueControllerState State => GetState();

        /// <summary>
        /// Formats through the field alone, without the formatter and compound handling that
        /// DisplayValue applies.
        /// </summary>
        public string GetFormatedValue()
        {
            return Field.GetDisplayValue(Value);
        }

        /// <summary>
        /// Case-insensitive under the current culture, and blank names or a field without a name
        /// never match; the set's IndexOf(string) and string indexer follow this rule.
        /// </summary>
        public bool IsDataPropertyEqual(string dataProperty)
        {
            if (string.IsNullOrWhiteSpace(dataProperty))
                return false;

            if (Field == null)
                return false;

            if (string.IsNullOrWhiteSpace(Field.FieldName))
                return false;

            return Field.FieldName.Equals(dataProperty, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
