using System;

namespace GingerCore.Config
{

    /// <summary>
    /// Подпись метода, который включен в состав операций, возможных
    /// для применения к объекту конфигурирования
    /// </summary>
    public class ConfigurableMethodAttribute : Attribute
    {
        /// <summary>
        /// При инициализации задается описание метода
        /// </summary>
        /// <param name="description"></param>
        public ConfigurableMethodAttribute(string description)
        {
            MethodDescription = description;
        }

        public string MethodDescription { get; }
    }

    /// <summary>
    /// Подпись метода, что нужно здабить номер вызываемого метода,
    /// что может быть нужно для сортировки методов при отображении в контроллере. 
    /// </summary>
    public class ConfigurableMethodIndexRequiedAttribute : Attribute
    {
    }


    public class ScriptableMethodAttribute : Attribute
    {
        /// <summary>
        /// При инициализации задается описание метода
        /// </summary>
        /// <param name="description"></param>
        public ScriptableMethodAttribute(string description)
        {
            MethodDescription = description;
        }

        public string MethodDescription { get; }
    }

    /// <summary>
    /// Подпись класса, включаемого в состав возможных объектов, используемых
    /// для конфигурирования
    /// </summary>
    public class GingerComponentCategoryAttribute : Attribute
    {
        /// <summary>
        /// Создать обьект атрибута
        /// </summary>
        /// <param name="catName">Имя категории</param>
        public GingerComponentCategoryAttribute(string catName)
        {
            CategoryName = catName;
        }

        /// <summary>
        /// Имя категории
        /// </summary>
        public string CategoryName { get; }
    }


    public class ConfigOverWriteBasePropertyAttribute : Attribute
    {
        public string OverWritePropertyName { get; }

        public ConfigOverWriteBasePropertyAttribute(string value)
        {
            OverWritePropertyName = value;
        }
    }
}
