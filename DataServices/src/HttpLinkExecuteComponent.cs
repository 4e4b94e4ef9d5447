/*
 * Fetches the content at a configured link, with network credentials when a user is set and with
 * bracketed entries filled from the execution context when enabled. It reports the response text
 * to the application as an info message. InitInstanceProperties rejects an empty Link. Execute
 * resets ExecuteResult and sets it true only after the content is fetched and reported, and any
 * exception becomes an error message instead of leaving the method.
 */
using System;
using System.Net;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Компонент для исполнения запроса по http
    /// </summary>
    public class HttpLinkExecuteComponent : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// Ссылка для исполнения
        /// </summary>
        [Configurable]
        public string Link { get; set; }

        /// <summary>
        /// Пользователь к ресурсу
        /// </summary>
        [Configurable]
        public string User { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        [Configurable]
        public string Psw { get; set; }

        /// <summary>
        /// Переменные в ссылке
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Переменные в ссылке")]
        [PropertyDescription("Ссылка содержит вхождения [...] которые замещаются значениями из контекста выполнения")]
        public bool LinkHasEntries { get; set; }




        /// <summary>
        /// Supplies the values that ReplaceContextByValues puts into the link when LinkHasEntries
        /// is set.
        /// </summary>
        GingerContext _executeContext = new GingerContext();
        /// <summary>
        /// Источник значений для ссылки (опционально)
        /// </summary>
        public GingerContext ExecuteContext { get { return this._executeContext; } }

        /// <summary>
        /// Результат выполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// A null or empty Link makes initialization fail.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (string.IsNullOrEmpty(this.Link))
            {
                return false;
            }
            return true;
        }

        public void Execute()
        {
            this.ExecuteResult = false;
            string content = string.Empty;
            ICredentials cred = null;
            // Credentials are built only for a non-empty User; with no user the link is fetched
            // with null credentials.
            if (!String.IsNullOrEmpty(User))
            {
                cred = new NetworkCredential(User, Psw);
            }
            try
            {
                // Substitution runs only when the flag is on and the link actually contains "[";
                // otherwise the link is used as written.
                if (LinkHasEntries && Link.Contains("["))
                {
                    content = HttpUtils.GetLinkContent(ExecuteContext.ReplaceContextByValues(Link), "utf-8", cred);
                }
                else
                {
                    content = HttpUtils.GetLinkContent(Link, "utf-8", cred);
                }
                // The whole response body is shown as an info message.
                this.AppManager.SendMessage(content, this.GetDisplayName(), MessageLevel.Info, false, false);
                this.ExecuteResult = true;
            }
            catch (Exception exc)
            {
                // Errors from substitution, the request or messaging land here, and ExecuteResult
                // stays false.
                this.AppManager.SendMessage(exc, this.GetDisplayName(), MessageLevel.Error);
            }
        }
    }
}
