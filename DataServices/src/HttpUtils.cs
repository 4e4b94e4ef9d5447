/*
 * Static HTTP helpers. Two download a file or a byte array with WebClient and report failure
 * through an out message instead of throwing. GetLinkContent reads a page as text; when the server
 * replies with an error, its body is read and rethrown as the exception message.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace DataServices
{
    /// <summary>
    /// Модуль с процедурами для работы по http
    /// </summary>
    public static class HttpUtils
    {
        /// <summary>
        /// Скачать файл из указанного URL-адреса и сохранить локально
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <param name="localFileName"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool DownloadFile(string sourceUrl, string localFileName, out string errorMessage)
        {
            // On success the method returns true with an empty message. On any exception it
            // returns false with the exception's message.
            errorMessage = string.Empty;
            bool result = false;
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    webClient.DownloadFile(sourceUrl, localFileName);
                    result = true;
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Скачать файл из указанного URL-адреса
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static byte[] DownloadBytes(string sourceUrl, out string errorMessage)
        {
            // A null result means failure, and errorMessage holds the reason.
            byte[] result = null;
            errorMessage = string.Empty;
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    result = webClient.DownloadData(sourceUrl);
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает содержимое страницы по адресу
        /// </summary>
        /// <returns></returns>
        public static string GetLinkContent(string url, string codePageName = "utf-8", ICredentials cred = null)
        {

            // This setting is process-wide, so it affects every later request in the process and
            // leaves the protocol choice to the operating system.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            
            System.Net.HttpWebRequest http = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(url);
            http.KeepAlive = true;
            // Without explicit credentials, the current user's default credentials are sent.
            if (cred == null)
            {
                http.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                http.Credentials = cred;
            }

            try
            {
                System.Net.HttpWebResponse respon = (System.Net.HttpWebResponse) http.GetResponse();
                Stream stream = respon.GetResponseStream();

                // codePageName selects how the body is decoded; the default is utf-8. An unknown
                // name throws from GetEncoding, and the WebException handler does not catch that.
                Encoding encode = Encoding.GetEncoding(codePageName);

                string htmlInfo = new StreamReader(stream, encode).ReadToEnd();
                respon.Close();
                stream.Close();
                return htmlInfo;
            }
            catch (System.Net.WebException exc)
            {
                // With no response, for example a failed connection, the original exception is
                // rethrown unchanged. With a response such as an HTTP 500, its body is read with
                // the same encoding and thrown as a new WebException message, with the original
                // exception as the inner one.
                if (exc.Response == null)
                {
                    throw;
                }
                Stream stream = exc.Response.GetResponseStream();
                Encoding encode = Encoding.GetEncoding(codePageName);
                string htmlInfo = new StreamReader(stream, encode).ReadToEnd();
                exc.Response.Close();
                stream.Close();
                throw new System.Net.WebException(htmlInfo, exc);
            }
        }
    }
}
