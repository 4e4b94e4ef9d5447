/*
 * Preset request descriptors for the PM service, each built on the same base class. Every
 * constructor passes the service to the base and then sets a display name, the server script path
 * in PHPFile, an Action name and the starting entries of the Headers dictionary. Some classes take
 * extra constructor arguments that go straight into headers, and some expose a typed property that
 * reads or writes one header key. The header keys set here are the only per-request data these
 * classes hold.
 */
using System;


namespace RaltaTec
{
    public class InfoApiZenlaToPack : InfoApiZenlaTo
    {
        public InfoApiZenlaToPack(MobilePMService service) : base(service)
        {
            DisplayName = "Список упаковок";
            PHPFile = @"/service/get_gingerPM_data.php";
            Action = @"get_pack";
        }
    }

    /// <summary>
    /// Differs from the pack request only in its Action; both use the same server script.
    /// </summary>
    public class InfoApiZenlaToGender : InfoApiZenlaTo
    {
        public InfoApiZenlaToGender(MobilePMService service) : base(service)
        {
            DisplayName = "Гендерный список";
            PHPFile = @"/service/get_gingerPM_data.php";
            Action = @"get_genders";
        }
    }

    /// <summary>
    /// The designer ID passed in becomes the "id" header unchanged, with no format check here.
    /// </summary>
    public class InfoApiZenlaToSendDesignerRequestToFrag : InfoApiZenlaTo
    {
        public InfoApiZenlaToSendDesignerRequestToFrag(MobilePMService service, string designerID) : base(service)
        {
            DisplayName = "Запрос на обновление бренда";
            PHPFile = @"/service/fra_api.php";
            Action = @"updateBrandByID";
            Headers.Add("id", designerID);
        }
    }

    public class InfoApiZenlaToLoginIDGet : InfoApiZenlaTo
    {
        /// <summary>
        /// Shared key used by the constructor, GetLogin and SetLogin, so all three address the same
        /// header entry.
        /// </summary>
        private static string LOGIN_KEY = "usedLogin";
        /// <summary>
        /// Returns an empty string rather than null when the header is missing.
        /// </summary>
        private string GetLogin()
        {
            string result;
            if (Headers.TryGetValue(LOGIN_KEY, out result))
            {
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Updates through the indexer if the key exists and adds it otherwise, so the call works
        /// whether or not the constructor's entry is still present.
        /// </summary>
        private void SetLogin(string value)
        {
            if (Headers.ContainsKey(LOGIN_KEY))
            {
                Headers[LOGIN_KEY] = value;
            }
            else
            {
                Headers.Add(LOGIN_KEY, value);
            }
        }

        public InfoApiZenlaToLoginIDGet(MobilePMService service) : base(service)
        {
            DisplayName = "Получить ID логина";
            PHPFile = @"/service/pm_docLock.php";
            Action = @"get_userID_by_login";
            // The header starts empty; callers fill it through the Login property before the
            // request is used.
            Headers.Add(LOGIN_KEY, string.Empty);
        }

        /// <summary>
        /// Значение заголовка Login
        /// Чтение/запись значения "usedLogin"
        /// </summary>
        public string Login
        {
            get
            {
                return GetLogin();
            }
            set
            {
                SetLogin(value);
            }
        }
    }

    /// <summary>
    /// Uses the same server script as the login lookup with a different Action.
    /// </summary>
    public class InfoApiZenlaToDocumentLockCheck : InfoApiZenlaTo
    {
        public InfoApiZenlaToDocumentLockCheck(MobilePMService service) : base(service)
        {
            DisplayName = "Проверить блокировку документа";
            PHPFile = @"/service/pm_docLock.php";
            Action = @"get_document_state";
            // All three headers start as "0", and this class offers no property to change them.
            Headers.Add("doctype", "0");
            Headers.Add("docid", "0");
            Headers.Add("connectorid", @"0");
        }
    }
    
    /// <summary>
    ///Загружает архив БД в заданный по имени файл на ftp.
    /// </summary>
    public class InfoApiZenlaToFileFtpArchive : InfoApiZenlaTo
    {
        /// <summary>
        /// Returns an empty string when "ftp_file" has been removed from Headers.
        /// </summary>
        private string GetFtpFile()
        {
            if (Headers.ContainsKey("ftp_file"))
            {
                return Headers["ftp_file"];
            }
            return string.Empty;
        }

        /// <summary>
        /// Indexer-or-Add, as in the login setter, so setting works whether or not the key exists.
        /// </summary>
        private void SetFtpFile(string value)
        {
            if (Headers.ContainsKey("ftp_file"))
            {
                Headers["ftp_file"] = value;
            }
            else
            {
                Headers.Add("ftp_file", value);
            }
        }

        public InfoApiZenlaToFileFtpArchive(MobilePMService service) : base(service)
        {
            DisplayName = "Сохпанение копии БД";
            PHPFile = @"/service/db_arch.php";
            Action = @"save_backup";
            // This class sends "0" as file_format, while the SQLite export classes below send "1".
            Headers.Add("file_format", @"0");
            // Starts empty; the FtpFile property supplies the target file name.
            Headers.Add("ftp_file", "");
        }

        public string FtpFile
        {
            get
            {
                return GetFtpFile();
            }

            set
            {
                SetFtpFile(value);
            }
        }
    }

    /// <summary>
    ///Получает БД мастера в sqlite-формате 
    /// </summary>
    public class InfoApiZenlaToFileFtpMasterSQLLite : InfoApiZenlaTo
    {
        /// <summary>
        /// Same lookup as in the archive class; this class has no setter.
        /// </summary>
        private string GetFtpFile()
        {
            if (Headers.ContainsKey("ftp_file"))
            {
                return Headers["ftp_file"];
            }
            return string.Empty;
        }

        /// <summary>
        /// The FTP file name is fixed at construction, and FtpFile only reads it back.
        /// </summary>
        public InfoApiZenlaToFileFtpMasterSQLLite(MobilePMService service, string ftpFile) : base(service)
        {
            DisplayName = "Выгрузка данных для владельца";
            PHPFile = @"/service/db_update.php";
            // Action is left empty, so the request is identified by PHPFile alone.
            Action = @"";
            Headers.Add("file_format", "1");
            Headers.Add("ftp_file", ftpFile);
        }

        public string FtpFile
        {
            get
            {
                return GetFtpFile();
            }
        }
    }

    /// <summary>
    /// Same shape as the master export, but targets the subscribers' script.
    /// </summary>
    public class InfoApiZenlaToFileFtpSubscribersAllSQLite : InfoApiZenlaTo
    {
        private string GetFtpFile()
        {
            if (Headers.ContainsKey("ftp_file"))
            {
                return Headers["ftp_file"];
            }
            return string.Empty;
        }

        public InfoApiZenlaToFileFtpSubscribersAllSQLite(MobilePMService service, string ftpFile) : base(service)
        {
            DisplayName = "Выгрузка данных для всех подписчиков";
            PHPFile = @"/service/db_subscribers_update.php";
            Action = @"";
            Headers.Add("file_format", "1");
            Headers.Add("ftp_file", ftpFile);
        }

        public string FtpFile
        {
            get
            {
                return GetFtpFile();
            }
        }
    }

    public class InfoApiZenlaToFileFtpSubscribersSelectedSQLite : InfoApiZenlaTo
    {
        private string GetFtpFile()
        {
            if (Headers.ContainsKey("ftp_file"))
            {
                return Headers["ftp_file"];
            }
            return string.Empty;
        }

        /// <summary>
        /// The subscriber list is stored as one header string, e.g. "12,15,40", with no splitting
        /// or validation here.
        /// </summary>
        public InfoApiZenlaToFileFtpSubscribersSelectedSQLite(MobilePMService service, string ftpFile, string commaSeparatedSubscribersUIDs) : base(service)
        {
            DisplayName = "Выгрузка данных для всех подписчиков";
            PHPFile = @"/service/db_subscribers_update.php";
            Action = @"";
            Headers.Add("file_format", "1");
            Headers.Add("ftp_file", ftpFile);
            Headers.Add("subscribers", commaSeparatedSubscribersUIDs);
        }

        public string FtpFile
        {
            get
            {
                return GetFtpFile();
            }
        }
    }
}
