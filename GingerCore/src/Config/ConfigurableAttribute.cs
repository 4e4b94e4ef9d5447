using System;

namespace GingerCore.Config
{
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute()
        {
            ConfigType = typeof (object);
        }

        /// <summary>
        /// Аттрибут для обозначения того, что свойство
        /// включается в контекст настройки элемента. 
        /// </summary>
        /// <param name="configType">Тип объекта, включаемого в контекст</param>
        public ConfigurableAttribute(Type configType)
        {
            ConfigType = configType;
        }

        /// <summary>
        /// Тип объекта, который подлежит настройке
        /// </summary>
        public Type ConfigType { get; }
    }
}
