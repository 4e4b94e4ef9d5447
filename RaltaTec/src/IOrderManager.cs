/*
 * Contract for order quantities kept per row and for loading, saving, checking, clearing and
 * summing orders per document, in native or base terms, plus a read-only RemoteDB flag.
 */
using System.Data.SqlClient;

namespace RaltaTec
{
    public interface IOrderManager
    {
        bool RemoteDB { get; }

        void ReloadAll();

        bool AddOrderQuantaty(IOfferRow row, decimal quantaty);

        bool RemoveOrder(IOfferRow row);

        decimal GetOrderQuantaty(IOfferRow row);

        bool Save(IOfferDocument doc);

        bool Load(IOfferDocument doc);

        bool OrderExists(IOfferDocument doc);

        void ClearOrder(IOfferDocument doc);

        decimal GetOrderNativeSum(IOfferDocument doc);

        decimal GetOrderBaseSum(IOfferDocument doc);

        OfferOrderRowsCollection GetOrderRowsCollection(IOfferDocument doc);

    }
}
