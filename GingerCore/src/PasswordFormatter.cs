/*
 * Hides password values in display: any non-blank value becomes a fixed mask of seven asterisks,
 * and a blank or null value becomes empty, so the mask never reveals the length. Through GetFormat
 * and Format it also serves as an ICustomFormatter for string.Format.
 */
using System;

namespace   GingerCore
{
	/// <summary>
	///    Форматтер для паролей.
	/// </summary>
	public class PasswordFormatter
		:IGingerFormatter
	{

		public bool  AllowCreate
		{
			get
			{
				return false;
			}
		}

		public bool  AllowDismiss
		{
			get
			{
				return false;
			}
		}

		public string  Format (string format, object arg, IFormatProvider formatProvider)
		{
			return GetDisplayValue(arg);
		}
		/// <summary>
		///    Возвращает отображаемую строку на основе пароля - "*******" (если не пуст).
		/// </summary>
		/// <param name="value">
		///    Объект для форматирования.
		/// </param>
		/// <returns>
		///    Отображаемая строка.
		/// </returns>
		public string  GetDisplayValue(object value)
		{
			// Null becomes an empty string through ??, and whitespace-only text counts as blank,
			// so neither shows a mask.
			string s = (value != null ? value.ToString() : null) ?? string.Empty;
			if (string.IsNullOrWhiteSpace(s))
			{
				return string.Empty;
			}
			return "*******";
		}
      
		public object  GetFormat (System.Type formatType)
		{
			// Returns itself only when an ICustomFormatter is requested, which is how
			// string.Format reaches Format.
			if (formatType == typeof(ICustomFormatter))
			{
				return this;
			}
			return null;
		}
	}
}
