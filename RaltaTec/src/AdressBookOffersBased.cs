using System.Data;
using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// Implementation of adress book based on offer documents
    /// </summary>
    public class AdressBookOffersBased : IAdressBook            
    {        
        /// <summary>
        /// Init with base service (managed) object
        /// </summary>
        /// <param name="service">Service object (managed)</param>
        public AdressBookOffersBased(OfferServiceBase service)
        {
            ServiceOffers = service;
        }
        /// <summary>
        /// Managed service object
        /// </summary>
        public OfferServiceBase ServiceOffers { get; private set; }
        /// <summary>
        /// Get partner id by mail
        /// </summary>
        /// <param name="adress">Mail adress</param>
        /// <returns>Partner id or null</returns>
        public object GetPartnerIDByEMail(string adress)
        {
            for (int i = 0; i < ServiceOffers.OfferDocuments.Count; i++)
            {
                if (ServiceOffers.OfferDocuments[i].GetDetector().MailAdress.Equals(adress, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return ServiceOffers.OfferDocuments[i].DocumentID;
                }
            }
            return null;
        }
        /// <summary>
        /// Get partner name by id
        /// </summary>
        /// <param name="key">Partner id</param>
        /// <returns>Partner name or empty string if not found</returns>
        public object GetPartnerNameByID(object key)
        {
            IOfferDocument offer = ServiceOffers.OfferDocuments.FindOfferDocument(key);
            if (offer == null)
                return string.Empty;
            return offer.PartnerName;
        }
        /// <summary>
        /// Get partner adress by id
        /// </summary>
        /// <param name="key">Partner id</param>
        /// <returns>Partner adress or empty string if not found</returns>
        public string GetPartnerOrderMail(object key)
        {
            IOfferDocument offer = ServiceOffers.OfferDocuments.FindOfferDocument(key);
            if (offer == null)
                return string.Empty;
            return offer.GetDetector().MailAdress;
        }
        /// <summary>
        /// Select partner id
        /// </summary>
        /// <returns>Parner id or null</returns>
        public object SelectPartnerID()
        {
            object res = null;            
            using (DataTable t = new DataTable("Partners"))
            {
                t.Columns.Add("PartnerID", typeof(int));
                t.Columns.Add("PartnerName", typeof(string));
                for (int i = 0; i < ServiceOffers.OfferDocuments.Count; i++)
                {
                    DataRow row = t.NewRow();
                    row[0] = ServiceOffers.OfferDocuments[i].DocumentID;
                    row[1] = ServiceOffers.OfferDocuments[i].PartnerName;
                    t.Rows.Add(row);
                }
                t.AcceptChanges();
                DataFieldSet fs = new DataFieldSet(ServiceOffers.AppManager);
                var fld = GingerAppManager.CreateDataField(t.Columns[0]);
                fld.Visible = false;
                fs.Add(fld);
                fld = GingerAppManager.CreateDataField(t.Columns[1]);
                fld.Visible = true;
                fld.Caption = "Поставщик";
                fs.Add(fld);
                DataRow result;
                if (ServiceOffers.AppManager.VisualComponentsManager.SelectDataRow(t,fs, "PartnerName", "Поставщики", out result ))
                {
                    res = result[0];
                }
                //дополнительно очищаем таблицу для сборщика мусора
                DataUtils.EmptyDataTable(t);
            }
            return res;
        }
        /// <summary>
        /// Add partner adress by id
        /// </summary>
        /// <param name="partnerID">Partner id</param>
        /// <param name="adress">Mail adress</param>
        /// <returns>True if adress was added to partner mail detect settings</returns>
        public bool AddEmailForPartner(object partnerID, string adress)
        {
            IOfferDocument offer = ServiceOffers.OfferDocuments.FindOfferDocument(partnerID);
            if (offer == null)
                return false;
            OfferMailDetector detector = offer.GetDetector();
            detector.MailAdress = adress;
            offer.UpdateMailDetectSettings(detector.GetSerializeString());
            return true;
        }
        /// <summary>
        /// Partners registration possibility state
        /// </summary>
        /// <returns>False</returns>
        public bool AllowNewPartner()
        {
            return false;
        }
        /// <summary>
        /// Create new partner
        /// </summary>
        /// <param name="partnerID">New created partner id or null</param>
        /// <returns>False</returns>
        public bool CreatePartner(out object partnerID)
        {
            partnerID = null;
            return false;
        }
        /// <summary>
        /// Remove adress from partner mail detect settings
        /// </summary>
        /// <param name="partnerID">Partner id</param>
        /// <param name="adress">Mail adress</param>
        /// <returns>True when adress removed</returns>
        public bool RemoveEmailFromPartner(object partnerID, string adress)
        {
            IOfferDocument offer = ServiceOffers.OfferDocuments.FindOfferDocument(partnerID);
            if (offer == null)
                return false;
            OfferMailDetector detector = offer.GetDetector();
            if (!string.Equals(detector.MailAdress, adress, System.StringComparison.CurrentCultureIgnoreCase))
                return false;
            detector.MailAdress = string.Empty;
            offer.UpdateMailDetectSettings(detector.GetSerializeString());
            return true;
        }
        /// <summary>
        /// Get service display name
        /// </summary>
        /// <returns>Display name</returns>
        public string GetDisplayName()
        {
            return ServiceOffers.GetDisplayName() + " (Adress book)";
        }
    }
}
