/*
 * Produces a read-only text value by joining, with single spaces, the display values of other
 * fields in the same field set, named in FieldNames as a ';'-separated list. The three GetValue
 * overloads do the same joining, reading each named field from a values context, a DataRow or a
 * ValueControllerSet. GetCalculatedValue, sorting and searching all work on this joined text.
 * Editing is turned off both in forms and in lists.
 */
using System;
using System.Text;
using System.Data;

using GingerCore.Data;
using GingerCore.Config;


namespace GingerCore
{

	/// <summary>
	/// <para>
	/// Текстовое поле для формирования составного значения по значениям из других полей.
	/// Поле работает в режиме только для чтения, значениеформируется динамически в коллекции данных
	/// </para>
	/// </summary>
	[ConfigDisplayName("Составное текстовое поле")]
	[ConfigDescription("Текстовое поле для формирования составного названия из полей в текущем контексте")]
	public class DataFieldStringCompaund : DataField
	{
		/// <summary>
		/// Starting empty means every loop over the names runs zero times, and the joined value is
		/// an empty string, until FieldNames is assigned.
		/// </summary>
		string[] fields = new string[0];


		/// <summary>
		/// Rebuilds the configured text from the array, so it always comes back in normalized form.
		/// </summary>
		string GetFieldNames() 
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i<fields.Length; i++)
			{
				if(sb.Length > 0)
					sb.Append(";");
				sb.Append(fields[i]);

			}
			return sb.ToString();
		}
		void SetFieldNames(string value)
		{
			if(string.IsNullOrWhiteSpace(value))
			{
				fields = new string[0];
				return;
			}
			// RemoveEmptyEntries drops blank parts: "A;;B;" becomes the names A and B, and
			// FieldNames then reads back as "A;B".
			fields = value.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
		}

		[Configurable]
		[PropertyDescription("Названия полей со значениями разделенные ';' ")]
		public string FieldNames 
		{ 
			get { return GetFieldNames(); }
			set { SetFieldNames(value); }
		}

		public override object GetValue(IGingerValuesContext context)
		{
			// Without a field set the result is null rather than an empty string; callers such as
			// FindInList skip null values.
			if (FieldSet == null)
				return null;
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < fields.Length; i++)
			{
				// Names absent from FieldSet are skipped silently, as are blank display values, so
				// no double spaces appear: values "X", "" and "Y" join to "X Y".
				if (FieldSet.Contains(fields[i]))
				{
					DataField field = FieldSet.Find(fields[i]);
					string resString = field.GetDisplayValue(field.GetValue(context));
					if (!string.IsNullOrWhiteSpace(resString))
					{
						if (sb.Length > 0)
							sb.Append(" ");
						sb.Append(resString);
					}
				}
			}
			return sb.ToString();
		}

		public override object GetValue(DataRow row)
		{
			if (FieldSet == null)
				return null;
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < fields.Length; i++)
			{
				if (FieldSet.Contains(fields[i]))
				{
					DataField field = FieldSet.Find(fields[i]);
					string resString = field.GetDisplayValue(field.GetValue(row));
					if (!string.IsNullOrWhiteSpace(resString))
					{
						if (sb.Length > 0)
							sb.Append(" ");
						sb.Append(resString);
					}
				}
			}
			return sb.ToString();
		}

		public override object GetValue(ValueControllerSet vcs)
		{
			if (FieldSet == null)
				return null;
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < fields.Length; i++)
			{
				if (FieldSet.Contains(fields[i]))
				{
					DataField field = FieldSet.Find(fields[i]);
					string resString = field.GetDisplayValue(field.GetValue(vcs));
					if (!string.IsNullOrWhiteSpace(resString))
					{
						if (sb.Length > 0)
							sb.Append(" ");
						sb.Append(resString);
					}
				}
			}
			return sb.ToString();
		}


		/// <summary>
		/// Null and DBNull display as an empty string; anything else displays as its ToString text.
		/// </summary>
		public override string GetDisplayValue(object val)
		{
			if (ValueUtils.IsNullOrDBNull(val))
				return string.Empty;
			return val.ToString();
		}

		protected override bool GetEditable()
		{
			return false;
		}

		protected override bool GetEditableInList()
		{
			return false;
		}

		public override object GetCalculatedValue(GingerContext context)
		{
			// Delegates to the context overload, so the calculated value is the same joined text.
			return GetValue((IGingerValuesContext)context);
		}

		public override int Compare(DataRow x, DataRow y)
		{
			// Rows are ordered by comparing the display values that GetDisplayValueFromRow returns
			// for each of them.
			return GetDisplayValueFromRow(x).CompareTo(GetDisplayValueFromRow(y));
		}

		public override int FindInList(IGingerDataObjectsCollection collection, string pattern, int startIndex = 0)
		{
			// Each item's joined text is computed from its context, starting at startIndex. The
			// first item whose text contains the pattern, ignoring case under the current culture,
			// is returned; if none matches, the result is -1.
			for (int i = startIndex; i < collection.Count; i++)
			{
				object val = GetValue(collection.GetContext(i));
				if (val != null)
				{
					if (val.ToString().Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
						return i;
				}
			}
			return -1;
		}
	}
}
