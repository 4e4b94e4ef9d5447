using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Подпись элемента запрещающая в дальнейшем его копирования
    /// Элемент должен быть копирумым
    /// </summary>
    public class ConfigNotCopyAttribute: Attribute
    {
        public ConfigNotCopyAttribute()
        {
        }
    }
}
