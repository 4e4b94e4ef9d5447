/*
 * Defines a text field reported as the link value type and left out of the list finder.
 */
using GingerCore.Config;

namespace GingerCore
{
	[ConfigDisplayName("Ссылка в интернете")]
	[ConfigDescription("Текстовое поле отображаемое как ссылка")]
    public class DataFieldStringLink : DataFieldString
    {
		protected override GingerValueType GetValueType() { return GingerValueType.gLink; }
		
		protected override bool GetIsFinderInList() { return false; }

    }
}
