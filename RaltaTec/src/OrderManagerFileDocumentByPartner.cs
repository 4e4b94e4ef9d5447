using GingerCore;
using System.IO;

namespace RaltaTec
{
    /// <summary>
    /// Save rows in file in data directory of service with name: "Order " + partner name
    /// </summary>
    public class OrderManagerFileDocumentByPartner : OrderManagerFileDocument
    {
        protected override string GetOrderFileName(IOfferDocument doc)
        {

            string fName = string.Format("Order {0}",  doc.PartnerName);
            return Path.Combine(doc.Service.GetDataPath(), fName);
        }
    }

    internal class OrderOfferRowDictFileDocument
    {
        IOfferRow _row;
        public OrderOfferRowDictFileDocument(IOfferRow row)
        {
            _row = row;
        }

        public decimal Quantaty { get; set; }

        public IOfferRow Row {  get { return _row; } }
    }
}
