/*
 * Describes one script step, whose StepType decides what ComponentID refers to: a service for
 * executeServiceMethod, a component for showVisualComponent and executeComponentMethod, and
 * nothing for other types. The attributes on ComponentID and Method name SelectComponentType,
 * GetComponentName and GetMethods by string. These supply the type to pick a component from, the
 * text shown for the chosen component, and the list of method names. GetMethods reads StepType and
 * ComponentID, so Method is meaningful only once both are set.
 */
using System;
using System.Reflection;

namespace GingerCore.Config
{
    public class ConfigScriptStep : ConfigItem
    {
        #region Properties

        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Тип")]
        public ScriptStepType StepType { get; set; }

        [Configurable()]
        [PropertyDisplayName("Компонент")]
        [SelectConfigTypePropertyName("SelectComponentType")]
        [ConfigGetDisplayValueMethod("GetComponentName")]
        public int ComponentID { get; set; }

        [Configurable()]
        [ConfigGetListMethod("GetMethods", true)]
        [PropertyDisplayName("Метод")]
        public string Method { get; set; }

        [Configurable()]
        [PropertyDisplayName("Параметры")]
        public string Parameters { get; set; }

        /// <summary>
        /// Defaults to separate. UniqueMode has no initializer, so it starts at its enum's default
        /// value.
        /// </summary>
        [Configurable()]
        [ConfigOptional]
        [PropertyDisplayName("Расположение")]
        [PropertyDescription("Для визуальных компонентов")]
        public VisualElementLocation Location { get; set; } = VisualElementLocation.separate;

        [Configurable()]
        [ConfigOptional]
        [PropertyDisplayName("Уникальность")]
        [PropertyDescription("Для визуальных компонентов")]
        public VisualElementUnique UniqueMode { get; set; }
        
        #endregion

        #region Extended Properties

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }
        
        /// <summary>
        /// Maps the step type to the config type that ComponentID is picked from. Returns null for
        /// other types, such as executeAppMethod, whose methods come from GingerAppManager without
        /// any component.
        /// </summary>
        private Type GetSelectComponentConfigType()
        {
            if (this.StepType == ScriptStepType.executeServiceMethod)
            {
                return typeof(ConfigService);
            }
            else if (this.StepType == ScriptStepType.showVisualComponent || this.StepType == ScriptStepType.executeComponentMethod)
            {
                return typeof(ConfigGingerComponent);
            }

            return null;
        }

        public Type SelectComponentType
        {
            get
            {
                return GetSelectComponentConfigType();
            }
        }

        #endregion

        #region Methods
        
        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Starts from an empty array, so every unmatched case yields no names instead of an error:
        /// showVisualComponent, an unknown service or component, or a type that does not resolve.
        /// </summary>
        public string[] GetMethods()
        {
            MethodInfo[] methodInfos = new MethodInfo[0];
            if (this.StepType == ScriptStepType.executeServiceMethod)
            {
                ConfigService service = ConfigManager.Services.Find(this.ComponentID);
                if (service != null)
                {
                    Type serviceType = Type.GetType(service.ServiceTypeName);
                    if (serviceType != null)
                    {
                        methodInfos = ReflectionUtils.ExtractMethodsByAttribute(serviceType, typeof(ScriptableMethodAttribute));
                    }

                }
            }
            else if(this.StepType == ScriptStepType.executeAppMethod)
            {
                // executeAppMethod ignores ComponentID and reflects over GingerAppManager.
                methodInfos = ReflectionUtils.ExtractMethodsByAttribute(typeof(GingerAppManager), typeof(ScriptableMethodAttribute));
            }
            else if(this.StepType == ScriptStepType.executeComponentMethod)
            {
                ConfigGingerComponent component = ConfigManager.Components.Find(this.ComponentID);
                if(component != null)
                {
                    Type compType = component.GetComponentType();
                    if(compType != null)
                    {
                        methodInfos = ReflectionUtils.ExtractMethodsByAttribute(compType, typeof(ScriptableMethodAttribute));
                    }
                }
            }

            // Keeps only the method names, in the order ExtractMethodsByAttribute returned them.
            string[] result = new string[methodInfos.Length];
            for(int i = 0; i < methodInfos.Length; i++)
            {
                result[i] = methodInfos[i].Name;
            }

            return result;
        }

        /// <summary>
        /// Falls back to the ID as text whenever no name can be shown: ID 0, a step type without a
        /// component, or an ID missing from the matching collection. For example, a service step
        /// with ComponentID 5 that is not in ConfigManager.Services returns "5".
        /// </summary>
        public string GetComponentName()
        {
            if (this.ComponentID == 0)
            {
                return this.ComponentID.ToString();
            }

            if(this.StepType == ScriptStepType.executeServiceMethod)
            {
                // Exists is checked before Find, so the result of Find can be dereferenced without
                // a null check.
                if (ConfigManager.Services.Exists(this.ComponentID))
                {
                    return ConfigManager.Services.Find(this.ComponentID).DisplayName;
                }

                return this.ComponentID.ToString();
            }
            else if (this.StepType == ScriptStepType.showVisualComponent || this.StepType == ScriptStepType.executeComponentMethod)
            {
                if (ConfigManager.Components.Exists(this.ComponentID))
                {
                    return ConfigManager.Components.Find(this.ComponentID).DisplayName;
                }

                return this.ComponentID.ToString();
            }

            return this.ComponentID.ToString();
        }
        #endregion
    }
}
