namespace GingerCore.Mail
{
    public class MailAccount
    {
        private string _userID;

        private string GetUserID()
        {
            return string.IsNullOrEmpty(_userID) ? Email : _userID;
        }

        [GingerCore.Data.PrimaryKey]
        public int MailAccountID
        {
            get;
            set;
        }
        /// <summary>
        /// Imap сервер входящей почты
        /// </summary>
        public string ImapServer { get; set; }
        /// <summary>
        /// Порт imap сервера входящей почты
        /// </summary>
        public int ImapPort { get; set; }
        /// <summary>
        /// Сервер исходящей почты
        /// </summary>
        public string SmtpServer { get; set; }
        /// <summary>
        /// Порт SMTP
        /// </summary>
        public int SmtpPort { get; set; }
        /// <summary>
        /// Использовать ли ssl
        /// </summary>
        public bool UseSSL { get; set; }
        /// <summary>
        /// Email аутентификации
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// UserID аутентификации
        /// </summary>
        public string UserID
        {
            get
            {
                return GetUserID();
            }
            set
            {
                _userID = value;
            }
        }
        /// <summary>
        /// Пароль аутентификации
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Максимальное количество получателей в одном сообщении
        /// </summary>
        public int MaxRecipientsCount { get; set; }

        /// <summary>
        /// Задержка отправки в секундах
        /// </summary>
        public int DelaySendingInSec { get; set; }

        /// <summary>
        /// Наименование отправителя
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Возвращает тру, если есть достаточные настройки для отправки почты
        /// </summary>
        public bool CanSend()
        {
            if (string.IsNullOrEmpty(UserID)) return false;
            if (string.IsNullOrEmpty(SmtpServer)) return false;
            if (SmtpPort == 0) return false;
            return true;
        }

        /// <summary>
        /// Возвращает тру, если есть достаточные настройки для получения почты
        /// </summary>
        public bool CanGet()
        {
            if (string.IsNullOrEmpty(UserID)) return false;
            if (string.IsNullOrEmpty(ImapServer)) return false;
            if (ImapPort == 0) return false;
            return true;
        }

        public override string ToString()
        {
            return Email;
        }

    }
}
