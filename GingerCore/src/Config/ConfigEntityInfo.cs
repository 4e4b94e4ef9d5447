/*
 * Describes a configured entity: which manager type handles it, which data fields hold its key and
 * display text, and which data table controller and document back it. The add, edit and delete
 * permissions are not stored. They are recomputed on every read by looking up the controller whose
 * ID is in DataControllerID, so they follow that controller's current rules. The manager type name
 * also selects the extended property set, whose serialized form is kept in
 * EntityManagerProperties.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigEntityInfo : ConfigItem
    {
        [Configurable]
        public string AssemblyName { get; set; }

        [Configurable]
        [SelectType(typeof(IEntityManager))]
        [ConfigCreateNewRequied]
        public string EntityManagerTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[EntityManagerTypeName]")]
        public string EntityManagerProperties { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле ключа")]
        public string KeyDataPropertyName { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле названия")]
        [ConfigOptional]
        [PropertyDescription("Для нескольких полей разделитель - ; (точка с запятой)")]
        public string DisplayDataPropertyName { get; set; }

        [Configurable]
        [PropertyDisplayName("Название сущности")]
        public string EntityName { get; set; }

        [Configurable]
        [ConfigOptional]
        public string DismissValue { get; set; }

        /// <summary>
        /// ID of an entry in ConfigManager.DataTableControllers; an ID with no entry there makes
        /// AllowAdd, AllowEdit and AllowDelete all false.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int DataControllerID { get; set; }

        [Configurable]
        public string MissingFormatString { get; set; }

        [Configurable(typeof(ConfigDocument))]
        [ConfigDisposable(0)]
        [PropertyDescription("Документ с детальной информацией")]
        [ConfigOptional]
        public int CardID { get; set; }
        

        [Configurable]
        [PropertyDisplayName("Выбор из списка")]
        [PropertyDescription("В интерфейсе пользователя значения выбираются из выпадающего списка. Список заполняется через метод GetItems()")]
        public bool IsSimpleList { get; set; }

        [Configurable]
        [PropertyDescription("В редакторе по умолчанию не допускается создание нового объекта")]
        public bool LockNewInCell { get; set; }

        /// <summary>
        /// LockNewInCell vetoes adding before the controller is consulted, and it has no effect on
        /// editing or deleting. Exists is checked first so that Find is only called for a
        /// registered ID.
        /// </summary>
        private bool GetAllowAdd()
        {
            if (LockNewInCell) return false;
            return ConfigManager.DataTableControllers.Exists(DataControllerID) && ConfigManager.DataTableControllers.Find(DataControllerID).AllowAdd();
        }
        
        private bool GetAllowEdit()
        {
            return  ConfigManager.DataTableControllers.Exists(DataControllerID) && ConfigManager.DataTableControllers.Find(DataControllerID).AllowUpdate();
        }
        
        private bool GetAllowDelete()
        {
            return ConfigManager.DataTableControllers.Exists(DataControllerID) && ConfigManager.DataTableControllers.Find(DataControllerID).AllowDelete();
        }

        public bool AllowAdd => GetAllowAdd();

        public bool AllowEdit => GetAllowEdit();

        public bool AllowDelete => GetAllowDelete();
        

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "EntityManagerProperties") { SerializeString = EntityManagerProperties };
        }

        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, so callers get null both for an
        /// empty name and for an unknown one.
        /// </summary>
        public override Type GetExtendedConfigurableType()
        {
            return string.IsNullOrEmpty(EntityManagerTypeName) ? null : Type.GetType(EntityManagerTypeName);
        }

        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// EntityName is seeded from the display name before the base initialisation runs, so a new
        /// entity starts with its name equal to what is displayed.
        /// </summary>
        public override bool PerformInital()
        {
            EntityName = DisplayName;
            return base.PerformInital();
        }

        /// <summary>
        /// The suffix is appended only when the display name does not already contain that word,
        /// compared case-insensitively under the current culture, so it is never doubled.
        /// </summary>
        public override string GetDevelopmentName()
        {
            return DisplayName.Contains("сущность", StringComparison.CurrentCultureIgnoreCase) ? DisplayName : DisplayName + " - сущность";
        }
    }
}
