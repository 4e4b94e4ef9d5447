/*
 * Specializes DefineItem for offer rows and also keeps the row under its interface type.
 */
using GingerCore.Data;

namespace RaltaTec.Models
{
    public class DefineItemOffer:DefineItem<IOfferRow>
    {
        private IOfferRow OfferRow { get; }

        public DefineItemOffer(IOfferRow row):base(row)
        {
            OfferRow = row;
        }
    }
}
