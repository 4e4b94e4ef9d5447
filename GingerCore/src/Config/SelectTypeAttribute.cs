using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Подпись элемента типа Type указывающая системе о необходимости
    /// предоставить диалог выбора из зарегистрированных типов
    /// </summary>
    public class SelectTypeAttribute : Attribute
    {
        private readonly Type _selectingType;

        /// <summary>
        /// Инициализиует  обьект аттрибута
        /// </summary>
        /// <param name="t"></param>
        public SelectTypeAttribute(Type t)
        {
            _selectingType = t;
        }

        /// <summary>
        /// Тип, реализация которого пожлежит выбору в диалоге
        /// </summary>
        public Type SelectingType
        {
            get { return _selectingType; }
        }
    }


    /// <summary>
    /// Подпись элемента типа Type указывающая системе о необходимости
    /// предоставить диалог выбора файла DLL
    /// </summary>
    public class SelectFileAttribute : Attribute
    {

        public SelectFileAttribute(string filter)
        {
            Filter = filter;
            ShortName = false;
        }

        public SelectFileAttribute(string filter, bool shortName)
        {
            Filter = filter;
            ShortName = shortName;
        }

        public string Filter { get; }
        
        public bool ShortName { get; }
        
    }

    public class SelectConfigTypePropertyNameAttribute : Attribute
    {
        /// <summary>
        /// Создание обьекта подписи
        /// </summary>
        /// <param name="propertyName">Имя свойства типа IConfigItem</param>
        public SelectConfigTypePropertyNameAttribute(string propertyName)
        {
            // Устанавливаем свойство
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public class SelectConfigCategoryAttribute : Attribute
    {


        /// <summary>
        /// Создание обьекта подписи
        /// </summary>
        /// <param name="category">Категория объекта</param>
        public SelectConfigCategoryAttribute(GingerObjectCategory category)
        {
            // Устанавливаем свойство
            Category = category;
        }
        public GingerObjectCategory Category { get; }
    }

    public class SelectConfigCategoryPropertyNameAttribute : Attribute
    {
        /// <summary>
        /// Создание обьекта подписи
        /// </summary>
        /// <param name="propertyName">Имя свойства типа IConfigItem</param>
        public SelectConfigCategoryPropertyNameAttribute(string propertyName)
        {
            // Устанавливаем свойство
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public class TypeNameStoreAttribute : Attribute
    {
        public TypeNameStoreAttribute(string propertyName)
        {
            // Устанавливаем свойство
            TypeNameStorePropertyName = propertyName;
        }

        public string TypeNameStorePropertyName { get; }
    }

    public class ConfigPropertyNameAttribute : Attribute
    {
        public ConfigPropertyNameAttribute(string pname)
        {
            PropertyName = pname;
        }

        public string PropertyName { get; }
    }
}
