/*
 * CSV data connector whose files come from a web server. Each command's CommandText is a path
 * under DomainName. The file is downloaded into a local mirror folder under AppManager.HomePath,
 * and the base CSV code parses that local copy. If a download fails but an earlier copy exists,
 * that copy is read after a warning. TestConnection pings DomainName, and native schema listing is
 * empty except for per-command columns.
 */
using System.Linq;
using System.Text;
using System.Data;
using GingerCore;
using GingerCore.Config;
using System.IO;
using System.ComponentModel;
using System;
using System.Net.NetworkInformation;

namespace DataServices
{
    public class WebTextDataConnector : CSVDataConnector
    {
        private string GetLocalRootFolderName()
        {
            string domain = DomainName;
            int protocolEnd = domain.IndexOf("://");
            if (protocolEnd >= 0) domain = domain.Substring(protocolEnd + 3);
            return domain.Replace('.', '_');
        }

        /// <summary>
        /// Example: CommandText "/lists/items" maps to HomePath\a_b_c\lists\items.txt, while a path
        /// that has an extension keeps it. The leading backslash is removed because Path.Combine
        /// treats a rooted second part as absolute and would discard the root folder.
        /// </summary>
        private string GetLocalCommandFileName(ConfigCommand cc)
        {            
            string root = Path.Combine(AppManager.HomePath, GetLocalRootFolderName());
            string resourceName = cc.CommandText.Replace('/', '\\');
            if (resourceName.StartsWith("\\")) resourceName = resourceName.Substring(1);
            string result = Path.Combine(root, resourceName);
            if (String.IsNullOrEmpty(Path.GetExtension(result)))
            {
                result = result + ".txt";
            }
            
            return result;
        }

        private bool InsureLocalDirectory(ConfigCommand cc)
        {
            string dir = Path.GetDirectoryName(GetLocalCommandFileName(cc));
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the file's parent folder when it is missing. It reports any failure and returns
        /// false.
        /// </summary>
        private bool InsureLocalDirectory(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            return true;
        }

        private string GetUrl(ConfigCommand cc)
        {
            StringBuilder sb = new StringBuilder();
            
            if (!DomainName.StartsWith("http", System.StringComparison.CurrentCultureIgnoreCase) 
                && !string.IsNullOrEmpty(ProtocolName))
            {
                sb.Append(ProtocolName);
                if (!ProtocolName.EndsWith("://")) sb.Append("://");
            }
            
            sb.Append(DomainName);
            if (!cc.CommandText.StartsWith("/")) sb.Append("/");
            sb.Append(cc.CommandText);
            return sb.ToString();
        }

        /// <summary>
        /// Downloads into fileName + "_" and then swaps that file in. File.Replace is used when the
        /// target exists, because it requires an existing destination, and File.Move is used
        /// otherwise. A leftover temp file is deleted first, and if that fails no download is
        /// attempted.
        /// </summary>
        private bool DownloadLocalCopy(ConfigCommand cc)
        {
            string fileName = GetLocalCommandFileName(cc);
            if (!InsureLocalDirectory(fileName))
            {
                AppManager.SendMessage("Unable to create local directory", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            string tempName = fileName + "_";
            if (File.Exists(tempName))
            {
                try
                {
                    File.Delete(tempName);
                }
                catch(Exception e)
                {
                    AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            // Exceptions from the HTTP fetch or the write are not caught here and pass up to the
            // caller.
            string result = HttpUtils.GetLinkContent(GetUrl(cc), "utf-8");
            File.WriteAllText(tempName, result);
            try
            {
                if (File.Exists(fileName))
                {
                    File.Replace(tempName, fileName, null);
                }
                else
                {
                    File.Move(tempName, fileName);
                }
            }
            catch(Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A failed download is only a warning, and the last local copy is read instead. An
        /// exception is thrown only when no local file exists at all.
        /// </summary>
        private void ReadTable(ConfigCommand cc, DataTable table)
        {
            if (!DownloadLocalCopy(cc))
            {
                AppManager.SendMessage("Unable get access to " + cc.DisplayName, GetDisplayName(), MessageLevel.Warning);
            }
            string fileName = GetLocalCommandFileName(cc);
            if (!File.Exists(fileName))
            {
                throw new Exception("Unable to download " + cc.DisplayName);
            }
            base.ReadTable(fileName, table);
        }

        [Configurable]
        [PropertyDisplayName("Имя домена")]
        [PropertyDescription("Имя домена в котором расположен ресурс")]
        public string DomainName { get; set; }

        [Configurable]
        [PropertyDisplayName("Префикс запроса")]
        [PropertyDescription("Протокол по которому осуществляется запрос 'http://', 'https://'")]
        public string ProtocolName { get; set; }

        /// <summary>
        /// Sends one ping to DomainName. Unlike the overload below, exceptions from Ping.Send are
        /// not caught here.
        /// </summary>
        public override bool TestConnection()
        {
            using (Ping pingSender = new Ping())
            {
            PingOptions options = new PingOptions ();

            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes (data);
            // Ping.Send takes its timeout in milliseconds.
            int timeout = 60;
            PingReply reply = pingSender.Send (DomainName, timeout, buffer, options);
            if (reply.Status == IPStatus.Success)
            {
                return true;
            }
            return false;
            }
        }

        /// <summary>
        /// Same ping test, but any exception is turned into a false result with its message in
        /// errorMessage.
        /// </summary>
        public override bool TestConnection(out string errorMessage)
        {
            try
            {
            using (Ping pingSender = new Ping())
            {
            PingOptions options = new PingOptions ();

            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes (data);
            int timeout = 60;
            PingReply reply = pingSender.Send (DomainName, timeout, buffer, options);
            if (reply.Status == IPStatus.Success)
            {
                errorMessage = string.Empty;                
                return true;
            }

            errorMessage = "Ping test to " + DomainName + " failed";
            return false;
            }
            }
            catch (Exception e)
            {
                errorMessage = "Ping test to " + DomainName + " failed: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Errors from downloading or parsing are reported and turned into false. The context is
        /// not passed on.
        /// </summary>
        public override bool FillTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            try
            {                
                ReadTable(selectCommand, table);
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the controller's table from its select command with an empty context.
        /// </summary>
        public override bool Fill(IDataTableController controller)
        {
            ConfigCommandSet set = controller.CommandsSet;
            return FillTable(set.SelectCommand, controller.Table, new GingerContext());
        }

        /// <summary>
        /// No native tables or columns are listed for this source, so both methods return empty
        /// arrays.
        /// </summary>
        public override NativeInfoTable[] GetNativeInfoTables()
        {
            return new NativeInfoTable[0];
        }

        public override NativeInfoColumn[] GetNativeInfoColumns(NativeInfoTable infoTable)
        {
            return new NativeInfoColumn[0];
        }

        /// <summary>
        /// Downloads only when there is no local copy yet, so the columns may come from an older
        /// copy. Returns an empty array if that download fails.
        /// </summary>
        public override NativeInfoColumn[] GetNativeInfoColumns(ConfigCommand command)
        {
            string fileName = GetLocalCommandFileName(command);

            if (!File.Exists(fileName))
            {
                if (!DownloadLocalCopy(command)) return new NativeInfoColumn[0];
            }

            return base.GetNativeInfoColumns(fileName);
        }
    }
}
