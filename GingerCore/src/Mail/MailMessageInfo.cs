/*
 * Holds one mail message header filled by a producer, a list type that gathers such headers, and
 * event args that carry one header. AttachmentFileNames is the only source of the attachment names
 * and count, and the collection's filter and sort read that count and Date.
 */
using System;
using System.Collections.Generic;

namespace GingerCore.Mail
{
    /// <summary>
    /// Заголовок почтового сообщения, который заполняет MailMessageInfoProducer
    /// </summary>
    public class MailMessageInfo
    {
        /// UID сообщения на сервере
        public int UID { get; set; }
        public int AccountID { get; set; }
        public int PartnerID { get; set; }
        public DateTime? Date { get; set; }
        public string FromAdress { get; set; } = string.Empty;
        public string FromName { get; set; }
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; }
        /// Имена файлов вложений через ';'
        public string AttachmentFileNames { get; set; } = string.Empty;
        public string FileNameToExport { get; set; }
        public List<string> FiledNameToExportList { get; } = new List<string>();
        public string Script { get; set; }
        public bool Selected { get; set; }
        public bool Downloaded { get; set; }
        public string Comment { get; set; }
        public string RejectReason { get; set; }

        /// <summary>
        /// Splits AttachmentFileNames again on each read, so the count follows any later change to
        /// that string.
        /// </summary>
        public int AttachmentsCount => GetAttachemtFileNames().Length;

        /// <summary>
        /// Without a FromName only the address is shown; with one the result has the form Name
        /// &lt;address&gt;.
        /// </summary>
        public string FromFormatted => string.IsNullOrEmpty(FromName) ? FromAdress : FromName + " <" + FromAdress + ">";

        public string[] GetAttachemtFileNames()
        {
            return StringUtils.StringToArray(AttachmentFileNames, ";");
        }
    }

    public class MailMessageInfoCollection : List<MailMessageInfo>
    {
        public void Merge(IEnumerable<MailMessageInfo> infos)
        {
            foreach (MailMessageInfo info in infos)
            {
                // List.Contains uses default equality, and MailMessageInfo does not override
                // Equals, so only the very same object is skipped; two objects with the same UID
                // are both added.
                if (!Contains(info))
                    Add(info);
            }
        }

        /// Сначала новые, сообщения без даты в конце
        public void SortByDateDesc()
        {
            // The arguments are swapped for descending order; Nullable.Compare ranks null below
            // any date, so with the swap undated messages end up last. List.Sort is not stable, so
            // equal dates may change order.
            Sort((x, y) => Nullable.Compare(y.Date, x.Date));
        }

        public void RemoveMailWithNoAttachments()
        {
            RemoveAll(info => info.AttachmentsCount == 0);
        }
    }

    public class MailMessageInfoEventArgs : EventArgs
    {
        public MailMessageInfoEventArgs(MailMessageInfo info)
        {
            Info = info;
        }

        public MailMessageInfo Info { get; private set; }
    }
}
