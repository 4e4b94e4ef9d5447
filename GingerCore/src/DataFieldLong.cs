/*
 * Defines an integer field fixed to long storage: IsLong always reads true, and any assignment
 * keeps it true.
 */
using GingerCore.Config;

namespace GingerCore
{
	[ConfigDisplayName("Чило длинное целое (long)")]
	public class DataFieldLong : DataFieldInteger
	{
		protected override bool GetIsLong()
		{
			return true;
		}

		protected override void SetIsLong(bool value)
		{
			_isLong = true;
		}
	}
}
