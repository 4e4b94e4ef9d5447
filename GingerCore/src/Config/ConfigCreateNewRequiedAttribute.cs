using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Создание нового объекта обязательно во время создания контекста настройки
    /// </summary>
    public class ConfigCreateNewRequiedAttribute: Attribute
    {
        public ConfigCreateNewRequiedAttribute()
        {
        }
    }
}
