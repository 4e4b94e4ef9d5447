using System;

namespace RaltaTec
{
    /// <summary>
    /// Native name fiels.
    /// </summary>
    public class OfferRowDataFieldNativeName : OfferRowDataField
    {
        public OfferRowDataFieldNativeName()
        {
            this.FieldName = OfferServiceBase.DN_NATIVE_NAME;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_NATIVE_NAME;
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

        /// <summary>
        /// Not single source
        /// </summary>
        public override bool SingleSource
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Content type is Native name
        /// </summary>
        public override OfferColumnType ColumnContentType
        {
            get
            {
                return OfferColumnType.nativeName;
            }
        }

        /// <summary>
        /// Native name is lexem indexed
        /// </summary>
        public override SearchIndexFieldType IndexType
        {
            get
            {
                return SearchIndexFieldType.lexem;
            }
        }

        /// <summary>
        /// Same as OfferColumnInfo, but DisplayName is overritten 
        /// </summary>
        /// <returns></returns>
        public override OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            OfferColumnInfoNativeName info = new OfferColumnInfoNativeName();
            info.DisplayName = this.Caption;

            return info;
        }

        /// <summary>
        /// Compare two native name fields 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            return x.NativeName.CompareTo(y.NativeName);
        }
    }
}
