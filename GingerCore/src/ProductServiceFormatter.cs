/*
 * Adapts ProductService to .NET custom formatting. GetFormat hands out this object as the
 * ICustomFormatter. Format ignores the format string and provider and shows the product name for a
 * key.
 */
using System;

namespace GingerCore
{
    public class ProductServiceFormatter : IGingerFormatter
    {
        private ProductService _prodService;

        public bool AllowCreate { get { return false; } }

        public bool AllowDismiss { get { return false; } }

        public ProductServiceFormatter(ProductService srv)
        {
            _prodService = srv;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            // Unknown keys show as their own text, and null or DBNull keys show as an empty
            // string.
            return _prodService.GetProductName(value, null);
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(System.ICustomFormatter))
            {
                return this;
            }
            return null;
        }

    }
}
