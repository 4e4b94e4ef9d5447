/*
 * Export creator that limits the offer documents to the partners listed in SelectedPartnersID, and
 * uses the base selection when that list is empty or whitespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    public class ExportMobileCreaterForSubscribers: ExportMobileCreaterBase
    {
        public string SelectedPartnersID
        {
            get;
            set;
        }

        public char SelectedPartnerSplitter
        {
            get;
            set;
        } = ';';

        public decimal ExRate
        {
            get { return _exrate; }
            set { _exrate = value; }
        }

        public bool UseSalePrice
        {
            get { return _useSalePrice; }
            set { _useSalePrice = value; }
        }

        protected override IOfferDocument[] GetOfferDocumentsToExport()
        {
            if (string.IsNullOrWhiteSpace(SelectedPartnersID))
            {
                return base.GetOfferDocumentsToExport();
            }

            // IDs are split on SelectedPartnerSplitter (';' by default) and compared exactly with
            // each partner ID's string form. For example, "12;15" selects partners 12 and 15, but
            // "12; 15" does not match 15 because the space is kept.
            string[] ids = SelectedPartnersID.Split(SelectedPartnerSplitter);
            List<IOfferDocument> docs = new List<IOfferDocument>();
            foreach (IOfferDocument item in Service.OfferDocuments)
            {
                if (ids.Contains(item.GetPartnerID().ToString()))
                {
                    docs.Add(item);
                }
            }

            return docs.ToArray();
        }
    }
}
