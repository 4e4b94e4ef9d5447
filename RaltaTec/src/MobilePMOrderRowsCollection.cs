/*
 * A list of order rows whose Total adds up each row's Summa on every read; an empty list totals 0.
 */
using System.Collections.Generic;

namespace RaltaTec
{
    public class MobilePMOrderRowsCollection : List<MobilePMOrderRow>
    {
        private decimal GetTotal()
        {
            decimal result = 0;
            for (int i = 0; i < Count; i++)
                result += this[i].Summa;
            return result;
        }
        public decimal Total { get { return GetTotal(); } }
    }
}
