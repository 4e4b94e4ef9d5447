/*
 * Turns a rounding digit count into a fixed display label. It works either as an ICustomFormatter,
 * where GetFormat hands out this instance and Format forwards to GetDisplayValue, or by calling
 * GetDisplayValue directly. Null and DBNull get their own "not set" label.
 */
using GingerCore;
using System;

namespace RaltaTec
{
    public class SelfOfferRoundFormatter : IGingerFormatter
    {
        public bool AllowCreate { get { return false; } }

        public bool AllowDismiss => false;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            if (ValueUtils.IsNullOrDBNull(value)) return "не задано";
            int digits = ValueUtils.ValueAsInteger(value, 100);
            // Only -2 through 2 get named labels, with negative values naming rounding to tens or
            // hundreds; any other number is printed as is, so 3 gives "3".
            switch (digits)
            {
                case -2: return "до сотен";
                case -1: return "до десятков";
                case 0: return "до целого";
                case 1: return "до десятой части";
                case 2: return "до сотой части";
                default: return digits.ToString();
            }
        }

        public object GetFormat(Type formatType)
        {
            // Returning this for ICustomFormatter is what lets string.Format reach Format; any
            // other requested format type gets null.
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            else
            {
                return null;
            }
        }
    }
}
