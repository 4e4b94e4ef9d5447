/*
 * Keeps ordered offer rows in memory across documents, each addition as a separate entry. Entries
 * live both in a flat list, which drives totals and export, and in a per-row dictionary, which
 * drives quantity lookups; mutating methods update both, recalculate the cached totals and raise
 * Changed. Save, Load and the other persistence members do nothing, while per-document sums filter
 * the flat list by each row's document. OrderOfferRowDataCommon holds one entry and derives its
 * sums from the row's current prices.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    /// <summary>
    /// Order manager that keeps order rows of all documents in memory
    /// </summary>
    public class OrderManagerFileCommon : IOrderManager
    {
        /// <summary>
        /// Field names CreateExportArray recognises for an entry's sums, compared ignoring case.
        /// </summary>
        public static string SUM_FIELD_NAME = "Sum";
        public static string NATIVESUM_FIELD_NAME = "NativeSum";

        /// <summary>
        /// Every entry added, in insertion order; the source for totals and export.
        /// </summary>
        private readonly List<OrderOfferRowDataCommon> _list = new List<OrderOfferRowDataCommon>();

        /// <summary>
        /// Groups entries by offer row, so a row added twice has two entries whose quantities
        /// GetOrderQuantaty adds together.
        /// </summary>
        private Dictionary<IOfferRow, List<OrderOfferRowDataCommon>> _dict = new Dictionary<IOfferRow, List<OrderOfferRowDataCommon>>();

        #region Calculation
        /// <summary>
        /// Cached totals, current only after RecalcTotals; any code that changes a quantity must
        /// call it, as SetQuantaty does.
        /// </summary>
        private decimal _sum = 0;

        private decimal _nativeSum = 0;

        private decimal _totalQuant = 0;

        /// <summary>
        /// Calculates totals
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="nativeSum"></param>
        private void CalculateTotals(out decimal sum, out decimal nativeSum, out decimal totalQnt)
        {
            sum = 0;
            nativeSum = 0;
            totalQnt = 0;
            // Sum and NativeSum are recomputed per entry from current row prices, so a price
            // change shows in the totals only after the next recalculation.
            for (int i = 0; i < _list.Count; i++)
            {
                sum += _list[i].Sum;
                nativeSum += _list[i].NativeSum;
                totalQnt += _list[i].Quantaty;
            }
        }

        #endregion

        internal void RecalcTotals()
        {
            CalculateTotals(out _sum, out _nativeSum, out _totalQuant);
        }

        /// <summary>
        /// Lets an entry raise the event after changing its own quantity.
        /// </summary>
        internal void RaiseChangeEvent()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        public event EventHandler Changed;
        #region Propreties
        /// <summary>
        /// Common sum value for order
        /// </summary>
        public decimal TotalSum
        {
            get { return _sum; }
        }

        public decimal TotalNativeSum
        {
            get { return _nativeSum; }
        }

        public decimal TotalQuantaty
        {
            get { return _totalQuant; }
        }
        #endregion


        /// <summary>
        /// Order row list
        /// </summary>
        public List<OrderOfferRowDataCommon> OrderList
        {
            get { return _list; }
        }

        /// <summary>
        /// Add order raw.
        /// </summary>
        /// <param name="row">Row of document</param>
        /// <param name="quantaty">New value row</param>
        /// <returns></returns>
        public bool AddOrderQuantaty(IOfferRow row, decimal quantaty)
        {
            // Zero or negative quantities add nothing and return false without raising Changed.
            if (quantaty > decimal.Zero)
            {
                OrderOfferRowDataCommon newRow;
                // A new entry is made even when the row is already ordered; e.g. adding 2 then 3
                // for one row leaves two entries and a quantity of 5.
                newRow = new OrderOfferRowDataCommon(row, quantaty);

                if (_dict.ContainsKey(row))
                {
                    _dict[row].Add(newRow);
                }
                else
                {
                    List<OrderOfferRowDataCommon> newDictRow = new List<OrderOfferRowDataCommon>();
                    newDictRow.Add(newRow);
                    _dict.Add(row, newDictRow);
                }

                _list.Add(newRow);
                RecalcTotals();

                if (Changed != null)
                    Changed(this, EventArgs.Empty);


                return true;

            }

            return false;
        }

        /// <summary>
        /// Retrieves quantaty for row
        /// </summary>
        /// <param name="row">Row of document</param>
        /// <returns></returns>
        public decimal GetOrderQuantaty(IOfferRow row)
        {
            if (_dict.ContainsKey(row))
            {
                var sum = default(decimal);
                

                for (int i = 0; i < _dict[row].Count; i++)
                {
                    sum += _dict[row][i].Quantaty;
                }

                
                return sum;
            }
            else return decimal.Zero;
        }

        public bool RemoveOrder(IOfferRow row)
        {
            // Drops the row's dictionary group, then removes every list entry whose Row equals the
            // row.
            if (_dict.ContainsKey(row))
            {
                _dict.Remove(row);
            }
            // Matches are gathered first and removed afterwards, since removing from _list while
            // indexing forward through it would skip entries.
            List<OrderOfferRowDataCommon> newRows = new List<OrderOfferRowDataCommon>();
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].Row.Equals(row))
                {
                    newRows.Add(_list[i]);
                    
                }
            }

            for(int j=0;j<newRows.Count;j++)
            {
                _list.Remove(newRows[j]);
            }
            newRows.Clear();


            RecalcTotals();

            if (Changed != null)
                Changed(this, EventArgs.Empty);


            // Returns true and raises Changed even when the row had no entries.
            return true;
        }

        public bool RemoveOrder(OrderOfferRowDataCommon ordRow)
        {
            // Removes only this one entry; the row's group is dropped only once it becomes empty,
            // so other entries for the same row stay counted.
            if(_dict.ContainsKey(ordRow.Row) && _dict[ordRow.Row].Contains(ordRow))
            {
                _dict[ordRow.Row].Remove(ordRow);
                if (_dict[ordRow.Row].Count == 0)
                    _dict.Remove(ordRow.Row);

            }


            if (_list.Contains(ordRow))
                _list.Remove(ordRow);

            RecalcTotals();

            if (Changed != null)
                Changed(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Removes all orders
        /// </summary>
        /// <returns></returns>
        public bool Clear()
        {
             
                // Totals become zero after recalculating over the emptied list.
                _dict.Clear();
                _list.Clear();
                RecalcTotals();
                if (Changed != null) Changed(this, new EventArgs());
            

            return true;
        }


        /// <summary>
        /// Builds one object array per list entry, with one cell per field in the given field
        /// order.
        /// </summary>
        public object[][] CreateExportArray(DataField[] fields)
        {
            string[] fieldsName = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                fieldsName[i] = fields[i].FieldName;            

            object[][] outArr;
            outArr = new object[OrderList.Count][];

            for (int r = 0; r < OrderList.Count; r++)
            {
                outArr[r] = new object[fields.Length];
                for (int c = 0; c < fields.Length; c++)
                {
                    // The order, Sum and NativeSum names, matched ignoring case under the current
                    // culture, take the entry's quantity and sums; any other field is read from
                    // the offer row by name.
                    if (fields[c].FieldName.Equals(OfferServiceBase.DN_ORDER, StringComparison.CurrentCultureIgnoreCase))
                        outArr[r][c] = OrderList[r].Quantaty;
                    else if (fields[c].FieldName.Equals(SUM_FIELD_NAME, StringComparison.CurrentCultureIgnoreCase))
                        outArr[r][c] = OrderList[r].Sum;
                    else if (fields[c].FieldName.Equals(NATIVESUM_FIELD_NAME, StringComparison.CurrentCultureIgnoreCase))
                        outArr[r][c] = OrderList[r].NativeSum;
                    else
                        outArr[r][c] = OrderList[r].Row.GetValue(fields[c].FieldName);
                }

            }




            return outArr;
        }

        /// <summary>
        /// There is not remote conected server
        /// </summary>
        public bool RemoteDB
        {
            get { return false; }
        }

        #region Not implemented 
        public bool Save(IOfferDocument doc)
        {
            return false;
        }

        public bool Load(IOfferDocument doc)
        {
            return false;
        }

        public bool OrderExists(IOfferDocument doc)
        {
            return false;
        }

        public void ClearOrder(IOfferDocument doc)
        {
        }

        /// <summary>
        /// Returns native sum of documet
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public decimal GetOrderNativeSum(IOfferDocument doc)
        {
            decimal sum = 0;
            for (int i = 0; i < _list.Count; i++)
            {
                // Only entries whose row belongs to the given document count; e.g. 2 at native
                // price 10 and 1 at 4 for this document give 24.
                if (_list[i].Row.Document.Equals(doc))
                    sum += _list[i].NativeSum;
            }
            return sum;
        }

        /// <summary>
        /// Returns sum of documet
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public decimal GetOrderBaseSum(IOfferDocument doc)
        {
            decimal sum = 0;
            for (int i = 0; i < _list.Count; i++)
            {
                // Same filtering as GetOrderNativeSum, using Price instead of NativePrice.
                if (_list[i].Row.Document.Equals(doc))
                    sum += _list[i].Sum;
            }
            return sum;
        }


        public OfferOrderRowsCollection GetOrderRowsCollection(IOfferDocument doc)
        {
            // Returns null, so no per-document collection is available from this manager.
            return null;
        }

        public void ReloadAll()
        {
        }
        #endregion
    }

    /// <summary>
    /// One order entry: a row and a quantity, whose Sum and NativeSum follow the row's current
    /// Price and NativePrice.
    /// </summary>
    public class OrderOfferRowDataCommon
    {
        /// <summary>
        /// Construct new row
        /// </summary>
        /// <param name="row"></param>
        /// <param name="quantaty"></param>
        public OrderOfferRowDataCommon(IOfferRow row, decimal quantaty)
        {
            this.Row = row;
            Quantaty = quantaty;
        }


        /// <summary>
        /// Reference to offer row
        /// </summary>
        public IOfferRow Row { get; private set; }

        /// <summary>
        /// Quantaty value
        /// </summary>
        public decimal Quantaty { get; private set; }


        /// <summary>
        /// Sets new value of quantaty for row
        /// </summary>
        /// <param name="newQuantaty">Value grather then zero</param>
        /// <returns>returns true if newquntaty is postitive</returns>
        public bool SetQuantaty(decimal newQuantaty, OrderManagerFileCommon orderManager)
        {
            // Non-positive values are rejected and leave the quantity unchanged; on success the
            // given manager recalculates and raises Changed, so pass the manager holding this
            // entry.
            if (newQuantaty > decimal.Zero)
            {
                Quantaty = newQuantaty;
                orderManager.RecalcTotals();
                orderManager.RaiseChangeEvent();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns sum for row quantaty (Quantaty * Row.Price)
        /// </summary>
        public decimal Sum {  get { return GetSum(); } }

        /// <summary>
        /// Returns sum for row quantaty (Quantaty * Row.NativePrice)
        /// </summary>
        public decimal NativeSum {  get { return GetNativeSum(); } }
        

        private decimal GetSum()
        {
            // E.g. quantity 3 at price 2.50 gives 7.50.
            return Quantaty * this.Row.Price;
        }

        private decimal GetNativeSum()
        {
            return Quantaty * this.Row.NativePrice;
        }

    }
}
