/*
 * Opens a selection dialog with the subject as the main text and columns for date and sender, plus
 * account and attachment-name columns when requested. Returns the dialog result and the chosen
 * message, which is null if the item is not a MailMessageInfo.
 */
using System.Collections.Generic;
using GingerCore.Mail;
using GingerWinForms;

namespace PMLibWinForms
{
    /// <summary>
    /// Выбор письма из списка
    /// </summary>
    public static class MailUtils
    {
        public static bool SelectMail(List<MailMessageInfo> messages, out MailMessageInfo selected, bool showAccount, bool showAttachments)
        {
            List<string> columns = new List<string> { "Date", "FromFormatted" };
            if (showAccount)
                columns.Add("AccountID");
            if (showAttachments)
                columns.Add("AttachmentFileNames");
            object item;
            bool res = InputUtils.SelectItemInList(messages.ToArray(), "Выбор письма", "Выберите письмо с прайс-листом", out item, "Subject", columns.ToArray());
            selected = item as MailMessageInfo;
            return res;
        }
    }
}
