using System;
using System.Runtime.CompilerServices;

namespace GingerCore.Config
{
    /// <summary>
    /// Важная подпись ссылочного свойства
    /// </summary>
    public class ConfigImportantAttribute : Attribute
    {
        public ConfigImportantAttribute()
        {
        }
    }

    /// <summary>
    /// Подпись элекмента 
    /// </summary>
    public class ConfigOptionalAttribute : Attribute
    {
        public ConfigOptionalAttribute()
        {
        }
    }

    /// <summary>
    /// Подпись элемента, которая избавляет элемент от задания
    /// ссылочного свойства. Аттрибут необходим для удаления
    /// ссылок на временные элементы.
    /// </summary>
    public class ConfigDisposableAttribute : Attribute
    {
        /// <summary>
        /// Создает аттрибут - считается, что при значениии value 
        /// ссылочное свойство не задано
        /// </summary>
        /// <param name="value">Значение свойства отсутствия ссылки</param>
        public ConfigDisposableAttribute(object value)
        {
            DisposeValue = value;
        }

        public object DisposeValue { get; }
    }

    /// <summary>
    /// Значения отсутствия ссылки для ConfigDisposable: ссылку на компонент можно снять всегда
    /// </summary>
    public static class DisposeMethod
    {
        public const int Always = 0;
    }

    /// <summary>
    /// Подпись элемента, как не использующегося для задания им
    /// параметров настройки. Фактически, значение поля будет считываться
    /// только при создании контекста настройки - в последующем изменения данного
    /// значения не будут влиять на результаты 
    /// </summary>
    public class ConfigNotEditableAttribute : Attribute
    {
        public ConfigNotEditableAttribute()
        {
            Hidden = false;
        }

        /// <summary>
        /// Создает атрибут NotEditable
        /// </summary>
        /// <param name="hide">Спрятать в контроллере</param>
        public ConfigNotEditableAttribute(bool hide)
        {
            Hidden = hide;
        }


        public bool Hidden { get; }
    }
}
