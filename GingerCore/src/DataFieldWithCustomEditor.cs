/*
 * Defines a field edited through a custom editor and shown through an optional IGingerFormatter.
 * The editor is chosen either by a configured component ID or by an EditorType set in code. The
 * formatter is created once by reflection from a configured type name and cached. Null and DBNull
 * values always display as empty text.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDisplayName("Редактор")]
    [ConfigDescription("Поле с произвольным редактором значения")]
    public class DataFieldWithCustomEditor : DataField
    {
        private IGingerFormatter _formatter;

        /// <summary>
        /// Компонент должен быть IDataFieldEditor (UI)
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IDataFieldEditorComponent))]
        public int EditorComponentID { get; set; }

        /// <summary>
        /// перечитывать данные после сохранения
        /// </summary>
        [Configurable]
        public bool RefreshDataAfter { get; set; }

        [Configurable]
        [SelectType(typeof(IGingerFormatter))]
        public string FormatterType { get; set; }

        public Type EditorType { get; set; }

        protected override DataFieldEditRule GetEditRule()
        {
            // Either a positive component ID or a non-null EditorType selects the custom edit
            // rule. An ID of 0 or below counts as no component, and the base rule applies.
            if (EditorComponentID > 0)
                return DataFieldEditRule.custom;
            if (EditorType != null)
                return DataFieldEditRule.custom;
            return base.GetEditRule();
        }

        protected override bool GetIsFormatable()
        {
            // Reports formatability from the type name alone, without trying to create the
            // formatter.
            if(string.IsNullOrWhiteSpace(this.FormatterType))
                return false;
            return true;
        }

        protected override IGingerFormatter GetFormatter()
        {
            if (string.IsNullOrWhiteSpace(this.FormatterType))
                return null;
            // With throwOnError false, an unknown name, a type without a public parameterless
            // constructor, or a type that is not an IGingerFormatter leaves the formatter null.
            // Creation is then tried again on each call.
            if (_formatter == null)
            {
                var type = Type.GetType(this.FormatterType, false);
                var ctor = type == null ? null : type.GetConstructor(new Type[] { });
                if (ctor != null)
                    _formatter = ctor.Invoke(null) as IGingerFormatter;
            }
            return _formatter;
        }

        public override string GetDisplayValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))
                return string.Empty;
            else if (Formatter != null)
                return Formatter.GetDisplayValue(val);
            else
                return base.GetDisplayValue(val); 
        }
    }
}
