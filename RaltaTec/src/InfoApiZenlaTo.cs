/*
 * Describes one call to the PM server. The call is a script path, an action name and extra
 * key/value parameters. GetAdressSuffix and GetContext turn these into the path and parameter set
 * that MobilePMService hands to MobilePMUtils.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Text;

namespace RaltaTec
{
    public class InfoApiZenlaTo
    {
        public MobilePMService Service { get; }
        public string PHPFile { get; protected set; }
        public string Action { get; protected set; }
        public string CreateAction { get; protected set; }
        public string UpdateAction { get; protected set; }
        public string DeleteAction { get; protected set; }
        public string DisplayName { get; protected set; }
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        /// <summary>
        /// Adds a leading slash only when it is missing. Both "service/x.php" and "/service/x.php"
        /// become "/service/x.php". A null PHPFile throws here.
        /// </summary>
        public string GetAdressSuffix()
        {
            StringBuilder sb = new StringBuilder();
            if (!PHPFile.StartsWith("/"))
                sb.Append("/");
            sb.Append(PHPFile);
            return sb.ToString();
        }

        /// <summary>
        /// Puts the action under the key "action" first, then adds each Headers entry in dictionary
        /// order.
        /// </summary>
        public GingerContext GetContext()
        {
            var result = new GingerContext("action", Action);
            foreach (String key in Headers.Keys)
                result.Add(key, Headers[key]);
            return result;
        }

        public InfoApiZenlaTo(MobilePMService owner)
        {
            this.Service = owner;
        }

        internal InfoApiZenlaTo(MobilePMService owner, String phpFile, String action)
        {
            this.Service = owner;
            PHPFile = phpFile;
            Action = action;
            // Example: action "get_db_arch_info" with file "/service/check_user.php" gives
            // "get_db_arch_info (/service/check_user.php)".
            DisplayName = action + String.Format(" ({0})", phpFile);
        }

    }
}
