using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Подпись элемента, (строкового с со значением в формате '#FFFFFF' обозначающей 
    /// предполагаемый цвет. Контроллер должен это отображать
    /// </summary>
    public class ConfigColorAttribute : Attribute
    {
        public ConfigColorAttribute()
        {
        }
    }
}
