/*
 * A mail recipient: an address with an optional partner name and identifier, all fixed at
 * construction. Shorter constructors default the partner to an empty string and the ID to a boxed
 * 0.
 */
namespace GingerCore.Mail
{
    /// <summary>
    /// Адресат
    /// </summary>
    public class MailAdressItem
    {
        /// <summary>
        /// Email адреса
        /// </summary>
        public string Adress { get; }
        /// <summary>
        /// Поставщик исходного объекта(если применимо)
        /// </summary>
        public string PartnerName { get; }
        /// <summary>
        /// идентификатор поставщика
        /// </summary>
        public object ID { get; }

        public string DisplayName
        {
            get
            {
                return GetDisplayName();
            }
        }

        private string GetDisplayName()
        {
            return string.IsNullOrEmpty(PartnerName) ? Adress : $"{PartnerName} <{Adress}>";
        }


        public MailAdressItem(string adress)
        {
            Adress = adress;
            PartnerName = string.Empty;
            ID = 0;
        }
        public MailAdressItem(string adress, string partner)
        {
            Adress = adress;
            PartnerName = partner;
            ID = 0;
        }
        public MailAdressItem(string adress, string partner, object id)
        {
            Adress = adress;
            PartnerName = partner;
            ID = id;
        }
    }
}
