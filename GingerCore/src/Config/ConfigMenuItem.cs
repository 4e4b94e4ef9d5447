/*
 * Configures a menu entry: its place in the menu tree, its owner, the action it performs, the
 * object and method it targets, and how it is shown and confirmed. Action drives most of the rest:
 * it picks the config type that ComponentID and SetupComponentID refer to, the property names
 * GetIgnoreConfigProperties reports, and how HaveUserProperties checks the target. OwnerCategory
 * likewise picks the type behind OwnerObjectID and the owner text in GetDevelopmentName.
 * PerformInital copies owner data from the parent item, so a child shares its parent's owner.
 * ConfigPropertyFormatter, also declared here, is a small holder of display settings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GingerCore.Config
{
    /// <summary>
    /// Names the GetIgnoreConfigProperties method below, so the strings it returns must keep
    /// matching the property names of this class.
    /// </summary>
    [ConfigGetIgnoreConfigMethod("GetIgnoreConfigProperties")]
    public class ConfigMenuItem : ConfigItem
    {
        /// <summary>
        /// Maps Action to the config type of the object it targets. All four component actions give
        /// ConfigGingerComponent, and the document create, view and method actions give
        /// ConfigDocument. Any action not listed, such as createGroup or executeAppMethod, falls
        /// back to ConfigItem. The same type drives the lookup in GetObjectExecuteType and the
        /// ConfigComponentType property.
        /// </summary>
        private Type GetComponentType()
        {
            if (Action == MenuActionType.visualComponent)
                return typeof(ConfigGingerComponent);
            if (Action == MenuActionType.viewHelper)
                return typeof(ConfigGingerComponent);
            if (Action == MenuActionType.executeComponentMethod)
                return typeof(ConfigGingerComponent);
            if (Action == MenuActionType.executeComponentOnRows)
                return typeof(ConfigGingerComponent);
            if (Action == MenuActionType.executeServiceMethod)
                return typeof(ConfigService);
            if (Action == MenuActionType.viewController)
                return typeof(ConfigDataTableController);
            if (Action == MenuActionType.createNewDocument)
                return typeof(ConfigDocument);
            if (Action == MenuActionType.showReferenceBook)
                return typeof(ConfigReferenceBook);
            if (Action == MenuActionType.executeCommand)
                return typeof(ConfigCommand);
            if (Action == MenuActionType.viewPresentation)
                return typeof(ConfigDataPresentation);
            if (Action == MenuActionType.viewDataList)
                return typeof(ConfigDataListController);
            if (Action == MenuActionType.executeDocumentMethod)
                return typeof(ConfigDocument);
            if (Action == MenuActionType.viewDocument)
                return typeof(ConfigDocument);

            return typeof(ConfigItem);
        }

        /// <summary>
        /// Maps OwnerCategory to the owner's config type; application and any other unlisted
        /// category fall back to ConfigItem.
        /// </summary>
        private Type GetOwnerType()
        {
            if (OwnerCategory == GingerObjectCategory.document)
                return typeof(ConfigDocument);
            if (OwnerCategory == GingerObjectCategory.table)
                return typeof(ConfigDataTableController);
            if (OwnerCategory == GingerObjectCategory.book)
                return typeof(ConfigReferenceBook);
            if (OwnerCategory == GingerObjectCategory.component)
                return typeof(ConfigGingerComponent);
            if (OwnerCategory == GingerObjectCategory.presentation)
                return typeof(ConfigDataPresentation);
            if (OwnerCategory == GingerObjectCategory.list)
                return typeof(ConfigDataListController);
            return typeof(ConfigItem);
        }


        [Configurable(typeof(ConfigImageResource))]
        [ConfigDisposable(0)]
        [ConfigOrder(4)]
        [PropertyDisplayName("Картинка большая")]
        [PropertyDescription("Ссылка на ресурс с изображением")]
        public int ConfigBigImageID { get; set; }

        /// <summary>
        /// Zero means a top-level item. Validate checks that a nonzero value names an existing menu
        /// item, and PerformInital copies owner data from that item.
        /// </summary>
        [Configurable(typeof(ConfigMenuItem))]
        [ConfigCreateNewRequied]
        [ContextConfig("Action = 0")]
        [ConfigDisposable(0)]
        [ConfigOrder(10)]
        public int ParentMenuItemID { get; set; }

        [Configurable]
        [ConfigCreateNewRequied]
        [ConfigOrder(11)]
        [PropertyDisplayName("Владелец - категория")]
        public GingerObjectCategory OwnerCategory { get; set; }

        /// <summary>
        /// Its reference type comes from OwnerObjectType, so changing OwnerCategory changes which
        /// collection this ID points into.
        /// </summary>
        [Configurable(typeof(ConfigItem))]
        [ConfigOrder(12)]
        [SelectConfigTypePropertyName("OwnerObjectType")]
        [PropertyDisplayName("Владелец - ссылка")]
        public int OwnerObjectID { get; set; }

        [Configurable]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Действие")]
        [ConfigOrder(100)]
        public MenuActionType Action { get; set; }

        [Configurable]
        [PropertyDisplayName("Кнопка")]
        [PropertyDescription("Быстрая кнока на панели инструментов родителя / приложения")]
        [ConfigOrder(110)]
        public QuickButtonStyle QuickButton { get; set; }

        [Configurable]
        [PropertyDisplayName("Кнопка - данные")]
        [PropertyDescription("Только для меню объекта с данными. Если не пустое - то кнопка располагается справа от поля с данными. Если данные скрыты то и кнопка тоже.")]
        public string StickDataProperty { get; set; }

        [Configurable]
        [ConfigOrder(120)]
        [PropertyDisplayName("Подтверждение")]
        [PropertyDescription("Запрашивать подтверждения выполнение дествия")]
        public bool ConfirmExecute { get; set; }

        [Configurable]
        [ConfigOrder(130)]
        [PropertyDisplayName("Строка подтверждения")]
        [PropertyDescription("Строка запроса получение подтверждения")]
        public string ConfirmExecuteMessage { get; set; }

        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Сортировка")]
        [PropertyDescription("Значение для сортировки пунктов меню")]
        [ConfigOrder(140)]
        public int DisplayOrder { get; set; }

        [Configurable]
        [ConfigOptional]
        [PropertyDisplayName("Ссылка на помошь в интернете")]
        [ConfigOrder(150)]
        public string HelpLink { get; set; }

        [Configurable]
        [PropertyDisplayName("Только для разработки")]
        [PropertyDescription("Меню (вместе с дочерними элементами) будет доступно только в режиме разарботки")]
        [ConfigOrder(145)]
        public bool DevelopeOnly { get; set; }

        /// <summary>
        /// Its reference type is read from ConfigComponentType, so the same number refers to a
        /// different object once Action changes; zero means no object.
        /// </summary>
        [Configurable(typeof(ConfigItem))]
        [SelectConfigTypePropertyName("ConfigComponentType")]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Объект")]
        [ConfigOrder(200)]
        public int ComponentID { get; set; }

        [Configurable]
        [PropertyDisplayName("Объект - метод")]
        [PropertyDescription("Запускаемый метод объекта")]
        [ConfigOptional]
        [ConfigOrder(210)]

        public string MethodName { get; set; }

        /// <summary>
        /// Any value containing '[' makes IsContextRequied return true.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Объект - параметры метода")]
        [PropertyDescription("Строка со значениями параметров для выполняемого метода через запятую. Значение из контекста: [название поля в контексте]")]
        [ConfigOrder(220)]
        [ConfigOptional]
        public string ParamValues { get; set; }

        [Configurable]
        [ConfigOrder(230)]
        [PropertyDisplayName("Объект - контейнер")]
        [PropertyDescription("Расположение в окне приложения")]
        public VisualElementLocation Container { get; set; }

        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Уникальность")]
        [PropertyDescription("Проверка уже запущеного компонента")]
        [ConfigOrder(240)]
        public VisualElementUnique UniqueMode { get; set; }

        /// <summary>
        /// Shares ComponentID's type selector, so it points into the same collection as the main
        /// object.
        /// </summary>
        [Configurable(typeof(ConfigItem))]
        [SelectConfigTypePropertyName("ConfigComponentType")]
        [ConfigDisposable(0)]
        [ConfigOrder(250)]
        [PropertyDisplayName("Объект - компонент настройки")]
        public int SetupComponentID { get; set; }

        [Configurable]
        [PropertyDisplayName("Редактировать настойки")]
        [PropertyDescription("Разрешить редактирование свойств с аттрибутом UserProperty")]
        [ConfigOrder(260)]
        [PropertyDefaultValue(false)]
        public bool AllowEditUserProperties { get; set; }

        [Configurable(typeof(ConfigScript))]
        [PropertyDisplayName("Скрипт после")]
        [PropertyDescription("Только для команд в документе или представления! Запустить скрипт после выполнения")]
        [ConfigOrder(270)]
        [ConfigDisposable(0)]
        public int ScriptAfter { get; set; }

        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Скрытое")]
        [PropertyDescription("Скрывать основное меню в интерфейсе обзора и быстрых кнопок. Скрытое меню - родитель скрывает все дочерние")]
        [ConfigOrder(246)]
        public bool Hidden { get; set; }

        /// <summary>
        /// Recomputed from Action on each read.
        /// </summary>
        public Type ConfigComponentType
        {
            get { return GetComponentType(); }
        }

        /// <summary>
        /// Returns the runtime type of the targeted component. It returns object when ComponentID
        /// is 0, when nothing is found, or when the target is not a ConfigGingerComponent, such as
        /// a service, document or controller. For example, Action = viewController with ComponentID
        /// 5 looks up table controller 5 and returns object.
        /// </summary>
        public Type GetObjectExecuteType()
        {
            if (ComponentID == 0)
                return typeof(object);
            ConfigLocator locator = new ConfigLocator(GetComponentType(), ComponentID);
            ConfigItem component = ConfigManager.Find(locator);
            if (component is ConfigGingerComponent)
                return ((ConfigGingerComponent)component).GetComponentType();
            return typeof(object);
        }

        /// <summary>
        /// Only the parent link is checked. A top-level item always passes, and a child passes only
        /// while its parent exists in MenuItems.
        /// </summary>
        public override bool Validate()
        {
            if (ParentMenuItemID == 0)
                return true;
            if (ConfigManager.MenuItems.Exists(ParentMenuItemID) == false)
                return false;
            return true;
        }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }

        public Type OwnerObjectType
        {
            get { return GetOwnerType(); }
        }

        /// <summary>
        /// A child always takes OwnerCategory and OwnerObjectID from its parent, overwriting its
        /// own values, so a submenu stays attached to the same owner. If the parent is missing, the
        /// values are left as they were, and the base step runs either way.
        /// </summary>
        public override bool PerformInital()
        {
            if (ParentMenuItemID != 0)
            {
                ConfigMenuItem parent = ConfigManager.MenuItems.Find(this.ParentMenuItemID);
                if (parent != null)
                {
                    this.OwnerCategory = parent.OwnerCategory;
                    this.OwnerObjectID = parent.OwnerObjectID;
                }
            }
            return base.PerformInital();
        }

        /// <summary>
        /// Filled with the owner kind and the owner's display name, giving for example " - документ
        /// 'Invoice'".
        /// </summary>
        private static string DEVNAME_TEMPLATE = " - {0} '{1}'";

        /// <summary>
        /// Builds DisplayName plus an owner suffix picked by OwnerCategory: fixed text for the
        /// application, the owner's kind and name when found, or the kind followed by ??? when
        /// OwnerObjectID matches nothing. Categories not listed add no suffix.
        /// </summary>
        public override string GetDevelopmentName()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.DisplayName);
            if (this.OwnerCategory == GingerObjectCategory.application)
                sb.Append(" - Приложение");
            else if (this.OwnerCategory == GingerObjectCategory.document)
            {
                // OwnerObjectID is looked up in the collection that matches the category, so the
                // same number names a different owner in each branch.
                ConfigDocument doccfg = ConfigManager.Documents.Find(this.OwnerObjectID);
                if (doccfg == null)
                    sb.Append(" - документ ???");
                else
                    sb.Append(String.Format(DEVNAME_TEMPLATE, "документ", doccfg.DisplayName));
            }
            else if (this.OwnerCategory == GingerObjectCategory.book)
            {
                ConfigReferenceBook bookcfg = ConfigManager.ReferenceBooks.Find(this.OwnerObjectID);
                if (bookcfg == null)
                    sb.Append(" - справочник ???");
                else
                    sb.Append(String.Format(DEVNAME_TEMPLATE, "справочник", bookcfg.DisplayName));
            }
            else if (this.OwnerCategory == GingerObjectCategory.component)
            {
                ConfigGingerComponent cmpcfg = ConfigManager.Components.Find(this.OwnerObjectID);
                if (cmpcfg == null)
                    sb.Append(" - компонент ???");
                else
                    sb.Append(String.Format(DEVNAME_TEMPLATE, "компонент", cmpcfg.DisplayName));
            }
            else if (this.OwnerCategory == GingerObjectCategory.table)
            {
                ConfigDataTableController tablecfg = ConfigManager.DataTableControllers.Find(this.OwnerObjectID);
                if (tablecfg == null)
                    sb.Append(" - таблица ???");
                else
                    sb.Append(String.Format(DEVNAME_TEMPLATE, "таблица", tablecfg.DisplayName));
            }
            else if (this.OwnerCategory == GingerObjectCategory.presentation)
            {
                ConfigDataPresentation tablecfg = ConfigManager.DataPresentations.Find(this.OwnerObjectID);
                if (tablecfg == null)
                    sb.Append(" - представление ???");
                else
                    sb.Append(String.Format(DEVNAME_TEMPLATE, "представление", tablecfg.DisplayName));
            }
            else if (this.OwnerCategory == GingerObjectCategory.list)
            {
                ConfigDataListController listcfg = ConfigManager.DataListControllers.Find(this.OwnerObjectID);
                if (listcfg == null)
                    sb.Append(" - лист ???");
                else
                    sb.Append(String.Format(DEVNAME_TEMPLATE, "лист", listcfg.DisplayName));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only three actions can report user properties. A component method defers to the
        /// component's HaveUserProperties without needing AllowEditUserProperties. A visual
        /// component or a data list first needs AllowEditUserProperties and then asks its target
        /// for editable ones. A missing target or any other action gives false.
        /// </summary>
        public bool HaveUserProperties()
        {
            if (Action == MenuActionType.executeComponentMethod)
            {
                ConfigGingerComponent cmpcfg = ConfigManager.Components.Find(this.ComponentID);
                if (cmpcfg == null)
                    return false;
                return cmpcfg.HaveUserProperties();
            }
            else if (Action == MenuActionType.visualComponent)
            {
                if (!AllowEditUserProperties)
                    return false;
                ConfigGingerComponent cmpcfg = ConfigManager.Components.Find(this.ComponentID);
                if (cmpcfg == null)
                    return false;
                return cmpcfg.HaveUserPropertiesEditable();
            }
            else if (Action == MenuActionType.viewDataList)
            {
                if (!AllowEditUserProperties)
                    return false;
                ConfigDataListController listcfg = ConfigManager.DataListControllers.Find(this.ComponentID);
                if (listcfg == null)
                    return false;
                return listcfg.HaveUserPropertiesEditable();
            }

            return false;
        }

        /// <summary>
        /// Treats any '[' in ParamValues as a reference to a context value: "10,[DocID]" gives
        /// true, while "10,20", null and whitespace give false.
        /// </summary>
        public bool IsContextRequied()
        {
            if (String.IsNullOrWhiteSpace(ParamValues))
                return false;
            if (ParamValues.Contains("["))
                return true;
            return false;
        }

        /// <summary>
        /// Lists, per Action, the property names that do not apply to it. createGroup drops every
        /// object and execution setting. visualComponent and the presentation, document and
        /// controller views drop the method, its parameters and the confirmation, and viewHelper
        /// also drops Container and UniqueMode. executeAppMethod keeps the method but drops the
        /// object references. The component method, service method and command actions drop only
        /// the placement. Actions not listed, such as createNewDocument or viewDataList, give an
        /// empty array. The names are plain strings, so renaming a property needs the same change
        /// here.
        /// </summary>
        public string[] GetIgnoreConfigProperties()
        {
            List<string> propnames = new List<string>();
            if (this.Action == MenuActionType.createGroup)
            {
                propnames.Add("ComponentID");
                propnames.Add("MethodName");
                propnames.Add("ParamValues");
                propnames.Add("Container");
                propnames.Add("UniqueMode");
                propnames.Add("SetupComponentID");
                propnames.Add("AllowEditUserProperties");
                propnames.Add("QuickButton");
                propnames.Add("ConfirmExecute");
                propnames.Add("ConfirmExecuteMessage");
            }
            else if (Action == MenuActionType.visualComponent)
            {
                propnames.Add("MethodName");
                propnames.Add("ParamValues");
                propnames.Add("ConfirmExecute");
                propnames.Add("ConfirmExecuteMessage");
            }
            else if (Action == MenuActionType.viewHelper)
            {
                propnames.Add("MethodName");
                propnames.Add("ParamValues");
                propnames.Add("ConfirmExecute");
                propnames.Add("ConfirmExecuteMessage");
                propnames.Add("Container");
                propnames.Add("UniqueMode");
            }
            else if (this.Action == MenuActionType.executeComponentMethod)
            {
                propnames.Add("Container");
                propnames.Add("UniqueMode");
            }
            else if (this.Action == MenuActionType.viewPresentation)
            {
                propnames.Add("MethodName");
                propnames.Add("ParamValues");
                propnames.Add("ConfirmExecute");
                propnames.Add("ConfirmExecuteMessage");
            }
            else if (this.Action == MenuActionType.viewDocument)
            {
                propnames.Add("MethodName");
                propnames.Add("ParamValues");
                propnames.Add("ConfirmExecute");
                propnames.Add("ConfirmExecuteMessage");
            }
            else if (this.Action == MenuActionType.viewController)
            {
                propnames.Add("MethodName");
                propnames.Add("ParamValues");
                propnames.Add("ConfirmExecute");
                propnames.Add("ConfirmExecuteMessage");
            }
            else if (this.Action == MenuActionType.executeAppMethod)
            {
                propnames.Add("ComponentID");
                propnames.Add("SetupComponentID");
                propnames.Add("AllowEditUserProperties");
            }
            else if (this.Action == MenuActionType.executeServiceMethod)
            {
                propnames.Add("Container");
                propnames.Add("UniqueMode");
            }
            else if (this.Action == MenuActionType.executeCommand)
            {
                propnames.Add("Container");
                propnames.Add("UniqueMode");
            }
            return propnames.ToArray();
        }

    }

    /// <summary>
    /// Plain holder of a display name, a required flag and the text to show when a value is
    /// missing. The one-argument constructor sets only DisplayName, leaving the flag false and the
    /// text null.
    /// </summary>
    public class ConfigPropertyFormatter
    {
        public string DisplayName { get; set; }
        public bool Requied { get; set; }
        public string MissingValueText { get; set; }

        public ConfigPropertyFormatter()
        {
            
        }

        public ConfigPropertyFormatter(string displayName)
        {
            this.DisplayName = displayName;
        }
    }
}
