using GingerCore;
using RaltaTec.ZenlaToCore;
using System.Collections.Generic;

namespace RaltaTec
{
    public class OfferDocumentsCollection : List<IOfferDocument>
    {
        #region Sorting

        static int CompareOfferDocumentsByPartner(IOfferDocument x, IOfferDocument y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                    return 1;
                else
                    return x.PartnerName.CompareTo(y.PartnerName);
            }
        }

        static int CompareOfferDocumentsByDate(IOfferDocument x, IOfferDocument y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                    return 1;
                else
                    return x.DocumentDate.CompareTo(y.DocumentDate);
            }
        }

        static int CompareOfferDocumentsByOrderNativeSum(IOfferDocument x, IOfferDocument y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                    return 1;
                else
                    return x.GetOrderNativeSum().CompareTo(y.GetOrderNativeSum());
            }
        }

        #endregion
        /// <summary>
        /// Sorting mode for the OfferDocuments
        /// </summary>
        public enum OfferDocumentSortMode
        {
            /// <summary>
            /// Do not sort (list result in the order of how them were added)
            /// </summary>
            none,

            /// <summary>
            /// Sort by Partner Name
            /// </summary>
            byPartner,

            /// <summary>
            /// Sort by document date 
            /// </summary>
            byDate,

            /// <summary>
            /// Sort by OrderNativeSum
            /// </summary>
            byNativeSum
        }

        /// <summary>
        /// Check if OfferDocument with specified ID exists in this list
        /// </summary>
        /// <param name="doc">Document to check</param>
        /// <returns>True if document exists, otherwise false</returns>
        public bool ContainsID(IOfferDocument doc)
        {
            foreach (IOfferDocument d in this)
                if (d.EqualDocumentID(doc.DocumentID))
                    return true;
            return false;
        }

        /// <summary>
        /// Check if OfferDocument with specified ID exists in this list
        /// </summary>
        /// <param name="id">Document ID to check</param>
        /// <returns>True if document exists, otherwise false</returns>
        public bool ContainsID(object id)
        {
            foreach (IOfferDocument d in this)
                if (d.EqualDocumentID(id))
                    return true;
            return false;
        }

        /// <summary>
        /// Add OfferDocument in to collection
        /// </summary>
        /// <param name="doc"></param>
        public new void Add(IOfferDocument doc)
        {
            if (!doc.HasDocumentID()) return; // document ID required
            if (ContainsID(doc)) return; // already exists
            base.Add(doc);
        }

        /// <summary>
        /// Add OfferDocument in to collection
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="error">String contains error description (if operation not success)</param>
        /// <returns>Operation result</returns>
        public bool Add(IOfferDocument doc, out string error)
        {
            error = string.Empty;
            if (!doc.HasDocumentID()) // document ID required
            {
                error = "Added document have no ID!";
                return false;
            }
            if (ContainsID(doc)) // already exists
            {
                error = "Offer with ID " + doc.DocumentID.ToString() + " already exists";
                return false;
            }
            base.Add(doc);
            return true;
        }

        /// <summary>
        /// Return List of active offers only (not disabled)
        /// </summary>
        public List<IOfferDocument> GetActiveDocuments()
        {
            List<IOfferDocument> list = new List<IOfferDocument>();
            foreach (IOfferDocument d in this)
                if (!d.Disabled)
                    list.Add(d);
            return list;
        }

        /// <summary>
        /// Find OfferDocument in collection by DocumentID
        /// </summary>
        /// <param name="docID">Document ID</param>
        /// <returns>Found document if operation is success, null if document not found</returns>
        public IOfferDocument FindOfferDocument(object docID)
        {
            if (ValueUtils.IsNullOrDBNull(docID)) return null;
            for (int i = 0; i < Count; i++)
                if (this[i].DocumentID.ToString().Equals(docID.ToString()))
                    return this[i];
            return null;
        }

        /// <summary>
        /// Collect OfferDocuments by partnerID
        /// </summary>
        /// <param name="partnerID">Partner object ID</param>
        /// <returns>Found OfferDocuments</returns>
        public IOfferDocument[] SelectDocumentByPartnerID(int partnerID)
        {
            List<IOfferDocument> list = new List<IOfferDocument>();
            foreach (IOfferDocument d in this)
            {
                if (d.ValuesController.Contains("PartnerID"))
                    if (d.ValuesController["PartnerID"].ValueAsInteger() == partnerID)
                        list.Add(d);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Return partners ID list
        /// </summary>
        public int[] GetExistsPartnersID()
        {
            List<int> list = new List<int>(Count);
            for (int i = 0; i < Count; i++)
            {
                if (!list.Contains(this[i].GetPartnerID()))
                    list.Add(this[i].GetPartnerID());
            }
            return list.ToArray();
        }

        /// <summary>
        /// Return True if at least one lexem found in active documents
        /// </summary>
        /// <param name="lexems">List of lexems to find</param>
        /// <returns>True if lexem founds</returns>
        public bool IsLexemExistsInActiveDocuments(string[] lexems)
        {
            foreach (IOfferDocument d in this)
            {
                if (d.Disabled == false)
                    for (int i = 0; i < lexems.Length; i++)
                    {
                        if (d.IndexLexem.Contains(lexems[i])) return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Make complete collection of lexemes form all documents
        /// </summary>
        /// <param name="template">Lexeme origin</param>
        /// <param name="checkContains">Index must contains lexeme origin</param>
        /// <param name="checkEnds">Index must started by lexeme origin</param>
        /// <returns></returns>
        public string[] GetLexemsByTemplateFromActiveDocuments(string template, bool checkContains = false, bool checkEnds = false)
        {
            UniqueStringList lexems = new UniqueStringList();
            foreach (IOfferDocument d in this)
            {
                if (d.Disabled == false)
                    lexems.AddRange(d.IndexLexem.GetLexems(template, checkContains, checkEnds));
            }
            return lexems.ToArray();
        }

        /// <summary>
        /// Convert OfferDocument collection to a List with sorting
        /// </summary>
        /// <param name="mode">Sorting mode</param>
        /// <returns>List of IOfferDocument</returns>
        public List<IOfferDocument> ToList(OfferDocumentSortMode mode = OfferDocumentSortMode.none)
        {
            List<IOfferDocument> list = new List<IOfferDocument>(Count);
            list.AddRange(ToArray());
            if (mode == OfferDocumentSortMode.byPartner) list.Sort(CompareOfferDocumentsByPartner);
            else if (mode == OfferDocumentSortMode.byDate) list.Sort(CompareOfferDocumentsByDate);
            else if (mode == OfferDocumentSortMode.byNativeSum) list.Sort(CompareOfferDocumentsByOrderNativeSum);
            return list;
        }

        /// <summary>
        /// Calculate purchase native sum form all documents
        /// </summary>
        public decimal TotalOrdersNativeSum()
        {
            decimal total = 0;
            for (int i = 0; i < Count; i++) total += this[i].GetOrderNativeSum();
            return total;
        }

        /// <summary>
        /// Calculate purchase base currency sum form all documents
        /// </summary>
        public decimal TotalOrdersBaseSum()
        {
            decimal total = 0;
            for (int i = 0; i < Count; i++) total += this[i].GetOrderBaseSum();
            return total;
        }
    }
}
