/*
 * Declares a field kind whose values are byte arrays of the gBytes value type; it is not a
 * comparer, and filtering on it is locked.
 */
using System;

using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле для двоичных данных (массив байт).
	/// </para>
	/// </summary>
	[ConfigDisplayName("Двоичные данные")]
	[ConfigDescription("Для массива байт")]
	public class DataFieldBytes : DataField
	{
		protected override Type GetDataType() { return typeof(byte[]); }

		protected override GingerValueType GetValueType() { return GingerValueType.gBytes; }

		protected override bool GetIsComparer() { return false; }

		protected override bool GetLockFiltering() { return true; }
	}
}
