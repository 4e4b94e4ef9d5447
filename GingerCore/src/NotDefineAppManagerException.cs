using System;

namespace GingerCore
{
    /// <summary>
    /// Exception when object not have reference to AppManager
    /// </summary>
    public class NotDefineAppManagerException : Exception
    {
        public NotDefineAppManagerException()
            : base("Осутствует ссылка на менеджер приложения")
        {
        }
    }
}
