/*
 * Turns serialized markup XML into a status line by rebuilding a SelfOfferAverageList and
 * reporting either the no-markups text or the number of bands.
 */
using GingerCore;
using System;

namespace RaltaTec
{
    public class SelfOfferAverageListFormatter : IGingerFormatter
    {
        private static string not_active = "Наценки не заданы.";
        private static string active = "Действуют правил: {0}.";

        public bool AllowCreate => false;

        public bool AllowDismiss => false;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // A null argument gives an empty string here, while GetDisplayValue returns the
            // not-active text for null.
            if (arg == null) return String.Empty;
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            if (value == null) return not_active;
            if (String.IsNullOrWhiteSpace(value.ToString())) return not_active;
            var lst = new SelfOfferAverageList();
            lst.FromSerializeString(value.ToString());
            // The count includes the seeded zero band, so bands 0 and 100 report 2.
            if (lst.HaveAverages()) return string.Format(active, lst.Count);
            return not_active;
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
