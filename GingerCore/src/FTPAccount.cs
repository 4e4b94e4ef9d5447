namespace GingerCore
{
    public class FTPAccount
    {
        public string ftp_server { get; set; }
        public string ftp_user { get; set; }
        public string ftp_password { get; set; }

        public string GetAdress()
        {
            return string.Format("ftp://{0}", ftp_server);
        }
        public string GetAdressToSend(string fileName)
        {
            return string.Format("ftp://{0}/{1}", ftp_server,fileName);
        }
    }
}
