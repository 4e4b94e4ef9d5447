using System;

namespace GingerCore.Mail
{
    public interface IMailMessageInfoProducer
    {
        MailAccount Account { get; set; }
        MailService Service { get; set; }

        DateTime AfterDate { get; set; }

        // загрузить с сервера все сообщения из папки "Входящие"
        MailMessageInfo[] LoadMessages();

        // загрузить с сервера все сообщения из папки imapFolderName
        MailMessageInfo[] LoadMessages(string imapFolderName);

        // ///////================обработчики событий================ ////////////

        event EventHandler<MessageEventArgs> OnInfo;
        event EventHandler<StringEventArgs> OnErrorInfo;      
        event EventHandler<IntegerEventArgs> OnFetchBegin;
        event EventHandler<IntegerEventArgs> OnFetchProcess;
        event EventHandler OnFetchEnd;
    }
}
