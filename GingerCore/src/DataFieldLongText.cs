/*
 * A hidden long-text field that differs from DataField only in reporting itself as separate.
 */
namespace GingerCore
{
    [GingerCore.Config.ConfigHidden(true)]
    [GingerCore.Config.ConfigDisplayName("Текст длинный")]
    public class DataFieldLongText : DataField
    {
        protected override bool GetIsSeparate()
        {
            return true;
        }

    }
}
