/*
 * Presents one offer row as a reference item: the key is the row id, the display text is the
 * native name and the price is the row's price. Any other property is read from the row by field
 * name.
 */
using GingerCore;

namespace RaltaTec
{
    public class ReferenceItemOfferRowDB : IReferenceItem
    {
        private IOfferRow _offerRow;

        public ReferenceItemOfferRowDB(IOfferRow offerRow)
        {
            _offerRow = offerRow;
        }

        public object KeyValue => _offerRow.GetRowID();

        public string DisplayValue => _offerRow.NativeName;

        public decimal Price => _offerRow.Price;

        public IReferenceBook ReferenceBook => null;

        public string GetKeyPropertyName()
        {
            return OfferServiceBase.DN_ROWID;
        }

        public object GetPropertyValue(string propertyName)
        {
            return _offerRow.GetValue(propertyName);
        }

        public object GetPropertyValue(DataField df)
        {
            return _offerRow.GetValue(df.FieldName);
        }
    }

}
