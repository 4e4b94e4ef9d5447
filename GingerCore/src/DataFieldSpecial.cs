/*
 * Two data field types that carry extra metadata. DataFieldEnum keeps a checked enum type. The
 * hidden DataFieldConfigItem keeps a configuration manager, two types and a selection filter as
 * plain properties.
 */
using System;

namespace GingerCore
{
    [GingerCore.Config.ConfigDisplayName("Перечисление")]
    public class DataFieldEnum : DataField
    {
        private Type _enumType;

        /// <summary>
        /// A null value is ignored and the previous type is kept. A type that is not an enum
        /// throws, and the stored type stays unchanged.
        /// </summary>
        private void SetType(Type value)
        {
            if (value == null)
                return;

            if (!value.IsEnum)
                throw new Exception("Type is not enum!");

            _enumType = value;
        }

        public Type EnumType { get { return _enumType; } set { SetType(value); } }

    }

    [GingerCore.Config.ConfigHidden(true)]
    [GingerCore.Config.ConfigDisplayName("Поле конфигурации")]
    public class DataFieldConfigItem : DataField
    {
        public GingerCore.Config.ConfigurationManager ConfigManager { get; set; }
        public Type ConfigType { get; set; }
        public Type SelectType { get; set; }
        public string SelectFilter { get; set; }
    }
}
