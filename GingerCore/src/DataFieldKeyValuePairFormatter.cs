/*
 * Adapts a DataFieldKeyValuePair to IGingerFormatter. Every formatting call is handed to the
 * field's own GetDisplayValue, so the format string and provider are ignored. Creation and
 * dismissal are never allowed.
 */
#region using
using System;

#endregion using

namespace GingerCore
{
    /// <summary> Форматирует ключ записи. При этом ключ записи должен быть типа int</summary>
    public class DataFieldKeyValuePairFormatter : IGingerFormatter
    {
        DataFieldKeyValuePair _field; 
        public DataFieldKeyValuePairFormatter(DataFieldKeyValuePair field)
        {
            _field = field; 
        }
        public bool AllowCreate
        {
            get
            {
                return false;
            }
        }

        public bool AllowDismiss
        {
            get
            {
                return false;
            }
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            return _field.GetDisplayValue(value);
        }

        public object GetFormat(Type formatType)
        {
            // Returning itself for ICustomFormatter lets string formatting that uses this object
            // as provider route through Format; any other type gets null.
            if (formatType == typeof(ICustomFormatter))
                return this;
            return null;
        }
    }
}
