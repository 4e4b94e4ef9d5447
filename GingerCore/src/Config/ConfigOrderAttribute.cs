using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Подпись элемента с указанием его установки порядка положения
    /// </summary>
    public class ConfigOrderAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует заначение Order
        /// </summary>
        /// <param name="value">Значение</param>
        public ConfigOrderAttribute(int value)
        {
            Order = value;
        }

        public int Order { get; }
    }


    /// <summary>
    /// Подпись элемента, что его свойство необходимо скрыть в контроллере,
    /// но включить его в контекст настройки
    /// </summary>
    public class ConfigHiddenAttribute : Attribute
    {
        public ConfigHiddenAttribute()
        {
            Hidden = true;
        }

        public ConfigHiddenAttribute(bool value)
        {
            Hidden = value;
        }

        /// <summary>
        /// Необходимо скрыть свойство
        /// </summary>
        public bool Hidden { get; }
    }
}
