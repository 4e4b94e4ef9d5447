/*
 * Holds one client row for an online-store export. The client fields are set directly, while the
 * subscription columns are computed on each read from an optional subscriber record attached
 * through SetSubscribe. With no subscriber, or an expiry text that does not parse, the derived
 * strings are empty and ExpiredDate is null. GetContext builds the row's value context using the
 * PropertyContextSend attribute type that tags the exported columns.
 */
using System;

namespace RaltaTec
{
    /// <summary>
    /// Реализует запись об одном элементе выгрузки в интернет-магазин
    /// </summary>
    public class MobilePMPublishItem
    {
        // Данные об подписчике - могут отсутствовать если клиента нет в группе подписчиков
        private MobilePMSubsribe _subscribe;

        /// <summary>
        /// Parses the subscriber's expiry text with DateTime.TryParse under the current culture and
        /// renders it as a long date; text the parse rejects gives an empty string rather than an
        /// error.
        /// </summary>
        private string GetExpired()
        {
            if (_subscribe == null)
                return string.Empty;
            if (DateTime.TryParse(_subscribe.Expired, out DateTime dt))
                return dt.ToLongDateString();
            return string.Empty;
        }

        /// <summary>
        /// Same parse as GetExpired but keeps the DateTime, which RemoveItemsWithoutSubscribe
        /// compares with the current time.
        /// </summary>
        private DateTime? GetExpiredDate()
        {
            if (_subscribe == null)
                return null;
            if (DateTime.TryParse(_subscribe.Expired, out DateTime dt))
                return dt;
            return null;
        }

        private string GetOrderComment()
        {
            if (_subscribe == null) return string.Empty;
            if (_subscribe.HaveOrder)
                return "Есть заказ !!!";
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when no subscriber is attached, which
        /// RemoveItemsWithoutSubscribe treats as grounds for removal.
        /// </summary>
        private string GetSubsciberID()
        {
            if (_subscribe == null) return string.Empty;
            return _subscribe.SubscribeID;
        }

        [GingerCore.PropertyVisible(false), GingerCore.PropertyContextSend]
        [GingerCore.PropertyDisplayName("Код клиента")]
        public int ClientID { get; set; }

        [GingerCore.PropertyContextSend]
        [GingerCore.PropertyDisplayName("Клиент")]
        [GingerCore.PropertyDescription("Название клиента из справочника 'Клиенты'")]
        public string ClientName { get; set; }

        [GingerCore.PropertyContextSend]
        [GingerCore.PropertyDisplayName("Логин")]
        [GingerCore.PropertyDescription("Логин клиента в системе ZenlaTo Online")]
        public string ClientLoginPM { get; set; }

        [GingerCore.PropertyContextSend]
        [GingerCore.PropertyDisplayName("Подписан до")]
        [GingerCore.PropertyDescription("Дата до которой действует подписка")]
        public string Expired { get { return GetExpired(); } }


        [GingerCore.PropertyContextSend]
        [GingerCore.PropertyDisplayName("Заказ")]
        [GingerCore.PropertyDescription("Сведения о текущем заказе клиента")]
        public string OrderComment { get { return GetOrderComment(); } }

        [GingerCore.PropertyContextSend]
        [GingerCore.PropertyDisplayName("Код подписчика")]
        [GingerCore.PropertyDescription("Код подписчика в системе ZenlaTo Online")]
        public string SubscriberID { get { return GetSubsciberID(); } }

        /// <summary>
        /// Not tagged PropertyContextSend, unlike the columns above.
        /// </summary>
        public DateTime? ExpiredDate { get { return GetExpiredDate(); } }

        // Утсановить данные о подписчике
        public void SetSubscribe(MobilePMSubsribe value)
        {
            _subscribe = value;
        }

        public GingerCore.IGingerValuesContext GetContext()
        {
            return new GingerCore.GingerContext(this, typeof(GingerCore.PropertyContextSendAttribute));
        }
    }

}
