/*
 * Describes a table column or form menu item that runs an action: a configured command when Action
 * is executeCommand, otherwise a configured component, identified by ActionComponentID. Action
 * decides which configuration type that ID is picked from, through ConfigComponentType, which the
 * attribute on ActionComponentID names. It also decides how the ID is shown, through
 * GetConfigActionDisplayValue. Whether the column binds to data depends on UseDataProperty and
 * FieldName. When it is unbound, sorting is off and colour formatting, its condition and filtering
 * are locked.
 */
using GingerCore.Config;
using System;

namespace GingerCore
{
    /// <summary>
    /// Поле - действия (универсальное)
    /// </summary>
    [ConfigDisplayName("Действие")]
    [ConfigDescription("Колонка с кнопкой в таблице или кнопка меню в форме")]
    public class DataFieldAction : DataField
    {
        /// <summary>
        /// Тип дочернего компонента для запускаемых классов
        /// </summary>
        Type GetComponentType()
        {
            // Any Action other than executeCommand picks the component configuration type.
            if (Action == DataActionType.executeCommand)
            {
                return typeof(ConfigCommand);
            }
            else
            {
                return typeof(ConfigGingerComponent);
            }
        }

        /// <summary>
        /// Получить имя запускаемого объекта в виде видимого значения
        /// </summary>
        public string GetConfigActionDisplayValue(ConfigItem item)
        {
            // Returns the display name of the configured command or component. An ID that does not
            // exist, or any other action type, falls back to the number itself; for example, an
            // ActionComponentID of 15 missing from Commands is shown as "15".
            if (Action == DataActionType.executeCommand)
            {
                if (item.ConfigManager.Commands.Exists(ActionComponentID)) return item.ConfigManager.Commands.Find(ActionComponentID).DisplayName;
                else return ActionComponentID.ToString();
            }
            else if (Action == DataActionType.executeComponentOnContext || Action == DataActionType.executeComponentOnTableControllerRows)
            {
                if (item.ConfigManager.Components.Exists(ActionComponentID)) return item.ConfigManager.Components.Find(ActionComponentID).DisplayName;
                else return ActionComponentID.ToString();
            }
            else return ActionComponentID.ToString();
        }

        /// <summary>
        /// True, meaning not data-bound, when UseDataProperty is off or FieldName is null or empty.
        /// It drives the sortable and lock overrides at the end of the class.
        /// </summary>
        private bool GetNoDataBound()
        {
            if (!UseDataProperty) return true;
            if (string.IsNullOrEmpty(FieldName)) return true;
            return false;
        }
        
        /// <summary>
        /// Поле - выполняемое действие
        /// </summary>
        protected override bool GetIsAction()
        {
            return true;
        }

        /// <summary>
        /// Имя колонки (свойства для DataBound)
        /// </summary>
        protected override string GetDataPropertyName()
        {
            // ParentFieldName is used only when it is set and UseDataProperty is on; otherwise the
            // name comes from GetVirtualFieldName.
            if (!string.IsNullOrWhiteSpace(ParentFieldName)&&UseDataProperty)return ParentFieldName;
            return GetVirtualFieldName();
        }

        /// <summary>
        /// Видимый текст
        /// </summary>
        [Configurable]
        public string DisplayText { get; set; }

        /// <summary>
        /// Брать значение из источника данных
        /// </summary>
        [Configurable]
        public bool UseDataProperty { get; set; }

        /// <summary>
        /// Имя поля - родителя
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - родитель")]
        [PropertyDescription("Видимость и порядок расположения определяется родительским полем")]
        public string ParentFieldName { get; set; }

        /// <summary>
        /// Выполняемое действие
        /// </summary>
        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Действие")]
        [PropertyDescription("Тип запускаемого действия")]
        public DataActionType Action { get; set; }
        
        /// <summary>
        /// В виде ссылки (иначе кнопка)
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Действие - вид ссылки")]
        [PropertyDescription("Да - в виде ссылки Нет - кнопка")]
        [PropertyDefaultValue(false)]
        public bool AsLink { get; set; }
       
        /// <summary>
        /// Образ для кнопки
        /// </summary>
        [Configurable(typeof(ConfigImageResource))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Действие - изображение")]
        [PropertyDescription("Картинка на кнопке")]
        public int ConfigImageID { get; set; }
        
        /// <summary>
        /// ID конфигурации - запускаемого модуля
        /// </summary>
        [Configurable(typeof(ConfigItem))]
        [SelectConfigTypePropertyName("ConfigComponentType")]
        [ConfigImportant]
        [ConfigDisposable(0)]
        [ConfigGetDisplayValueMethod("GetConfigActionDisplayValue")]
        [PropertyDisplayName("Действие - запускаемый объект")]
        [PropertyDescription("Объект конфигурации который будет запущен по нажатию кнопки или клика по ссылке")]
        public int ActionComponentID { get; set; }

        /// <summary>
        /// Имя метода запускаемого модуля
        /// </summary>
        [Configurable]
        [ConfigOptional]
        [PropertyDisplayName("Действие - метод запускаемого объекта")]
        [PropertyDescription("Исполняемый метод запущенного объекта. Для команд не требуется. Для компонентов если не указан - то Execute")]
        public string MethodName { get; set; }
        
        /// <summary>
        /// Описание
        /// </summary>
        [Configurable]
        public string ActionDescription { get; set; }

        /// <summary>
        /// Тип класса потомка
        /// </summary>
        public Type ConfigComponentType
        {
            get
            {
                // Recomputed on every read, so changing Action switches the configuration type
                // offered for ActionComponentID.
                return GetComponentType();
            }
        }

        /// <summary>
        /// Action fields always report themselves editable, in lists and in forms alike, whether or
        /// not they are bound to data.
        /// </summary>
        protected override bool GetEditableInList()
        {
            return true;
        }

        protected override bool GetEditable()
        {
            return true;
        }
        
        /// <summary>
        /// Имя поля (свойства) для DataBound
        /// </summary>
        public string GetVirtualFieldName()
        {
            // A blank or whitespace FieldName falls back to the action ID as text. For example,
            // with FieldName empty and ActionComponentID 7 the property name is "7".
            if (string.IsNullOrWhiteSpace(FieldName)) return ActionComponentID.ToString();
            return FieldName;
        }

        /// <summary>
        /// Sortable only when bound to data.
        /// </summary>
        protected override bool GetSortable()
        {
            return !GetNoDataBound();
        }

        /// <summary>
        /// Colour formatting, its condition and filtering are locked for unbound action columns.
        /// </summary>
        protected override bool GetLockColorFormatting()
        {
            return GetNoDataBound();
        }

        protected override bool GetLockColorFormattingCondition()
        {
            return GetNoDataBound();
        }

        protected override bool GetLockFiltering()
        {
            return GetNoDataBound();
        }

    }
}
