using GingerCore.Data;

namespace GingerCore.Mail
{
    /// <summary>
    /// Контролер таблицы аккаунтов
    /// </summary>
    public class MailAccountTableController :  TableControllerTyped<MailAccount>
    {
        public MailAccountTableController() : base() { }
    }
}
