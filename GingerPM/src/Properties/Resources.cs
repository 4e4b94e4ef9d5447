/*
 * Holds a message format whose {0} receives the home folder that could not be created.
 */
namespace GingerPM.Properties
{
    internal static class Resources
    {
        internal static string strErrorCreateHomePath
        {
            get { return "Не удалось создать домашнюю папку программы: {0}"; }
        }
    }
}
