/*
 * Opens a file or other target with the program the operating system associates with it, using
 * shell execution. Disposing the Process object only releases its handle; the launched program
 * keeps running.
 */
using System.Diagnostics;

namespace GingerCore
{
    public static class ShellUtils
    {
        public static void OpenFile(string fileName)
        {
            using (Process fileopener = new Process())
            {
                fileopener.StartInfo.FileName = fileName;
                fileopener.StartInfo.UseShellExecute = true;
                fileopener.Start();
            }
        }
    }
}
