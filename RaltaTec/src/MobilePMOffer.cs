/*
 * One row of a remote price-list listing, with properties filled by name from an XML row node.
 * Computed properties look up partner and document data through the services held by the owning
 * list. PartnerID resolves a partner from the trimmed contact email, and PartnerName resolves a
 * name from that id. The download and request links depend on whether link_to_file is blank, "0"
 * or anything else. GetState compares the offer date with the single matching local offer
 * document, and GetDocumentForUpdate returns that document only when the offer is newer.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Reflection;
using System.Xml;

namespace RaltaTec
{
    public class MobilePMOffer
    {
        /// <summary>
        /// Owning list, which supplies the partner and offer services on every read. Every computed
        /// property dereferences it, so the constructor needs a non-null list.
        /// </summary>
        MobilePMOfferList _list;

        /// <summary>
        /// These three constants hold the names of the matching computed properties below, so other
        /// code can refer to those fields by string.
        /// </summary>
        public static string FIELD_LINK = "DownloadLink";
        public static string FIELD_PARTNERNAME = "PartnerName";
        public static string FIELD_REQUEST = "RequestLink";

        [PropertyDisplayName("Предоставил")]
        [PropertyDescription("Название компании так как сам назвался")]
        [PropertyContextSend]
        public string company_name { get; set; }

        [PropertyDisplayName("Поставщик")]
        [PropertyDescription("Название поставщика у нас")]
        [PropertyValueType(GingerValueType.Compaund)] // что бы быть связанной со свойством PartnerID
        [PropertyEditable(true)] // что бы быть связанной со свойством PartnerID
        [PropertyContextSend]
        public string PartnerName
        {
            get
            {
                return GetPartnerName();
            }
        }
        /// <summary>
        /// Returns an empty string when no partner service is set. Otherwise it first resolves
        /// PartnerID, which is itself an email lookup, so each read costs two service calls.
        /// </summary>
        string GetPartnerName()
        {
            if ( _list.PartnerSerice == null)
                return string.Empty;
            return _list.PartnerSerice.GetPartnerNameByID(this.PartnerID).ToString();
        }

        [PropertyVisible(false)]
        [PropertyContextSend]
        public object PartnerID
        {
            get
            {
                return this.GetPartnerID();
            }
        }
        /// <summary>
        /// Returns null without a partner service. The email is trimmed before lookup, so
        /// whitespace around it in the XML text does not prevent a match.
        /// </summary>
        object GetPartnerID()
        {
            if (_list.PartnerSerice == null)
                return null;
            return _list.PartnerSerice.GetPartnerIDByEMail(this.contact_email.Trim());
        }

        [PropertyDisplayName("Телефон")]
        [PropertyDescription("Телефон для связи")]
        [PropertyContextSend]
        public string contact_phone { get; set; }

        [PropertyDisplayName("Адрес")]
        [PropertyDescription("Эл. почта с которой пришел прайс-лист")]
        [PropertyContextSend]
        public string contact_email { get; set; }

        [PropertyDisplayName("Условия")]
        [PropertyDescription("Условия работы описанные поставщиком")]
        [PropertyContextSend]
        public string conditions { get; set; }

        /// <summary>
        /// Holds the offer date as text. GetDate, GetState and the list's update check parse it
        /// with DateTime.TryParse.
        /// </summary>
        [PropertyDisplayName("Дата")]
        [PropertyDescription("Дата предложения")]
        [PropertyValueType(GingerValueType.GingerDateTimeValue)]
        [PropertyContextSend]
        public string last_price { get; set; }
        /// <summary>
        /// Text that does not parse falls back to the current time, so the result is never empty.
        /// </summary>
        public DateTime GetDate()
        {
            DateTime d;
            if ( DateTime.TryParse( this.last_price, out d))
                return d;
            return DateTime.Now;
        }

        [PropertyDisplayName("Ссылка")]
        [PropertyDescription("Ссылка для скачивания")]
        [PropertyValueType(GingerValueType.Link)]
        [PropertyContextSend]
        public string DownloadLink
        {
            get
            {
                return GetDownloadLink();
            }
        }
        /// <summary>
        /// A link_to_file of "0" marks a price list without access, so no download link is shown.
        /// For any other non-blank value, price_name is returned as the link text.
        /// </summary>
        string GetDownloadLink()
        {
            if (string.IsNullOrWhiteSpace(this.link_to_file))
                return string.Empty;
            if (this.link_to_file == "0")
                return string.Empty;
            return this.price_name;
        }

        [PropertyDisplayName("Запрос")]
        [PropertyDescription("Отправить запрос поставщику для доступа к прайс-листу")]
        [PropertyValueType(GingerValueType.Link)]
        [PropertyContextSend]
        public string RequestLink
        {
            get
            {
                return GetRequesLink();
            }
        }
        /// <summary>
        /// Mirrors GetDownloadLink: request_access is returned only when link_to_file is "0". At
        /// most one of the two links is non-empty, and both are empty when link_to_file is blank.
        /// </summary>
        string GetRequesLink()
        {
            if (string.IsNullOrWhiteSpace(this.link_to_file))
                return string.Empty;
            if (this.link_to_file == "0")
                return this.request_access;
            return string.Empty;
        }

        /// <summary>
        /// Raw values taken from the XML row and hidden from display. request_access and
        /// link_to_file lack PropertyContextSend, so they stay out of GetContext.
        /// </summary>
        [PropertyVisible(false)]
        [PropertyContextSend]
        public string price_name { get; set; }
        [PropertyVisible(false)]
        public string request_access { get; set; }
        [PropertyVisible(false)]
        public string link_to_file { get; set; }

        public MobilePMOffer(MobilePMOfferList list)
        {
            _list = list;
        }

        /// <summary>
        /// Each child element whose name matches a public property (case-sensitive, as GetProperty
        /// is by default) has its InnerText assigned to that property. Elements with unknown names
        /// are ignored.
        /// </summary>
        internal void FillFromNode(XmlNode rowNode)
        {
            foreach ( XmlNode node in rowNode.ChildNodes)
            {
                PropertyInfo pi = this.GetType().GetProperty(node.Name);
                if (pi != null)
                    pi.SetValue(this, node.InnerText);
            }
        }

        /// <summary>
        /// Получит документы требующие обновления
        /// </summary>
        /// <returns></returns>
        public IOfferDocument[] GetDocumentsToUpdate()
        {
            // Returns null without an offer service. A partner id that does not convert to an
            // integer becomes -1 for the query.
            if (_list.OfferService == null)
                return null;
            return _list.OfferService.OfferDocuments.SelectDocumentByPartnerID(ValueUtils.ValueAsInteger(this.GetPartnerID(), -1));
        }
        /// <summary>
        /// Получить состояние состояния (линии прайс-листа)
        /// </summary>
        /// <returns></returns>
        public MobilePMOfferState GetState()
        {
            // Checks run in a fixed order: services, partner, document count, then date. The first
            // check that fails picks the state.
            if (_list.PartnerSerice == null)
                return MobilePMOfferState.unkown;
            if (_list.OfferService == null)
                return MobilePMOfferState.unkown;
            // поставщик
            if (ValueUtils.ValueAsInteger(this.GetPartnerID(), 0) == 0)
                return MobilePMOfferState.unkownPartner;
            // документ
            IOfferDocument[] oxList = GetDocumentsToUpdate();
            // Only one matching document can be compared. None gives unkownDocument, and two or
            // more give haveMany.
            if (oxList.Length == 0)
                return MobilePMOfferState.unkownDocument;
            if (oxList.Length > 1)
                return MobilePMOfferState.haveMany;
            DateTime d;
            if (DateTime.TryParse(last_price, out d))
            {
                // Only a strictly later offer date counts as new. An offer dated the same as the
                // document yields haveOld.
                if (d> oxList[0].DocumentDate)
                    return MobilePMOfferState.haveNew;
                return MobilePMOfferState.haveOld;
            }
            return MobilePMOfferState.unkown;
        }
        /// <summary>
        /// Indexing [0] relies on GetState having already required exactly one document. The
        /// document query therefore runs twice per call.
        /// </summary>
        public IOfferDocument GetDocumentForUpdate()
        {
            if (this.GetState() != MobilePMOfferState.haveNew)
                return null;
            IOfferDocument[] oxList = GetDocumentsToUpdate();
            return oxList[0];
        }
        public IGingerValuesContext GetContext()
        {
            // The context carries only the properties marked with PropertyContextSendAttribute.
            return new GingerContext(this, typeof(PropertyContextSendAttribute));
        }

        /// <summary>
        /// Uses the same rule as GetDownloadLink: access is granted only for a non-blank value
        /// other than "0".
        /// </summary>
        public bool AccessGranted()
        {
            if (string.IsNullOrWhiteSpace(link_to_file))
                return false;
            if (link_to_file.Equals("0"))
                return false;
            return true;
        }

    }
}
