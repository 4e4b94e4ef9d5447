/*
 * Describes one field of tabular or object data, built from one of four sources: a DataColumn, a
 * ConfigParameter, a ConfigDataField, or a reflected PropertyInfo. Each Retrieve method fills the
 * settings and records DefinitionType, and many later getters branch on that value. Most public
 * properties read through protected virtual getters, so subclasses can change behaviour while
 * backing fields hold what was assigned. ProduceDefaultConfig builds a ConfigDataField when none
 * exists, so getters that read Config can fall back on it. Values are read by FieldName from rows,
 * value contexts or controller sets, and ToDataColumn or ProduceDataColumn turn the field back
 * into a DataColumn. DataFieldHandler wraps a field that may be absent and supplies a fallback
 * caption.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
    /// <summary>
    /// Abstract base for data fields. It implements both comparers by comparing the display text of
    /// this field's value in two rows or two data objects.
    /// </summary>
    public abstract class DataField : IDataField, IComparer<DataRow>, IComparer<IGingerData>
    {
        #region Properties
        public string FieldName { get; set;}

        public string ParameterName { get; set; }

        public string ContextName { get { return GetContextName(); } }

        /// <summary>
        /// True only after SetContextName received a non-empty value. In this class that happens
        /// only in RetrieveConfigParameter, when the parameter has a ColumnSourceName.
        /// </summary>
        public bool HasContextName { get { return _hasContextName; } }

        public string Notion { get { return GetNotion(); } }

        public string DataPropertyName { get { return GetDataPropertyName(); } }

        public string Caption { get; set; }

        public string Description { get { return GetDescription(); } }

        public string Format { get { return GetFormat(); } }

        public IGingerFormatter Formatter { get { return GetFormatter(); }
                                            set { SetFormatter(value); } }

        /// <summary>
        /// In Edit, in cell inplace editor
        /// </summary>
        public IGingerInEditComponent Editor { get { return GetInplaceEditor(); }
                                               set { SetInplaceEditor(value); } }

        public bool Locked { get; set; }

        public bool IsKey { get; set; }

        public bool IsComparer { get { return GetIsComparer(); } }

        public IdentificatorType IdentificatorType { get { return GetIdentType(); } }

        public DataFieldSecondaryOrder SecondaryOrder { get { return GetSecondaryOrder(); } }

        private bool _editable = true;
        /// <summary>
        /// The getter returns false whenever IsNotEditable finds an autoincrement, expression,
        /// read-only or calculated source, whatever was assigned here. An assigned value only takes
        /// effect when none of those apply, and it defaults to true.
        /// </summary>
        public bool Editable { get { return GetEditable(); }
                                set { _editable = value; } }

        public bool Visible { get; set; } = true;

        private bool _editableInList = false;
        /// <summary>
        /// Follows the same IsNotEditable rule as Editable, but the stored value defaults to false.
        /// </summary>
        public bool EditableInList { get { return GetEditableInList(); }
                                     set { _editableInList = value; } }

        public DataFieldEditRule EditRule { get { return GetEditRule(); } }

        public bool AllowDBNull { get { return GetAllowDBNull(); } }

        public bool AllowCreate { get { return GetAllowCreate(); } }

        public bool AllowDismiss { get { return GetAllowDismiss(); } }

        private bool _requied = false;
        /// <summary>
        /// ToDataColumn uses this flag to set AllowDBNull to its negation on the produced column.
        /// </summary>
        public bool Requied { get { return GetRequied(); }
            set { _requied = value; } }

        public int OrderRange { get; set; }

        private int _width = 0;
        public int Width { get { return GetWidth(); }
                            set { _width = value; } }

        public bool Frosen { get; set; }

        public DataFieldGetValueOutput ValueOutput { get { return GetValueOutputFormat(); } }

        public TotalType Total { get { return GetTotal(); } }

        /// <summary>
        /// Protected so that subclasses overriding GetDataType can still reach the assigned type.
        /// </summary>
        protected Type _dataType = null;
        public Type DataType { get { return GetDataType(); }
                                      set { _dataType = value; } }

        /// <summary>
        /// gCustom is the starting value. RetrieveOtherDataField treats a source still at gCustom
        /// as having no value type and does not copy it.
        /// </summary>
        GingerValueType _valueType = GingerValueType.gCustom;
        public GingerValueType ValueType { get { return GetValueType(); }
                          set { _valueType = value; } }

        /// <summary>
        /// Set by whichever Retrieve method ran last and stays byUnknown otherwise. Default value,
        /// AllowDBNull, notion, in-edit key name and calculated value all branch on it.
        /// </summary>
        public DataFieldDefineType DefinitionType { get; private set; } = DataFieldDefineType.byUnknown;

        /// <summary>
        /// Only RetrieveDataColumn or a copy from another field sets this. RetrieveConfigField
        /// explicitly clears it to null.
        /// </summary>
        public DataColumn Column { get; private set; }

        public object DismissValue { get { return GetDismissValue(); } }

        /// <summary>
        /// Holds either the loaded field configuration or the blank one created by
        /// ProduceDefaultConfig.
        /// </summary>
        protected GingerCore.Config.ConfigDataField Config { get; private set; }
        protected GingerCore.Config.ConfigParameter ParameterConfig { get; private set; }

        protected PropertyInfo PropertyInfo { get; private set; }

        /// <summary>
        /// An assigned Editor decides on its own. Without one, in-place editing is available only
        /// when the config names a non-zero command ID that exists in its manager's command list.
        /// </summary>
        protected virtual bool GetIsInEdit()
        {
            if (Editor != null)
                return Editor.Available;

            if (Config == null)
                return false;
            if (Config.ConfigInEditCommandID == 0)
                return false;
            if (Config.ConfigManager.Commands.Exists(Config.ConfigInEditCommandID))
                return true;
            return false;
        }

        /// <summary>
        /// When set, default-value lookup goes through its AppManager and ExecuteInEdit uses it.
        /// Clones have it cleared.
        /// </summary>
        public DataFieldSet FieldSet { get; set; }

        public IValidator Validator { get;  }

        public IValueCalculator Calculator { get; set;}

        public string CalculateExpression { get { return GetCalculateExpression(); } }

        public bool IsFormatable { get { return GetIsFormatable(); } }

        public bool IsCompaund { get { return GetIsCompaund(); } }

        public bool IsCalculating { get { return GetIsCustomCalculated(); } }

        public bool IsCondition { get { return GetIsConditionField(); } }
        public bool IsInEdit { get { return GetIsInEdit(); } }

        public bool IsAppContextSender { get { return GetIsContextSender(); } }

        public bool IsSeparate { get { return GetIsSeparate(); } }

        public bool IsDocumentLink { get { return GetIsDocumentLink(); } }

        public bool IsNumeric { get { return GetIsNumeric(); } }

        public bool IsVirtual { get { return GetIsVirtual(); } }

        public bool IsContextRequied { get { return GetContextRequied(); } }

        public bool IsArray {get { return GetIsArray();}}

        public bool IsIncreament { get { return GetIsIncreament(); } }

        public bool IsAction { get { return GetIsAction(); } }

        public bool IsColor { get { return GetIsColor(); } }

        public bool IsRowImageResource { get { return GetIsRowImageResource(); } }

        public bool IsFinderInList { get { return GetIsFinderInList(); } }

        public bool IsQuickFiltering { get { return GetIsQuickFiltering(); } }

        public bool IsSimpleListValues { get { return GetIsSimpleList(); } }

        public bool IsHelperSuggestAcceptable { get { return GetIsHelperSuggestAcceptable(); } }

        public bool IsTotal { get { return GetIsTotal(); } }

        public string IneditKeyFieldName { get { return GetIneditKeyFieldName(); } }

        public bool LockFiltering { get { return GetLockFiltering(); } }

        public bool LockSorting { get { return GetLockSorting(); } }

        public bool LockColorFormatting { get { return GetLockColorFormatting(); } }

        public bool LockColorFormattingCondition { get { return GetLockColorFormattingCondition(); } }

        public bool CanJump { get { return GetCanJump(); } }

        /// <summary>
        /// Resolved by GetPropertyValueOfDefult, where a runtime default set through
        /// SetDefaultValueRuntime takes priority.
        /// </summary>
        public object DefaultValue {get { return GetPropertyValueOfDefult();} }
        #endregion

        #region Set

        /// <summary>
        /// Takes one of two paths. If the column carries no ConfigDataField, name, caption, type
        /// and read-only state come from the column and a default config is produced. Otherwise the
        /// config supplies name, caption, visibility and value type, while the column still
        /// supplies data type and primary-key status.
        /// </summary>
        public virtual void RetrieveDataColumn(DataColumn column)
        {
            ConfigDataField config = ConfigDataField.RetriveFrom(column);
            if (config == null) // autoconfig
            {
                FieldName = column.ColumnName;
                Caption = column.Caption;
                DataType = column.DataType;
                Locked = column.ReadOnly;
                Visible = true;
                ValueType = ConfigurationManager.GetGingerTypeOfType(column.DataType);
                DefinitionType = DataFieldDefineType.byDataColumn;
                Column = column;
                IsKey = DataUtils.IsPrimaryKey(column);

                // DefinitionType and FieldName are already assigned at this point, so the
                // generated config's ColumnName becomes the column name.
                ProduceDefaultConfig();
                return;
            }
            //by config
            FieldName = config.ColumnName;
            Caption = config.Caption;
            DataType = column.DataType;

            // Calculated or autoincrement fields are locked even if the column itself is writable.
            // Otherwise the column's ReadOnly flag decides.
            if (config.Calculated)
                Locked = true;
            else if (config.AutoIncreament)
                Locked = true;
            else
                Locked = column.ReadOnly;

            Visible = config.Visible;
            ValueType = config.ValueType;
            Config = config;
            Column = column;
            IsKey = DataUtils.IsPrimaryKey(column);
            DefinitionType = DataFieldDefineType.byConfigDataField;
        }

        /// <summary>
        /// These hold the parameter's reference-book and entity IDs until ProduceDefaultConfig
        /// copies them into Config. GetReferenceID and GetEntityID fall back to them while Config
        /// is null.
        /// </summary>
        private int _configReferenceID = 0;
        private int _configEntityID = 0;

        /// <summary>
        /// With no ColumnSourceName, the field is named after the parameter's ContextName and no
        /// separate context name is recorded. Otherwise the source column becomes FieldName and the
        /// context name is kept apart. Example: ContextName "ClientId" with ColumnSourceName "Id"
        /// gives FieldName "Id", ContextName "ClientId" and HasContextName true.
        /// </summary>
        public virtual void RetrieveConfigParameter(ConfigParameter parameter)
        {
            if (string.IsNullOrEmpty(parameter.ColumnSourceName))
                FieldName = parameter.ContextName;
            else
            {
                SetContextName (parameter.ContextName);
                FieldName = parameter.ColumnSourceName;
            }
            ParameterName = parameter.ParameterName;
            
            Caption = parameter.DisplayName;
            DataType = Type.GetType(parameter.ParameterDataTypeName);
            // Output parameters are locked first. ReadOnly is only consulted further down if this
            // did not already lock the field.
            Locked = (parameter.Direction == ParameterDirectionConfig.output);
            // A parameter with a non-empty DefaultValue marks the field Requied. A resolved
            // calculator below clears this again.
            Requied = !string.IsNullOrEmpty(parameter.DefaultValue);
            _configEntityID = parameter.ConfigEntityID;
            _configReferenceID = parameter.ConfigReferenceBookID;
            ParameterConfig = parameter;
            DefinitionType = DataFieldDefineType.byConfigParameter;
            if (!Locked)
                Locked = parameter.ReadOnly;

            ValueType = parameter.ValueType;
            // The field is editable only when it is neither locked nor filled from context, and a
            // locked context field is also hidden. Reading Editable later is still subject to
            // IsNotEditable.
            if (!Locked  && !parameter.FromContext)
                Editable = true;
            else
                Editable = false;

            if (Locked && parameter.FromContext)
                Visible = false;

            // Type.GetType returns null for a type name it cannot resolve, so the field falls back
            // to string and ToDataColumn always has a type.
            if (DataType == null ) DataType = typeof(string);

            // Creates Config if none exists, using the parameter name and the IDs stored above, so
            // that the calculator settings below have a target.
            ProduceDefaultConfig();
            if (!string.IsNullOrEmpty(parameter.ValueCalculatorClassName))
            {
                Config.ValueExpression = parameter.ValueExpression;
                Config.ValueCalculatorClassName = parameter.ValueCalculatorClassName;
                // The two-argument Type.GetType returns null instead of throwing, so Calculated
                // records whether the class name resolves.
                Config.Calculated = Type.GetType(Config.ValueCalculatorClassName, false) != null;
                Type type = Type.GetType(Config.ValueCalculatorClassName);
                // A calculator is created through its parameterless constructor only when the type
                // implements IValueCalculator. Once it exists, the field becomes non-editable and
                // not required.
                if (ReflectionUtils.InterfaceImplemented(type, typeof(IValueCalculator)))
                {  
                    Calculator = (IValueCalculator)type.GetConstructor(new Type[] { }).Invoke(new object[] { });
                    if (Calculator != null)
                    {
                        Editable = false;
                        Requied = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the raw value and sets the flag only for a non-empty string. GetContextName still
        /// falls back to FieldName when the value is blank or whitespace.
        /// </summary>
        protected virtual void SetContextName(string value)
        { 
            _hasContextName = !string.IsNullOrEmpty(value); 
            _contextName = value; 
        }

        /// <summary>
        /// Builds the field from a configuration entry alone, with no backing column. The data type
        /// comes from the explicit type name when it resolves, otherwise from the config's own
        /// derivation, both when the name is blank and when lookup fails.
        /// </summary>
        public virtual void RetrieveConfigField(ConfigDataField cdf)
        {
            FieldName = cdf.ColumnName;
            Caption = cdf.Caption;
            if (string.IsNullOrWhiteSpace(cdf.DataTypeName))
                DataType = cdf.GetDataTypeFromConfig();
            else
            {
                DataType = Type.GetType(cdf.DataTypeName);
                if (DataType == null)
                    DataType = cdf.GetDataTypeFromConfig();
            }

            // Unlike the column path, a field that is neither calculated nor autoincrement is
            // explicitly unlocked here.
            if (cdf.Calculated)
                Locked = true;
            else if (cdf.AutoIncreament)
                Locked = true;
            else
                Locked = false;

            Visible = cdf.Visible;
            ValueType = cdf.ValueType;
            // Kept for GetNotion, which only uses it while DefinitionType is byConfigDataField.
            _notion = cdf.Notion;
            Config = cdf;
            Column = null;
            DefinitionType = DataFieldDefineType.byConfigDataField;

        }

        /// <summary>
        /// Set together with the PropertyInfo property and returned by GetPropertyInfo.
        /// RetrieveOtherDataField copies the property but not this field.
        /// </summary>
        private PropertyInfo _propertyInfo;
        /// <summary>
        /// Reads name, caption, types, visibility and formatter through reflection helpers. A key
        /// property is locked.
        /// </summary>
        public void RetrievePropertyInfo(PropertyInfo info)
        {
            _propertyInfo = info;
            FieldName = ReflectionUtils.PropertyDataName(info);
            Caption = ReflectionUtils.PropertyDisplayName(info);
            DataType = info.PropertyType;
            ValueType = ReflectionUtils.PropertyGingerValueType(info);
            Locked = ReflectionUtils.PropertyIsKey(info);
            Visible = ReflectionUtils.PropertyIsVisible(info, true);
            Formatter = ReflectionUtils.PropertyFormatter(info);
            PropertyInfo = info;
            DefinitionType = DataFieldDefineType.byPropertyInfo;
            // Creates Config named after the property when none exists, so the Description
            // assignment below has an object to write to.
            ProduceDefaultConfig();
            Config.Description = ReflectionUtils.PropertyDescription(info);
            object defValue = ReflectionUtils.PropertyDefaultValueConfigurated(info);
            if (defValue != null)
            {
                // A configured default of the property's own type is stored as is. Any other type
                // is stored as its ToString text, so a long default on an int property becomes a
                // string.
                if (defValue.GetType().Equals(info.PropertyType))
                    SetDefaultValueRuntime(defValue);
                else
                    SetDefaultValueRuntime(defValue.ToString());
            }

            // Editable is only overridden when the attribute is present. EditableInList then
            // copies Editable's getter result, which IsNotEditable may already have forced to
            // false.
            if (ReflectionUtils.AttributeExists(info, typeof(PropertyEditableAttribute)))
            {
                Editable = ReflectionUtils.PropertyEditable(info);
                EditableInList = Editable;
            }

            // Apply rest of code dependant custom values

            Dictionary<string, object> customs = ReflectionUtils.PropertyCustomValues(info);
            // Each custom key is matched by name to a public property of the runtime type and
            // assigned through reflection. Unknown keys are skipped and any exception from the
            // setter is swallowed. Because this runs last, a custom value overrides whatever was
            // set above for the same property.
            if (customs != null)
            {
                foreach (string key in customs.Keys)
                {
                    PropertyInfo propInfo = this.GetType().GetProperty(key);
                    if (propInfo != null)
                    {
                        try
                        {
                            propInfo.SetValue(this, customs[key]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges settings from another field only where the source has a value: empty names, null
        /// types, columns, configs and a gCustom value type leave this field unchanged. Locked is
        /// copied unconditionally, and DefinitionType and Visible are not copied.
        /// </summary>
        public void RetrieveOtherDataField(DataField src)
        {
            if (!string.IsNullOrEmpty(src.FieldName))
                FieldName = src.FieldName;

            if (!string.IsNullOrEmpty(src.Caption))
                Caption = src.Caption;

            if (src.DataType != null)
                DataType = src.DataType;

            if (src.ValueType != GingerValueType.gCustom)
                ValueType = src.ValueType;

            Locked = src.Locked;

            if (src.Column != null)
                Column = src.Column;

            if (src.Config != null)
                Config = src.Config;

            if (!string.IsNullOrEmpty(src.ParameterName))
                ParameterName = src.ParameterName;

            if (src.PropertyInfo != null)
                PropertyInfo = src.PropertyInfo;
        }

        /// <summary>
        /// A narrower merge than RetrieveOtherDataField that only takes caption, data type, column
        /// and config, each only when present on the source.
        /// </summary>
        public void RetrieveProperties(DataField src)
        {
            if (!string.IsNullOrEmpty(src.Caption))
                Caption = src.Caption;

            if (src.DataType != null)
                DataType = src.DataType;

            if (src.Column != null)
                Column = src.Column;

            if (src.Config != null)
                Config = src.Config;
        }

        #endregion Set

        public PropertyInfo GetPropertyInfo()
        {
            return _propertyInfo;
        }

        #region Get
        /// <summary>
        /// Null entries sort before all fields and two nulls compare equal. Otherwise the order
        /// follows ascending OrderRange.
        /// </summary>
        private static int CompareFieldsByOrderRange(DataField x, DataField y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }
            if (y == null)
                return 1;
            return x.OrderRange.CompareTo(y.OrderRange);
        }

        /// <summary>
        /// List.Sort is not stable, so fields sharing an OrderRange may change their relative
        /// order.
        /// </summary>
        public static void SortDataFieldsByOrderRange(List<DataField> lst)
        {
            lst.Sort(new System.Comparison<DataField>(CompareFieldsByOrderRange));
        }

        /// <summary>
        /// Uses string.CompareTo, which is culture-sensitive, on the captions of both fields.
        /// </summary>
        private static int CompareFieldsByCaption(DataField x, DataField y)
        {
            return x.Caption.CompareTo(y.Caption);
        }

        public static void SortDataFieldsByCaption(List<DataField> lst)
        {
            lst.Sort(new System.Comparison<DataField>(CompareFieldsByCaption));
        }
        #endregion Get

        #region Virtual
        /// <summary>
        /// Capability flags default to false here, except IsComparer and GetSortable, and
        /// subclasses turn them on by overriding.
        /// </summary>
        protected virtual bool      GetIsNumeric()          {   return false; }
        protected virtual bool      GetAllowCreate()        {   return false; }
        protected virtual bool      GetIsIncreament()       {   return false; }

        protected virtual bool      GetIsComparer()         {   return true; }

        protected virtual bool      GetIsRowImageResource() {   return false;}
        protected virtual bool      GetIsFinderInList()     {   return false; }

        protected virtual bool      GetIsQuickFiltering()   {   return false; }

        protected virtual bool      GetIsConditionField()   {   return false; }

        protected virtual bool      GetIsSimpleList()       {   return false; }

        protected virtual bool      GetIsTotal()            {   return false; }

        protected virtual bool      GetIsHelperSuggestAcceptable() { return false; }

        protected virtual DataFieldSecondaryOrder GetSecondaryOrder() { return DataFieldSecondaryOrder.none; }

        protected virtual DataFieldGetValueOutput   GetValueOutputFormat()
        {   
            return DataFieldGetValueOutput.text; 
        }
        /// <summary>
        /// Only config-defined fields report an in-edit key field name. Every other definition type
        /// gives an empty string.
        /// </summary>
        private string GetIneditKeyFieldName()
        {
            if (DefinitionType == DataFieldDefineType.byConfigDataField)        
                return this.Config.ConfigInEditKeyFieldName; 
            return string.Empty;            
        }
        /// <summary>
        /// A stored width under 25, including the default 0, counts as unset and is replaced by a
        /// type-based width: 100 with no type, 75 for bool or numeric, 150 otherwise. Example:
        /// Width set to 20 on a string field reads back as 150, while 30 reads back as 30.
        /// </summary>
        private int GetWidth()
        {
            if (_width < 25) 
            {   
                if (DataType == null)
                    return 100;
                if (DataType.Equals(typeof(bool)))
                    return 75;
                if (ReflectionUtils.IsNumericDataType(DataType))
                    return 75;
                return 150;
            }
            return _width;            
        }

        private string _descritption = null;
        public void SetDescription(string value) { _descritption = value; }
        /// <summary>
        /// A non-blank value from SetDescription wins. Otherwise the config's description is used,
        /// or an empty string when there is no config.
        /// </summary>
        private string GetDescription()
        {
            if (!string.IsNullOrWhiteSpace(_descritption))
                return _descritption;

            if (Config == null)
                return string.Empty;
            return Config.Description;
        }
        /// <summary>
        /// Collects every source that forbids editing: an autoincrement, expression or read-only
        /// column, or an autoincrement or calculated config. Both Editable and EditableInList
        /// consult it first.
        /// </summary>
        private bool IsNotEditable()
        {
            if (Column != null)
            {
                if (Column.AutoIncrement)
                    return true;
                if (!string.IsNullOrEmpty(Column.Expression))
                    return true;
                if (Column.ReadOnly)
                    return true;
            }
            if (Config != null)
            {
                if (Config.AutoIncreament)
                    return true;
                if (Config.Calculated)
                    return true;
            }
            
            return false;
        }
        protected virtual bool      GetAllowDismiss()       {   return false; }
        protected virtual bool      GetEditable()
        {   
            if (IsNotEditable())
                return false;
            return _editable;
        }
        protected virtual bool      GetEditableInList() {
            if (IsNotEditable())
                return false;
            return _editableInList;
        }
        protected virtual Type      GetDataType()           {   return _dataType;}
        protected virtual GingerValueType          GetValueType()          {   return _valueType; }
        protected virtual IGingerFormatter          GetFormatter()          {   return _formatter; }
        protected virtual bool      GetRequied()            {   return _requied; }
        protected virtual bool      GetIsFormatable()       {   return false; }
        protected virtual bool      GetIsCompaund()         {   return false; }
        protected virtual bool      GetIsContextSender()    {   return false; }
        protected virtual bool      GetIsSeparate()         {   return false; }
        protected virtual bool      GetIsDocumentLink()     {   return false; }
        protected virtual bool      GetIsVirtual()          {   return false; }
        protected virtual bool      GetIsAction()           { return false; }
        protected virtual bool      GetIsColor()            { return false; }
        protected virtual bool      GetCanJump()            { return false; }
        /// <summary>
        /// Feeds GetLockSorting, where returning false locks sorting regardless of the config.
        /// </summary>
        protected virtual bool      GetSortable()           { return true; }

        /// <summary>
        /// Does nothing when Config already exists. A new config always gets the caption, and its
        /// column name depends on DefinitionType. For byConfigDataField or byUnknown the column
        /// name is left unset.
        /// </summary>
        protected void ProduceDefaultConfig()
        {
            if (Config == null)
            {
                Config = new ConfigDataField();
                Config.Caption= Caption;
                if (DefinitionType == DataFieldDefineType.byDataColumn)
                    Config.ColumnName = FieldName;
                else if (DefinitionType == DataFieldDefineType.byConfigParameter)
                {
                    // Every '@' is removed, not just a leading one. For example, "@ClientId"
                    // becomes column name "ClientId".
                    Config.ColumnName = ParameterName.Replace("@", "");
                    Config.ConfigEntityID = _configEntityID;
                    Config.ConfigReferenceID = _configReferenceID;
                }
                else if (DefinitionType == DataFieldDefineType.byPropertyInfo)
                    Config.ColumnName = PropertyInfo.Name;
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so Config, Column, Calculator and Editor are
        /// shared with the original. FieldSet is cleared so the clone is not attached to the
        /// source's set.
        /// </summary>
        protected virtual DataField GetClone()
        {
            DataField clone = MemberwiseClone() as DataField;
            clone.FieldSet = null;
            return clone;
        }

        /// <summary>
        /// Config-defined fields allow nulls when they have no config or their config allows it,
        /// and parameter fields follow the parameter. Every other definition type disallows nulls.
        /// </summary>
        protected virtual bool      GetAllowDBNull()        
        {
            if (DefinitionType == DataFieldDefineType.byConfigDataField)
            {
                if (Config == null)
                    return true;
                return Config.AllowDBNull;
            }
            else if (DefinitionType == DataFieldDefineType.byConfigParameter)
            {
                if (ParameterConfig == null)
                    return false;
                return ParameterConfig.AllowDBNull;
            }
            return false;
        }

        /// <summary>
        /// Empty without a config. ProduceDataColumn uses this expression only when IsCalculating
        /// is also true.
        /// </summary>
        protected virtual string    GetCalculateExpression()         
        {
            if (Config == null)
                return string.Empty;
            return Config.ValueExpression;
        }

        /// <summary>
        /// Key fields are edited as identifiers and all others take direct values.
        /// </summary>
        protected virtual DataFieldEditRule GetEditRule()           
        {
            if (IsKey)
                return DataFieldEditRule.isIdent;
            
            return DataFieldEditRule.valueDirect;
        }
        protected virtual IdentificatorType GetIdentType()          {   return IdentificatorType.none; }
        protected virtual TotalType         GetTotal()              {   return TotalType.none; }
        protected virtual string            GetFormat()             {   return string.Empty; }
        protected virtual object            GetDismissValue()       {   return DBNull.Value; }

        /// <summary>
        /// Filtering is locked only by an explicit config flag and is free without a config.
        /// </summary>
        protected virtual bool              GetLockFiltering()      {   if (Config == null)
                                                                            return false;
                                                                        return Config.LockForFilter; }
        /// <summary>
        /// Sorting is locked when the subclass reports the field as unsortable, or when the config
        /// locks it.
        /// </summary>
        protected virtual bool              GetLockSorting()        {   if (Config == null)
                                                                            return !GetSortable();
                                                                        return !GetSortable() || Config.LockForSort; }
        protected virtual bool              GetLockColorFormatting()         {   return false; }
        protected virtual bool              GetLockColorFormattingCondition()         { return false; }

        private string _contextName = string.Empty;
        bool _hasContextName = false;
        private string _notion = null;
        protected virtual string            GetContextName()
        {
            if (string.IsNullOrWhiteSpace(_contextName))
                return FieldName;
            return _contextName;
        }
        protected virtual bool        GetContextRequied()     { return false; }
        protected virtual bool GetIsArray()         {  return false; }
        /// <summary>
        /// For config-defined fields a non-blank notion from the config wins. Otherwise, and for
        /// every other definition type, the context name is used, which itself falls back to
        /// FieldName.
        /// </summary>
        private string GetNotion()
        {
            if (DefinitionType == DataFieldDefineType.byConfigDataField)
            {
                if (string.IsNullOrWhiteSpace(_notion))
                    return GetContextName();
                return _notion;
            }
            return GetContextName();
        }
        /// <summary>
        /// Prefers the config's value. ProduceDefaultConfig copies the stored parameter IDs into
        /// Config, so for parameter fields both sources agree.
        /// </summary>
        protected virtual int GetReferenceID()
        {
            if (Config == null)
                return _configReferenceID;
            return Config.ConfigReferenceID;
        }
        protected virtual int GetEntityID()
        {
            if (Config == null)
                return _configEntityID;
            return Config.ConfigEntityID;
        }

        /// <summary>
        /// Returns 0 when there is no config, the same as when the config names no component.
        /// </summary>
        protected virtual int GetEditComponentID()
        {
            if (Config != null)
                return Config.SelectValueComponentID;
            return 0;
        }

        protected virtual int GetEditPresentationID()
        {
            if (Config != null)
                return Config.ConfigPresentationID;
            return 0;
        }

        /// <summary>
        /// Equals FieldName unless a subclass overrides it.
        /// </summary>
        protected virtual string GetDataPropertyName()
        {
            return FieldName;
        }

        private IGingerFormatter _formatter;
        private void SetFormatter(IGingerFormatter value)
        {
            _formatter = value;
        }

        private IGingerInEditComponent _inplaceEditor;
        private void SetInplaceEditor(IGingerInEditComponent value)
        {
            _inplaceEditor = value;
        }

        private IGingerInEditComponent GetInplaceEditor()
        {
            return _inplaceEditor;
        }

        /// <summary>
        /// All four checks must pass: a config exists, it is marked calculated, it names a
        /// calculator class, and that class resolves to a type.
        /// </summary>
        protected virtual bool GetIsCustomCalculated()
        {
            if (Config == null)
                return false;

            if (!Config.Calculated)
                return false;

            if (string.IsNullOrEmpty(Config.ValueCalculatorClassName))
                return false;

            if (Type.GetType(Config.ValueCalculatorClassName, false) == null)
                return false;

            return true;
        }

        /// <summary>
        /// Only config- and parameter-defined fields calculate values, and every other type returns
        /// null. If no calculator was created earlier, it is built from the config's class name
        /// when that type implements IValueCalculator. The config's ValueExpression is then
        /// evaluated against the given context.
        /// </summary>
        public virtual object GetCalculatedValue(GingerContext context)
        {
            if (DefinitionType == DataFieldDefineType.byConfigDataField ||
                DefinitionType == DataFieldDefineType.byConfigParameter)
            {
                if (Calculator == null)
                {
                    Type type = Type.GetType(Config.ValueCalculatorClassName);
                    if (ReflectionUtils.InterfaceImplemented(type, typeof(IValueCalculator)))
                    {
                        Calculator = (IValueCalculator)type.GetConstructor(new Type[] { }).Invoke(new object[] { });
                    }
                }
                return Calculator.Calculate(Config.ValueExpression, context);
            }
            return null;
        }

        /// <summary>
        /// Set through SetDefaultValueRuntime. When non-null, it takes priority over every other
        /// default source in both default-value paths.
        /// </summary>
        private object _runtimeDefaultValue = null; 
        public virtual void SetDefaultValueRuntime(object value)
        {
            _runtimeDefaultValue = value;
        }

        /// <summary>
        /// Chooses the source by definition type: the config or parameter default text, the
        /// property's configured default, or a type default for column-based and unknown fields.
        /// All text defaults are converted to the field's type by ConfigurationManager, and it
        /// returns null when no data type is known.
        /// </summary>
        protected virtual object GetDefaultValue()
        {
            if (DataType == null)
                return null;
            if (DefinitionType == DataFieldDefineType.byConfigDataField)
                return ConfigurationManager.GetDefaultValueOfType(DataType, Config.DefaultValue);
            else if (DefinitionType == DataFieldDefineType.byConfigParameter)
                return ConfigurationManager.GetDefaultValueOfType(DataType, ParameterConfig.DefaultValue);
            else if (DefinitionType == DataFieldDefineType.byPropertyInfo)
            {
                object defValue = ReflectionUtils.PropertyDefaultValueConfigurated(PropertyInfo);
                if (defValue == null)
                    return ConfigurationManager.GetDefaultValueOfType(PropertyInfo.PropertyType, string.Empty);
                else
                    return defValue;
            }
            else if (DefinitionType == DataFieldDefineType.byDataColumn)
                return ConfigurationManager.GetDefaultValueOfType(Column.DataType, string.Empty);
            else
                return ConfigurationManager.GetDefaultValueOfType(DataType, string.Empty);
        }

        /// <summary>
        /// With a FieldSet, resolution goes through GetDefaultValue(appManager), which checks the
        /// runtime default first anyway. The FieldSet therefore only adds the
        /// Config.ValueExpression step before the type-based default.
        /// </summary>
        private object GetPropertyValueOfDefult()
        {
            if (FieldSet != null)
                return GetDefaultValue(FieldSet.AppManager);

            if (_runtimeDefaultValue != null)
                return _runtimeDefaultValue;

            return GetDefaultValue();
        }

        /// <summary>
        /// The order is the runtime default, then the config's ValueExpression converted to the
        /// data type, then the definition-based default.
        /// </summary>
        public virtual object GetDefaultValue(GingerAppManager appManager)
        {
            if (_runtimeDefaultValue != null)
                return _runtimeDefaultValue;
            
            if (Config != null && !string.IsNullOrWhiteSpace(Config.ValueExpression))
                return ConfigurationManager.GetDefaultValueOfType(DataType, Config.ValueExpression);

            return GetDefaultValue();
        }

        /// <summary>
        /// Produces a plain column with name, type and caption. An expression is added only for
        /// custom-calculated fields with a non-blank expression, and unlike ToDataColumn it sets
        /// neither AllowDBNull nor autoincrement.
        /// </summary>
        public DataColumn ProduceDataColumn()
        {
            DataColumn col = new DataColumn(FieldName, DataType);

            if (IsCalculating && !string.IsNullOrWhiteSpace(CalculateExpression))
                col.Expression = CalculateExpression;

            col.Caption = Caption;

            return col;
        }

        /// <summary>
        /// Null without a config; otherwise the config resolves its own command.
        /// </summary>
        public ConfigCommand GetIneditCommandConfig()
        {
            if (Config == null)
                return null;
            return Config.GetIneditCommandConfig();
        }

        public DataField Clone()
        {
            return GetClone();
        }

        /// <summary>
        /// Example: reference 0 with entity 0 gives none, reference 0 with entity 7 gives
        /// entityManager, and reference 3 with any entity gives referenceBook. Reference 0 with a
        /// negative entity also falls through to referenceBook.
        /// </summary>
        public virtual CompaundSelectType GetCompaundSelectorType()
        {
            if (GetReferenceID() == 0 && GetEntityID() == 0)
                return CompaundSelectType.none;

            if (GetReferenceID() == 0 && GetEntityID() > 0)
                return CompaundSelectType.entityManager;

            return CompaundSelectType.referenceBook;
        }

        public virtual bool IsEntity { get { return false; } }

        public virtual bool IsCheckBox { get { return false; } }

        public int GetSelectorReferenceID()
        {
            return GetReferenceID();
        }

        public int GetSelectorEntityID()
        {
            return  GetEntityID();
        }

        public int GetSelectorPresentationID()
        {
            return GetEditPresentationID();
        }

        public int GetSelectorComponentID()
        {
            return GetEditComponentID();
        }

        public virtual int GetContextEntityID()
        {
            return GetEntityID();
        }
        #endregion

        #region Calculation
        #endregion Calculation

        #region Procedure
        /// <summary>
        /// AllowDBNull is the negation of Requied. Autoincrement is set only for the two identifier
        /// types below, and any other identifier type leaves it off. When setAsMappingField is
        /// true, DataUtils links the new column back to this field.
        /// </summary>
        public virtual DataColumn ToDataColumn(bool setAsMappingField = true)
        {
            DataColumn outDC = new DataColumn(FieldName, DataType);
            outDC.AllowDBNull = !Requied;
            outDC.Caption = Caption;

            if (Config != null && Config.AutoIncreament)
            {
                if (Config.IdentType == IdentificatorType.externalAutoincreament)
                {
                    outDC.AutoIncrement = true;
                    // A seed and step of -1 make the table generate -1, -2, -3 and so on for new
                    // rows. Internal identifiers count 1, 2, 3 instead.
                    outDC.AutoIncrementSeed = -1;
                    outDC.AutoIncrementStep = -1;
                }
                else if (Config.IdentType == IdentificatorType.internalAutoincreament)
                {
                    outDC.AutoIncrement = true;
                    outDC.AutoIncrementSeed = 1;
                    outDC.AutoIncrementStep = 1;
                }
            }

            if (setAsMappingField)
                DataUtils.MapDataFieldToColumn(outDC, this);

            return outDC;
        }

        public virtual void ApplyAppManager(GingerAppManager appManager)
        {
        }

        /// <summary>
        /// Null and DBNull both display as an empty string, and everything else uses its ToString
        /// text.
        /// </summary>
        public virtual string GetDisplayValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))
                return string.Empty;
            return val.ToString();
        }

        /// <summary>
        /// The base class accepts every value with an empty message. Subclasses narrow this.
        /// </summary>
        public virtual bool ValidateValue(object val, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// The base class returns the input text unchanged as the parsed value and always reports
        /// success.
        /// </summary>
        public virtual bool ParseStringValue(string inputValue, out object parsedValue)
        {
            parsedValue = inputValue;
            return true;
        }

        /// <summary>
        /// Empty unless the field came from a parameter configuration.
        /// </summary>
        public string GetContextDependenceName()
        {
            if (ParameterConfig == null)
                return string.Empty;
            return ParameterConfig.ContextDependance;
        }

        public int GetDefaultValueCommandID()
        {
            if (ParameterConfig == null)
                return 0;
            return ParameterConfig.GetDefaultValueCommandID;
        }

        /// <summary>
        /// Wraps the value in a new context keyed by FieldName.
        /// </summary>
        public virtual GingerContext GetContext(object val)
        {
            return new GingerContext(FieldName, val);
        }

        public virtual object GetKeyValue(object val)
        {
            return val;
        }

        public virtual object GetObject(object val)
        {
            return val;
        }

        /// <summary>
        /// An assigned Editor handles the call alone. Otherwise the field needs a FieldSet, a
        /// config with a non-zero command ID, and a context holding the key field. The app manager
        /// then runs that command with the key value from the context and the edited value.
        /// </summary>
        public virtual bool ExecuteInEdit(object val, GingerContext context)
        {
            if (Editor != null)
            {
                return Editor.Execute(val, context);
            }
            if (FieldSet == null)
                return false;
            if (Config == null)
                return false;
            if (Config.ConfigInEditCommandID == 0)
                return false;
            if (context.Contains(Config.ConfigInEditKeyFieldName) == false)
                return false;
            return FieldSet.AppManager.ExecuteInplaceEdit(Config.ConfigInEditCommandID, context[Config.ConfigInEditKeyFieldName], val);
        }

        public virtual bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
        {   
            return false;
        }

        /// <summary>
        /// Returns null for a null or detached row, or when the row's table has no column named
        /// FieldName.
        /// </summary>
        public virtual object GetValue(DataRow row)
        {
            if (row == null)    
                return null;
            
            if (row.RowState == DataRowState.Detached)
                return null;
            int index = row.Table.Columns.IndexOf(FieldName);
            if (index >= 0)
                return row[index];
            return null;
        }

        /// <summary>
        /// Looks up FieldName in the context and returns null when the context is null or lacks
        /// that name.
        /// </summary>
        public virtual object GetValue(IGingerValuesContext context)
        {
            if (context == null)    
                return null;
            
            if (context.Contains(FieldName))
                return context[FieldName];
            return null;
        }

        /// <summary>
        /// Reads the controller registered under FieldName and returns its Value.
        /// </summary>
        public virtual object GetValue(ValueControllerSet vcs)
        {
            if (vcs == null)
                return null;
            return vcs[FieldName].Value;
        }
        
        /// <summary>
        /// Compares display strings, not raw values, so numbers order as text: 10 sorts before 9
        /// because "10" precedes "9".
        /// </summary>
        public virtual int Compare(DataRow x, DataRow y)
        {
            return this.GetDisplayValue(x[FieldName]).CompareTo(this.GetDisplayValue(y[FieldName]));
        }
        public virtual int Compare(IGingerData x, IGingerData y)
        {
            return this.GetDisplayValue(x.GetValue(this)).CompareTo(this.GetDisplayValue(y.GetValue(this)));
        }

        /// <summary>
        /// Null or DBNull gives an empty array, and any other value a one-element array of its
        /// text.
        /// </summary>
        public virtual string[] ToStringArray(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))
                return new string[] {};
            return new string[] { val.ToString() };
        }

        /// <summary>
        /// A missing column or detached row yields null and so an empty string. A DBNull cell also
        /// ends up empty through GetDisplayValue.
        /// </summary>
        public virtual string GetDisplayValueFromRow(DataRow row)
        {
            object val = GetValue(row);
            if (val == null)
                return string.Empty;
            return GetDisplayValue(val);
        }

        /// <summary>
        /// Empty when the context lacks FieldName; otherwise formats the context value.
        /// </summary>
        public virtual string GetDisplayValueFromContext(IGingerValuesContext context)
        {
            if (context.Contains(FieldName))
                return GetDisplayValue(context[FieldName]);
            return string.Empty;
        }

        /// <summary>
        /// The base class never finds a match and returns -1.
        /// </summary>
        public virtual int FindInList(IGingerDataObjectsCollection collection, string pattern, int startIndex = 0)
        {
            return -1;
        }

        /// <summary>
        /// The base class reports no test results.
        /// </summary>
        public virtual ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            return new ConfigTestingResult[] { };
        }

        #endregion Procedure
    }

    /// <summary>
    /// Wraps a field that may be missing. Caption comes from the field when present, otherwise from
    /// the fallback caption given to the string constructor.
    /// </summary>
    public class DataFieldHandler
    {
        private DataField _field;
        /// <summary>
        /// Empty unless the string constructor is used, so a handler built from a null field
        /// reports an empty caption.
        /// </summary>
        private string _fieldIsNullCaption = string.Empty;

        public DataFieldHandler(string fieldIsNullCaption)
        {
            _fieldIsNullCaption = fieldIsNullCaption;
        }
        public DataFieldHandler(DataField df)
        {
            _field = df;
        }
        public DataField Field {  get { return _field; } }

        public string Caption
        {
            get
            {
                if (_field != null)
                    return _field.Caption;
                return _fieldIsNullCaption;
            }
        }
    }
}
