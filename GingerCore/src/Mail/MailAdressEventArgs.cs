using System;

namespace GingerCore.Mail
{
    /// <summary>
    /// Аргументы события для адреса письма
    /// </summary>
    public class MailAdressEventArgs : EventArgs
    {
        public MailAdressItem Item { get; set; }
        public bool Result { get; set; }
    }
}
