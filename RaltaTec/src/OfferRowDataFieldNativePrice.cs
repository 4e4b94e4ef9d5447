using System;

namespace RaltaTec
{
    public class OfferRowDataFieldNativePrice: OfferRowDataField
    {
        public OfferRowDataFieldNativePrice()
        {
            this.FieldName = OfferServiceBase.DN_NATIVE_PRICE;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_NATIVE_PRICE;
        }

        /// <summary>
        /// Requied in any case
        /// </summary>
        public override MappingFieldType MappingType
        {
            get
            {
                return MappingFieldType.requied;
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
        /// Content type if Native price
        /// </summary>
        public override OfferColumnType ColumnContentType
        {
            get
            {
                return OfferColumnType.nativePrice;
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
        /// Create info for mapping field
        /// </summary>
        /// <returns></returns>
        public override OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            var info = new OfferColumnInfoNativePrice();
            info.DisplayName = this.Caption;
            return info;
        }

        /// <summary>
        /// Compare two price fields
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            return x.NativePrice.CompareTo(y.NativePrice);
        }
    }
}
