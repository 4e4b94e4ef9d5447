/*
 * Formats component property sets for display and accepts either a ConfigComponentPropertiesSet or
 * its serialized string; it offers neither creating nor dismissing values.
 */
using System;

namespace GingerCore.Config
{
    public class PropertiesSetFormatter : IGingerFormatter
    {
        public bool AllowCreate => false;

        public bool AllowDismiss => false;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            string result;
            if (value == null) return string.Empty;
            if (value is ConfigComponentPropertiesSet)
            {
                return ((ConfigComponentPropertiesSet) value).GetDisplayString();
            }
            // A string is parsed into a temporary set; if parsing or formatting throws, the raw
            // string is shown instead.
            if (value is string)
            {
                try
                {
                    result = new ConfigComponentPropertiesSet()
                    {
                        SerializeString = value.ToString()
                    }.GetDisplayString();
                }
                catch
                {
                    result = value.ToString();
                }

                return result;
            }

            return value.ToString();
        }

        /// <summary>
        /// Returning itself for ICustomFormatter lets string.Format send its arguments to Format.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            return formatType == typeof (ICustomFormatter) ? this : null;
        }
    }
}
