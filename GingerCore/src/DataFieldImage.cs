using System;

using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле для изображений, хранимых в виде массива байт.
	/// </para>
	/// </summary>
	[ConfigDisplayName("Изображение")]
	[ConfigDescription("Для изображений")]
	public class DataFieldImage : DataField
	{
		protected override Type GetDataType() { return typeof(byte[]); }

		protected override GingerValueType GetValueType() { return GingerValueType.gImage; }

		protected override bool GetIsComparer() { return false; }

		protected override bool GetLockFiltering() { return true; }
	}
}
