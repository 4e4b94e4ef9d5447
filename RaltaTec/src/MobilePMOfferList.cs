/*
 * A bindable list of offers loaded from a remote price service. Fill posts a request to a fixed
 * address suffix, reads the data node and adds one MobilePMOffer per "row" child, each holding a
 * back reference to this list. The partner and offer services are either injected through
 * SetServices or looked up in GetDataFieldSet, and offers read them through PartnerSerice and
 * OfferService. CheckNewOffers refills the list, counts offers from unknown partners and local
 * documents older than the offer date, and builds a summary message. ObjectsListChanged fires
 * after every Fill, including failed ones, so bound views refresh.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Data;
using System.Xml;
using System.Linq;
using RaltaTec;

namespace RaltaTec
{
    public class MobilePMOfferList : List<MobilePMOffer>, IGingerObjectList
    {
        private PartnerService _partnerService; // указывается после построения из vap
        private IOfferService _offerService; // указывается  после построения из vap
        
        private static string adress_suffix = "/service/get_price.php"; // адрес суффикса выполнения  запроса прайс-листов

        #region Events
        /// <summary>
        /// Raises the event with an empty EventArgs and does nothing when there are no subscribers.
        /// </summary>
        void RaiseListChangedEvent()
        {
            if (this.ObjectsListChanged != null)
                this.ObjectsListChanged(this, new EventArgs());
        }
        /// <summary>
        /// Сигнал о том что список объектов изменился
        /// </summary>
        public event EventHandler ObjectsListChanged;
        #endregion

        /// <summary>
        /// Overwrites both services, and null is accepted. Services set here are kept by
        /// GetDataFieldSet instead of being looked up again.
        /// </summary>
        public void SetServices(PartnerService ps, IOfferService os)
        {
            _partnerService = ps;
            _offerService = os;
        }       
        public PartnerService PartnerSerice
        {
            get
            {
                return _partnerService;
            }
        }
        public IOfferService OfferService
        {
            get
            {
                return _offerService;
            }
        }

        /// <summary>
        /// Only a service that is still null is looked up. One is accepted only when exactly one of
        /// that type is registered, so zero or several leave it null.
        /// </summary>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            if (_partnerService == null)
            {
                IGingerService[] partnerServices = appManager.GetServices(typeof(PartnerService));
                if (partnerServices.Length == 0 || partnerServices.Length > 1)
                    _partnerService = null;
                else _partnerService = partnerServices[0] as PartnerService;
            }
            if ( _offerService == null)
            {
                IGingerService[] offerServices = appManager.GetServices(typeof(IOfferService));
                if (offerServices.Length == 0 || offerServices.Length > 1)
                    _offerService = null;
                else _offerService = offerServices[0] as IOfferService;
            }
            // Adds one data field for every public property of MobilePMOffer, hidden ones
            // included. Visibility is left to the property attributes.
            DataFieldSet dfs = new DataFieldSet(appManager);
            PropertyInfo[] pis = typeof(MobilePMOffer).GetProperties();
            for (int i = 0; i < pis.Length; i++)
            {
                DataField df = appManager.CreateDataField(pis[i], null);
                dfs.Add(df);
            }
            return dfs;
        }

        /// <summary>
        /// Finds the property by field name and returns null for an unknown name. rowIndex must be
        /// in range, because the list indexer throws otherwise.
        /// </summary>
        public object GetValue(DataField df, int rowIndex)
        {
            PropertyInfo pi = typeof(MobilePMOffer).GetProperty(df.FieldName);
            if (pi == null)
                return null;
            return pi.GetValue(this[rowIndex]);
        }

        public object GetObject(int rowIndex)
        {
           // Out-of-range indexes return null instead of throwing.
           if ( rowIndex < 0 || rowIndex >= this.Count)
                return null;
            return this[rowIndex];
        }
        /// <summary>
        /// Заполняет список значениями полученными с сервера PriceMaste
        /// </summary>
        /// <param name="account"></param>
        /// <param name="error"></param>
        /// <returns>удача</returns>
        public bool Fill(MobilePMAccount account, out string error )
        {
            // Request context that carries the action parameter for the server call.
            GingerContext context = new GingerContext("action", "get_pricelist_list");
            error = string.Empty;
            // The list is cleared first, so a failed request leaves it empty.
            this.Clear();
            XmlDocument document;
            string retMessage;
            bool r = MobilePMUtils.GetResponseXML(account, adress_suffix, MobilePMQueryMethod.post, context, out document, out retMessage);
            if (!r)
            {
                // On a transport failure, error takes the request's message. On a data-node
                // failure, GetDataNode writes error directly.
                error = retMessage;
                this.RaiseListChangedEvent();
                return false;
            }
            XmlNode dataNode;
            r = MobilePMUtils.GetDataNode(document, out dataNode, out error);
            if (!r)
            {
                this.RaiseListChangedEvent();
                return false;
            }
            // анализируем полученный список прайс-листов
            foreach (XmlNode node in dataNode.ChildNodes)
            {
                // Only children whose names start with "row" become offers. All other children are
                // skipped.
                if (!node.Name.StartsWith("row"))
                    continue;
                MobilePMOffer offer = new MobilePMOffer(this);
                offer.FillFromNode(node);
                this.Add(offer);
            }
            this.RaiseListChangedEvent();
            return true;
        }
        /// <summary>
        /// Запускает событие изменения списка для обновления таблицы
        /// </summary>
        public void RaiseListChanged()
        {
           if (this.ObjectsListChanged != null)
                this.ObjectsListChanged(this, new EventArgs());
        }

        public bool AllowFilter { get { return false; } }

        #region Множество методов проверки обновлений

        /// <summary>
        /// Проверка наличия новой информации на ZenlaTo Online
        /// </summary>
        /// <param name="account">Аккаунт</param>
        /// <param name="msg">Сообщение из проверки</param>
        /// <returns>Новости есть да/нет</returns>
        public bool CheckNewOffers(MobilePMAccount account, out string msg)
        {

            // получаем список предложений от поставщиков
            string error;
            bool r = this.Fill(account, out error);
            if (!r)
            {   // если ошибка то выводим ее в отдельном сообщении
                // The warning is routed through the offer service's AppManager, so OfferService
                // must be set before this call.
                OfferService.AppManager.SendMessage(error, "Ошибка", MessageLevel.warn, false);
                msg = string.Empty;
                return false;
            }

            // проверяем все на наличие устаревшего или не загруженного прайс-листа
            int newPartnerCount = 0, changedDocCount = 0;
            foreach (MobilePMOffer offer in this)
            {
                // Rows without an email or a parsable date cannot be matched or compared, so they
                // are skipped.
                if (string.IsNullOrWhiteSpace(offer.contact_email))
                    continue;
                DateTime offDate;
                if (!(DateTime.TryParse(offer.last_price, out offDate)))
                    continue;
                object pk = this.PartnerSerice.GetPartnerIDByEMail(offer.contact_email);
                // An unknown email counts as a new partner. The null id then converts to 0, so the
                // document search below is skipped.
                if (pk == null)
                    newPartnerCount++; // нет такого поставщика у нас (даже не пытаемся искать документ)
                int partnerID = ValueUtils.ValueAsInteger(pk, 0);
                if (partnerID == 0)
                    continue;
                // Every local document of the partner that is older than the offer counts, so one
                // offer with two stale documents adds 2.
                foreach (IOfferDocument offerDoc in this.OfferService.OfferDocuments.SelectDocumentByPartnerID(partnerID))
                {
                    if (offerDoc.DocumentDate < offDate)
                        changedDocCount++; // документ устарел
                }
            }                
            if (newPartnerCount == 0 && changedDocCount == 0)
            {
                msg = string.Empty;
                return false;
            }
            // The two counts are joined by a comma and line break only when both are non-zero, and
            // the message ends with a period.
            StringBuilder sb = new StringBuilder();
            sb.Append("В сервисе ZenlaTo Online ");
            if (newPartnerCount > 0)
            {
                sb.Append("предложений от новых поставщиков: ");
                sb.Append(newPartnerCount);
                if (changedDocCount > 0)
                    sb.Append(", \r\n");
            }
            if (changedDocCount > 0)
            {
                sb.Append("прайс-листов обновлено: ");
                sb.Append(changedDocCount);
            }
            sb.Append(".");
            msg = sb.ToString();
            return true;
        }
        #endregion

        #region IGingerObjectList

        public IGingerValuesContext GetContext(int rowIndex)
        {
            return this[rowIndex].GetContext();
        }

        #endregion IGingerObjectList

        /// <summary>
        /// The list holds nothing that needs releasing.
        /// </summary>
        public void Release()
        {

        }
    }
}
