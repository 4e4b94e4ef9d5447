namespace RaltaTec
{
    public class OfferRowDataFieldFormattedNativeName : OfferRowDataField
    {
        public OfferRowDataFieldFormattedNativeName()
        {
            this.FieldName = OfferServiceBase.DN_FORMATTED_NAME;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_FORMATTED_NAME;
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
        /// There is no index search 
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

    }
}
