using GingerCore.Config;
using GingerCore.FieldEditors;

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
