using System;

namespace RaltaTec
{
    public class OfferRowDataFieldPrice : OfferRowDataField
    {
        public OfferRowDataFieldPrice()
        {
            this.FieldName = OfferServiceBase.DN_PRICE;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_PRICE;
        }

        /// <summary>
        /// None in any case
        /// </summary>
        public override MappingFieldType MappingType
        {
            get
            {
                return MappingFieldType.none;
            }
        }

        public override bool SingleSource
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Calculated type if price
        /// </summary>
        public override OfferColumnType ColumnContentType
        {
            get
            {
                return OfferColumnType.calculatedPrice;
            }
        }

        /// <summary>
        /// There is no lexem indexing for price fields
        /// </summary>
        public override SearchIndexFieldType IndexType
        {
            get
            {
                return SearchIndexFieldType.none;
            }
        }

        /// <summary>
        /// Cannot produce mapping
        /// </summary>
        /// <returns></returns>
        public override OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            return null;
        }

        /// <summary>
        /// Compare two price fields
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            return x.Price.CompareTo(y.Price);
        }
    }
}
