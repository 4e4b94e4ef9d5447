/*
 * A settable pair of a method name and its description.
 */
namespace GingerCore.Config
{
    public class ScriptableMethodInfo
    {
        public string MethodName { get; set; }

        public string MethodDescription { get; set; }
    }
}
