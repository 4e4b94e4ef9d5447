/*
 * Formats numbers for display with FormatString, or with a grouped two-decimal pattern when no
 * format is set, always using the current culture's number format. decimal, double and float are
 * formatted directly. Any other value is first turned into text and parsed as a decimal. Text that
 * doesn't parse is returned unchanged, so the formatter never throws on non-numeric input. Format
 * and GetFormat let the object act as a custom formatter in string formatting.
 */
using System;
using System.Globalization;
namespace GingerCore {
	public class DecimalFormatter : IGingerFormatter, IFormatProvider, ICustomFormatter {
		#region IFormatter
		public bool AllowCreate {
			get {
				return false;
			}
		}
		public bool AllowDismiss {
			get {
				return false;
			}
		}
		public string FormatString { get; set; }
		public string Format(string format, object arg, IFormatProvider formatProvider) {
			return this.GetDisplayValue(arg);
		}
		public string GetDisplayValue(object value) {
			if (value == null)
				return String.Empty;
			if (value is decimal) {
				if (String.IsNullOrWhiteSpace(this.FormatString)) {
					// The spaces in the default pattern are literal group separators; for example
					// 1234567.891m becomes "1 234 567.89" when the culture's decimal separator is
					// a dot.
					return ((decimal)value).ToString("### ### ##0.00", CultureInfo.CurrentCulture.NumberFormat);
				}
				return ((decimal)value).ToString(this.FormatString, CultureInfo.CurrentCulture.NumberFormat);
			} else if (value is double) {
				if (String.IsNullOrWhiteSpace(this.FormatString)) {
					return ((double)value).ToString("### ### ##0.00", CultureInfo.CurrentCulture.NumberFormat);
				}
				return ((double)value).ToString(this.FormatString, CultureInfo.CurrentCulture.NumberFormat);
			} else if (value is float) {
				if (String.IsNullOrWhiteSpace(this.FormatString)) {
					return ((float)value).ToString("### ### ##0.00", CultureInfo.CurrentCulture.NumberFormat);
				}
				return ((float)value).ToString(this.FormatString, CultureInfo.CurrentCulture.NumberFormat);
			} else {
				// Here an int 42 is turned into the text "42", parses, and is formatted like a
				// decimal. A value such as "abc" fails to parse and is returned as is.
				decimal buf;
				// TryParse uses the current culture, so text written with another culture's
				// decimal separator may be rejected or read with a different value.
				if (decimal.TryParse(value.ToString(), out buf)) {
					if (String.IsNullOrWhiteSpace(this.FormatString)) {
						return buf.ToString("### ### ##0.00", CultureInfo.CurrentCulture.NumberFormat);
					}
					return buf.ToString(this.FormatString, CultureInfo.CurrentCulture.NumberFormat);
				} else {
					return value.ToString();
				}
			}
		}
		public object GetFormat(Type formatType) {
			if (formatType == typeof(ICustomFormatter))
				return this;
			return null;
		}
		#endregion
	}
}
