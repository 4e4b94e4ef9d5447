/*
 * Describes one configured reference book as a set of editable settings: the implementing type
 * name, the linked entity and parent entity IDs, the data controller, overridden insert, update
 * and delete commands, image resources and selection options. Setting DisplayDataPropertyName
 * computes two flags in advance, and the read-only extended properties expose them, so callers
 * never reparse the name. The display name, development name, extended configurable type and
 * validation result are not cached. They are worked out at call time, either through ConfigManager
 * lookups or from the stored type name.
 */
using GingerCore;

namespace GingerCore.Config
{
    public class ConfigReferenceBook : ConfigItem
    {
        #region Fields
        /// <summary>
        /// Raw value of DisplayDataPropertyName. Only SetDisplayDataProperty writes it, together
        /// with the two flags below, so the three fields always change together.
        /// </summary>
        private string _displayDataPropertyName;
        private bool _displayDataPropertyDefined;
        private bool _displayDataPropertyCombinated;

        /// <summary>
        /// Composite-format template that is filled with the item ID when no entity name can be
        /// resolved; for example, ID 7 gives "ReferenceItem7".
        /// </summary>
        private static string DEFAULT_ITEM_NAME = "ReferenceItem{0}";
        #endregion

        #region Properties

        /// <summary>
        /// Stores the name and derives both flags in one step. "Name" gives defined true and
        /// combinated false, and "Name;Code" gives both true. Null or empty gives both false, and
        /// in that case the semicolon check is skipped, so Contains is never called on null.
        /// </summary>
        private void SetDisplayDataProperty(string value)
        {
            this._displayDataPropertyName = value;
            this._displayDataPropertyDefined = !string.IsNullOrEmpty(_displayDataPropertyName);
            this._displayDataPropertyCombinated = false;
            if (this._displayDataPropertyDefined)
            {
                this._displayDataPropertyCombinated = _displayDataPropertyName.Contains(";");
            }
        }

        [Configurable]
        [ConfigDescription("Single or delimeted by \";\" field names from controller table ")]
        public string DisplayDataPropertyName
        {
            get
            {
                return this._displayDataPropertyName;
            }
            set
            {
                this.SetDisplayDataProperty(value);
            }
        }
        
        [Configurable]
        public string AssemblyName { get; set; }
        [Configurable]
        [SelectType(typeof(IReferenceBook))]
        [ConfigCreateNewRequied]
        public string ReferenceBookTypeName { get; set; }

        [Configurable(typeof(ConfigEntityInfo))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int EntityInfoID { get; set; }

        [Configurable(typeof(ConfigEntityInfo))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int ParentEntityInfoID { get; set; }

        [Configurable(typeof(ConfigDataTableController))]
        [ConfigOptional]
        public int DataControllerID { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[ReferenceBookTypeName]")]
        public string ReferenceBookProperties { get; set; }

        [Configurable]
        public bool ContextSender { get; set; }

        [Configurable(typeof(ConfigDocument))]
        public int CardID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.insert)]
        [PropertyDescription("Переопределить базовую команду добавления")]
        [ConfigDisposable(0)]
        public int CommandInsertID { get; set; }
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.update)]
        [PropertyDescription("Переопределить базовую команду изменения")]
        [ConfigDisposable(0)]
        public int CommandUpdateID { get; set; }
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.delete)]
        [PropertyDescription("Переопределить базовую команду удаления")]
        [ConfigDisposable(0)]
        public int CommandDeleteID { get; set; }

        [Configurable(typeof(ConfigImageResource))]
        [PropertyDescription("Коллекция ресурсов для создания ImageList в интерфейсе")]
        public string ItemImageResources { get; set; }

        [Configurable]
        [PropertyDescription("Поле контроллера возвращающее индекс изображения в ImageList")]
        public string ItemImageIndexFieldName { get; set; }

        [Configurable]
        [PropertyDescription("Пропустить загрузку при запуске программы")]
        public bool SkipLoadOnStart { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IVisualGingerReferenceBookComponent))]
        [PropertyDescription("Кастомный компонент для отображения и выбора")]
        [ConfigDisposable(0)]
        [ConfigOptional]
        public int ComponentID { get; set; }

        [Configurable]
        [PropertyDisplayName("Название элемента")]
        [PropertyDescription("Текст отображаемый как заголовок столбца для составных названий")]
        [ConfigOptional]
        public string ItemCaption { get; set; }

        [Configurable()]
        [PropertyDisplayName("Выбор из таблицы")]
        [PropertyDescription("Если ДА - выбор через диалог с таблицей, иначе диалог списком")]
        public bool UseTableForSelect { get; set; }

        [Configurable()]
        [PropertyDisplayName("Независимый")]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Справочник каждый раз будет создаваться заново и не попадет в текущие справочники приложения")]
        public bool LockToAppRefBooksManage { get; set; }

        #endregion

        #region Extended Properties

        public bool DisplayDataPropertyDefined
        {
            get
            {
                return this._displayDataPropertyDefined;
            }
        }

        public bool DisplayDataPropertyCombinated
        {
            get
            {
                return this._displayDataPropertyCombinated;
            }
        }

        /// <summary>
        /// Recomputed on every read, so it reflects the current EntityInfoID and whatever entities
        /// ConfigManager holds at that moment.
        /// </summary>
        public string CompaundDisplayDataField
        {
            get
            {
                return this.GetCompaundItemName();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wraps the serialized ReferenceBookProperties string in a property set bound to that
        /// property's name.
        /// </summary>
        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "ReferenceBookProperties") { SerializeString = this.ReferenceBookProperties };
        }

        /// <summary>
        /// Falls back to the default name in two cases: no entity is linked (EntityInfoID 0), or
        /// ConfigManager.Entities cannot find the ID. For example, EntityInfoID 0 with ID 12 gives
        /// "ReferenceItem12", while a found entity yields its EntityName.
        /// </summary>
        private string GetCompaundItemName()
        {
            if (this.EntityInfoID == 0)
            {
                return string.Format(ConfigReferenceBook.DEFAULT_ITEM_NAME, this.ID);
            }

            ConfigEntityInfo entityInfo = ConfigManager.Entities.Find(this.EntityInfoID);
            if (entityInfo == null)
            {
                return string.Format(ConfigReferenceBook.DEFAULT_ITEM_NAME, this.ID);
            }

            return entityInfo.EntityName;
        }

        /// <summary>
        /// An empty type name means the default GingerReferenceBook. Otherwise the stored name goes
        /// to Type.GetType, which returns null when the name cannot be resolved.
        /// </summary>
        public override System.Type GetExtendedConfigurableType()
        {
            if (string.IsNullOrEmpty(this.ReferenceBookTypeName))
            {
                return typeof(GingerReferenceBook);
            }

            return System.Type.GetType(this.ReferenceBookTypeName);
        }
               
        /// <summary>
        /// Zero marks an unlinked entity and counts as valid; any other ID must exist in
        /// ConfigManager.Entities.
        /// </summary>
        public override bool Validate()
        {
            return this.EntityInfoID == 0 || ConfigManager.Entities.Exists(this.EntityInfoID);
        }

        /// <summary>
        /// Appends the suffix only when DisplayName does not already contain that word, compared
        /// ignoring case under the current culture, so an already-suffixed name is not suffixed
        /// twice. The suffix has no space before its dash: "Clients" becomes "Clients- справочник".
        /// </summary>
        public override string GetDevelopmentName()
        {
            if (this.DisplayName.Contains("справочник", System.StringComparison.CurrentCultureIgnoreCase))
            {
                return this.DisplayName;
            }
            else
            {
                return this.DisplayName + "- справочник";
            }
        }

        /// <summary>
        /// Hands the stored ItemImageResources string to ConfigManager.ImageResources.GetItems,
        /// which decides how it is parsed into items.
        /// </summary>
        public ConfigImageResource[] GetConfigImageResources()
        {
            return ConfigManager.ImageResources.GetItems(this.ItemImageResources);
        }

        /// <summary>
        /// Requires both a resource list and an index field name. The two checks differ: the field
        /// name must contain non-whitespace characters, while the resource string only has to be
        /// non-empty.
        /// </summary>
        public bool HasImageResource()
        {
            if (string.IsNullOrEmpty(this.ItemImageResources))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.ItemImageIndexFieldName))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
