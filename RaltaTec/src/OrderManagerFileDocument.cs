/*
 * Keeps one order per offer document in memory, keyed by product native name, and mirrors it to an
 * XML file in the service's data directory. AddOrderQuantaty and RemoveOrder change the in-memory
 * collection and then write or delete the file; Load reads a file back and replaces the document's
 * collection. File names come from GetOrderFileName, which subclasses can override. Sums walk the
 * document's current rows and multiply stored quantities by present prices.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace RaltaTec
{
    /// <summary>
    /// Save rows in file in data directory of service with name: "Order " + document ID
    /// </summary>
    public class OrderManagerFileDocument : IOrderManager
    {
        bool _remoteDB = false;
        public bool RemoteDB
        {
            get { return _remoteDB; }
        }

        /// <summary>
        /// One collection per document; RemoveOrder and ClearOrder drop a document's entry once its
        /// order is emptied.
        /// </summary>
        private Dictionary<IOfferDocument, OfferOrderRowsCollection> _dict = 
            new Dictionary<IOfferDocument, OfferOrderRowsCollection>();

        private static string ORDER_TABLE_NAME = "OrderRows";
        private static string ORDER_TABLE_QUANTATY_NAME = "OrderQuant";

        protected virtual string GetOrderFileName(IOfferDocument doc)
        {

            // Built from the document ID with no extension; e.g. ID 42 gives "Order 42" inside the
            // data path.
            string fName = string.Format("Order {0}", doc.DocumentID);
            return Path.Combine(doc.Service.GetDataPath(), fName);
        }

        /// <summary>
        /// Column layout shared by saving and loading; SetOrderFromTable casts the quantity and
        /// price columns to decimal by these names.
        /// </summary>
        private DataTable GetDataTableForOrderRows()
        {
            return new DataTable(ORDER_TABLE_NAME)
            {
                Columns =
                {
                    {OfferServiceBase.DN_NATIVE_ID, typeof( string)},
                    { OfferServiceBase.DN_BARCODE, typeof(string)},
                    {  OfferServiceBase.DN_NATIVE_NAME, typeof(string)},
                    { ORDER_TABLE_QUANTATY_NAME, typeof(decimal)},
                    {  OfferServiceBase.DN_NATIVE_PRICE, typeof(decimal)}
                }
            };
        }

        private DataTable GetOrderRowsTable(IOfferDocument doc)
        {
            DataTable outtab = GetDataTableForOrderRows();
            if (this._dict.ContainsKey(doc))
            {
                foreach (string s in this._dict[doc].Keys)
                {
                    var row = outtab.NewRow();
                    // Cells are written by position, so this order must match the column order in
                    // GetDataTableForOrderRows.
                    row[0] =  _dict[doc][s].NativeID;
                    row[1] =  _dict[doc][s].BarCode;
                    row[2] =  _dict[doc][s].NativeName;
                    row[3] =  _dict[doc][s].Quantaty;
                    row[4] =  _dict[doc][s].NativePrice;
                    outtab.Rows.Add(row);
                }
                outtab.AcceptChanges();

            }
            return outtab;
        }

        private void SetOrderFromTable(IOfferDocument doc, DataTable tbl)
        {
            // A fresh collection replaces the old one entirely; rows held in memory but absent
            // from the file are dropped.
            OfferOrderRowsCollection newcol = new OfferOrderRowsCollection();
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                var row = tbl.Rows[i];
                var dataRow = new OfferOrderRow(row[OfferServiceBase.DN_NATIVE_NAME].ToString(), 
                    (decimal)row[ORDER_TABLE_QUANTATY_NAME], 
                     (decimal)row[OfferServiceBase.DN_NATIVE_PRICE],
                     row[OfferServiceBase.DN_NATIVE_ID].ToString(),
                     row[OfferServiceBase.DN_BARCODE].ToString());
                // Add throws on a native name repeated ignoring case, which Load catches and
                // reports as a warning.
                newcol.Add(dataRow.NativeName, dataRow);
            }


            if (this._dict.ContainsKey(doc))
            {
                this._dict[doc] = newcol;
            }
            else
            {
                this._dict.Add(doc, newcol);
            }
        }

        private void DeleteOrderFile(IOfferDocument doc)
        {
            string fileName = GetOrderFileName( doc);
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        public bool AddOrderQuantaty(IOfferRow row, decimal quantaty)
        {
            // A zero or negative quantity removes the row's order and returns false, whether or
            // not anything was removed.
            if (quantaty <= decimal.Zero)
            {
                RemoveOrder(row);
                return false;
            }
            if (this._dict.ContainsKey(row.Document))
            {
                if (this._dict[row.Document].ContainsKey(row.NativeName))
                {
                    // Replaces the stored quantity rather than adding to it; e.g. setting 5 then 3
                    // leaves 3.
                    this._dict[row.Document][row.NativeName].Quantaty = quantaty;
                }
                else
                {
                    OfferOrderRow newRow = new OfferOrderRow(row, quantaty);
                    this._dict[row.Document].Add(row.NativeName, newRow);

                }
            }
            else
            {
                OfferOrderRowsCollection newCollection = new OfferOrderRowsCollection();
                newCollection.Add(row.NativeName, new OfferOrderRow(row, quantaty));
                this._dict.Add(row.Document, newCollection);
            }
            // Every change is written to disk at once; a save failure is reported, yet this call
            // still returns true.
            this.Save(row.Document);

            return true;
        }

        public bool RemoveOrder(IOfferRow row)
        {
            if (this._dict.ContainsKey(row.Document))
                if (this._dict[row.Document].ContainsKey(row.NativeName))
                {
                    this._dict[row.Document].Remove(row.NativeName);
                    // When the last row goes, the document entry and its file are both removed
                    // instead of saving an empty order.
                    if (this._dict[row.Document].Keys.Count == 0)
                    {
                        this._dict.Remove(row.Document);
                        DeleteOrderFile(row.Document);
                    }
                    else
                        this.Save(row.Document);
                    return true;
                }
            return false;
        }

        public decimal GetOrderQuantaty(IOfferRow row)
        {
            if (this._dict.ContainsKey(row.Document))
                if (this._dict[row.Document].ContainsKey(row.NativeName))
                    return this._dict[row.Document][row.NativeName].Quantaty;
            return decimal.Zero;
        }

        public bool Save(IOfferDocument doc)
        {
            string fName = GetOrderFileName( doc);
            // WriteXml overwrites the file; on failure the message goes to the service's
            // application manager and false is returned.
            using (DataTable outDataTab = GetOrderRowsTable(doc))
            {
                try
                {
                    outDataTab.WriteXml(fName);
                }
                catch (Exception e)
                {
                    doc.Service.AppManager.SendMessage(e.Message, doc.GetTitleString(), MessageLevel.Error);
                    return false;
                }
                DataUtils.EmptyDataTable(outDataTab);

            }
            return true;
        }

        public bool Load(IOfferDocument doc)
        {
            string fName = GetOrderFileName( doc);
            // A missing file returns false and leaves the in-memory order untouched.
            if (File.Exists(fName))
            {
                using (DataTable newdatatbl = GetDataTableForOrderRows())
                {
                    try
                    {
                        newdatatbl.ReadXml(fName);
                        SetOrderFromTable(doc, newdatatbl);
                    }
                    catch (Exception e)
                    {
                        doc.Service.AppManager.SendMessage(e.Message, "Error", MessageLevel.Warning);
                        return false;
                    }
                }
                return true;
            }
            return false;

        }

        public bool OrderExists(IOfferDocument doc)
        {
            if (this._dict.ContainsKey(doc) && this._dict[doc].Keys.Count > 0)
            {
                return true;
            }
            return false;
        }

        public void ClearOrder(IOfferDocument doc)
        {
            if (this._dict.ContainsKey(doc))
            {
                _dict[doc].Clear();
                _dict.Remove(doc);
            }
            // The file is deleted even when no order was held in memory.
            DeleteOrderFile(doc);
        }

        public decimal GetOrderNativeSum(IOfferDocument doc)
        {
            if (_dict.ContainsKey(doc))
            {
                decimal sum = 0;
                // Walks the document's rows, so an ordered name absent from the document adds
                // nothing; e.g. quantity 2 at native price 10 adds 20.
                for (int row = 0; row < doc.Rows.Count; row++)
                {
                    if (_dict[doc].ContainsKey(doc.Rows[row].NativeName))
                        sum += _dict[doc][doc.Rows[row].NativeName].Quantaty * doc.Rows[row].NativePrice;
                }
                return sum;
            }
            else return decimal.Zero;
        }

        public decimal GetOrderBaseSum(IOfferDocument doc)
        {
            if (_dict.ContainsKey(doc))
            {
                decimal sum = 0;
                for (int row = 0; row < doc.Rows.Count; row++)
                {
                    // Same walk as GetOrderNativeSum, using each row's Price.
                    if (_dict[doc].ContainsKey(doc.Rows[row].NativeName))
                        sum += _dict[doc][doc.Rows[row].NativeName].Quantaty * doc.Rows[row].Price;
                }
                return sum;
            }
            else return decimal.Zero;
        }

        public OfferOrderRowsCollection GetOrderRowsCollection(IOfferDocument doc)
        {
            // Returns the live collection, so changes made through it reach the file only on a
            // later Save; null when the document has no order.
            if (this._dict.ContainsKey(doc))
                return _dict[doc];
            else
                return null;

        }

        public void ReloadAll()
        {
        }


    }
}
