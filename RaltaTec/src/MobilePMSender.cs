/*
 * Sends the exported database to the web service and registers or checks accounts there, keeping
 * the outcome of the last call in shared fields. An upload can zip the file first, then posts it
 * URL-encoded as a form field with the login and password in headers. It reads an XML reply whose
 * error, msg and bytes nodes set the status and the info and error texts. Register and
 * CheckAccount post only the headers and read the same error and msg nodes. Callers read results
 * through GetStatus, Info and Error, and Upload also signals each status change through
 * StatusChanged.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml;
using GingerCore;

namespace RaltaTec
{
    public class MobilePMSender
    {
        /// <summary>
        /// Path suffixes appended directly to a server address, with no separator added.
        /// </summary>
        static string postAdressEnd = "/service/db_update.php";
        static string postSubscigersAdressEnd = "/service/db_subscribers_update.php";
        static string registerAdressEnd = "/service/new_user.php";
        static string checkAdressEnd = "/service/check_user.php";

        /// <summary>
        /// Outcome of the last call, read through GetStatus, Info and Error; each call overwrites
        /// these fields.
        /// </summary>
        StatusClient _status;
        string _lastError;
        string _msg;
        string _outputFile;

        private void SetOutputFile(string value)
        {
            _outputFile = value;
            if (string.IsNullOrEmpty(_outputFile))
            {
                _status = StatusClient.Dest;
            }
            else if (File.Exists(_outputFile))
            {
                _status = StatusClient.Source;
            }
            else
            {
                _status = StatusClient.Dest;
            }
        }

        private void RaiseStatusChangedEvent()
        {
            StatusChanged?.Invoke(this, new EventArgs());
        }


        public MobilePMAccount Account
        {
            get; set;
        }

        /// <summary>
        /// The database to upload; a zip-format upload sends the zip archive made beside it and
        /// leaves this value unchanged.
        /// </summary>
        public string OutputFileName
        {
            get { return _outputFile; }
            set { SetOutputFile(value); }
        }

        public string Info
        {
            get { return this._msg; }
        }
        public string Error
        {
            get { return this._lastError; }
        }

        /// <summary>
        /// Shared by Upload and UploadSubscribers, which differ only in the path suffix and the
        /// optional subscribers header.
        /// </summary>
        private void Upload(string adressEnd, MobilePMExportDBFileFormat format, string subscribersList = null)
        {
            _status = StatusClient.Dest;
            RaiseStatusChangedEvent();
            NetUtils.SetSecurityProtocols();

            string res = String.Empty;
            long sendBytes = 0;

            // A missing file ends the call quietly with status Dest and no new error text, after
            // one StatusChanged event.
            if (!File.Exists(OutputFileName))
            {
                return;
            }

            _status = StatusClient.Busy;
            RaiseStatusChangedEvent();
            string sendFile = OutputFileName;

            // Zip mode copies the database alone into a fresh ExportSQLite folder beside it, then
            // zips that folder into a file with the same name and a .zip extension, e.g.
            // export.sqlite becomes export.zip. The old archive and folder are removed first
            // because ZipFile.CreateFromDirectory fails when the target file already exists.
            if (format == MobilePMExportDBFileFormat.zip)
            {
                string zipFile = Path.ChangeExtension(OutputFileName, ".zip");
                if (File.Exists(zipFile))
                {
                    try
                    {
                        File.Delete(zipFile);
                    }
                    catch (Exception err)
                    {
                        _status = StatusClient.Error;
                        _lastError = err.Message;
                        RaiseStatusChangedEvent();
                        return;
                    }
                }

                string exportSQLiteFolder = Path.Combine(Path.GetDirectoryName(OutputFileName), "ExportSQLite");

                try
                {
                    if (Directory.Exists(exportSQLiteFolder))
                    {
                        Directory.Delete(exportSQLiteFolder, true);
                    }

                    Directory.CreateDirectory(exportSQLiteFolder);
                    File.Copy(OutputFileName, Path.Combine(exportSQLiteFolder, Path.GetFileName(OutputFileName)));
                    ZipFile.CreateFromDirectory(exportSQLiteFolder, zipFile);
                }
                catch (Exception err)
                {
                    _status = StatusClient.Error;
                    _lastError = err.Message;
                    RaiseStatusChangedEvent();
                    return;
                }
                sendFile = zipFile;
            }
            // The whole file is read into memory, and sendBytes keeps its raw length for
            // comparison with the byte count the server reports.
            byte[] fileReader = System.IO.File.ReadAllBytes(sendFile);
            sendBytes = fileReader.Length;
            // The body is a single form field named db that holds the URL-encoded file bytes.
            // Because URL-encoded text contains only ASCII characters, encoding it as ASCII loses
            // nothing.
            string str1 = string.Format(
                "{0}={1}",
                System.Web.HttpUtility.UrlEncode("db"),
                System.Web.HttpUtility.UrlEncode(fileReader));

            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(str1);

            try
            {
                HttpWebRequest myWebRequest = WebRequest.CreateHttp(Account.Adress + adressEnd);

                myWebRequest.Method = "POST";
                myWebRequest.ContentType = "application/x-www-form-urlencoded";
                myWebRequest.ContentLength = buffer.Length;
                myWebRequest.Date = DateTime.Now;
                // Login and password go in custom headers. file_format tells the server whether the
                // body is a zip archive (1) or the raw database (0).
                myWebRequest.Headers.Add("password", Account.Pass);
                myWebRequest.Headers.Add("login", Account.UserID);
                if (format == MobilePMExportDBFileFormat.zip)
                {
                    myWebRequest.Headers.Add("file_format", "1");
                }
                else
                {
                    myWebRequest.Headers.Add("file_format", "0");
                }

                if (!string.IsNullOrWhiteSpace(subscribersList))
                {
                    myWebRequest.Headers.Add("subscribers", subscribersList);
                }

                using (Stream newStream = myWebRequest.GetRequestStream())
                {
                    newStream.Write(buffer, 0, buffer.Length);
                }

                WebResponse wr = myWebRequest.GetResponse();
                using (Stream receiveStream = wr.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(receiveStream))
                    {
                        res = (sr.ReadToEnd());
                    }
                }
                wr.Close();

                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    // A reply that is not XML is kept whole as the error text.
                    xmlDoc.LoadXml(res);
                }
                catch
                {
                    _lastError = res;
                    _status = StatusClient.Error;
                    RaiseStatusChangedEvent();
                    return;
                }

                XmlNode errorNode;
                // An error value of 0 means success and any other value means failure. If the node
                // is absent, the status stays Busy.
                if (XMLUtils.FindDocumentSingleNode(xmlDoc, "error", out errorNode))
                {
                    if (errorNode.InnerText == "0")
                    {
                        _status = StatusClient.Ok;
                    }
                    else
                    {
                        _status = StatusClient.Error;
                    }
                }

                XmlNode msg;
                // msg is always kept as Info. On failure it also becomes the error text, and the
                // byte check is skipped.
                if (XMLUtils.FindDocumentSingleNode(xmlDoc, "msg", out msg))
                {
                    _msg = msg.InnerText;
                    if (_status == StatusClient.Error)
                    {
                        _lastError = msg.InnerText;
                        RaiseStatusChangedEvent();
                        return;
                    }
                    else
                    {
                        _lastError = string.Empty;
                    }
                }

                XmlNode number;
                // The server's byte count must equal the length of the file sent. For example, a
                // 4096-byte file reported as 4000 turns even an OK reply into an error. A missing
                // or non-numeric count is not checked.
                if (XMLUtils.FindDocumentSingleNode(xmlDoc, "bytes", out number))
                {
                    long serverBytes;
                    if (long.TryParse(number.InnerText, out serverBytes))
                    {
                        if (serverBytes != sendBytes)
                        {
                            _status = StatusClient.Error;
                            _lastError = "Количество отправленных и полученных байт не совпадает!";
                        }
                    }
                }
                RaiseStatusChangedEvent();
            }
            catch (Exception err)
            {
                _status = StatusClient.Error;
                _lastError = err.Message;
                RaiseStatusChangedEvent();
            }
        }

        public void Upload(MobilePMExportDBFileFormat format = MobilePMExportDBFileFormat.native)
        {
            Upload(postAdressEnd, format);
        }

        /// <summary>
        /// Same upload sent to the subscribers endpoint, with the caller's ID list passed as a
        /// header.
        /// </summary>
        public void UploadSubscribers(MobilePMExportDBFileFormat format = MobilePMExportDBFileFormat.native, string subsribersIDList = null)
        {
            Upload(postSubscigersAdressEnd, format, subsribersIDList);
        }

        /// <summary>
        /// Asks the server to create the login. Returns an account built from the given user and
        /// pass unless the reply is not XML or carries an error message, in which case it returns
        /// null and Error holds the server text. StatusChanged is raised only when the reply is not
        /// XML.
        /// </summary>
        public MobilePMAccount Register(string adress, string user, string pass)
        {
            _status = StatusClient.Dest;

            string res = string.Empty;
            NetUtils.SetSecurityProtocols();

            HttpWebRequest myWebRequest = WebRequest.CreateHttp(adress + registerAdressEnd);

            myWebRequest.Method = "POST";
            myWebRequest.Headers.Add("password", pass);
            myWebRequest.Headers.Add("login", user);

            // Exceptions from the request are not caught in this method and reach the caller.
            WebResponse wr = myWebRequest.GetResponse();
            using (Stream receiveStream = wr.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(receiveStream))
                {
                    res = (sr.ReadToEnd());
                }
            }
            wr.Close();

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(res);
            }
            catch
            {
                _lastError = res;
                _status = StatusClient.Error;
                RaiseStatusChangedEvent();
                return null;
            }

            XmlNode errorNode;
            if (XMLUtils.FindDocumentSingleNode(xmlDoc, "error", out errorNode))
            {
                if (errorNode.InnerText == "0")
                {
                    _status = StatusClient.Ok;
                }
                else
                {
                    _status = StatusClient.Error;
                }
            }

            XmlNode msg;
            if (XMLUtils.FindDocumentSingleNode(xmlDoc, "msg", out msg))
            {
                _msg = msg.InnerText;
                if (_status == StatusClient.Error)
                {
                    _lastError = msg.InnerText;
                    return null;
                }
                else
                {
                    _lastError = string.Empty;
                }
            }

            return new MobilePMAccount(user, pass, adress);
        }


        /// <summary>
        /// Same exchange as Register against the check endpoint. Returns true unless the reply is
        /// not XML or carries an error message, and sets the status and texts the same way.
        /// </summary>
        public bool CheckAccount(string adress, string user, string pass)
        {
            _status = StatusClient.Dest;

            string res = string.Empty;
            NetUtils.SetSecurityProtocols();

            HttpWebRequest myWebRequest = WebRequest.CreateHttp(adress + checkAdressEnd);

            myWebRequest.Method = "POST";
            myWebRequest.Headers.Add("password", pass);
            myWebRequest.Headers.Add("login", user);

            WebResponse wr = myWebRequest.GetResponse();
            using (Stream receiveStream = wr.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(receiveStream))
                {
                    res = (sr.ReadToEnd());
                }
            }
            wr.Close();

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(res);
            }
            catch
            {
                _lastError = res;
                _status = StatusClient.Error;
                RaiseStatusChangedEvent();
                return false;
            }

            XmlNode errorNode;
            if (XMLUtils.FindDocumentSingleNode(xmlDoc, "error", out errorNode))
            {
                if (errorNode.InnerText == "0")
                {
                    _status = StatusClient.Ok;
                }
                else
                {
                    _status = StatusClient.Error;
                }
            }

            XmlNode msg;
            if (XMLUtils.FindDocumentSingleNode(xmlDoc, "msg", out msg))
            {
                _msg = msg.InnerText;
                if (_status == StatusClient.Error)
                {
                    _lastError = msg.InnerText;
                    return false;
                }
                else
                {
                    _lastError = string.Empty;
                }
            }

            return true;
        }

        public event EventHandler StatusChanged;

        /// <summary>
        /// Returns the outcome of the most recent call; Dest is the value each call sets before it
        /// processes a reply.
        /// </summary>
        public StatusClient GetStatus()
        {
            return _status;
        }
    }
}
