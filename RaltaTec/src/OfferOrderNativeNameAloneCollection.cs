using System.Collections.Generic;

namespace RaltaTec
{
    /// <summary>
    /// Collection for save order quantity. If key not found return zero in GetOrderQuantity.
    /// </summary>
    public class OfferOrderNativeNameAloneCollection : Dictionary<string,decimal>, IOfferOrderAloneCollection
    {
        /// <summary>
        /// Getting quantity by native name
        /// </summary>
        /// <param name="nativeName">Native name</param>
        /// <returns></returns>
        public decimal GetOrderQuantity(string nativeName)
        {
            if (this.ContainsKey(nativeName))
                return this[nativeName];
            else
                return decimal.Zero;
        }

        /// <summary>
        /// Add new order value. If key exists summae old value and new.
        /// </summary>
        /// <param name="nativeName"></param>
        /// <param name="quantity"></param>
        public void AddOrderQuantity(string nativeName, decimal quantity)
        {
            if (this.ContainsKey(nativeName))
                this[nativeName] += quantity;
            else if (quantity > decimal.Zero)
                this.Add(nativeName, quantity);
        }

        /// <summary>
        /// Return quantity by native name of offer row
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public decimal GetOrderQuantity(IOfferRow row)
        {
            return GetOrderQuantity( row.NativeName);
        }
    }
}
