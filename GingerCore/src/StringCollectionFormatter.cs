/*
 * Formats a delimited string for display. Depending on ShowValues, it shows either a quoted,
 * comma-separated list of the parts or the number of parts filled into a template. The value is
 * split on Delimeter, and empty parts are dropped before either form is built.
 */
using System;
using System.Text;

namespace GingerCore
{
	/// <summary>
	///    Форматтер для коллекции строк, разделенных определенным символом.
	/// </summary>
	/// <remarks>
	///    <para>
	///       Например: [1, 2, 3] = "1/2/3"
	///    </para>
	/// </remarks>
	public class StringCollectionFormatter
		:BaseFormatter
	{
		/// <summary>
		///    Параметр. Разделитель.
		/// </summary>
		public string Delimeter { get; set; }
		/// <summary>
		///    Параметр. Признак того, что значения должны отображаться.
		/// </summary>
		/// <value>
		///    <c>true</c>
		/// </value>
		///    , если значения необходимо отображать
		///    <value>
		///       <c>false</c>
		///    </value>
		///    , если значения отображать не нужно.
		public bool ShowValues { get; set; }
		/// <summary>
		///    Параметр. Шаблон отображения если не значения не выводятся.
		/// </summary>
		/// <remarks>
		///    <para>
		///       Должна быть {0} количество значений.
		///    </para>
		/// </remarks>
		public string FormatTemplate { get; set; }
		/// <summary>
		///    Возвращает отображаемую строку на основе набора строк, разделенных заданным разделителем.
		/// </summary>
		/// <param name="value">
		///    Объект для форматирования.
		/// </param>
		/// <returns>
		///    Отображаемая строка.
		/// </returns>
		/// <remarks>
		///    <para>
		///       Если <c>ShowValues</c> равен <c>true</c>, выводит все значения, разделенные заданным разделителем.
		///    </para>
		///    <para>
		///       Если <c>ShowValues</c> равен <c>false</c>, выводит строку провалившуюся в шаблон <c>FormatTemplate</c>, в котором {0} заменяется на количество элементов.
		///    </para>
		/// </remarks>
		public override string GetDisplayValue(object value)
		{
			// Null and DBNull give an empty string before the delimiter is even checked.
			if (ValueUtils.IsNullOrDBNull(value))
			{
				return string.Empty;
			}
			// Without a delimiter the value is not split; the fixed text "{Collection}" is shown
			// instead.
			if (string.IsNullOrEmpty(Delimeter))
			{
				return "{Collection}";
			}
			// RemoveEmptyEntries means doubled or trailing delimiters add no items: "1//2/" split
			// on "/" gives ["1", "2"].
			string[] vals = value.ToString().Split(new string[] { Delimeter }, StringSplitOptions.RemoveEmptyEntries);
			if (ShowValues)
			{
				StringBuilder sb = new StringBuilder();
				// With ShowValues, ["1", "2", "3"] renders as "1", "2", "3": each item is quoted
				// and the items are joined by a comma and a space.
				for (int i = 0; i < vals.Length; i++)
				{
					if (i > 0)
					{
						sb.Append(", ");
					}
					sb.Append("\"");
					sb.Append(vals[i]);
					sb.Append("\"");
				}
				return sb.ToString();
			}
			else
			{
				// A blank template falls back to the count followed by " item(s)"; three items
				// give "3 item(s)".
				if (string.IsNullOrWhiteSpace(FormatTemplate))
				{
					return vals.Length.ToString() + " item(s)";
				}
				// The item count replaces {0}; the template "{0} codes" with three items gives "3
				// codes". string.Format throws FormatException for a template with an index above
				// 0.
				return string.Format(FormatTemplate, vals.Length);
			}
		}
	}
}
