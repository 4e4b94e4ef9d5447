
namespace GingerCore.Models
{
    public class AccountEmail
    {
        public int MailAccountID { get; }
        /// <summary>
        /// Imap сервер входящей почты
        /// </summary>
        public string ImapServer { get; set; }
        /// <summary>
        /// Порт imap сервера входящей почты
        /// </summary>
        public int ImapPort { get; set; } = 993;
        /// <summary>
        /// Сервер исходящей почты
        /// </summary>
        public string SmtpServer { get; set; }
        /// <summary>
        /// Порт SMTP
        /// </summary>
        public int SmtpPort { get; set; } = 465;
        /// <summary>
        /// Использовать ли ssl
        /// </summary>
        bool UseSSL { get; set; } = true;
        /// <summary>
        /// Email аутентификации
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// UserID аутентификации
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// Пароль аутентификации
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Наименование отправителя
        /// </summary>
        public string SenderName { get; set; }
        /// <summary>
        /// Максимальное количество получателей в одном сообщении
        /// </summary>
        public int MaxRecipientsCount { get; set; } = 7;
        /// <summary>
        /// Задержка отправки в секундах
        /// </summary>
        public int DelaySendingSec { get; set; } = 30;


    }
}
