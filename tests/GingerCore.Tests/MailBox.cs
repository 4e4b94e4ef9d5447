/*
 * Test helpers that work directly on the storage of the local mail servers. Put writes a MIME
 * message into a Maildir folder under Dir, IsSeen looks for the Seen flag on the file once it sits
 * in cur, and Sent reads the .eml files the SMTP server saved. Database and Service are
 * configuration fragments that the tests concatenate inside a Configuration element. Dir must
 * match the directory the server script uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace GingerCore.Tests
{
    // The mail servers tests/mail-servers.sh starts (IMAP 127.0.0.1:1143 with the Maildir of user buyer, SMTP 127.0.0.1:8025
    // saving what it receives), and the configuration items of a mail service (#903) whose account table (#902) lives in
    // the SQLite connector #1 with one account on those servers.
    public static class MailBox
    {
        /// <summary>
        /// The environment variable overrides the default directory; it must point to where the
        /// servers keep their data.
        /// </summary>
        public static readonly string Dir = Environment.GetEnvironmentVariable("MAIL_TEST_DIR") ?? "/tmp/ginger-mail";
        public const string Email = "buyer@mail.test";

        /// <summary>
        /// Connector 1 refers to tester component 2 through DatabaseTesterComponentID.
        /// ConnectionProperties holds escaped XML, so its inner Properties element arrives as a
        /// string value.
        /// </summary>
        public const string Database =
            "<ConfigGingerComponent><ID>2</ID><DisplayName>Проверка БД</DisplayName><ComponentTypeName>DataConnectorFile.TesterDatabaseLite, DataConnectorFile</ComponentTypeName></ConfigGingerComponent>"
            + "<ConfigDataConnector><ID>1</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName>"
            + "<ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties><DatabaseTesterComponentID>2</DatabaseTesterComponentID></ConfigDataConnector>";

        /// <summary>
        /// The items form an ID chain: table check 900 creates and fills MailAccounts on connector
        /// 1, command 901 selects from it, and controller 902 uses 901 with MailAccountID as key.
        /// Service 903 names 902 as its account controller. The single account allows 2 recipients
        /// per message, which is what splits the mass-mail test's three recipients.
        /// </summary>
        public const string Service =
            "<ConfigTableCheck><ID>900</ID><DataConnectorID>1</DataConnectorID><TableName>MailAccounts</TableName><CreateScript>CREATE TABLE MailAccounts (MailAccountID INTEGER PRIMARY KEY, "
            + "ImapServer TEXT, ImapPort INT, SmtpServer TEXT, SmtpPort INT, UseSSL BOOLEAN, Email TEXT, UserID TEXT, Password TEXT, MaxRecipientsCount INT, DelaySendingInSec INT, SenderName TEXT); "
            + "INSERT INTO MailAccounts VALUES (1, '127.0.0.1', 1143, '127.0.0.1', 8025, 0, '" + Email + "', 'buyer', 'buyer-pass', 2, 0, 'Закупки')</CreateScript></ConfigTableCheck>"
            + "<ConfigCommand><ID>901</ID><DisplayName>Почтовые ящики</DisplayName><DataConnectorID>1</DataConnectorID><Method>0</Method><Syntax>0</Syntax><CommandText>SELECT * FROM MailAccounts</CommandText></ConfigCommand>"
            + "<ConfigDataTableController><ID>902</ID><DisplayName>Почтовые ящики</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Mail.MailAccountTableController</ControllerTypeName>"
            + "<DataConnectorID>1</DataConnectorID><PrimaryKey>MailAccountID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>901</CommandSelectID></ConfigDataTableController>"
            + "<ConfigService><ID>903</ID><DisplayName>Почта</DisplayName><ServiceTypeName>GingerCore.Mail.MailService, GingerCore</ServiceTypeName><ServiceProperties>"
            + "&lt;Properties&gt;&lt;AccountDataControllerID&gt;902&lt;/AccountDataControllerID&gt;&lt;MailProducerType&gt;GingerCore.Mail.ImapMailMessageInfoProducer, GingerCore&lt;/MailProducerType&gt;&lt;/Properties&gt;"
            + "</ServiceProperties></ConfigService>";

        public static string NewAdress(string name)
        {
            // Eight hex characters of a new GUID make each address unique, so a test can pick out
            // its own messages in a mailbox that keeps messages from earlier runs.
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test";
        }

        /// Puts a message into the IMAP folder (Maildir++ name: "" is INBOX, ".Archive") as delivered at that time; returns its file name.
        public static string Put(string from, string subject, DateTime delivered, string attachmentName = null, byte[] attachment = null, string folder = "")
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress("Поставщик", from));
            message.To.Add(MailboxAddress.Parse(Email));
            message.Subject = subject;
            message.Date = delivered;
            BodyBuilder body = new BodyBuilder { TextBody = "Добрый день, " + subject };
            if (attachmentName != null)
                body.Attachments.Add(attachmentName, attachment);
            message.Body = body.ToMessageBody();
            // An empty folder makes Path.Combine return the Maildir root, which is INBOX;
            // ".Archive" selects the subfolder.
            string box = Path.Combine(Dir, "home", "buyer", "Maildir", folder);
            string name = Guid.NewGuid().ToString("N") + ".test";
            message.WriteTo(Path.Combine(box, "tmp", name));
            File.SetLastWriteTime(Path.Combine(box, "tmp", name), delivered);
            // Writing into tmp and then moving into new follows the Maildir convention, so the
            // server never reads a half-written file.
            File.Move(Path.Combine(box, "tmp", name), Path.Combine(box, "new", name));
            return name;
        }

        public static bool IsSeen(string name, string folder = "")
        {
            // After the server marks a message, its file sits in cur under the name plus ":2," and
            // its flags. The pattern requires an S among those flags and exactly one such file.
            return Directory.GetFiles(Path.Combine(Dir, "home", "buyer", "Maildir", folder, "cur"), name + ":2,*S*").Length == 1;
        }

        /// Messages the SMTP server received with that subject; the header X-Envelope-To holds the envelope recipients.
        public static List<MimeMessage> Sent(string subject)
        {
            // Every saved file is loaded and then filtered by subject, so callers use unique
            // subjects.
            return Directory.GetFiles(Path.Combine(Dir, "smtp"), "*.eml").Select(f => MimeMessage.Load(f)).Where(m => m.Subject == subject).ToList();
        }

        public static string Text(MimePart part)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Undoes the part's transfer encoding into raw bytes, which are then read as
                // UTF-8.
                part.Content.DecodeTo(stream);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
