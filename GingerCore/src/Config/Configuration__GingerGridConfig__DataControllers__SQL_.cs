/*
 * Describes configuration items and their editable properties. ConfigComponentProperty keeps one
 * property's value as a string next to its metadata, converts it on demand to enum, numeric,
 * DateTime or bool values, and uses its owning PropertiesSet for reflection lookups and error
 * reporting. ConfigDataListController and ConfigDataTableController refer to commands by integer
 * ID, and 0 means none; each ID is resolved through ConfigManager.Commands when validating,
 * initialising or testing. ConfigDataField describes one data column: it resolves its field class
 * and entity lazily, validates its references and attaches itself to a DataColumn through
 * ExtendedProperties so it can be read back from that column later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;

namespace GingerCore.Config
{
    /// <summary>
    /// One configurable property as held by a ConfigComponentPropertiesSet. The value is always
    /// stored as a string and only converted when read through GetValue. Most classification checks
    /// return false unless PropertiesSet is assigned, so the owning set must be attached before
    /// those checks mean anything.
    /// </summary>
    public class ConfigComponentProperty
    {
        /// <summary>
        /// Свойство конфигурации для приложения
        /// </summary>

        public string PropertyName { get; set; }
        /// <summary>
        /// An empty value here makes DisplayName fall back to PropertyName.
        /// </summary>
        string _displayName;
        /// <summary>
        /// Kept in step with _basePropertyName only by SetBasePropertyName; assigning the name
        /// field directly would leave this flag stale.
        /// </summary>
        bool _haveBasePropery;
        string _basePropertyName;

        /// <summary>
        /// The setter goes through SetBasePropertyName so HaveBaseProperty is recomputed on every
        /// assignment.
        /// </summary>
        public string BaseProperyName { get { return _basePropertyName; } set { SetBasePropertyName(value); } }
        public bool HaveBaseProperty { get { return GetHaveBaseProperty(); } }

        public bool HaveDisplayMethod { get; set; }
        public AccessMode Access { get; set; }
        public Type DataType { get; set; }

        public Type ConfigType { get; set; }

        

        string _propertyValue;

        /// <summary>
        /// Free text shown when the value is absent. GetMissingValueText can replace an empty value
        /// here with a text built from PropertyValueDefault.
        /// </summary>
        string _missingValueText;

       

        public Type SelectTypeFilter { get; set; }
        public string SelectFileFilter { get; set; }
        public string SelectContext { get; set; }
        public string TypeNameStorePropertyName { get; set; }

        /// <summary>
        /// An explicit text wins. Otherwise a non-null default is turned into a hint, for example
        /// default 5 gives "5 - by default". With no text and no default, the stored null or empty
        /// text is returned as it is.
        /// </summary>
        private string GetMissingValueText()
        {
            if (string.IsNullOrEmpty(_missingValueText))
            {
                if (this.PropertyValueDefault != null)
                {
                    return this.PropertyValueDefault.ToString() + " - by default";
                }
                else
                {
                    return _missingValueText;
                }
            }
            else
            {
                return _missingValueText;
            }
        }

        /// <summary>
        /// Falls back to PropertyName when no display name was set, so an unset name still shows
        /// something readable.
        /// </summary>
        private string GetDisplayName()
        {
            if (string.IsNullOrEmpty(_displayName))
            {
                return PropertyName;
            }
            else
            {
                return _displayName;
            }
        }

        private bool GetHaveBaseProperty()
        {
            return _haveBasePropery;
        }

        /// <summary>
        /// Raw string form of the value; typed reads go through GetValue(Type), which also supplies
        /// fallbacks for empty or unparsable text.
        /// </summary>
        public string PropertyValue
        {
            get
            {
                return _propertyValue;
            }
            set
            {
                _propertyValue = value;
            }
        }
        public object PropertyValueDefault { get; set; }
        public string DisplayName { get { return GetDisplayName(); } set { _displayName = value; } }
        public string Description { get; set; }

        public bool Exists { get; set; }

        public bool Requied { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// Disposable and DisposeValue work as a pair: SetDisposeValue writes DisposeValue into
        /// PropertyValue only when Disposable is true.
        /// </summary>
        public bool Disposable { get; set; }
        public object DisposeValue { get; set; }

        public int Order { get; set; }

        public string MissingValueText
        {
            get
            {
                return _missingValueText;
            }
            set
            {
                _missingValueText = value;
            }
        }

        public string InvokeMethodOnChange { get; set; }
        public string GetValuesMethodName { get; set; }
        public bool GetValuesMethodNameExactly { get; set; }
        public bool HaveSuggestStrings { get; set; }
        public ConfigComponentPropertiesSet PropertiesSet { get; set; }

        /// <summary>
        /// The constructor sets DataType to typeof(object), so this normally takes the typed path.
        /// For object the chain in GetValue(Type) ends by returning the raw string anyway, unless
        /// the value is empty and the default's runtime type is exactly object.
        /// </summary>
        public object GetValue()
        {
            if (DataType == null)
            {
                return PropertyValue;
            }
            else
            {
                return GetValue(DataType);
            }
        }

        /// <summary>
        /// The checks run in a fixed order: default, enum, numeric, DateTime, bool, then raw
        /// string. The default is used only when the value is empty and the default's runtime type
        /// equals targetType exactly. For example, an int default with targetType long is skipped,
        /// and the empty text then parses to 0L.
        /// </summary>
        public object GetValue(Type targetType)
        {
            if (string.IsNullOrEmpty(this.PropertyValue) && this.PropertyValueDefault != null)
            {
                if (this.PropertyValueDefault.GetType().Equals(targetType))
                {
                    return this.PropertyValueDefault;
                }
            }
            // An empty value yields the member whose value is 0 if one is defined, otherwise the
            // first entry of Enum.GetValues, which is ordered by underlying value. Text that
            // Enum.Parse rejects also falls back to that first entry instead of throwing.
            if (targetType.IsEnum)
            {
                if (string.IsNullOrEmpty(this.PropertyValue))
                {
                    if (Enum.IsDefined(targetType, 0))
                    {
                        return Enum.Parse(targetType, "0");
                    }
                    else
                    {
                        return Enum.GetValues(targetType).GetValue(0);
                    }
                }
                try
                {
                    return Enum.Parse(targetType, this.PropertyValue);
                }
                catch
                {
                    return Enum.GetValues(targetType).GetValue(0);
                }
            }
            // Integer-like types are split into long and everything else. Every other integer type
            // comes back as a boxed int rather than the requested type, so callers unboxing to
            // short or byte receive an int. Non-integer numerics come back as double.
            if (ReflectionUtils.IsNumericDataType(targetType))
            {
                if (ReflectionUtils.IsIntegerDataType(targetType))
                {
                    if (targetType.Equals(typeof(long)))
                    {
                        // TryParse leaves valLong at 0 on failure, so empty or invalid text gives
                        // 0L.
                        long.TryParse(this.PropertyValue, out long valLong);
                        return valLong;
                    }
                    if (int.TryParse(this.PropertyValue, out int valInt))
                    {
                        return valInt;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // double.TryParse uses the current culture, so the decimal separator in the
                    // stored text must match it. Failure gives 0d.
                    if (double.TryParse(this.PropertyValue, out double valDbl))
                    {
                        return valDbl;
                    }
                    else
                    {
                        return 0d;
                    }
                }
            }
            // Unparsable or empty text gives the current time, so repeated reads of an empty value
            // return different results.
            if (targetType.Equals(typeof(DateTime)))
            {
                if (DateTime.TryParse(this.PropertyValue, out DateTime dtValue))
                {
                    return dtValue;
                }
                else
                {
                    return DateTime.Now;
                }
            }
            // Only text that bool.TryParse accepts ("true" or "false" in any case) counts;
            // anything else, including empty or "1", yields false.
            if (targetType.Equals(typeof(bool)))
            {
                if (bool.TryParse(this.PropertyValue, out bool boolValue))
                {
                    return boolValue;
                }
                else
                {
                    return false;
                }
            }
            return this.PropertyValue;
        }

        /// <summary>
        /// Returns true only when the property is disposable and DisposeValue could be written. If
        /// DisposeValue is null, ToString throws; the message goes to PropertiesSet when one is
        /// attached, and the method returns false with PropertyValue unchanged.
        /// </summary>
        public bool SetDisposeValue()
        {
            if (!Disposable)
            {
                return false;
            }
            try
            {
                PropertyValue = DisposeValue.ToString();
                return true;
            }
            catch (System.Exception ex)
            {
                if (PropertiesSet != null)
                {
                    PropertiesSet.SendErrorMessage(ex.Message);
                }
            }
            return false;

        }

        /// <summary>
        /// The single place that keeps HaveBaseProperty consistent: a null or empty name clears the
        /// flag, any other text sets it.
        /// </summary>
        public void SetBasePropertyName(string value)
        {
            _basePropertyName = value;
            _haveBasePropery = !string.IsNullOrEmpty(_basePropertyName);
        }

        public bool NativeInfoSource { get; set; }

        /// <summary>
        /// True only for a ConfigType that derives from ConfigItem, not ConfigItem itself, and only
        /// while attached to a PropertiesSet. IsConfigIDCollection, IsLink and IsConfigReference
        /// all build on this check.
        /// </summary>
        private bool IsConfigItemConfigType()
        {
            if (PropertiesSet == null)
            {
                return false;
            }
            if (ConfigType == null)
            {
                return false;
            }
            return ConfigType.IsSubclassOf(typeof(ConfigItem));
        }

        /// <summary>
        /// Matches only a generic ConfigType whose direct base type is Dictionary&lt;int,
        /// ConfigItem&gt;; a type deriving from it through another level returns false.
        /// </summary>
        public bool IsConfigItemDictionary()
        {
            if (PropertiesSet == null)
            {
                return false;
            }
            if (ConfigType == null)
            {
                return false;
            }
            if (!ConfigType.IsGenericType)
            {
                return false;
            }
            return ConfigType.BaseType == typeof(Dictionary<int, ConfigItem>);
        }

        /// <summary>
        /// A ConfigItem reference stored as a string holds several IDs, which ValueAsIDCollection
        /// parses into an int array.
        /// </summary>
        public bool IsConfigIDCollection()
        {
            if (!IsConfigItemConfigType())
            {
                return false;
            }
            if (this.DataType.Equals(typeof(string)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A ConfigItem reference stored as an int holds one ID, which ValueAsID reads. String
        /// storage is excluded first, and any DataType other than int returns false.
        /// </summary>
        public bool IsLink()
        {
            if (!IsConfigItemConfigType())
            {
                return false;
            }
            if (this.DataType.Equals(typeof(string)))
            {
                return false;
            }
            if (this.DataType.Equals(typeof(int)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike IsLink and IsConfigIDCollection, this ignores DataType and accepts any
        /// ConfigItem-typed property.
        /// </summary>
        public bool IsConfigReference()
        {
            return IsConfigItemConfigType();
        }
        /// <summary>
        /// A single-ID link whose ConfigType is exactly ConfigImageResource; subclasses do not
        /// match.
        /// </summary>
        public bool IsImageResource()
        {
            if (!IsLink())
            {
                return false;
            }
            return this.ConfigType.Equals(typeof(ConfigImageResource));
        }
        /// <summary>
        /// A single-ID link whose ConfigType is exactly ConfigCommand.
        /// </summary>
        public bool IsCommand()
        {
            if (!IsLink())
            {
                return false;
            }
            return this.ConfigType.Equals(typeof(ConfigCommand));
        }

        /// <summary>
        /// True only when the item being edited in the owning set is exactly a ConfigCommand and
        /// this property is its "CommandText"; the name comparison is case-sensitive.
        /// </summary>
        public bool IsCommandText()
        {
            if (this.PropertiesSet != null && this.PropertiesSet.ConfigItemInEdit != null)
            {
                if (this.PropertiesSet.ConfigItemInEdit.GetType().Equals(typeof(ConfigCommand)))
                {
                    if (this.PropertyName.Equals("CommandText"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The string form of an ID collection is decoded by ConfigIDCollection, pairing with
        /// IsConfigIDCollection.
        /// </summary>
        public int[] ValueAsIDCollection()
        {
            return ConfigIDCollection.ParseSerializeString(PropertyValue);
        }

        /// <summary>
        /// Empty or non-numeric text gives 0, the same value that ConfigDisposable(0) properties
        /// use to mean that no item is linked.
        /// </summary>
        public int ValueAsID()
        {
            if (string.IsNullOrEmpty(PropertyValue))
            {
                return 0;
            }
            if (int.TryParse(PropertyValue, out int ValueAsID))
            {
                return ValueAsID;
            }
            return 0;
        }

        /// <summary>
        /// Defaults both types to object so GetValue and the Is... checks can call Equals on them
        /// without a null check, unless a caller later assigns null.
        /// </summary>
        public ConfigComponentProperty()
        {
            DataType = typeof(object);
            ConfigType = typeof(object);
        }

        /// <summary>
        /// Finds the reflected property behind this entry through PropertiesSet and reads its
        /// ConfigGetSuggestListMethodAttribute. Depending on the attribute's method, it returns the
        /// attribute's literal parameters or the column names of a command's native info. Every
        /// unmatched case and every failed lookup ends in an empty array, never null.
        /// </summary>
        public string[] GetSuggestStrings(GingerAppManager appManager)
        {
            if (PropertiesSet == null)
            {
                return new string[0];
            }
            PropertyInfo refP = PropertiesSet.FindPropertyInfo(PropertyName);
            if (refP == null)
            {
                return new string[0];
            }
            if (!ReflectionUtils.AttributeExists(refP, typeof(ConfigGetSuggestListMethodAttribute)))
            {
                return new string[0];
            }
            ConfigGetSuggestListMethodAttribute att = refP.GetCustomAttribute(typeof(ConfigGetSuggestListMethodAttribute)) as ConfigGetSuggestListMethodAttribute;
            if (att.Method == ConfigGetSuggestListMethodAttribute.SuggestListMethod.values)
            {
                return att.Parameters;
            }
            else if (att.Method == ConfigGetSuggestListMethodAttribute.SuggestListMethod.fielsOfCommand)
            {
                // Parameters[0] names another property in the same set whose value is the command
                // ID, for example a sibling property holding "12" gives the columns of command 12.
                // Text that does not parse falls through to the empty result.
                if (int.TryParse(PropertiesSet.GetValue(att.Parameters[0]), out int cmdId))
                {
                    NativeInfoColumn[] nic = appManager.GetNativeInfoColumns(cmdId);
                    string[] names = new string[nic.Length];
                    for (int i = 0; i < nic.Length; i++)
                    {
                        names[i] = nic[i].ColumnName;
                    }
                    return names;
                }
            }
            else if (att.Method == ConfigGetSuggestListMethodAttribute.SuggestListMethod.fieldsOfDataController)
            {
                // The owning item's own ID is looked up among the data table controllers, and the
                // columns come from that controller's select-all command. An ID of 0 or less, or
                // an unknown ID, yields an empty array.
                int parenCfgId = PropertiesSet.GetConfigID();
                if (parenCfgId > 0 && appManager.ConfigManager.DataTableControllers.Exists(parenCfgId))
                {
                    ConfigDataTableController dtc = appManager.ConfigManager.DataTableControllers.Find(parenCfgId);
                    NativeInfoColumn[] nic = appManager.GetNativeInfoColumns(dtc.CommandSelectID);
                    string[] names = new string[nic.Length];
                    for (int i = 0; i < nic.Length; i++)
                    {
                        names[i] = nic[i].ColumnName;
                    }
                    return names;
                }
            }
            else if (att.Method == ConfigGetSuggestListMethodAttribute.SuggestListMethod.fieldsOfDocument)
            {
                // The same lookup as for controllers, but among documents and using the document's
                // select-row command instead.
                int parenCfgId = PropertiesSet.GetConfigID();
                if (parenCfgId > 0 && appManager.ConfigManager.Documents.Exists(parenCfgId))
                {
                    ConfigDocument dtc = appManager.ConfigManager.Documents.Find(parenCfgId);
                    NativeInfoColumn[] nic = appManager.GetNativeInfoColumns(dtc.CommandSelectRowID);
                    string[] names = new string[nic.Length];
                    for (int i = 0; i < nic.Length; i++)
                    {
                        names[i] = nic[i].ColumnName;
                    }
                    return names;
                }
            }
            return new string[0];
        }
    }

    /// <summary>
    /// A list-type controller whose fields are kept as a string collection of ConfigDataField IDs
    /// in DataFieldsID.
    /// </summary>
    public class ConfigDataListController : ConfigGingerComponent, IConfigController
    {
        public ConfigDataFieldSet GetConfigDataFieldSet()
        {
            // Builds the field set from the stored ID string, passing the property name and this
            // item so the set knows where the IDs come from.
            return new ConfigDataFieldSet(this.DataFieldsID, "DataFieldsID", this);
        }
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool AllowAdd { get; set; }
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool AllowUpdate { get; set; }
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool AllowDelete { get; set; }
        [Configurable(typeof(ConfigDataField))]
        public string DataFieldsID { get; set; }

        [Configurable]
        public DataLoadModel LoadModel { get; set; }
        [Configurable]
        public string KeyFieldName { get; set; }
        /// <summary>
        /// ConfigDisposable(0) gives 0, meaning no command, as the value to reset to.
        /// </summary>
        [Configurable(typeof(ConfigCommand)), ConfigDisposable(0)]
        public int SelectCommandID { get; set; }
        /// <summary>
        /// Exposes SelectCommandID under the name CommandSelectID, read-only.
        /// </summary>
        public int CommandSelectID { get => SelectCommandID; }
        public ControllerType Category
        {
            get
            {
                return ControllerType.list;
            }
        }
    }


    /// <summary>
    /// Table controller whose select-all command is mandatory. The row, insert, update and delete
    /// command IDs inherited from ConfigDataSingleController are optional, with 0 meaning not set.
    /// </summary>
    public class ConfigDataTableController : ConfigDataSingleController, IConfigController
    {
        
        /// <summary>
        /// The listed property names are reported as hidden configuration properties for this
        /// controller type.
        /// </summary>
        protected override string[] GetHiddenConfigProperties()
        {
            return new string[] { "UseInsertCommandWithReturnID" };
        }

        [Configurable]
        [ConfigImportant]
        [ConfigOrder(107)]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Имя таблицы")]
        [PropertyDescription("Имя создаваемого объекта DataTable")]
        public string TableName { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigOrder(108)]
        [PropertyDisplayName("Загрузка")]
        [PropertyDescription("Модель загрузки данных")]
        public DataLoadModel LoadModel { get; set; }

        /// <summary>
        /// ConfigGetListMethod refers to GetSelectCommandsList by its name as a string, so renaming
        /// that method breaks the lookup.
        /// </summary>
        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.select), ConfigDisposable(0), ConfigOrder(201), ConfigCreateNewRequied, ConfigImportant]
        [PropertyDisplayName("Команда - получение всех строк")]
        [ConfigGetListMethod("GetSelectCommandsList", false)]
        public int CommandSelectID { get; set; }

        [Configurable]
        [ConfigDisposable("")]
        [SelectType(typeof(IGingerDataRowsCollection))]
        public string ViewCollectionType { get; set; }

        public ControllerType Category
        {
            get
            {
                return ControllerType.table;
            }
        }

        /// <summary>
        /// Selecting is allowed only when the ID is non-zero and the command still exists in
        /// ConfigManager.Commands.
        /// </summary>
        public override bool AllowSelect()
        {
            if (CommandSelectID == 0)
            {
                return false;
            }
            if (!ConfigManager.Commands.Exists(CommandSelectID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Context is required exactly when the detected select command declares parameters; no
        /// detectable command means none is needed.
        /// </summary>
        public bool ContextRequied()
        {
            ConfigCommand cmd = DetectSelectCommand();
            if (cmd == null)
            {
                return false;
            }
            return cmd.ParametersExists();

        }

        /// <summary>
        /// Rebuilds the property set of the extended controller type from its serialized
        /// ControllerProperties. It then returns the first command-typed property, in set order,
        /// that resolves to an existing select command. When none qualifies it falls back to
        /// CommandSelectID, which can still be null if that ID is unknown.
        /// </summary>
        public ConfigCommand DetectSelectCommand()
        {
            if (string.IsNullOrEmpty(ControllerTypeName))
            {
                return null;
            }
            ConfigComponentPropertiesSet cProp = new ConfigComponentPropertiesSet();
            cProp.Retrieve(ControllerTypeName);
            cProp.SetSerializeString(ControllerProperties);
            for (int i = 0; i < cProp.Count; i++)
            {
                if (cProp[i].ConfigType == typeof(ConfigCommand))
                {
                    if (int.TryParse(cProp[i].PropertyValue, out int CommandID))
                    {
                        ConfigCommand cCmd = ConfigManager.Commands.Find(CommandID);
                        if (cCmd != null)
                        {
                            if (cCmd.Method == CommandMethod.select)
                            {
                                return cCmd;
                            }
                        }
                    }
                }
            }
            return ConfigManager.Commands.Find(CommandSelectID);
        }

        /// <summary>
        /// Only the select-all command decides the result. The optional commands are checked only
        /// when their ID is above 0, and a missing optional command writes an error without making
        /// validation fail.
        /// </summary>
        public override bool Validate()
        {
            Validated = false;
            if (ConfigManager.Commands.Exists(CommandSelectID))
            {
                Validated = true;
            }
            else
            {
                WriteError("Config information for select command with ID#" + CommandSelectID.ToString() + " not found");
                Validated = false;
            }
            if (CommandSelectRowID > 0)
            {
                if (!ConfigManager.Commands.Exists(CommandSelectRowID))
                {
                    WriteError("Config information for select row command with ID#" + CommandSelectRowID.ToString() + " not found");
                    
                }
            }
            if (CommandInsertID > 0)
            {
                if (!ConfigManager.Commands.Exists(CommandInsertID))
                {
                    WriteError("Config information for insert command with ID#" + CommandInsertID.ToString() + " not found");

                }
            }
            if (CommandUpdateID > 0)
            {
                if (!ConfigManager.Commands.Exists(CommandUpdateID))
                {
                    WriteError("Config information for update command with ID#" + CommandUpdateID.ToString() + " not found");

                }
            }
            if (CommandDeleteID > 0)
            {
                if (!ConfigManager.Commands.Exists(CommandDeleteID))
                {
                    WriteError("Config information for delete command with ID#" + CommandDeleteID.ToString() + " not found");

                }
            }
            return Validated;
        }

        /// <summary>
        /// A missing select command raises a warning and returns true without running the base
        /// initialisation. A command with the wrong method only warns, and its connector is still
        /// copied when this controller has none.
        /// </summary>
        public override bool PerformInital()
        {
            ConfigCommand cmd = ConfigManager.Commands.Find(this.CommandSelectID);
            if (cmd == null)
            {
                ConfigManager.RaiseMessageWarning("Main command for select missing");
                return true;
            }
            if (cmd.Method != CommandMethod.select)
            {
                ConfigManager.RaiseMessageWarning("Main command select method requied");
            }
            if (this.DataConnectorID == 0)
            {
                this.DataConnectorID = cmd.DataConnectorID;
            }
            return base.PerformInital();
        }
        
        /// <summary>
        /// Avoids repeating the word when DisplayName already contains "таблица", compared
        /// case-insensitively in the current culture. For example, "Orders" with a child controller
        /// type gives "Orders - таблица дочерняя ", trailing space included. Non-child controllers
        /// append the display name of LoadModel instead.
        /// </summary>
        public override string GetDevelopmentName()
        {
            bool isChild = ReflectionUtils.InterfaceImplemented(this.ControllerTypeName, typeof(IChildDataController));
            if (this.DisplayName.Contains("таблица", StringComparison.CurrentCultureIgnoreCase))
            {
                if (isChild)
                {
                    return DisplayName + " дочерняя ";
                }
                else
                {
                    return DisplayName + " " + ConfigurationManager.GetLoadModelDisplayName(LoadModel);
                }
            }
            else
            {
                if (isChild)
                {
                    return DisplayName + " - таблица дочерняя ";
                }
                else
                {
                    return DisplayName + " - таблица " + ConfigurationManager.GetLoadModelDisplayName(LoadModel);
                }
            }
        }

        /// <summary>
        /// Offers only select-method commands belonging to this controller's DataConnectorID, so
        /// the connector must be set for the list to be meaningful.
        /// </summary>
        public ConfigItem[] GetSelectCommandsList()
        {
            return this.ConfigManager.GetCommands(this.DataConnectorID, CommandMethod.select);
        }

        /// <summary>
        /// The primary key field is removed from the field set before parameters are derived, so it
        /// does not become a parameter of the insert or update commands.
        /// </summary>
        [Configurable]
        public void SetParametersNameFromDataFields()
        {
            ConfigDataFieldSet dfs = this.GetDataFieldSet();
            if (dfs.Contains(this.PrimaryKey))
            {
                dfs.Remove(this.PrimaryKey);
            }
            this.ConfigManager.UpdateCommandParametersFromConfigDataFields(this.GetInsertCommand(), dfs);
            this.ConfigManager.UpdateCommandParametersFromConfigDataFields(this.GetUpdateCommand(), dfs);
        }

        /// <summary>
        /// Collects critical and warning results instead of stopping at the first problem. When the
        /// extended type cannot be resolved, that result is returned at once. Otherwise the type is
        /// created through its parameterless constructor and asked for its own results if it
        /// implements ITestable.
        /// </summary>
        public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            List<ConfigTestingResult> tests = new List<ConfigTestingResult>();

            if (!this.ConfigManager.Commands.Exists(this.CommandSelectID))
            {
                tests.Add(new ConfigTestingResult(MessageLevel.critical, this, "Обязательная команда выбора всех строк не существует."));
            }
            if (string.IsNullOrWhiteSpace(TableName))
            {
                tests.Add(new ConfigTestingResult(MessageLevel.critical, this, "Не указано имя таблицы"));
            }
            if (this.ConfigManager.Commands.Exists(this.CommandInsertID) || this.ConfigManager.Commands.Exists(this.CommandUpdateID))
            {
                if (!this.ConfigManager.Commands.Exists(this.CommandSelectRowID))
                {
                    tests.Add(new ConfigTestingResult(MessageLevel.warning, this, "Рекомендуется установить команду обновления строки т.к. есть команды добавления или изменения"));
                }
            }

            Type type = this.GetExtendedConfigurableType();
            if (type == null)
            {
                tests.Add(new ConfigTestingResult(MessageLevel.critical, this, "Не удалось получить тип"));
                return tests.ToArray();
            }
            try
            {
                // GetConstructor returns null when there is no public parameterless constructor;
                // the call then throws, and the catch below records the message as a critical
                // result.
                object obj = type.GetConstructor(new Type[] { }).Invoke(null);
                if (obj is ITestable)
                {
                    tests.AddRange((obj as ITestable).TestConfig(appManager, this));
                }

            }
            catch (Exception ex)
            {
                tests.Add(new ConfigTestingResult(MessageLevel.critical, this, ex.Message));
            }

            return tests.ToArray();
        }
    }

    /// <summary>
    /// Configuration of one data field. The field class comes from DataFieldTypeName, or from
    /// ValueType when that name is empty or cannot be resolved. The entity ID can be overridden
    /// once by the field class's own EntityID setting.
    /// </summary>
    public class ConfigDataField : ConfigItem
    {
        private int _configEntityID;
        /// <summary>
        /// Set after the first entity lookup in GetConfigEntityID. It is not cleared later, so a
        /// changed DataFieldTypeName or DataFieldProperties is not re-examined for an entity.
        /// </summary>
        bool _entityChecked;

        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Имя данных")]
        [PropertyDescription("Имя поля в источнике данных (колонке таблицы, поле запроса, свойстве объекта и т.д.)")]
        public string ColumnName { get; set; }

        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Заголовок")]
        [PropertyDescription("Отображаемое имя для пользователей")]
        public string Caption { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Категория данных")]
        [PropertyDescription("Роль по которой приложение будет оперировать данными поля")]
        public GingerValueType ValueType { get; set; }

        [Configurable]
        [SelectType(typeof(IDataField))]
        [ConfigDisposable("")]
        [PropertyDisplayName("Класс поля")]
        [PropertyDescription("Имя класса поля.")]
        public string DataFieldTypeName { get; set; }

        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Тип данных")]
        [PropertyDescription("Тип данных в источнике")]
        public string DataTypeName { get; set; }

        [Configurable]
        [PropertyDisplayName("Значение по умолчанию")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Reads go through GetConfigEntityID, so the value read can differ from the value last
        /// written until the first lookup has been made.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Сущность (в конфигурации)")]
        [PropertyDescription("Опционально. Перекрывается свойством сущности самого поля. Служит источником контекста сущностей приложения.")]
        public int ConfigEntityID
        {
            get
            {
                return GetConfigEntityID();
            }
            set
            {
                SetEntityID(value);
            }
        }

        [Configurable(typeof(ConfigReferenceBook))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Справочник")]
        [PropertyDescription("Опционально. Справочник для выбора значений")]

        public int ConfigReferenceID { get; set; }

        [Configurable(typeof(ConfigDataPresentation))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Представление")]
        [PropertyDescription("Опционально. Представление для выбора контекста со значением")]

        public int ConfigPresentationID { get; set; }
        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.inplaceEdit), ConfigDisposable(0)]
        [PropertyDescription("Не рекомендуется. Лучше использовать редактор поля для контроллера данных")]
        public int ConfigInEditCommandID { get; set; }
        [Configurable]
        [ConfigDisposable("")]
        [PropertyDescription("Не рекомендуется. Лучше использовать редактор поля для контроллера данных")]
        public string ConfigInEditKeyFieldName { get; set; }
        [Configurable]
        [PropertyDisplayName("Вычисление")]
        [PropertyDescription("Данные в поле вычисляются полем или контроллером данных")]
        public bool Calculated { get; set; }
        [Configurable]
        [PropertyDisplayName("Вычисление - выражение")]
        [PropertyDescription("Выражение для вычисления в колонке таблицы или контроллере данных")]
        public string ValueExpression { get; set; }
        [Configurable]
        [SelectType(typeof(IValueCalculator))]
        [PropertyDisplayName("Вычисление - калькулятор")]
        [PropertyDescription("Имя кастомного класса для расчета вычислений")]
        public string ValueCalculatorClassName { get; set; }
        [Configurable]
        [PropertyDisplayName("Разрешить DBNull")]
        [PropertyDescription("Разрешить пользователю не вводить данные в поле")]
        public bool AllowDBNull { get; set; }
        [Configurable]
        [PropertyDisplayName("Счетчик")]
        [PropertyDescription("Сигнал формирования в таблице колонки автоинкремента")]
        public bool AutoIncreament { get; set; }

        [Configurable]
        [PropertyDisplayName("Идентификатор")]
        [PropertyDescription("Способ формировани уникального значения")]
        public IdentificatorType IdentType { get; set; }
        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Видимость")]
        [PropertyDescription("Видимость для пользователя в интерфейсе")]
        public bool Visible { get; set; } = true;
        [Configurable]
        [PropertyDisplayName("Разрешить сброс")]
        [PropertyDescription("Разрешить пользователю сбрасывать значение поля до значения по умолчанию")]
        public bool AllowDismiss { get; set; }

        [Configurable]
        [PropertyDisplayName("Только чтение")]
        [PropertyDescription("Запретить пользоватею изменение данных в поле")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Serialized extended properties of the field class. The bracketed context text names
        /// DataFieldTypeContextName, which supplies the type they belong to.
        /// </summary>
        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[DataFieldTypeContextName]")]
        public string DataFieldProperties { get; set; }

        [Configurable]
        [PropertyDescription("Запретить использовать в фильтре таблиц")]
        [PropertyDisplayName("Не фильтровать")]
        [PropertyDefaultValue(false)]
        public bool LockForFilter { get; set; }
        [Configurable]
        [PropertyDisplayName("Не сортровать")]
        [PropertyDescription("Запретить сортировку по этому полю в таблицах. Может быть переопределено в типе поля.")]
        [PropertyDefaultValue(false)]
        public bool LockForSort { get; set; }


        public Type DataFieldType { get { return GetDataFieldType(); } }
        /// <summary>
        /// Not editable; derived from the resolved field class, so it changes whenever
        /// DataFieldTypeName or ValueType changes.
        /// </summary>
        [Configurable]
        [ConfigNotEditable]
        public string DataFieldTypeContextName
        {
            get
            {
                return DataFieldType.AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Only stores the value. For example, setting 5 before any read while the field class has
        /// EntityID 7 makes the first read return 7. Setting 3 after that read keeps 3, because the
        /// check does not run again.
        /// </summary>
        private void SetEntityID(int value)
        {
            _configEntityID = value;
        }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IDataFieldEditorComponent))]
        [PropertyDisplayName("Компонент редактирования")]
        [PropertyDescription("Компонент используемый для редактирования значения поля")]
        public int SelectValueComponentID { get; set; }

        [Configurable()]
        [PropertyDisplayName("Псевдоним")]
        [ConfigOptional]
        [ConfigDisposable("")]
        [PropertyDescription("Имя поля для отправки в контекст приложения, если отличается от основного. Работает только для IGingerDataObjectsList")]
        public string Notion { get; set; }

        /// <summary>
        /// Produces " NOT NULL " with surrounding spaces when nulls are not allowed, ready to
        /// append in GetDevelopmentName.
        /// </summary>
        private string GetNotNullStatus()
        {
            if (this.AllowDBNull)
            {
                return string.Empty;

            }
            else
            {
                return " NOT NULL ";
            }
        }

        private string GetNotVisibleStatus()
        {
            if (this.Visible)
            {
                return "видимое";
            }
            else
            {
                return "скрытое";
            }
        }

        /// <summary>
        /// Without a field class name the stored ID is returned unchanged. Otherwise, on the first
        /// call only, a class implementing IDataFieldEntity can supply a non-zero "EntityID"
        /// extended value that replaces the stored ID. A zero or unparsable value leaves the stored
        /// ID in place.
        /// </summary>
        private int GetConfigEntityID()
        {
            if (string.IsNullOrEmpty(DataFieldTypeName))
            {
                return _configEntityID;
            }
            else
            {
                if (_entityChecked)
                {
                    return _configEntityID;
                }
                if (ReflectionUtils.InterfaceImplemented(this.DataFieldType, typeof(IDataFieldEntity)))
                {
                    if (int.TryParse(GetExtendedConfigPropertyValue("EntityID"), out int typeEntityID))
                    {
                        if (typeEntityID != 0)
                        {
                            _configEntityID = typeEntityID;
                        }
                    }
                }
                _entityChecked = true;
                return _configEntityID;
            }
            
        }
        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, so an unknown class name falls
        /// back to the default type for ValueType, just as an empty name does.
        /// </summary>
        private Type GetDataFieldType()
        {
            if (string.IsNullOrEmpty(this.DataFieldTypeName))
            {
               
                return ConfigurationManager.GetDataFieldType(this.ValueType);
            }
            else
            {
                Type type = Type.GetType(this.DataFieldTypeName);
                if (type == null)
                {
                    return ConfigurationManager.GetDataFieldType(this.ValueType);
                }
                return type;
            }
        }
        /// <summary>
        /// Returns a new set on every call, bound to this item and to the "DataFieldProperties"
        /// property, and filled from the current serialized text.
        /// </summary>
        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "DataFieldProperties") { SerializeString = this.DataFieldProperties };
        }

        public override Type GetExtendedConfigurableType()
        {
            return this.DataFieldType;
        }

        /// <summary>
        /// Fills gaps before base initialisation: the caption defaults to DisplayName, and the data
        /// type name defaults to the full name of the type mapped from ValueType.
        /// </summary>
        public override bool PerformInital()
        {
            if (string.IsNullOrEmpty(Caption))
            {
                Caption = DisplayName;
            }
            if (string.IsNullOrEmpty(DataTypeName))
            {
                this.DataTypeName = ConfigurationManager.GetTypeOfGinger(this.ValueType).FullName;
            }
            return base.PerformInital();
        }

        /// <summary>
        /// Depends on ConfigEntityID, so reading this can trigger the one-time entity lookup.
        /// </summary>
        public bool IsEntity
        {
            get
            {
                return ConfigManager.Entities.Exists(ConfigEntityID);
            }
        }

        /// <summary>
        /// ID 0 returns null without consulting ConfigManager; other IDs return whatever
        /// Entities.Find gives.
        /// </summary>
        public ConfigEntityInfo GetEntity()
        {
            if (ConfigEntityID == 0)
            {
                return null;
            }
            return ConfigManager.Entities.Find(ConfigEntityID);
        }

        /// <summary>
        /// A field needs a column name. Entity fields also need an existing entity, and gCompaund
        /// fields need an existing reference book; other value types need nothing more.
        /// </summary>
        public override bool Validate()
        {
            if (string.IsNullOrEmpty(ColumnName))
            {
                return false;
            }
            if (ValueType == GingerValueType.gEntity)
            {
                if (!ConfigManager.Entities.Exists(ConfigEntityID))
                {
                    return false;
                }
            }
            if (ValueType == GingerValueType.gCompaund)
            {
                if (!ConfigManager.ReferenceBooks.Exists(ConfigReferenceID))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Key under which a field is attached to DataColumn.ExtendedProperties; ApplyTo, Contains,
        /// RetriveFrom and RemoveFrom must all use this same key.
        /// </summary>
        private static readonly string ExtendedPropertyName = "ConfigDataField";
        /// <summary>
        /// The column keeps a reference to this object, replacing any field attached earlier, so
        /// RetriveFrom later returns this instance. The column caption is overwritten with Caption,
        /// even when Caption is empty.
        /// </summary>
        public void ApplyTo(DataColumn column)
        {
            if (column.ExtendedProperties.Contains(ExtendedPropertyName))
            {
                column.ExtendedProperties[ExtendedPropertyName] = this;
            }
            else
            {
                column.ExtendedProperties.Add(ExtendedPropertyName, this);
            }
            column.Caption = Caption;

        }

        public Type GetDataTypeFromConfig()
        {
            return ConfigurationManager.GetTypeOfGinger(this.ValueType);
        }
        public static bool Contains(DataColumn column)
        {
            return column.ExtendedProperties.Contains(ExtendedPropertyName);
        }

        /// <summary>
        /// Returns null both when nothing is attached and when the stored object is not a
        /// ConfigDataField.
        /// </summary>
        public static ConfigDataField RetriveFrom(DataColumn column)
        {
            if (!Contains(column))
            {
                return null;
            }
            return column.ExtendedProperties[ExtendedPropertyName] as ConfigDataField;
        }
        public static void RemoveFrom(DataColumn column)
        {
            if (column.ExtendedProperties.Contains(ExtendedPropertyName))
            {
                column.ExtendedProperties.Remove(ExtendedPropertyName);
            }
        }

        public string GetAnyUIName()
        {
            if (!string.IsNullOrEmpty(Caption))
            {
                return Caption;
            }
            else
            {
                return ColumnName;
            }
        }

        /// <summary>
        /// Returns null when no ID is set, no ConfigManager is attached, or the command is unknown.
        /// An inplaceEdit command also needs ConfigInEditKeyFieldName; commands with any other
        /// method are returned without that check.
        /// </summary>
        public ConfigCommand GetIneditCommandConfig()
        {
            if (this.ConfigInEditCommandID == 0)
            {
                return null;
            }
            if (this.ConfigManager == null)
            {
                return null;
            }
            ConfigCommand cmd = ConfigManager.Commands.Find(this.ConfigInEditCommandID);
            if (cmd == null)
            {
                return null;
            }
            if (cmd.Method == CommandMethod.inplaceEdit)
            {
                if (string.IsNullOrEmpty(this.ConfigInEditKeyFieldName))
                {
                    return null;
                }
            }
            return cmd;
        }


        /// <summary>
        /// Substring(1) drops the first character of the enum name, so gEntity shows as "Entity".
        /// For example, DisplayName "Qty", Caption "Qty", visible, a field class named F and
        /// AllowDBNull false give "Qty (Qty, (видимое), F, Entity NOT NULL )".
        /// </summary>
        public override string GetDevelopmentName()
        {
            return DisplayName + " (" + this.Caption + ", (" + this.GetNotVisibleStatus() + "), " + this.DataFieldType.Name + ", " + this.ValueType.ToString().Substring(1) + this.GetNotNullStatus() + ")";
        }

        public override string GetExtendedConfigurableTypePropertyName()
        {
            return "DataFieldTypeName";
        }

        /// <summary>
        /// Matches only a non-null context that has a "ColumnName" entry equal to this field's
        /// non-blank ColumnName, compared case-insensitively in the current culture; every other
        /// case is false.
        /// </summary>
        public override bool ContextMatch(GingerContext context)
        {
            string MatchCondition = "ColumnName";
            if (context == null)
            {
                return false;
            }
            if (context.Contains(MatchCondition))
            {
                if (string.IsNullOrWhiteSpace(this.ColumnName))
                {
                    return false;
                }
                if (!context[MatchCondition].ToString().Equals(this.ColumnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The type check fails only when even the ValueType fallback yields no type. A field class
        /// flagged through its "AppContextSender" extended value as a context source gets a warning
        /// when no entity is set; a missing or unparsable flag adds no result.
        /// </summary>
        public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            List<ConfigTestingResult> tests = new List<ConfigTestingResult>();
            Type type = GetDataFieldType();
            if (type == null)
            {
                tests.Add(new ConfigTestingResult(MessageLevel.critical, this, "Не удалось получить тип!"));
                return tests.ToArray();
            }
            ConfigComponentPropertiesSet myProp = this.GetExtendedConfigProperties();
            if (myProp.Contains("AppContextSender"))
            {
                if (bool.TryParse(myProp.GetValue("AppContextSender"), out bool appSender))
                {
                    if (appSender)
                    {
                        if (this.ConfigEntityID == 0)
                        {
                            tests.Add(new ConfigTestingResult(MessageLevel.warning, this, "Отмечено как источник контекста приложения, но не указана сущность"));
                        }
                    }
                }
            }
            return tests.ToArray();
        }
    }
}
