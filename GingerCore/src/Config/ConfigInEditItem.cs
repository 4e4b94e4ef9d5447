/*
 * Configures an in-place editor for one data field: the field edited, the key field, the editor
 * type given by name, serialized editor properties, and whether the editor stays available in
 * read-only mode. The type name is resolved with Type.GetType, both to supply the extended
 * configurable type and to decide whether a new item is complete. The EditorProperties string is
 * handed to a ConfigComponentPropertiesSet tied to that same property.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigInEditItem : ConfigItem
    {
        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Редактируемое поле")]
        public string FieldNameEdit { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Ключевое поле")]
        public string FieldNameKey { get; set; }

        [Configurable]
        [SelectType(typeof(IGingerInEditComponent))]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Тип редактора")]
        public string EditorTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[ComponentTypeName]")]
        [PropertyDisplayName("Свойства")]
        [PropertyDescription("Сериализация XML свойств редактора")]
        public string EditorProperties { get; set; }

        [Configurable]
        [PropertyDisplayName("Доступен всегда")]
        [PropertyDescription("Досупен даже если контроллер данных находится в режиме только для чтения")]
        [PropertyDefaultValue(false)]
        public bool AllowInReadOnlyMode { get; set; }

        public override Type GetExtendedConfigurableType()
        {
            if (String.IsNullOrEmpty(EditorTypeName))
                return null;

            // Type.GetType returns null for a name it cannot resolve, such as a name that is not
            // assembly-qualified for a type outside the calling assembly and the core library.
            return Type.GetType(EditorTypeName);
        }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, "EditorProperties") { SerializeString = EditorProperties };
        }

        public override bool Validate()
        {
            if (String.IsNullOrEmpty(FieldNameEdit))
                return false;
            return true;
        }

        /// <summary>
        /// This is stricter than Validate, which needs only FieldNameEdit: a new item also needs an
        /// editor type name that resolves to a type before the base check runs.
        /// </summary>
        public override bool NewItemPropertiesIsSet()
        {
            if (String.IsNullOrEmpty(FieldNameEdit))
                return false;
            if (String.IsNullOrEmpty(EditorTypeName))
                return false;
            if (Type.GetType(EditorTypeName) == null)
                return false;
            return base.NewItemPropertiesIsSet();
         }

        public override string GetExtendedConfigurableTypePropertyName()
        {
            return "EditorTypeName";
        }

        public override string GetDevelopmentName()
        {
            // Yields text such as "Base (поле = 'Qty', ключ = 'ID', всегда = 'False')", with the
            // boolean printed as True or False.
            return String.Format("{0} (поле = '{1}', ключ = '{2}', всегда = '{3}')", base.GetDevelopmentName(), this.FieldNameEdit, this.FieldNameKey, this.AllowInReadOnlyMode);
        }
    }
}
