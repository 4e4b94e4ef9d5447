using System;

namespace GingerCore
{
    /// <summary>
    /// Задает имя свойства объекта для сохранения в базе данных
    /// </summary>
    public class DBReflectedAttribute : Attribute
    {
        public string DataProperty { get; } = string.Empty;

        public DBReflectedAttribute()
        {
        }

        public DBReflectedAttribute(string dbPropertyName)
        {
            DataProperty = dbPropertyName;
        }
    }
}
