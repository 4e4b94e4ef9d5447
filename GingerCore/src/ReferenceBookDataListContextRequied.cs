/*
 * Reference book variant whose refreshes apply a supplied selection context.
 */
namespace GingerCore
{
    public class ReferenceBookDataListContextRequied: ReferenceBookDataList
    {
        protected override bool getContextRequied()
        {
            return true;
        }
    }
}
