/*
 * Reads one order row from an XML node, works out its money total, and links it to a matching
 * offer row so the ordered quantity can be copied onto that row. The expected order of calls is
 * ParseXMLNode first, then CheckOfferRow, then SetOrderToOfferRow or AddOrderToOfferRow. The link
 * found by CheckOfferRow is kept in OfferRow, and the two order methods only work through it.
 * CheckOfferRow looks for a match by row ID inside the order's own document, and if that finds
 * nothing it looks by name in the partner's documents. A matched offer row can also supply a
 * ProductID that the XML left at zero.
 */
using System;
using GingerCore;
using System.Globalization;
using System.Xml;

namespace RaltaTec
{
    public class MobilePMOrderRow
    {
        public int RowID { get; set; }
        public string NativeName { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Filled from the "Qty" child element, not from an element named after the property. It is
        /// multiplied by Price in Summa.
        /// </summary>
        public int Quantaty { get; set; }
        public int ProductID { get; set; }
        public int PartnerID { get; set; }
        /// <summary>
        /// Falls back to the local current time when the "DocDate" element is missing or cannot be
        /// parsed, so after parsing it is never left at its default value.
        /// </summary>
        public DateTime DocDate { get; set; }
        public int DocID { get; set; }

        /// <summary>
        /// Returns false only when the NativeName element is missing or blank. Every other field
        /// keeps its earlier value when its element is missing or does not parse, except DocDate.
        /// RowID is read before the name check, so RowID may already be set even when the method
        /// returns false.
        /// </summary>
        public bool ParseXMLNode(XmlNode node)
        {
            XmlNode idNode = XMLUtils.FindFirstChild(node, "RowID");
            if(idNode != null && int.TryParse(idNode.InnerText, out int id))
            {
                RowID = id;
            }
            XmlNode nameNode = XMLUtils.FindFirstChild(node, "NativeName");
            if (nameNode == null) return false;
            if (string.IsNullOrWhiteSpace(nameNode.InnerText)) return false;
            NativeName = nameNode.InnerText;
            XmlNode priceNode = XMLUtils.FindFirstChild(node, "Price");
            // Price is parsed with NumberStyles.Any and the invariant culture, so "12.50" reads as
            // 12.50 whatever the machine's locale is. The integer fields and DocDate are parsed
            // with the current culture.
            if (priceNode != null && decimal.TryParse(priceNode.InnerText, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out decimal price))
            {
                Price = price;
            }
            XmlNode qtyNode = XMLUtils.FindFirstChild(node, "Qty");
            if(qtyNode!=null && int.TryParse(qtyNode.InnerText, out int q))
            {
                Quantaty = q;
            }
            XmlNode prodNode = XMLUtils.FindFirstChild(node, "ProductID");
            if (prodNode != null && int.TryParse(prodNode.InnerText, out int p))
            {
                ProductID = p;
            }
            XmlNode partNode = XMLUtils.FindFirstChild(node, "PartnerID");
            if (partNode != null && int.TryParse(partNode.InnerText, out int pt))
            {
                PartnerID = pt;
            }
            XmlNode dateNode = XMLUtils.FindFirstChild(node, "DocDate");
            if (dateNode != null)
            {
                if (DateTime.TryParse(dateNode.InnerText, out DateTime dt))
                {
                    DocDate = dt;
                }
                else DocDate = DateTime.Now;
            }
            else DocDate = DateTime.Now;
            XmlNode docNode = XMLUtils.FindFirstChild(node, "DocID");
            if(docNode != null && int.TryParse(docNode.InnerText, out int d))
            {
                DocID = d;
            }
            return true;
        }

        /// <summary>
        /// The int quantity is promoted to decimal before multiplying. For example, Quantaty 3 and
        /// Price 12.50 give 37.50.
        /// </summary>
        private decimal GetSum()
        {
            return Quantaty * Price;
        }

        /// <summary>
        /// Recalculated on every read, so it follows later changes to Quantaty or Price.
        /// </summary>
        public decimal Summa { get { return GetSum(); } }

        public IOfferRow OfferRow { get; set; } = null;

        /// <summary>
        /// OfferRow is cleared first, so a match from an earlier call is never kept after a failed
        /// search. The ID search runs only when the service says its offer rows carry IDs. If that
        /// search finds no row, even inside an existing document, the code falls through to the
        /// name search. The first match wins in both searches.
        /// </summary>
        public void CheckOfferRow(IOfferService service)
        {
            OfferRow = null;
            if (service.OfferRowsHaveID)
            {
                IOfferDocument doc = service.OfferDocuments.FindOfferDocument(DocID);
                if(doc!=null)
                {
                    foreach (IOfferRow row in doc.Rows)
                    {
                        // Row IDs are compared through their text form. An ID whose text does not
                        // parse as an int is skipped and never matches.
                        if (int.TryParse(row.GetRowID().ToString(), out int rid))
                        {
                            if (rid == RowID)
                            {
                                OfferRow = row;
                                // ProductID is copied from the offer row only when this row has
                                // none (zero) and the offer row is Defined. A non-zero ProductID
                                // from the XML always wins.
                                if (ProductID == 0 && OfferRow.Defined && int.TryParse(OfferRow.ProductID.ToString(), out int rpid))
                                {
                                    ProductID = rpid;
                                }
                                // Returning here skips the name search, so a match by ID takes
                                // priority over a match by name.
                                return;
                            }
                        }
                    }
                }
            }
            // не нашли по id строки, попробуем по совпадению имени с именем прайс-позиции или номенклатуры
            foreach (IOfferDocument doc in service.OfferDocuments.SelectDocumentByPartnerID(PartnerID))
            {
                foreach (IOfferRow row in doc.Rows)
                {
                    // The name comparison ignores case under the current culture. Only documents
                    // returned for this row's PartnerID are searched.
                    if (row.NativeName.Equals(NativeName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        OfferRow = row;
                        if (ProductID==0 && OfferRow.Defined && int.TryParse(OfferRow.ProductID.ToString(), out int prid))
                        {
                            ProductID = prid;
                        }
                        return ;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the offer row's order quantity with this row's quantity. Returns false when
        /// CheckOfferRow found no offer row.
        /// </summary>
        public bool SetOrderToOfferRow()
        {
            if (OfferRow == null) return false;
            OfferRow.OrderQuantaty = Quantaty;
            return true;
        }

        /// <summary>
        /// Adds to the quantity already on the offer row instead of replacing it. For example, 2
        /// already ordered plus this row's 3 gives 5. Returns false when no offer row is linked.
        /// </summary>
        public bool AddOrderToOfferRow()
        {
            if (OfferRow == null) return false;
            OfferRow.OrderQuantaty = OfferRow.OrderQuantaty + Quantaty;
            return true;
        }
    }
}
