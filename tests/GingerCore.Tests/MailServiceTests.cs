/*
 * Integration tests of MailService against the local IMAP and SMTP servers. Start loads MailBox's
 * configuration, plus an optional extra item, into a new GingerAppManager. It gives the manager a
 * fresh temporary home, checks the data connectors and loads services before taking service 903.
 * Each test then places messages through MailBox and reads them back through the service, or sends
 * through SimpleMailSender or MassMailSender and inspects what the SMTP server saved. Parallel
 * execution is disabled for the assembly because all tests share one mailbox and one SMTP
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GingerCore.Config;
using GingerCore.Mail;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GingerCore.Tests
{
    // MailService created from the configuration with its producer named by type, against the local IMAP/SMTP servers.
    public class MailServiceTests
    {
        /// <summary>
        /// The extra item is appended after the service inside Configuration. Each call gets its
        /// own new home directory, and the manager's log text is attached to the failing asserts.
        /// </summary>
        static MailService Start(string more = "")
        {
            GingerAppManager app = new GingerAppManager();
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes("<Configuration>" + MailBox.Database + MailBox.Service + more + "</Configuration>")));
            string home = Path.Combine(Path.GetTempPath(), "mail_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            app.SetHomePath(home);
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.LoadServices();
            MailService mail = app.GetService(903) as MailService;
            // The producer must have been created from the type named in the service's
            // MailProducerType property.
            Assert.True(mail != null && mail.MailProducer is ImapMailMessageInfoProducer, app.GetLogString());
            return mail;
        }

        [Fact]
        public void LoadsMessagesAfterDate_DownloadsAttachmentAndReadsBody()
        {
            MailService mail = Start();
            // The account table holds one row, so exactly one receiving account is expected.
            MailAccount account = Assert.Single(mail.GetAvailableRecieveMailAccount());
            string from = MailBox.NewAdress("supplier"), other = MailBox.NewAdress("other");
            // The ten-day-old message falls before the since-yesterday cut. The third message
            // shares the subject but comes from another sender, so the Single filter on FromAdress
            // leaves only this test's message even though the mailbox holds earlier runs.
            MailBox.Put(from, "Прайс старый", DateTime.Now.AddDays(-10), "old.csv", new byte[] { 1 });
            MailBox.Put(from, "Прайс", DateTime.Now.AddMinutes(-5), "прайс.csv", Encoding.UTF8.GetBytes("Код;Цена\n1;10"));
            MailBox.Put(other, "Прайс", DateTime.Now.AddMinutes(-5));

            MailMessageInfo info = Assert.Single(mail.LoadMessageHeadersCollectionSince(account, DateTime.Today.AddDays(-1)), i => i.FromAdress == from);
            Assert.Equal("Прайс", info.Subject);
            Assert.Equal("Поставщик", info.FromName);
            Assert.Equal("прайс.csv", info.AttachmentFileNames);
            Assert.Equal(1, info.AccountID);
            // The message was delivered five minutes ago, so its date must lie in the last six
            // minutes.
            Assert.InRange(info.Date.Value, DateTime.Now.AddMinutes(-6), DateTime.Now);
            // Loading by sender must find the same message, identified by UID, as the header load.
            Assert.Equal(info.UID, Assert.Single(mail.LoadMessageFromSince(account, from, DateTime.Today.AddDays(-1))).UID);

            string file = Path.Combine(mail.GetApplicationPath(), "price.csv");
            Assert.True(mail.DownloadAttachment(info, "прайс.csv", file));
            Assert.Equal("Код;Цена\n1;10", File.ReadAllText(file));
            // An attachment name the message does not have yields false.
            Assert.False(mail.DownloadAttachment(info, "нет.xls", file));
            mail.ReadMessageFull(info);
            // Put wrote the body as a greeting followed by the subject.
            Assert.Equal("Добрый день, Прайс", info.Body.Trim());
        }

        [Fact]
        public void Folders_LoadFromFolderAndSetSeen()
        {
            MailService mail = Start();
            MailAccount account = mail.GetMailAccount(1);
            // The Maildir folder ".Archive" is listed without its leading dot.
            Assert.Contains("Archive", mail.GetFolderNames(account));
            string from = MailBox.NewAdress("archive");
            string name = MailBox.Put(from, "Архив", DateTime.Now, folder: ".Archive");

            MailMessageInfo info = Assert.Single(mail.LoadMessageHeadersCollectionSince(account, DateTime.Today, "Archive"), i => i.FromAdress == from);
            Assert.False(MailBox.IsSeen(name, ".Archive"));
            // The test expects marking the message through the producer to leave its file in cur
            // with the S flag.
            mail.MailProducer.SetSeen(new[] { info });
            Assert.True(MailBox.IsSeen(name, ".Archive"));
        }

        [Fact]
        public void SimpleMail_SentWithAttachmentAndCopyToSender()
        {
            MailService mail = Start();
            string to = MailBox.NewAdress("client"), subject = "Счет " + Guid.NewGuid().ToString("N");
            string file = Path.Combine(mail.GetApplicationPath(), "счет.txt");
            File.WriteAllText(file, "Итого 100");
            // The account's SenderName becomes the From name, and CopyToSender puts the account's
            // own address in Cc.
            SimpleMailSender sender = new SimpleMailSender { Service = mail, Account = mail.GetMailAccount(1), CopyToSender = true, MessageTitle = subject, MessageBody = "Счет во вложении" };
            sender.Attachments.Add(file);
            // The second entry is not an address; only the first recipient is expected in To.
            sender.FillRecipients(new[] { to, "не адрес" });
            mail.AppManager.ExecuteMailSender(sender);

            MimeMessage sent = Assert.Single(MailBox.Sent(subject));
            Assert.Equal("Закупки", ((MailboxAddress)sent.From[0]).Name);
            Assert.Equal(to, sent.To.Mailboxes.Single().Address);
            Assert.Equal(MailBox.Email, sent.Cc.Mailboxes.Single().Address);
            Assert.Equal("Счет во вложении", sent.TextBody.Trim());
            MimePart attachment = (MimePart)Assert.Single(sent.Attachments);
            Assert.Equal("счет.txt", attachment.FileName);
            Assert.Equal("Итого 100", MailBox.Text(attachment));
        }

        [Fact]
        public void SimpleMail_WrongPassword_ReportsFailure()
        {
            MailService mail = Start();
            MailAccount account = mail.GetMailAccount(1);
            // Only the loaded account object is changed. Send must return false and report an
            // authentication message through MessageOccured.
            account.Password = "wrong";
            List<string> messages = new List<string>();
            mail.AppManager.MessageOccured += (s, e) => messages.Add(e.Message);
            SimpleMailSender sender = new SimpleMailSender { Service = mail, Account = account, MessageTitle = "Не дойдет" };
            sender.FillRecipients(new[] { MailBox.NewAdress("client") });
            Assert.False(sender.Send());
            Assert.Contains(messages, m => m.Contains("Authentication"));
        }

        [Fact]
        public void MassMail_FromConfiguredComponent_SplitByAccountLimit()
        {
            // Component 904 is a MassMailSender bound to service 903 through MailServiceID.
            MailService mail = Start("<ConfigGingerComponent><ID>904</ID><DisplayName>Рассылка</DisplayName><ComponentTypeName>GingerCore.Mail.MassMailSender, GingerCore</ComponentTypeName>"
                + "<ComponentProperties>&lt;Properties&gt;&lt;MailServiceID&gt;903&lt;/MailServiceID&gt;&lt;/Properties&gt;</ComponentProperties></ConfigGingerComponent>");
            MassMailSender sender = Assert.IsType<MassMailSender>(mail.AppManager.CreateComponent(904));
            string subject = "Акция " + Guid.NewGuid().ToString("N");
            string[] to = { MailBox.NewAdress("a"), MailBox.NewAdress("b"), MailBox.NewAdress("c") };
            foreach (string adress in to)
                sender.Recipients.Add(adress, false);
            sender.MessageTitle = subject;
            string file = Path.Combine(mail.GetApplicationPath(), "акция.txt");
            File.WriteAllText(file, "Скидки");

            Assert.True(sender.Send(mail.GetMailAccount(1), file));
            List<MimeMessage> sent = MailBox.Sent(subject);
            // Three recipients with a limit of two per message give two messages. The envelope
            // recipients also include the account's own address, which is filtered out before
            // comparing, and no Bcc header may remain.
            Assert.Equal(2, sent.Count);
            string[] envelope = sent.SelectMany(m => m.Headers["X-Envelope-To"].Split(',')).Select(a => a.Trim()).ToArray();
            Assert.Equal(to.OrderBy(a => a), envelope.Where(a => a != MailBox.Email).OrderBy(a => a));
            Assert.All(sent, m => Assert.Empty(m.Bcc));
            Assert.All(sent, m => Assert.Equal("акция.txt", ((MimePart)m.Attachments.Single()).FileName));
            Assert.All(sender.Recipients.Values, Assert.True);
        }
    }
}
