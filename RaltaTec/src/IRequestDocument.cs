/*
 * Request document filled from offer documents, single rows or just their titles, then given
 * orders one at a time or in batches and marked delivered; most calls return a bool result.
 */
using GingerCore;
using System.Collections.Generic;

namespace RaltaTec
{
    public interface IRequestDocument: IGingerDocument
    {
        bool Fill(IOfferDocument doc);
        bool Fill(IOfferRow row);
        bool FillTitle(IOfferDocument doc);
        bool AppendOrders();
        bool AppendOrder(IOfferRow row, decimal quantaty);
        bool AppendOrder(IEnumerable<IRequestData> rows);
        void SetDelivered();
    }
}
