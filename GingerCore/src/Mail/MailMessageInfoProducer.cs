/*
 * Defines the abstract contract a mail loader implements: listing folders, loading message headers
 * as MailMessageInfo, downloading raw messages and attachments, reading bodies, marking messages
 * seen and sending mail. Account, Service, AfterDate and Query are plain settable state that
 * subclasses read; nothing here checks that they are set.
 */
using System;

namespace GingerCore.Mail
{
    /// <summary>
    /// Базовый класс загрузчика почты для MailService (тип задается в MailProducerType)
    /// </summary>
    public abstract class MailMessageInfoProducer
    {
        public MailAccount Account { get; set; }
        public MailService Service { get; set; }
        public DateTime AfterDate { get; set; }
        /// Условие поиска сообщений на сервере
        public string Query { get; set; }

        public abstract bool CanSend();
        public abstract MailMessageInfo[] LoadMessages();
        public abstract MailMessageInfo[] LoadMessages(string folderName);
        /// <summary>
        /// Receives the sender, date and folder as arguments, apart from the AfterDate and Query
        /// properties.
        /// </summary>
        public abstract MailMessageInfo[] LoadMessagesFrom(string email, DateTime afterDate, string folderName);
        public abstract string[] GetFolders();
        public abstract void DownloadMessages(MailMessageInfo[] infos, string path);
        public abstract void DownloadRawMessage(MailMessageInfo info, string fileName);
        public abstract bool DownloadAttachmentFile(MailMessageInfo info, string attachmentFileName, string outputFileName);
        public abstract void ReadMessageBody(MailMessageInfo info);
        public abstract void SetSeen(MailMessageInfo[] infos);
        /// <summary>
        /// The two SendMail overloads differ only in taking one attachment file name or an array of
        /// them; SendMassMail takes several addresses and no copyToSender flag.
        /// </summary>
        public abstract void SendMail(MailAccount account, string adress, string subject, string body, string fileName, bool copyToSender);
        public abstract void SendMail(MailAccount account, string adress, string subject, string body, string[] fileNames, bool copyToSender);
        public abstract void SendMassMail(MailAccount account, string[] adresses, string subject, string body, string[] fileNames);
    }
}
