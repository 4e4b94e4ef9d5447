/*
 * Configures a component by the name of its type. That name is resolved by reflection to find its
 * assembly, to supply the type whose extended properties are edited and serialized into
 * ComponentProperties, and to create an instance for testing. Setting ComponentTypeName keeps
 * AssemblyName in step, so the two are not written separately. The user-property checks and
 * TestConfig all start from GetComponentType and treat an unresolvable name either as having
 * nothing to offer or as a critical failure.
 */
using System;
using System.Reflection;

namespace GingerCore.Config
{
    public class ConfigGingerComponent : ConfigItem
    {
        [Configurable]
        [ConfigNotEditable]
        [PropertyDisplayName("Сборка")]
        [PropertyDescription("Сборка, в которой определен тип компонента")]
        public string AssemblyName { get; set; }

        [Configurable]
        [SelectType(typeof(IGingerComponent))]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Тип")]
        [PropertyDescription("Название типа компонента")]
        public string ComponentTypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                SetTypeName(value);
            }
        }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[ComponentTypeName]")]
        [PropertyDisplayName("Свойства")]
        [PropertyDescription("Сериализация XML свойств компонента")]
        public string ComponentProperties { get; set; }
        
        /// <summary>
        /// Backing field for ComponentTypeName; it is written only through SetTypeName.
        /// </summary>
        private string _typeName;

        /// <summary>
        /// AssemblyName becomes empty for an empty name or for one Type.GetType cannot resolve;
        /// otherwise it is the resolved type's assembly full name. The raw name is stored either
        /// way, so an unknown type name is kept exactly as entered.
        /// </summary>
        private void SetTypeName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                AssemblyName = string.Empty;
            }
            else
            {
                var t = Type.GetType(value);
                if (t == null)
                {
                    AssemblyName = string.Empty;
                }
                else
                {
                    AssemblyName = t.Assembly.FullName;
                }
            }

            _typeName = value;
        }

        public override Type GetExtendedConfigurableType()
        {
            if (string.IsNullOrEmpty(ComponentTypeName))
            {
                return null;
            }

            return Type.GetType(ComponentTypeName);
        }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "ComponentProperties")
            {
                SerializeString = ComponentProperties
            };
        }

        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// A new item counts as filled in only when its type name resolves to a loadable type and
        /// the base checks also pass.
        /// </summary>
        public override bool NewItemPropertiesIsSet()
        {
            if (string.IsNullOrEmpty(ComponentTypeName)) return false;
            return Type.GetType(ComponentTypeName) != null && base.NewItemPropertiesIsSet();
        }

        public override bool PerformInital()
        {
            AssemblyName = Type.GetType(ComponentTypeName).Assembly.FullName;
            return base.PerformInital();
        }

        /// <summary>
        /// Returns null when the name cannot be resolved, a case that HaveUserProperties,
        /// HaveUserPropertiesEditable and TestConfig each check for.
        /// </summary>
        public Type GetComponentType()
        {
            return Type.GetType(ComponentTypeName);
        }

        public bool HaveUserProperties()
        {
            var t = GetComponentType();
            if (t == null) return false;

            var pis = ReflectionUtils.ExtractPropertiesByAttribute(t, typeof (UserPropertyAttribute));
            if (pis == null) return false;

            return pis.Length > 0;
        }

        /// <summary>
        /// Unlike HaveUserProperties, this needs at least one property marked with
        /// UserPropertyAttribute that ReflectionUtils also reports as editable by the user.
        /// </summary>
        public bool HaveUserPropertiesEditable()
        {
            var t = GetComponentType();
            if (t == null) return false;

            var pis = ReflectionUtils.ExtractPropertiesByAttribute(t, typeof(UserPropertyAttribute));
            if (pis == null) return false;

            foreach (var pi in pis)
            {
                if (ReflectionUtils.PropertyEditableByUser(pi)) return true;
            }

            return false;
        }

        /// <summary>
        /// Names the property that holds the component type, matching the [ComponentTypeName]
        /// context used for ComponentProperties.
        /// </summary>
        public override string GetExtendedConfigurableTypePropertyName()
        {
            return "ComponentTypeName";
        }

        public override string GetDevelopmentName()
        {
            return string.IsNullOrWhiteSpace(Description) ? DisplayName : DisplayName + " (" + Description + ")";
        }

        /// <summary>
        /// The component type is instantiated through its parameterless constructor. Only instances
        /// implementing ITestable run their own checks; any other instance yields an empty result.
        /// An exception during creation or testing becomes a single critical result carrying the
        /// exception message.
        /// </summary>
        public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            Type t = GetComponentType();

            if (t == null)
                return new ConfigTestingResult[] { new ConfigTestingResult(MessageLevel.critical, this, "Не удалось получить тип компонента") };     

            try
            {
                var newObject = t.GetConstructor(new Type[0]).Invoke(null);

                if (newObject is ITestable)
                    return ((ITestable)newObject).TestConfig(appManager, this);

                return new ConfigTestingResult[] { };
            }
            catch (Exception ex)
            {
                return new ConfigTestingResult[] { new ConfigTestingResult(MessageLevel.critical, this, ex.Message) }; 
            }               
        }
    }
}
