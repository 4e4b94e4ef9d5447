/*
 * An integer field flagged as a color whose AllowNegative always reads true and silently ignores
 * assignments.
 */
using GingerCore.Config;

namespace GingerCore
{
	[ConfigDisplayName("Цвет")]
	[ConfigDescription("Целочисленное занчение для обозначения цвета")]
    public class DataFieldColorValue : DataFieldInteger
	{
		public override bool AllowNegative
		{
			get
			{
				return true;
			}
			set
			{ }
		}

		protected override bool GetIsColor()
		{
			return true;
		}
    }
}
