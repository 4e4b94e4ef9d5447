/*
 * Configures a data presentation: the presentation type, an optional visual component type, the
 * properties of each, and an optional table controller as the data source. The extended properties
 * belong to the presentation type, and the visual properties are read separately through
 * GetVisualProperties. The development name shows the presentation type and the controller's
 * display name, or a no-controller marker when the controller ID resolves to nothing.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigDataPresentation : ConfigItem
    {
        [Configurable(typeof(ConfigDataTableController))]
        [ConfigOptional]
        public int ConfigDataControllerID { get; set; }

        [Configurable]
        [SelectType(typeof(IDataPresentation))]
        [ConfigCreateNewRequied]
        public string DataPresentationTypeName { get; set; }

        [Configurable]
        [SelectType(typeof(IVisualGingerElement))]
        [ConfigOptional]
        public string VisualComponentTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[DataPresentationTypeName]")]
        public string DataPresentationProperties { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[VisualComponentTypeName]")]
        public string VisualComponentProperties { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IHelperSuggestable))]        
        [PropertyDisplayName("Подсказки подстановки")]
        [PropertyDescription("Набор подсказок для подстановки значений")]
        public string AcceptableHelpersID { get; set; }



        public override ConfigComponentPropertiesSet  GetExtendedConfigProperties()
        {
            ConfigComponentPropertiesSet cpc = new ConfigComponentPropertiesSet (this, "DataPresentationProperties");
            cpc.SerializeString = DataPresentationProperties;
            return cpc;
        }

        public override Type GetExtendedConfigurableType()
        {
            if (string.IsNullOrEmpty(DataPresentationTypeName))
            {
                return null;
            }
            else
            {
                return Type.GetType(DataPresentationTypeName);
            }
        }

        /// <summary>
        /// Unlike GetExtendedConfigProperties, this set is not bound to this item or to a property
        /// name; it is only loaded from the stored string.
        /// </summary>
        public ConfigComponentPropertiesSet GetVisualProperties()
        {
            ConfigComponentPropertiesSet cpc = new ConfigComponentPropertiesSet();
            cpc.SerializeString = VisualComponentProperties;
            return cpc;
        }

        /// <summary>
        /// Checks only that a presentation type name is given; neither the type nor the controller
        /// is resolved.
        /// </summary>
        public override bool Validate()
        {
            if (string.IsNullOrWhiteSpace(DataPresentationTypeName)) { return false; }
            return true;
        }

        public override string GetDevelopmentName()
        {
            // An unset or unknown controller ID takes this branch, so the Find below runs only for
            // an existing controller.
            if (!ConfigManager.DataTableControllers.Exists(ConfigDataControllerID))
            {
                return base.GetDevelopmentName() + " (" + ConfigurationManager.GetTypeDisplayName(GetExtendedConfigurableType()) + ") (без контроллера)";
            }

            return base.GetDevelopmentName() + " (" + ConfigurationManager.GetTypeDisplayName(GetExtendedConfigurableType()) + ") (из " + ConfigManager.DataTableControllers.Find(ConfigDataControllerID).DisplayName + ")";
            
        }
    }

}
