/*
 * Static helpers for HTTP exchanges with the account's server. Each helper builds an
 * HttpWebRequest against the account address plus a path suffix, adds the account's required
 * headers and any context entries as further headers, and reports results through a bool and out
 * parameters instead of exceptions. GetResponseString gets the raw body, GetResponseXML parses it,
 * and CheckErrorNodeXML, GetDataNode and GetCustomAdress read the reply/error/msg/data structure
 * of that document. The DataSet helpers feed the response stream straight into DataSet.ReadXml.
 * BackupFile and DownloadBackup move a single file as a zip archive through the db_arch.php
 * endpoint. The last helpers keep the application type among the app manager's variables.
 */
using GingerCore;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace RaltaTec
{
    public static class MobilePMUtils
    {
        /// <summary>
        /// Format template whose placeholder takes the name of the missing reply node.
        /// </summary>
        static string error_reply_missing_node = "Ошибка структуры ответа сервера. Узел '{0}' не найден";
        static string ver_api = "100";
        public static string GetApiVersion() { return ver_api; }
        /// <summary>
        /// Fails with an error text, before any request is made, when the account is null or the
        /// suffix is blank. MobilePMQueryMethod.get maps to GET and every other value to POST. On
        /// success, result holds the raw response body.
        /// </summary>
        public static bool GetResponseString(MobilePMAccount account, string adress_suffix, MobilePMQueryMethod method, GingerContext context, out string result, out string error)
        {
            result = string.Empty;
            error = string.Empty;
            if (account == null)
            {
                error = "Не определен аккаунт";
                return false;
            }
            if (string.IsNullOrWhiteSpace(adress_suffix))
            {
                error = "Не указана страница";
                return false;
            }
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(account.Adress + adress_suffix);
            if (method == MobilePMQueryMethod.get) query.Method = "GET";
            else query.Method = "POST";
            // Context headers are added after the account's own headers.
            account.SetRequiedHeaders(query);
            query.Date = DateTime.Now;
            if (context != null)
                foreach (string key in context.Keys)
                {
                    query.Headers.Add(key, context.GetStringOrEmpty(key));
                }
            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(s)) result = reader.ReadToEnd();
                response.Close();
            }
            catch (WebException wex)
            {
                try
                {
                    Stream s = wex.Response.GetResponseStream();
                    if (s != null)
                    {
                        using (StreamReader reader = new StreamReader(s)) error = reader.ReadToEnd();
                        error = wex.Message + ": " + error;
                        s.Dispose();
                        return false;
                    }
                    error = wex.Message;
                    return false;
                }
                catch
                {
                    error = wex.Message;
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps a raw server reply in parentheses for use in error texts; a blank reply is
        /// replaced by a placeholder.
        /// </summary>
        private static string formatResponseString(string responseString)
        {
            StringBuilder b = new StringBuilder();
            b.Append(" (Ответ сервера: ");
            if (String.IsNullOrWhiteSpace(responseString))
                b.Append("<пустое значение>");
            else
                b.Append(responseString);
            b.Append(")");
            return b.ToString();
        }
        /// <summary>
        /// doc is always a new, non-null XmlDocument, and it stays empty when the request or the
        /// parse fails. A parse error message includes the raw reply text.
        /// </summary>
        public static bool GetResponseXML(MobilePMAccount account, string adress_suffix, MobilePMQueryMethod method, GingerContext context, out XmlDocument doc, out string error)
        {
            doc = new XmlDocument();
            string s;
            if (GetResponseString(account, adress_suffix, method, context, out s, out error))
            {
                try
                {
                    doc.LoadXml(s);
                }
                catch (Exception exc)
                {
                    error = exc.Message + formatResponseString(s);
                    return false;
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Expects a reply root element with an error child and an optional msg child. For
        /// &lt;reply&gt;&lt;error&gt;0&lt;/error&gt;&lt;msg&gt;ok&lt;/msg&gt;&lt;/reply&gt; the
        /// result is true with info "ok". An error code of 3 with a blank msg gives false with a
        /// fixed text. A missing reply or error node gives false with the template message.
        /// </summary>
        public static bool CheckErrorNodeXML(XmlDocument doc, out string error, out string info)
        {
            error = string.Empty;
            info = string.Empty;
            XmlNode reply = XMLUtils.FindFirstChild(doc, "reply");
            if (reply == null)
            {
                error = string.Format(error_reply_missing_node, "reply");
                return false;
            }
            XmlNode errorcode = XMLUtils.FindFirstChild(reply, "error");
            if (errorcode == null)
            {
                error = string.Format(error_reply_missing_node, "error");
                return false;
            }
            // msg is optional. It fills error when the code is not "0", and info when it is.
            XmlNode msg = XMLUtils.FindFirstChild(reply, "msg");
            bool b = msg != null;
            if (errorcode.InnerText != "0")
            {
                if (b)
                {
                    error = msg.InnerText;
                    if (string.IsNullOrWhiteSpace(error)) error = "Сервер вернул ошибку c пустым объяснением";
                }
                else error = "Сервер вернул ошибку без объяснений";
                return false;
            }
            else
                if (b) info = msg.InnerText;
            return true;
        }

        /// <summary>
        /// Returns true only when reply/enter_site exists and has non-blank text. A missing node is
        /// a plain false with no error text.
        /// </summary>
        public static bool GetCustomAdress(XmlDocument doc, out string adress)
        {
            adress = string.Empty;
            XmlNode reply = XMLUtils.FindFirstChild(doc, "reply");
            if (reply == null)
            {
                return false;
            }
            XmlNode portal = XMLUtils.FindFirstChild(reply, "enter_site");
            if (portal != null)
            {
                if (string.IsNullOrWhiteSpace(portal.InnerText))
                    return false;
                adress = portal.InnerText;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the reply's data node without reading the error code, so the error node has to
        /// be checked with CheckErrorNodeXML separately.
        /// </summary>
        public static bool GetDataNode(XmlDocument doc, out XmlNode node, out string error)
        {
            node = null;
            error = string.Empty;
            XmlNode reply = XMLUtils.FindFirstChild(doc, "reply");
            if (reply == null)
            {
                error = string.Format(error_reply_missing_node, "reply");
                return false;
            }
            node = XMLUtils.FindFirstChild(reply, "data");
            if (node == null)
            {
                error = string.Format(error_reply_missing_node, "data");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets up the request the same way as GetResponseString, but feeds the response stream
        /// straight into a new DataSet. The reply's error node is not checked, and for an HTTP
        /// error only the exception message is kept.
        /// </summary>
        public static bool GetDataset(MobilePMAccount account, string adress_suffix, MobilePMQueryMethod method, GingerContext context, out DataSet result, out string error)
        {
            result = new DataSet();
            error = string.Empty;
            if (account == null)
            {
                error = "Не определен аккаунт";
                return false;
            }
            if (string.IsNullOrWhiteSpace(adress_suffix))
            {
                error = "Не указана страница";
                return false;
            }
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(account.Adress + adress_suffix);
            if (method == MobilePMQueryMethod.get) query.Method = "GET";
            else query.Method = "POST";
            account.SetRequiedHeaders(query);
            query.Date = DateTime.Now;
            if (context != null)
                foreach (string key in context.Keys)
                {
                    query.Headers.Add(key, context.GetStringOrEmpty(key));
                }
            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                {
                    try
                    {
                        // A reply that is not valid DataSet XML ends up here. The response is
                        // closed before returning, because the Close after the using block is
                        // skipped.
                        result.ReadXml(s);
                    }
                    catch (Exception exc)
                    {
                        response.Close();
                        error = exc.Message;
                        return false;
                    }
                }
                response.Close();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as GetDataset, but reads into the caller's DataSet, so the rows are added to
        /// whatever it already holds. After a failure, ds may hold part of the data.
        /// </summary>
        public static bool FillDataset(MobilePMAccount account, string adress_suffix, MobilePMQueryMethod method, GingerContext context, DataSet ds, out string error)
        {
            error = string.Empty;
            if (account == null)
            {
                error = "Не определен аккаунт";
                return false;
            }
            if (string.IsNullOrWhiteSpace(adress_suffix))
            {
                error = "Не указана страница";
                return false;
            }
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(account.Adress + adress_suffix);
            if (method == MobilePMQueryMethod.get) query.Method = "GET";
            else query.Method = "POST";
            account.SetRequiedHeaders(query);
            query.Date = DateTime.Now;
            if (context != null)
                foreach (string key in context.Keys)
                {
                    query.Headers.Add(key, context.GetStringOrEmpty(key));
                }
            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                {
                    try
                    {
                        ds.ReadXml(s);
                    }
                    catch (Exception exc)
                    {
                        response.Close();
                        error = exc.Message;
                        return false;
                    }
                }
                response.Close();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the file into a fresh Backup folder next to it and zips that folder into a file
        /// with the same name and a .zip extension. The zip is then uploaded URL-encoded as the
        /// form field "db", with action=save_backup and file_format=0 headers. For example,
        /// C:\data\base.db is copied to C:\data\Backup\base.db and zipped as C:\data\base.zip. True
        /// is returned only when the reply's error node is "0".
        /// </summary>
        public static bool BackupFile(MobilePMAccount account, string fileName, out string error)
        {
            error = string.Empty;
            string res = string.Empty;
            bool b = false;
            string archName = Path.ChangeExtension(fileName, ".zip");
            string dir = Path.Combine(Path.GetDirectoryName(fileName), "Backup");
            try
            {
                if (Directory.Exists(dir))
                {
                    // An existing Backup folder is deleted with everything in it, so the archive
                    // contains only this one file.
                    Directory.Delete(dir, true);
                }
                Directory.CreateDirectory(dir);
                File.Copy(fileName, Path.Combine(dir, Path.GetFileName(fileName)));
                if (File.Exists(archName)) File.Delete(archName);
                ZipFile.CreateFromDirectory(dir, archName);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            byte[] data = File.ReadAllBytes(archName);
            // HttpUtility.UrlEncode turns the archive bytes into percent-encoded ASCII text, so
            // the ASCII encoding on the next line loses nothing.
            string postData = HttpUtility.UrlEncode("db") + "=" + HttpUtility.UrlEncode(data);
            byte[] postDataBytes = Encoding.ASCII.GetBytes(postData);
            string reqAdress = account.Adress + "/service/db_arch.php";
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(reqAdress);
            query.Method = "POST";
            query.ContentType = "application/x-www-form-urlencoded";
            account.SetRequiedHeaders(query);
            query.Date = DateTime.Now;
            query.Headers.Add("action", "save_backup");
            query.Headers.Add("file_format", "0");
            try
            {
                using (Stream rs = query.GetRequestStream())
                    rs.Write(postDataBytes, 0, postDataBytes.Length);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(s)) res = reader.ReadToEnd();
                response.Close();
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(res);
                }
                catch (Exception exc)
                {
                    error = "Ошибка парсинга ответа. " + exc.Message;
                    return false;
                }
                // b stays false when the error node is missing, and error then holds the template
                // text. When the code is not "0" and a msg node exists, the msg text becomes the
                // error. When the code is not "0" and there is no msg, false is returned with an
                // empty error.
                XmlNode err;
                if (XMLUtils.FindDocumentSingleNode(doc, "error", out err))
                {
                    if (err.InnerText == "0")
                    {
                        b = true;
                    }
                    else
                    {
                        b = false;
                    }
                }
                else
                {
                    error = string.Format(error_reply_missing_node, "error");
                }
                XmlNode msg;
                if (XMLUtils.FindDocumentSingleNode(doc, "msg", out msg) && (!b))
                {
                    error = msg.InnerText;
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            return b;
        }

        /// <summary>
        /// Uses WebClient with the account headers and the context entries as headers, and saves
        /// the reply straight to fileName, replacing nothing itself. Any failure returns false with
        /// the exception message.
        /// </summary>
        public static bool DownloadFile(MobilePMAccount account, string adress_suffix, GingerContext context, string fileName, out string error)
        {
            error = string.Empty;
            using (WebClient wc = new WebClient())
            {
                string reqAdress = account.Adress + adress_suffix;
                account.SetRequiedHeaders(wc);
                if (context != null)
                    foreach (string key in context.Keys)
                    {
                        wc.Headers.Add(key, context.GetStringOrEmpty(key));
                    }
                try
                {
                    wc.DownloadFile(reqAdress, fileName);
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes sure the output folder exists and removes any old backup.zip there. It then
        /// downloads the archive with action=download_backup and extracts it into a fresh Backup
        /// folder. It requires exactly one file inside, which replaces outputFile. For example,
        /// D:\db\base.db uses D:\db\backup.zip and D:\db\Backup.
        /// </summary>
        public static bool DownloadBackup(MobilePMAccount account, string outputFile, out string error)
        {
            NetUtils.SetSecurityProtocols();
            error = string.Empty;
            string outDir = Path.GetDirectoryName(outputFile);
            string backupZip;
            if (!Directory.Exists(outDir))
            {
                try
                {
                    Directory.CreateDirectory(outDir);
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    return false;
                }

            }
            backupZip = Path.Combine(outDir, "backup.zip");
            if (File.Exists(backupZip))
            {
                try
                {
                    File.Delete(backupZip);
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    return false;
                }
            }
            GingerContext context = new GingerContext();
            context.Add("action", "download_backup");
            NetUtils.SetSecurityProtocols();
            if (!DownloadFile(account, "/service/db_arch.php", context, backupZip, out error)) return false;
            string extractFolder = Path.Combine(outDir, "Backup");
            if (Directory.Exists(extractFolder)) Directory.Delete(extractFolder, true);
            Directory.CreateDirectory(extractFolder);
            try
            {
                ZipFile.ExtractToDirectory(backupZip, extractFolder);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            string[] files = Directory.GetFiles(extractFolder);
            // On this failure the downloaded zip and the extracted folder stay on disk.
            if (files.Length != 1)
            {
                error = "В архиве больше одного файла или ни одного";
                return false;
            }
            if (File.Exists(outputFile))
            {
                try
                {
                    File.Delete(outputFile);
                }
                catch (Exception err)
                {
                    error = err.Message;
                    return false;
                }
            }
            try
            {
                File.Copy(files[0], outputFile);
            }
            catch (Exception er)
            {
                error = er.Message;
                return false;
            }
            // Cleanup is best-effort. outputFile is already in place, so a failed delete is
            // ignored and true is still returned.
            try
            {
                if (Directory.Exists(extractFolder))
                {
                    Directory.Delete(extractFolder, true);
                }
                if (File.Exists(backupZip))
                {
                    File.Delete(backupZip);
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Takes a full URL, without the account address in front. It returns either the response
        /// body or an exception message, and the returned string alone does not tell which.
        /// </summary>
        public static string SendRequestURL(MobilePMAccount account, string url)
        {
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(url);
            query.Method = "GET";
            account.SetRequiedHeaders(query);
            query.Date = DateTime.Now;
            string result = string.Empty;
            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(s)) result = reader.ReadToEnd();
                response.Close();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// A GET with one "action" header. On success result holds the body; on failure it holds
        /// the exception message and false is returned.
        /// </summary>
        public static bool GetResponse(MobilePMAccount account, string adress_suffix, string action, out string result)
        {
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(account.Adress + adress_suffix);
            query.Method = "GET";
            account.SetRequiedHeaders(query);
            query.Headers.Add("action", action);
            query.Date = DateTime.Now;
            result = string.Empty;
            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(s)) result = reader.ReadToEnd();
                response.Close();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Key under which the application type is kept among the app manager's
        /// ApplicationVariables.
        /// </summary>
        static string app_type_key = "MobilePMGingerAppType";
        public static void SetMobilePMGingerAppType(GingerAppManager appManager, MobilePMGingerAppType appType)
        {
            appManager.ApplicationVariables.Add(app_type_key, appType);
        }

        /// <summary>
        /// When no type has been stored, gingerPMPortable is returned.
        /// </summary>
        public static MobilePMGingerAppType GetMobilePMGingerAppType(GingerAppManager appManager)
        {
            if (appManager.ApplicationVariables.Contains(app_type_key))
                return (MobilePMGingerAppType)appManager.ApplicationVariables[app_type_key];
            else return MobilePMGingerAppType.gingerPMPortable;
        }

        public static string GetAppTypeKey()
        {
            return app_type_key;
        }
    
        /// <summary>
        /// The content is sent as the form field param1, URL-encoded from its UTF-8 bytes. For
        /// example, "a b" is sent as "param1=a+b". Header entries from headersContext are added
        /// after the account's own headers. On failure, result holds the error text and false is
        /// returned.
        /// </summary>
        public static bool ExecutePost(MobilePMAccount account, string adress_suffix, string action, GingerContext headersContext, string paramContent, out string result)
        {
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(account.Adress + adress_suffix);
            query.Method = "POST";
            account.SetRequiedHeaders(query);
            query.Date = DateTime.Now;

            if (headersContext != null)
                foreach (string key in headersContext.Keys)
                {
                    query.Headers.Add(key, headersContext.GetStringOrEmpty(key));
                }
            byte[] msg = Encoding.UTF8.GetBytes(paramContent);
            string postData = HttpUtility.UrlEncode("param1") + "=" + HttpUtility.UrlEncode(msg);
            byte[] postDataBytes = Encoding.UTF8.GetBytes(postData);
            query.ContentType = "application/x-www-form-urlencoded";
            // Set before the request stream is opened, so that it equals exactly the number of
            // bytes written below.
            query.ContentLength = postDataBytes.Length;

            try
            {
                using (Stream rs = query.GetRequestStream())

                    rs.Write(postDataBytes, 0, postDataBytes.Length);
            }
            catch (Exception ex)
            {
                result = "Ошибка записи потока в запрос. " + ex.Message;
                return false;
            }

            try
            {
                WebResponse response = query.GetResponse();
                using (Stream s = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(s)) result = reader.ReadToEnd();
                response.Close();
            }
            catch (WebException wex)
            {
                // An HTTP failure is turned into text by NetUtils.GetWebExceptionError instead of
                // using only the exception message.
                result = NetUtils.GetWebExceptionError(wex);
                return false;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }


    }
}
