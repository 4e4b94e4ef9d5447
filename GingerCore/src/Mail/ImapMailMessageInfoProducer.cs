/*
 * Reads mail from an IMAP server and sends it over SMTP with MailKit. Load searches a folder,
 * fetches summaries and turns each into a MailMessageInfo, raising begin, progress and end events;
 * it also remembers the folder name. Later calls that take a MailMessageInfo open a fresh
 * connection, reopen that remembered folder and address the message by its UID, so they need to
 * follow a load from the same folder. Every operation connects, authenticates and disposes its own
 * client, so nothing stays open between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace GingerCore.Mail
{
    /// <summary>
    /// Загрузчик почты по IMAP и отправка по SMTP (MailKit).
    /// В конфигурации MailService.MailProducerType = "GingerCore.Mail.ImapMailMessageInfoProducer, GingerCore"
    /// </summary>
    public class ImapMailMessageInfoProducer : MailMessageInfoProducer, IMailMessageInfoProducer
    {
        // папка последней загрузки: UID сообщений действуют в ней
        string _folderName;

        public event EventHandler<MessageEventArgs> OnInfo;
        public event EventHandler<StringEventArgs> OnErrorInfo;
        public event EventHandler<IntegerEventArgs> OnFetchBegin;
        public event EventHandler<IntegerEventArgs> OnFetchProcess;
        public event EventHandler OnFetchEnd;

        /// <summary>
        /// With UseSSL, Auto lets MailKit choose between an SSL connection and STARTTLS according
        /// to the port and server; otherwise the connection is unencrypted.
        /// </summary>
        static SecureSocketOptions GetSocketOptions(MailAccount account)
        {
            return account.UseSSL ? SecureSocketOptions.Auto : SecureSocketOptions.None;
        }

        ImapClient Connect(MailAccount account)
        {
            ImapClient client = new ImapClient();
            client.Connect(account.ImapServer, account.ImapPort, GetSocketOptions(account));
            client.Authenticate(account.UserID, account.Password);
            return client;
        }

        /// <summary>
        /// A null or empty name opens the Inbox; other names are looked up by full folder name.
        /// </summary>
        ImapFolder OpenFolder(ImapClient client, string folderName, FolderAccess access)
        {
            IMailFolder folder = string.IsNullOrEmpty(folderName) ? client.Inbox : client.GetFolder(folderName);
            folder.Open(access);
            return (ImapFolder)folder;
        }

        // аккаунт, из которого загружено сообщение
        MailAccount GetAccount(MailMessageInfo info)
        {
            // Falls back to the producer's own Account when the service returns null for the
            // message's AccountID.
            return Service.GetMailAccount(info.AccountID) ?? Account;
        }

        /// <summary>
        /// Uses the folder of the last load, not one stored in the message info; the int UID is
        /// cast back to the uint that MailKit expects.
        /// </summary>
        MimeMessage GetMessage(MailMessageInfo info)
        {
            using (ImapClient client = Connect(GetAccount(info)))
                return OpenFolder(client, _folderName, FolderAccess.ReadOnly).GetMessage(new UniqueId((uint)info.UID));
        }

        MailMessageInfo[] Load(string folderName, Func<ImapFolder, IList<UniqueId>> search)
        {
            // Stored before connecting, so the remembered folder changes even if the load fails.
            _folderName = folderName;
            List<MailMessageInfo> result = new List<MailMessageInfo>();
            using (ImapClient client = Connect(Account))
            {
                ImapFolder folder = OpenFolder(client, folderName, FolderAccess.ReadOnly);
                MessageSummaryItems items = MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.InternalDate;
                // BODYSTRUCTURE is requested unless the service turns it off, and whether it is
                // present decides below how attachment names are found.
                if (!Service.NotUseBodyStructureFetch)
                    items |= MessageSummaryItems.BodyStructure;
                IList<IMessageSummary> summaries = folder.Fetch(search(folder), items);
                OnFetchBegin?.Invoke(this, new IntegerEventArgs(summaries.Count));
                for (int i = 0; i < summaries.Count; i++)
                {
                    IMessageSummary s = summaries[i];
                    MailMessageInfo info = new MailMessageInfo();
                    info.UID = (int)s.UniqueId.Id;
                    // The Date header is preferred, and the server's arrival time is used when the
                    // header is missing; either is converted to local time.
                    info.Date = (s.Envelope.Date ?? s.InternalDate)?.LocalDateTime;
                    info.Subject = s.Envelope.Subject ?? string.Empty;
                    MailboxAddress from = s.Envelope.From.Mailboxes.FirstOrDefault();
                    if (from != null)
                    {
                        info.FromAdress = from.Address;
                        info.FromName = from.Name;
                    }
                    // без BODYSTRUCTURE имена вложений берем из всего сообщения
                    IEnumerable<string> names = s.Body != null
                        ? s.BodyParts.Select(p => p.FileName)
                        : folder.GetMessage(s.UniqueId).BodyParts.OfType<MimePart>().Select(p => p.FileName);
                    // Empty names are skipped: parts named a.pdf, none and b.xls give a.pdf;b.xls.
                    info.AttachmentFileNames = string.Join(";", names.Where(n => !string.IsNullOrEmpty(n)));
                    result.Add(info);
                    // Progress is a one-based count, so the last event carries the same number
                    // that OnFetchBegin reported.
                    OnFetchProcess?.Invoke(this, new IntegerEventArgs(i + 1));
                }
                OnFetchEnd?.Invoke(this, new EventArgs());
            }
            return result.ToArray();
        }

        public override bool CanSend()
        {
            return true;
        }

        public override MailMessageInfo[] LoadMessages()
        {
            return LoadMessages(null);
        }

        public override MailMessageInfo[] LoadMessages(string folderName)
        {
            // Without Query, the search asks for messages delivered after AfterDate; with it,
            // Query goes to the server as raw IMAP search text.
            return Load(folderName, f => string.IsNullOrEmpty(Query) ? f.Search(SearchQuery.DeliveredAfter(AfterDate)) : f.Search(Query).UniqueIds);
        }

        public override MailMessageInfo[] LoadMessagesFrom(string email, DateTime afterDate, string folderName)
        {
            return Load(folderName, f => f.Search(SearchQuery.FromContains(email).And(SearchQuery.DeliveredAfter(afterDate))));
        }

        public override string[] GetFolders()
        {
            // Returns full names from the first personal namespace, which are the names the
            // folderName parameters accept.
            using (ImapClient client = Connect(Account))
                return client.GetFolders(client.PersonalNamespaces[0]).Select(f => f.FullName).ToArray();
        }

        /// <summary>
        /// Saves each attachment under its own file name in path; every attachment causes a
        /// separate connection and a full message download through DownloadAttachmentFile.
        /// </summary>
        public override void DownloadMessages(MailMessageInfo[] infos, string path)
        {
            foreach (MailMessageInfo info in infos)
                foreach (string name in info.GetAttachemtFileNames())
                    DownloadAttachmentFile(info, name, Path.Combine(path, name));
        }

        public override void DownloadRawMessage(MailMessageInfo info, string fileName)
        {
            GetMessage(info).WriteTo(fileName);
        }

        public override bool DownloadAttachmentFile(MailMessageInfo info, string attachmentFileName, string outputFileName)
        {
            // Takes the first MIME part whose file name equals attachmentFileName exactly, case
            // included.
            MimePart part = GetMessage(info).BodyParts.OfType<MimePart>().FirstOrDefault(p => p.FileName == attachmentFileName);
            if (part == null)
            {
                OnErrorInfo?.Invoke(this, new StringEventArgs("Вложение " + attachmentFileName + " не найдено в письме от " + info.FromAdress));
                return false;
            }
            // DecodeTo undoes the transfer encoding, such as base64, and File.Create overwrites an
            // existing file.
            using (FileStream stream = File.Create(outputFileName))
                part.Content.DecodeTo(stream);
            return true;
        }

        public override void ReadMessageBody(MailMessageInfo info)
        {
            MimeMessage message = GetMessage(info);
            // Plain text is preferred and HTML is the fallback; Body becomes null when the message
            // has neither.
            info.Body = message.TextBody ?? message.HtmlBody;
        }

        public override void SetSeen(MailMessageInfo[] infos)
        {
            // An empty array returns before any connection is made.
            if (infos.Length == 0) return;
            using (ImapClient client = Connect(Account))
                OpenFolder(client, _folderName, FolderAccess.ReadWrite).AddFlags(infos.Select(i => new UniqueId((uint)i.UID)).ToList(), MessageFlags.Seen, true);
        }

        MimeMessage CreateMessage(MailAccount account, string subject, string body, string[] fileNames)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress(account.SenderName, account.Email));
            message.Subject = subject;
            // The body is plain text only, and each file name is read from disk and attached.
            BodyBuilder builder = new BodyBuilder { TextBody = body };
            if (fileNames != null)
                foreach (string fileName in fileNames)
                    builder.Attachments.Add(fileName);
            message.Body = builder.ToMessageBody();
            return message;
        }

        void Send(MailAccount account, MimeMessage message)
        {
            using (SmtpClient client = new SmtpClient())
            {
                client.Connect(account.SmtpServer, account.SmtpPort, GetSocketOptions(account));
                // An account without a password sends without logging in.
                if (!string.IsNullOrEmpty(account.Password))
                    client.Authenticate(account.UserID, account.Password);
                client.Send(message);
                client.Disconnect(true);
            }
        }

        public override void SendMail(MailAccount account, string adress, string subject, string body, string fileName, bool copyToSender)
        {
            // An empty file name means no attachments, not an attachment with an empty path.
            SendMail(account, adress, subject, body, string.IsNullOrEmpty(fileName) ? null : new string[] { fileName }, copyToSender);
        }

        public override void SendMail(MailAccount account, string adress, string subject, string body, string[] fileNames, bool copyToSender)
        {
            MimeMessage message = CreateMessage(account, subject, body, fileNames);
            // The address string is parsed as a list, so it may hold several comma-separated
            // recipients.
            message.To.AddRange(InternetAddressList.Parse(adress));
            if (copyToSender)
                message.Cc.Add(MailboxAddress.Parse(account.Email));
            Send(account, message);
        }

        // рассылка: получатели в скрытой копии, чтобы не видели адреса друг друга
        public override void SendMassMail(MailAccount account, string[] adresses, string subject, string body, string[] fileNames)
        {
            MimeMessage message = CreateMessage(account, subject, body, fileNames);
            // The sender's own address fills To, giving the message a visible recipient.
            message.To.Add(MailboxAddress.Parse(account.Email));
            foreach (string adress in adresses)
                message.Bcc.Add(MailboxAddress.Parse(adress));
            Send(account, message);
        }
    }
}
