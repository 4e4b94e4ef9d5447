using System;

namespace GingerCore
{
    /// <summary> Форматтер поля</summary>
    public abstract class BaseFormatter : IGingerFormatter
    {
        #region Расчетные поля

        protected virtual bool GetAllowCreate() { return false; }

        protected virtual bool GetAllowDismiss() { return false; }

        #endregion

        #region Расчет возможности преобразования к типу string

        public bool AllowCreate { get { return GetAllowCreate(); } }

        public bool AllowDismiss { get { return GetAllowDismiss(); } }

        #endregion

        #region Реализация методов ICustomFormatter, IFormatProvider
        /// <summary> Форматирует значение в строку</summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        /// <summary> Получить формат для заданного типа если есть</summary> 
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
            return null;
        }

        #endregion

        /// <summary> Получить строку представляющую значение. Реализация должна обрабатывать null значения.
        /// Если возможно должен быть вызван GetValue. Если значение не подходит то возврат string.Empty</summary>
        /// <param name="value">Значение</param>
        public abstract string GetDisplayValue(object value);
    }
}
