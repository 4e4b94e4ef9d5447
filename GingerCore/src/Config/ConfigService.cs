/*
 * Holds a service implementation's type name, its serialized property values and its load model.
 * ConfigScriptStep reflects over the same type name to list the service's scriptable methods.
 */
using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Config wrapper for IGingerService
    /// </summary>
    public class ConfigService : ConfigItem
    {
        #region Properties

        [Configurable()]
        [SelectType(typeof(IGingerService))]
        [ConfigCreateNewRequied]
        public string ServiceTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[ServiceTypeName]")]
        public string ServiceProperties { get; set; }

        [Configurable]
        public DataLoadModel LoadModel { get; set; }

        #endregion

        #region Extended Properties

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "ServiceProperties") { SerializeString = this.ServiceProperties };
        }

        /// <summary>
        /// Unlike ConfigReferenceBook, there is no default type here: an empty name yields null,
        /// and so does a name that Type.GetType cannot resolve.
        /// </summary>
        public override Type GetExtendedConfigurableType()
        {
            if (string.IsNullOrEmpty(this.ServiceTypeName))
            {
                return null;
            }

            return Type.GetType(this.ServiceTypeName);
        }
        
        #endregion

        #region Methods

        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Tells callers which property holds the type name that GetExtendedConfigurableType
        /// resolves.
        /// </summary>
        public override string GetExtendedConfigurableTypePropertyName()
        {
            return "ServiceTypeName";
        }

        public Type GetServiceType()
        {
            if (string.IsNullOrEmpty(this.ServiceTypeName))
            {
                return null;
            }

            // Passing false for throwOnError makes an unresolvable name return null instead of
            // throwing.
            return Type.GetType(this.ServiceTypeName, false);
        }
        
        #endregion
    }
}
