/*
 * Renders a serialized SelfOfferFitTo as text. Null or DBNull gives "not set", FitTo false gives
 * "disabled", and otherwise the price index, coefficient and discount are shown.
 */
using GingerCore;
using System;

namespace RaltaTec
{
    public class SelfOfferFitToFormatter : IGingerFormatter
    {
        public bool AllowCreate { get { return false; } }

        public bool AllowDismiss => false;

        private static string no_info = "Не задано";
        private static string is_disabled = "Отключено";

        private static string active_string_min = "Использовать минимальную цену, с коэффициентом {0} и скидкой {1}";
        private static string active_string = "Использовать цену {0}, с коэффициентом {1} и скидкой {2}";

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // The format string and provider are ignored.
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            if (ValueUtils.IsNullOrDBNull(value)) return no_info;
            SelfOfferFitTo fit = new SelfOfferFitTo();
            fit.FromSerializeString(value.ToString());
            if (!fit.FitTo) return is_disabled;
            // An index of 1 or less uses the minimum-price wording. The coefficient is shown with
            // one decimal and the discount with two, so 1.5 and 2 appear as "1.5" and "2.00", in
            // the current culture's notation.
            if (fit.FitPriceIndex <= 1) return string.Format(active_string_min, fit.FitPriceKoef.ToString("0.0"), fit.FitPriceDiscount.ToString("0.00"));
            return string.Format(active_string, fit.FitPriceIndex, fit.FitPriceKoef.ToString("0.0"), fit.FitPriceDiscount.ToString("0.00"));
        }

        public object GetFormat(Type formatType)
        {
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
