using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Подпись элемента, содержащая заменяемое на указанное значение
    /// при отсутствии свойства у ассоциированного объекта
    /// </summary>
    public class ConfigDefaultValueAttribute : Attribute
    {
        public object DefaultValue { get; }

        /// <summary>
        /// Создает аттрибут - устанавливает значения по умолчанию для свойства
        /// </summary>
        /// <param name="value">Значения по умолчанию</param>
        public ConfigDefaultValueAttribute(object value)
        {
            DefaultValue = value;
        }
    }
}
