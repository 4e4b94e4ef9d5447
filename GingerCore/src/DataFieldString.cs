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

		protected override bool GetIsQuickFiltering() { return true; }
	}
}
