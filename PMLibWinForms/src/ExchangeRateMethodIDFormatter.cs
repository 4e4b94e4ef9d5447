/*
 * Turns an exchange-rate method code into its Russian display name, either directly through
 * GetDisplayValue or as an ICustomFormatter that GetFormat hands to string formatting, where
 * Format ignores the format string.
 */
using System;
using GingerCore;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Отображение кода метода пересчета по курсу (ExchangeRateMethod) названием метода
    /// </summary>
    public class ExchangeRateMethodIDFormatter : IGingerFormatter
    {
        public bool AllowCreate { get { return false; } }

        public bool AllowDismiss { get { return false; } }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            // Only multyply reads as multiplication; every other code, including integers with no
            // enum member, displays as division.
            switch ((ExchangeRateMethod)ValueUtils.ValueAsInteger(value, 0))
            {
                case ExchangeRateMethod.multyply:
                    return "Умножение";
                default:
                    return "Деление";
            }
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }
    }
}
