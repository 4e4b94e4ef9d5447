/*
 * Describes one parameter of a configured command and the data field it becomes, plus a list type
 * for looking parameters up. Names fall back along a chain: ColumnSourceName defaults to
 * ContextName, and ContextName defaults to ParameterName without a leading '@', so ParameterName
 * alone is enough for every lookup. The data field type comes from DataFieldTypeName when that
 * resolves, otherwise from ValueType, and this one resolution feeds DataFieldType, the extended
 * configuration hooks and the development name. ConfigParametersList matches names
 * case-insensitively, and when the name asked for starts with '@' it also matches that name
 * without the '@'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace GingerCore.Config
{
    public class ConfigParameter : ConfigItem
    {
        /// <summary>
        /// Placeholders follow the order of the Format arguments, not the order they are printed
        /// in: {0} ParameterName, {1} DisplayName, {2} ColumnSourceName, {3} ContextName, {4}
        /// ParameterDataTypeName, {5} the display name of the resolved data field type.
        /// </summary>
        private const string _developmentNameFormat = "{0} ({4}, {5}) ( {1}, source = {2}, context = {3} )";

        /// <summary>
        /// Explicit context name; when it is null or empty, the ContextName getter derives a name
        /// instead.
        /// </summary>
        private string _contextName;

        private string _sourceColumnName;

        private string GetContextName()
        {
            if (string.IsNullOrEmpty(_contextName))
            {
                if (string.IsNullOrEmpty(ParameterName)) return string.Empty;
                if (ParameterName.StartsWith("@")) return ParameterName.Substring(1);
                return ParameterName;
            }
            return _contextName;
        }

        /// <summary>
        /// Second step of the chain: an unset source column falls back to the context name, and
        /// through it to ParameterName.
        /// </summary>
        private string GetSourceColumnName()
        {
            if (string.IsNullOrEmpty(_sourceColumnName))
            {
                return GetContextName();
            }
            return _sourceColumnName;
        }

        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, and that case falls back to the
        /// ValueType mapping, the same as an empty name.
        /// </summary>
        private Type GetDataFieldType()
        {
            if (string.IsNullOrEmpty(DataFieldTypeName)) return ConfigurationManager.GetDataFieldType(ValueType);
            Type ft = Type.GetType(DataFieldTypeName);
            if (ft == null) return ConfigurationManager.GetDataFieldType(ValueType);

            return ft;
        }

        [Configurable]
        public string ParameterName { get; set; }

        /// <summary>
        /// The setter stores the raw value, so after setting an empty string the getter returns the
        /// derived name, not an empty one.
        /// </summary>
        [Configurable]
        [ConfigOptional]
        public string ContextName
        {
            get { return GetContextName(); }
            set { _contextName = value; }
        }

        [Configurable(typeof (ConfigCommand))]
        [ParentConfigID]
        [ConfigNotEditable(true)]
        public int ConfigCommandID { get; set; }

        [Configurable]
        public GingerValueType ValueType { get; set; }

        /// <summary>
        /// Zero means there is no reference book; ConfigDisposable(0) marks that value as unset.
        /// </summary>
        [Configurable(typeof (ConfigReferenceBook))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int ConfigReferenceBookID { get; set; }

        /// <summary>
        /// Zero means there is no entity; ExtractEntities skips parameters whose ID is 0.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int ConfigEntityID { get; set; }

        [Configurable]
        [ConfigOptional]
        public string ParameterDataTypeName { get; set; }

        [Configurable]
        public string DefaultValue { get; set; }

        [Configurable(typeof (ConfigCommand))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDescription("Скалярная команда для получения значения по умолчанию")]
        public int GetDefaultValueCommandID { get; set; }

        [Configurable]
        [ConfigOptional]
        [PropertyDescription("Имя поля в контексте от значения которого зависит текущее значение. Если установлена команда получения значения по умолчанию то значение сбрасывается до него")]
        public string ContextDependance { get; set; }

        [Configurable]
        public ParameterDirectionConfig Direction { get; set; }


        /// <summary>
        /// As with ContextName, setting null or empty makes the getter fall back instead of
        /// returning empty.
        /// </summary>
        [Configurable]
        [ConfigOptional]
        public string ColumnSourceName
        {
            get { return GetSourceColumnName();}
            set { _sourceColumnName = value; }
        }

        [Configurable]
        public bool FromContext { get; set; }

        [Configurable]
        public bool ReadOnly { get; set; }

        [Configurable]
        [ConfigOptional]
        public string Format { get; set; }

        [Configurable]
        [ConfigOptional]
        public int MaximumLength { get; set; }

        [Configurable]
        public string ValueExpression { get; set; }

        [Configurable]
        [SelectType(typeof(IValueCalculator))]
        public string ValueCalculatorClassName { get; set; }

        // *********************************************************
        // Parameters to create DataField after query from selection
        // *********************************************************

        [Configurable]
        [SelectType(typeof(IDataField))]
        [ConfigDisposable("")]
        public string DataFieldTypeName { get; set; }

        /// <summary>
        /// The bracketed context refers to the DataFieldTypeContextName property below, which
        /// depends on the resolved data field type.
        /// </summary>
        [Configurable(typeof (ConfigComponentPropertiesSet))]
        [ContextConfig("[DataFieldTypeContextName]")]
        public string DataFieldProperties { get; set; }

        public Type DataFieldType
        {
            get { return GetDataFieldType();}
        }

        /// <summary>
        /// Read-only and derived, so it changes whenever DataFieldTypeName or ValueType changes the
        /// resolved type.
        /// </summary>
        [Configurable]
        [ConfigNotEditable]
        public  string DataFieldTypeContextName
        {
            get { return this.DataFieldType.AssemblyQualifiedName;}
        }

        [Configurable]
        public bool AllowDBNull { get; set; }

        /// <summary>
        /// Only ParameterName is required; a missing name is reported through WriteError before the
        /// method returns false.
        /// </summary>
        public override bool Validate()
        {
            if (string.IsNullOrEmpty(ParameterName))
            {
                WriteError("Parameter name cannot be empty");
                return false;
            };
            return true;
        }

        /// <summary>
        /// Works with GetExtendedConfigurableTypePropertyName and GetExtendedConfigProperties. The
        /// type chosen in DataFieldTypeName decides which extra properties apply, and their values
        /// are kept as a serialized string in DataFieldProperties.
        /// </summary>
        public override Type GetExtendedConfigurableType()
        {
            return GetDataFieldType();
        }

        public override string GetExtendedConfigurableTypePropertyName()
        {
            return "DataFieldTypeName";
        }

        public override string GetDevelopmentName()
        {
            return string.Format(_developmentNameFormat, ParameterName, DisplayName, ColumnSourceName, ContextName,
                 ParameterDataTypeName, ConfigurationManager.GetTypeDisplayName(GetDataFieldType()));
        }

        /// <summary>
        /// Each call returns a new set bound to this item and the DataFieldProperties property,
        /// preloaded from the current string.
        /// </summary>
        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "DataFieldProperties") { SerializeString = DataFieldProperties };
        }

        /// <summary>
        /// Получить значение по умолчанию
        /// </summary>
        /// <returns></returns>
        public object GetDefaultValue(GingerAppManager appManager)
        {
            // Объекты имеющие свойство расширения - не обрабатываем
            if (ValueType == GingerValueType.gCompaund ||
                ValueType == GingerValueType.gEntity)
                return 0;
            // Reached only for value types other than gCompaund and gEntity, which return the
            // integer 0 above. An empty DefaultValue gives the type's own default; otherwise the
            // text is passed on to be converted to ValueType.
            if (string.IsNullOrEmpty(DefaultValue)) return ConfigurationManager.GetDefaultValueOfType(ValueType);
            return ConfigurationManager.GetDefaultValueOfType(ValueType, DefaultValue);
        }

        public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            return base.TestConfig(appManager);
        }




    }


    /// <summary>
    /// Lookups walk the list in order and return the first match, so a repeated name resolves to
    /// the earliest parameter.
    /// </summary>
    public class ConfigParametersList : List<ConfigParameter>
    {
        public bool ParameterNameExists(string parameterName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ParameterName.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase)) return true;
                if (parameterName.StartsWith("@"))
                {
                    if (this[i].ParameterName.Equals(parameterName.Substring(1), StringComparison.CurrentCultureIgnoreCase)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares against ContextName, which never returns null, so an item with no explicit
        /// context name is compared by its derived name.
        /// </summary>
        public bool ContextNameExists(string contextName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ContextName.Equals(contextName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;

        }

        public ConfigParameter GetParameterByName(string parameterName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ParameterName.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
                    return this[i];

                if (parameterName.StartsWith("@") && this[i].ParameterName.Equals(parameterName.Substring(1), StringComparison.CurrentCultureIgnoreCase))
                         return this[i];
            }
            return null;
        }

        public ConfigParameter GetParameterByContextName(string contextName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ContextName.Equals(contextName, StringComparison.CurrentCultureIgnoreCase))
                    return this[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the input unchanged when no parameter matches. A matched parameter's ContextName
        /// is empty only when its ParameterName is empty too.
        /// </summary>
        public string GetContextNameFromParameterName(string parameterName)
        {
            if (ParameterNameExists(parameterName))
            {
                ConfigParameter cp = GetParameterByName(parameterName);
                if (!string.IsNullOrEmpty(cp.ContextName)) return cp.ContextName;
            }
            return parameterName;
        }

        /// <summary>
        /// Builds a context of default values keyed by ContextName when useContextNames is true and
        /// by ParameterName otherwise, adding entries in list order.
        /// </summary>
        public GingerContext GetParametersDefaultValueContext(GingerAppManager appManager, bool useContextNames = false)
        {
            GingerContext context = new GingerContext();

            for (int i = 0; i < Count; i++)
            {
                if (useContextNames)
                {
                    context.Add(this[i].ContextName, this[i].GetDefaultValue(appManager));
                }
                else
                {
                    context.Add(this[i].ParameterName, this[i].GetDefaultValue(appManager));
                }
            }
            return context;
        }

        public DataFieldSet ToDataFieldSet(GingerAppManager appManager)
        {
            DataFieldSet dfSet = new DataFieldSet(appManager);

            for (int i = 0; i < Count; i++)
            {
                dfSet.Add(appManager.CreateDataField(this[i]));
            }
            return dfSet;
        }

        /// <summary>
        /// Makes one GetEntityManager call per parameter with a nonzero ConfigEntityID; null
        /// results are dropped, and a repeated ID is looked up again.
        /// </summary>
        public IEntityManager[] ExtractEntities(GingerAppManager appManager)
        {
            List<IEntityManager> ems = new List<IEntityManager>();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ConfigEntityID != 0)
                {
                     IEntityManager em = appManager.GetEntityManager(this[i].ConfigEntityID);
                   if (em != null) ems.Add(em);
                }
            }
            return ems.ToArray();
        }

        /// <summary>
        /// True when every name in pars exists in this list under the '@' rule of
        /// ParameterNameExists; an empty array returns true.
        /// </summary>
        public bool ContainsParameters(ConfigParameter[] pars)
        {
            foreach (ConfigParameter par in pars)
            {
                if (!ParameterNameExists(par.ParameterName)) return false;
            }

            return true;
        }

    }

}
