using System;

using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле для текстовых значений. Основа для текстовых полей особого вида
	/// (ссылки, пароли, наборы значений, сериализуемые объекты).
	/// </para>
	/// </summary>
	[ConfigDisplayName("Текст")]
	[ConfigDescription("Для текстовых значений")]
	public class DataFieldString : DataField
	{
		protected override Type GetDataType() { return typeof(string); }

		protected override GingerValueType GetValueType() { return GingerValueType.gString; }

		protected override bool GetIsConditionField() { return true; }

		protected override bool GetIsFinderInList() { return true; }

		protected override bool GetIsQuickFiltering() { return true; }

		public override int FindInList(IGingerDataObjectsCollection collection, string pattern, int startIndex = 0)
		{
			for (int i = startIndex; i < collection.Count; i++)
			{
				string s = GetDisplayValue(collection.GetValue(this, i));
				if (s.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
