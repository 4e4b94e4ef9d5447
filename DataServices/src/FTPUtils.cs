using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace DataServices
{
    /// <summary>
    /// Class handling FTP connectin. All functions return false in case of errors and writes massage in "error" variable
    /// </summary>
    public class FTPUtils
    {
        /// <summary>
        /// Download file from FTP server
        /// </summary>
        /// <param name="ftpAdress">FTP server in format ftp://xxxxxxx</param>
        /// <param name="ftpUser">FTP user name</param>
        /// <param name="ftpPass">FTP user password</param>
        /// <param name="localFileName">Local fiule name including path</param>
        /// <param name="error">Error message in case of errors</param>
        /// <returns>Operation result true/false</returns>
        public static bool DownloadFile(string ftpAdress, string ftpUser, string ftpPass, string localFileName, out string error)
        {
            Uri ftpUri = new Uri(ftpAdress);

            if (ftpUri.Scheme != Uri.UriSchemeFtp)
            {
                error = "Server adress is not valid";
                return false;
            }

            if (File.Exists(localFileName))
            {
                try
                {
                    File.Delete(localFileName);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }

            using (WebClient request = new WebClient())
            {
                request.Credentials = new NetworkCredential(ftpUser, ftpPass);

                try
                {
                    request.DownloadFile(ftpAdress, localFileName);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }
            error = String.Empty;
            return true;
        }

        /// <summary>
        /// Get subfolders
        /// </summary>
        /// <param name="ftpAdress">FTP server in format ftp://xxxxxxx</param>
        /// <param name="ftpUser">FTP user name</param>
        /// <param name="ftpPass">FTP user password</param>
        /// <param name="folders">List of subfolders</param>
        /// <param name="error">Error message in case of errors</param>
        /// <returns>Operation result true/false</returns>
        public static bool GetFolders(string ftpAdress, string ftpUser, string ftpPass, List<string> folders, out string error)
        {
            folders.Clear();

            Uri ftpUri = new Uri(ftpAdress);

            if (ftpUri.Scheme != Uri.UriSchemeFtp)
            {
                error = "Server adress is not valid";
                return false;
            }

            FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(ftpUri);

            reqFTP.Credentials = new NetworkCredential(ftpUser, ftpPass);
            reqFTP.Method = "NLST";
            reqFTP.UsePassive = true;
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    while (!reader.EndOfStream)
                    {
                        folders.Add(reader.ReadLine());
                    }
                }
            }

            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            error = String.Empty;
            return true;
        }


        /// <summary>
        /// Check if subfolder exists
        /// </summary>
        /// <param name="ftpAdress">FTP server in format ftp://xxxxxxx</param>
        /// <param name="ftpUser">FTP user name</param>
        /// <param name="ftpPass">FTP user password</param>
        /// <param name="checkSubFolderName">Subfolder name to be checked</param>
        /// <param name="error">Error message in case of errors</param>
        /// <returns>Operaiton result true/false</returns>
        public static bool FolderExists(string ftpAdress, string ftpUser, string ftpPass, string checkSubFolderName, out string error)
        {
            List<string> folders = new List<string>();

            if (!GetFolders(ftpAdress, ftpUser, ftpPass, folders, out error))
            {
                return false;
            }

            for (int i = 0; i < folders.Count; i++)
            {
                if (folders[i].ToUpper().Equals(checkSubFolderName.ToUpper()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create subfolder on FTP server
        /// </summary>
        /// <param name="ftpAdress">FTP server in format ftp://xxxxxxx</param>
        /// <param name="ftpUser">FTP user name</param>
        /// <param name="ftpPass">FTP user password</param>
        /// <param name="subFolderName">Subfolder to be created</param>
        /// <param name="error">Error message in case of errors</param>
        /// <returns>Operation result true/false</returns>
        public static bool CreateFolder(string ftpAdress, string ftpUser, string ftpPass, string subFolderName, out string error)
        {
            bool ret = false;

            Uri ftpUri = new Uri(ftpAdress + "/" + subFolderName);

            if (ftpUri.Scheme != Uri.UriSchemeFtp)
            {
                error = "Server adress is not valid";
                return false;
            }

            FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(ftpUri);

            reqFTP.Credentials = new NetworkCredential(ftpUser, ftpPass);
            reqFTP.Method = "MKD";

            FtpWebResponse response;
            try
            {
                response = (FtpWebResponse)reqFTP.GetResponse();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            if (response.StatusCode != FtpStatusCode.PathnameCreated)
            {
                error = "Unable to create subfolder. StatusCode = " + response.StatusCode.ToString();
            }
            else
            {
                error = string.Empty;
                ret = true;
            }
            response.Close();

            return ret;
        }

        /// <summary>
        /// Upload file to FTP server
        /// Please note that target local folder should exist on server before uploading the file
        /// You ca ncreate the using "CreateFolder" function
        /// </summary>
        /// <param name="ftpAdress">FTP server in format ftp://xxxxxxx</param>
        /// <param name="ftpUser">FTP user name</param>
        /// <param name="ftpPass">FTP user password</param>
        /// <param name="fileName">Local file name (without path)</param>
        /// <param name="error">Error message in case of errors</param>
        /// <returns>Operation result true/false</returns>
        public static bool UploadFile(string ftpAdress, string ftpUser, string ftpPass, string fileName, out string error)
        {
            Uri ftpUri = new Uri(ftpAdress);

            if (ftpUri.Scheme != Uri.UriSchemeFtp)
            {
                error = "Server adress is not valid";
                return false;
            }

            using (WebClient request = new WebClient())
            {
                request.Credentials = new NetworkCredential(ftpUser, ftpPass);

                try
                {
                    request.UploadFile(ftpAdress + "/" + Path.GetFileName(fileName), fileName);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }
            error = String.Empty;
            return true;
        }
    }
}
