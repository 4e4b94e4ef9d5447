using System.Collections.Generic;

namespace RaltaTec
{
    /// <summary>
    /// Dictionary for save order value. when value is not exists, it return 0 
    /// </summary>
    public class OfferOrderRowIDAloneCollection : Dictionary<int, decimal>, IOfferOrderAloneCollection
    {
        /// <summary>
        /// Returns a quantity if key containing in this dictionary, otherwise returns Zero
        /// </summary>
        /// <param name="offerRowID">Row ID </param>
        /// <returns></returns>
        public decimal GetOrderQuantity(int offerRowID)
        {
            if (this.ContainsKey(offerRowID))
                return this[offerRowID];
            else
                return decimal.Zero;
        }

        /// <summary>
        /// Add new order value. If key exists summae old value and new.
        /// </summary>
        /// <param name="offerRowID"></param>
        /// <param name="quantity"></param>
        public void AddOrderQuantity(int offerRowID, decimal quantity)
        {
            if (this.ContainsKey(offerRowID))
                this[offerRowID] += quantity;
            else if (quantity > decimal.Zero)
                this.Add(offerRowID, quantity);
        }

        /// <summary>
        /// Gets quantity for offer row
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public decimal GetOrderQuantity(IOfferRow row)
        {
            return GetOrderQuantity(row.GetRowID());
        }
    }
}
