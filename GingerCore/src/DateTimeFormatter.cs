/*
 * Formats date values for display, using either a format string set through FormatString or a
 * pattern taken from the current culture. GetDisplayValue does the work, and Format, used when
 * this object is passed to string formatting as an IFormatProvider, sends every argument to it.
 * The culture pattern is chosen again on each read of FormatString, so a culture change takes
 * effect without resetting the formatter.
 */
using System;
using System.Globalization;
namespace GingerCore {
	public class DateTimeFormatter : IGingerFormatter, IFormatProvider, ICustomFormatter {
		private String _customFormat = String.Empty;
		#region Utils
		/// <summary>
		/// An empty or whitespace custom format selects a culture pattern: with OnlyDate set under
		/// en-US this is LongDatePattern "dddd, MMMM d, yyyy", otherwise FullDateTimePattern, which
		/// adds the long time.
		/// </summary>
		private string GetFormatString() {
			if (String.IsNullOrWhiteSpace(this._customFormat)) {
				if (this.OnlyDate)
					return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
				return CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
			}
			return this._customFormat;
		}
		#endregion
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
		public string FormatString {
			get {
				return this.GetFormatString();
			}
			set {
				// Storing null or whitespace here doesn't clear the format; it switches the getter
				// back to the culture patterns.
				this._customFormat = value;
			}
		}
		public bool OnlyDate { get; set; }
		/// <summary>
		/// The format and formatProvider arguments are ignored, so a composite item such as
		/// "{0:yyyy}" still renders with FormatString.
		/// </summary>
		public string Format(string format, object arg, IFormatProvider formatProvider) {
			return this.GetDisplayValue(arg);
		}
		public object GetFormat(Type formatType) {
			if (formatType == typeof(ICustomFormatter))
				return this;
			return null;
		}
		/// <summary>
		/// Null and DBNull both give an empty string. Other values go through
		/// ValueUtils.ValueAsDateTime with DateTime.Now as its second argument.
		/// </summary>
		public string GetDisplayValue(object value) {
			if (ValueUtils.IsNullOrDBNull(value))
				return String.Empty;
			if (String.IsNullOrWhiteSpace(this.FormatString)) {
				return ValueUtils.ValueAsDateTime(value, DateTime.Now).ToLongDateString();
			}
			return ValueUtils.ValueAsDateTime(value, DateTime.Now).ToString(this.FormatString);
		}
		#endregion
	}
}
