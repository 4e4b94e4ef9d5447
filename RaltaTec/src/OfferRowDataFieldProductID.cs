namespace RaltaTec
{
    /// <summary>
    /// Product ID. No comparer, no mapping, no matching.
    /// </summary>
    public class OfferRowDataFieldProductID : OfferRowDataField
    {
        public OfferRowDataFieldProductID()
        {
            this.FieldName = OfferServiceBase.DN_PRODUCT_ID;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_PRODUCT_ID;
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

        protected override bool GetIsComparer()
        {
            return false;
        }

    }
}
