/*
 * Holds the credentials and base address for a remote account service and wraps its HTTP calls.
 * Each request method sends this account, a path suffix and a GingerContext of parameters through
 * MobilePMUtils. It then reads the error node of the XML reply to decide success and to fill the
 * out error and info values. Check is the step that validates the login: it records the result for
 * GetChecked and may replace Adress with an address supplied in the reply.
 * CreateFromApplicationVaraiables and StoreAccountInApplicationVariables move the address and
 * credentials between this object and the application variables, and the SetRequiedHeaders
 * overloads put the same credentials on raw web requests.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using GingerCore;
using Newtonsoft.Json;

namespace RaltaTec
{
    public class MobilePMAccount
    {
        /// <summary>
        /// Base address passed with each request; only the constructors and Check set it.
        /// </summary>
        public string Adress { get; private set; }
        public string UserID { get; set; }
        public string Pass { get; set; }
        public string WorkstationID { get; set; }
        public string WorkstationName { get; set; }

        /// <summary>
        /// Set by Check and read by GetChecked. It is false until a Check call succeeds and is
        /// reset at the start of each Check.
        /// </summary>
        private bool _checked;
        
        private static string adressDeafult = "https://service.example";

        /// <summary>
        /// Path suffixes for the service calls. checkAdressEnd also serves unregistering, version
        /// checks and FTP data, which are told apart by the action parameters sent.
        /// </summary>
        private static string registerAdressEnd = "/service/new_user.php";
        private static string checkAdressEnd = "/service/check_user.php";
        private static string getConfigAdressEnd = "/service/get_config.php";
        private static string notificationAdressEnd = "/service/get_notification.php";
        
        public static string LOGIN_FAILED_MESSAGE = "Не выполнен вход в систему ZenlaTo Online";

        /// <summary>
        /// Starts with the default address and empty credentials; WorkstationID and WorkstationName
        /// stay null until they are set.
        /// </summary>
        public MobilePMAccount()
        {
            Adress = adressDeafult;
            UserID = string.Empty;
            Pass = string.Empty;
        }

        public MobilePMAccount(string user, string pass)
        {
            Adress = adressDeafult;
            UserID = user;
            Pass = pass;
        }

        public MobilePMAccount(string user, string pass, string adress)
        {
            Adress = adress;
            UserID = user;
            Pass = pass;
        }

        /// <summary>
        /// Posts to the registration path with no extra parameters. Transport failures take their
        /// error from GetResponseXML and reply failures from CheckErrorNodeXML, which also supplies
        /// info. Returns true only when both steps succeed.
        /// </summary>
        public bool Register(out string error, out string info)
        {
            error = string.Empty;
            info = string.Empty;
            XmlDocument resp;
            string err;
            if (MobilePMUtils.GetResponseXML(this, registerAdressEnd, MobilePMQueryMethod.post, new GingerContext(), out resp, out err))
            {
                string err1;
                if (MobilePMUtils.CheckErrorNodeXML(resp, out err1, out info))
                {
                    return true;
                }
                error = err1;
                return false;
            }
            error = err;
            return false;
        }

        public bool Check(out string error, out string info)
        {
            // Cleared first so that a failed check never leaves an earlier success recorded.
            _checked = false;
            error = string.Empty;
            info = string.Empty;
            XmlDocument resp;
            string err;
            if (MobilePMUtils.GetResponseXML(this, checkAdressEnd, MobilePMQueryMethod.post, new GingerContext(), out resp, out err))
            {
                string err1;
                if (MobilePMUtils.CheckErrorNodeXML(resp, out err1, out info))
                {
                    string customAdress;
                    // A reply may carry another address. Later requests from this object then use
                    // it, and CreateFromApplicationVaraiables stores that address.
                    if (MobilePMUtils.GetCustomAdress(resp, out customAdress))
                    {
                        Adress = customAdress;
                    }
                    _checked = true;
                    return true;
                }
                error = err1;
                return false;
            }
            error = err;
            return false;
        }

        public bool Unregister(out string error, out string info)
        {
            error = string.Empty;
            info = string.Empty;
            XmlDocument resp;
            string err;
            // Uses the same path as Check and is told apart by the action parameter del_user.
            if (MobilePMUtils.GetResponseXML(this, checkAdressEnd, MobilePMQueryMethod.post, new GingerContext("action", "del_user"), out resp, out err))
            {
                string err1;
                if (MobilePMUtils.CheckErrorNodeXML(resp, out err1, out info))
                {
                    return true;
                }
                error = err1;
                return false;
            }
            error = err;
            return false;
        }

        /// <summary>
        /// Builds the base address with the credentials as escaped query parameters, adding each
        /// one only when it is not blank. Example: UserID "a b" and Pass "x" give Adress +
        /// "?Login=a%20b&amp;Password=x"; with a blank UserID the result is Adress + "?Password=x".
        /// </summary>
        public string GetLink()
        {
            var sb = new StringBuilder();
            sb.Append(Adress);
            if (!string.IsNullOrWhiteSpace(UserID))
            {
                sb.Append("?Login=");
                sb.Append(Uri.EscapeDataString(UserID));
            }
            if (!string.IsNullOrWhiteSpace(Pass))
            {
                sb.Append(string.IsNullOrWhiteSpace(UserID) ? "?Password=" : "&Password=");
                sb.Append(Uri.EscapeDataString(Pass));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Links the manager to this account before calling Fill, which runs unless withoutFill is
        /// set.
        /// </summary>
        public MobilePMSubscribeManager GetSubscribers(bool withoutFill = false)
        {
            var sm = new MobilePMSubscribeManager();
            sm.Account = this;
            if(!withoutFill)
                sm.Fill();
            return sm;
        }

        public bool GetChecked()
        {
            return _checked;
        }

        /// <summary>
        /// If a login and password are stored, they are used as they are, without a Check. If
        /// either is blank, the user is asked for address, login and password. The entered account
        /// is then checked and, on success, its address and credentials are written back to the
        /// application variables. A cancelled dialog or a failed check returns null. A blank stored
        /// address falls back to the default before the dialog shows it.
        /// </summary>
        public static MobilePMAccount CreateFromApplicationVaraiables(GingerAppManager appManager)
        {
            string adress = appManager.ApplicationVariables.GetStringOrEmpty("ZenlaToOnlineAdress");
            string user = appManager.ApplicationVariables.GetStringOrEmpty("ZenlaToOnlineLogin");
            string pass = appManager.ApplicationVariables.GetStringOrEmpty("ZenlaToOnlinePass");
            if (String.IsNullOrWhiteSpace(adress))
            {
                adress = adressDeafult;
            }
            if (String.IsNullOrWhiteSpace(user) || String.IsNullOrWhiteSpace(pass))
            {
                DataFieldSet pmOnlineFields = new DataFieldSet(appManager);
                pmOnlineFields.Add(new DataFieldString() { FieldName = "Adress", Caption = "Адрес" });
                pmOnlineFields.Add(new DataFieldString() { FieldName = "Login", Caption = "Логин" });
                pmOnlineFields.Add(new DataFieldStringPassword() { FieldName = "Pass", Caption = "Пароль" });
                ValueControllerSet vcs = new ValueControllerSet(pmOnlineFields);
                vcs["Adress"].Value = adress;
                if (appManager.ExecuteValueControllersDialog(vcs, "Авторизация", "Введите свои учетные данные в ZenlaTo Online", InputDialogType.Input))
                {
                    adress = vcs["Adress"].ValueAsString();
                    user = vcs["Login"].ValueAsString();
                    pass = vcs["Pass"].ValueAsString();
                    var acc = new MobilePMAccount(user, pass, adress);
                    string err, info;
                    if (acc.Check(out err, out info))
                    {
                        appManager.ApplicationVariables.Add("ZenlaToOnlineAdress", acc.Adress);
                        appManager.ApplicationVariables.Add("ZenlaToOnlineLogin", acc.UserID);
                        appManager.ApplicationVariables.Add("ZenlaToOnlinePass", acc.Pass);
                        return acc;
                    }
                }
                return null;
            }
            return new MobilePMAccount(user, pass, adress);
        }

        public void StoreAccountInApplicationVariables(GingerAppManager appManager)
        {
            appManager.ApplicationVariables.AddNotEmpty("ZenlaToOnlineAdress", Adress);
            appManager.ApplicationVariables.AddNotEmpty("ZenlaToOnlineLogin", UserID);
            appManager.ApplicationVariables.AddNotEmpty("ZenlaToOnlinePass", Pass);
        }

        /// <summary>
        /// On success, error still receives whatever the request reported, so it may be non-empty.
        /// On failure, " Response is empty" is appended to the error text and an empty string is
        /// returned.
        /// </summary>
        public static string GetConfigDataSet(string adress, string user, string pass, out string error)
        {
            error = string.Empty;
            var acc = new MobilePMAccount(user, pass, adress);
            var gc = new GingerContext("action", "get_xml_config");
            string resp, err;
            if (MobilePMUtils.GetResponseString(acc, getConfigAdressEnd, MobilePMQueryMethod.post, gc, out resp, out err))
            {
                error = err;
                return resp;
            }
            error = err + " Response is empty";
            return string.Empty;
        }
        /// <summary>
        /// Sends the same request as the overload above, but has MobilePMUtils parse the reply into
        /// a new DataSet.
        /// </summary>
        public static bool GetConfigDataSet(string adress, string user, string pass, out DataSet result, out string error)
        {
            var acc = new MobilePMAccount(user, pass, adress);
            var gc = new GingerContext("action", "get_xml_config");
            return MobilePMUtils.GetDataset(acc, getConfigAdressEnd, MobilePMQueryMethod.post, gc, out result, out error);
        }
        /// <summary>
        /// Loads the reply into a DataSet supplied by the caller; the instance overload below does
        /// the same using this account.
        /// </summary>
        public static bool FillConfigDataSet(string adress, string user, string pass, DataSet result, out string error)
        {
            var acc = new MobilePMAccount(user, pass, adress);
            var gc = new GingerContext("action", "get_xml_config");
            return MobilePMUtils.FillDataset(acc, getConfigAdressEnd, MobilePMQueryMethod.post, gc, result, out error);
        }
        public bool FillConfigDataSet(DataSet result, out string error)
        {
            GingerContext gc = new GingerContext("action", "get_xml_config");
            return MobilePMUtils.FillDataset(this, getConfigAdressEnd, MobilePMQueryMethod.post, gc, result, out error);
        }

        /// <summary>
        /// Downloads to fileName from the configuration path with the action get_bin_file. The path
        /// literal here matches getConfigAdressEnd.
        /// </summary>
        public bool GetConfigAddedFile(string fileName, out string error)
        {
            error = string.Empty;
            GingerContext gc = new GingerContext();
            gc.Add("action", "get_bin_file");

            string err;
            if (!MobilePMUtils.DownloadFile(this, "/service/get_config.php", gc, fileName, out err))
            {
                error = err;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only ZenlaToDesktop sends its version to the check path; every other app type returns
        /// true without making a request.
        /// </summary>
        public bool CheckProductVersion(MobilePMGingerAppType appType, string appVersion, out string error)
        {
            error = string.Empty;
            GingerContext gc = new GingerContext();
            if (appType == MobilePMGingerAppType.ZenlaToDesktop)
            {
                gc.Add("ver", appVersion);
            }
            else
            {
                return true;
            }
            XmlDocument resp;
            string err;
            if (MobilePMUtils.GetResponseXML(this, checkAdressEnd, MobilePMQueryMethod.post, gc, out resp, out err))
            {
                string err1, version;
                if (MobilePMUtils.CheckErrorNodeXML(resp, out err1, out version))
                {
                    return true;
                }
                error = err1;
                return false;
            }
            error = err;
            return false;
        }

        public bool GetAvailableVersion(MobilePMGingerAppType appType, out string version, out string error)
        {
            // softwareID is the enum value plus one, so an app type with value 0 is sent as "1".
            int appTypeNum = (int)appType;
            appTypeNum++;
            GingerContext gc = new GingerContext();
            gc.Add("action", "checkVer");
            gc.Add("softwareID", appTypeNum.ToString());
            XmlDocument resp;
            string err;
            if (MobilePMUtils.GetResponseXML(this, checkAdressEnd, MobilePMQueryMethod.post, gc, out resp, out err))
            {
                string err1, verInfo;
                // On success, version receives the info text produced by the error-node check of
                // the reply.
                if (MobilePMUtils.CheckErrorNodeXML(resp, out err1, out verInfo))
                {
                    version = verInfo;
                    error = string.Empty;
                    return true;
                }
                version = string.Empty;
                error = err1;
                return false;
            }
            version = string.Empty;
            error = err;
            return false;
        }

        public bool CheckNotification(out string msg, out string hdr)
        {
            GingerContext gc = new GingerContext();
            gc.Add("action", "get_new_notify");
            msg = string.Empty;
            hdr = string.Empty;
            XmlDocument resp;
            string err;

            if (MobilePMUtils.GetResponseXML(this, notificationAdressEnd, MobilePMQueryMethod.post, gc, out resp, out err))
            {
                // Reports a notification only when the reply node exists, its error text is not
                // "0" and it has a msg node. hdr stays empty unless a non-blank head node is
                // present.
                XmlNode repl = XMLUtils.FindFirstChild(resp, "reply");
                if (repl != null)
                {
                    XmlNode error = XMLUtils.FindFirstChild(repl, "error");
                    if (error.InnerText == "0")
                    {
                        return false;
                    }
                    XmlNode node = XMLUtils.FindFirstChild(repl, "msg");
                    if (node == null)
                        return false;
                    msg = node.InnerText;
                    XmlNode headNode = XMLUtils.FindFirstChild(repl, "head");
                    if (headNode != null && !string.IsNullOrWhiteSpace(headNode.InnerText))
                    {
                        hdr = headNode.InnerText;
                    }

                    return true;
                }
            }

            return false;
        }

        public FTPAccount GetFtpAccount()
        {
            string resp;
            // Requests the action get_ftp_data and reads the reply as JSON into an FTPAccount;
            // returns null when the request fails.
            if (MobilePMUtils.GetResponse(this, checkAdressEnd, "get_ftp_data", out resp))
            {
                return JsonConvert.DeserializeObject<FTPAccount>(resp);
            }
            return null;
        }

        /// <summary>
        /// Adds login, password, API version and workstation headers. Keep this in step with the
        /// WebClient overload, which sends the same five headers.
        /// </summary>
        public void SetRequiedHeaders(HttpWebRequest request)
        {
            request.Headers.Add("login", UserID);
            request.Headers.Add("password", Pass);
            request.Headers.Add("apiversion", MobilePMUtils.GetApiVersion());
            request.Headers.Add("workstationid", WorkstationID);
            request.Headers.Add("workstationname", WorkstationName);
        }

        public void SetRequiedHeaders(WebClient wc)
        {
            wc.Headers.Add("login", UserID);
            wc.Headers.Add("password", Pass);
            wc.Headers.Add("apiversion", MobilePMUtils.GetApiVersion());
            wc.Headers.Add("workstationid", WorkstationID);
            wc.Headers.Add("workstationname", WorkstationName);
        }
    }
}
