using System;

namespace RaltaTec
{
    public class OfferRowDataFieldNativeID: OfferRowDataField
    {
        public OfferRowDataFieldNativeID()
        {
            this.FieldName = OfferServiceBase.DN_NATIVE_ID;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_NATIVE_ID;
        }

        /// <summary>
        /// OProional in any case
        /// </summary>
        public override MappingFieldType MappingType
        {
            get
            {
                return MappingFieldType.optional;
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
        /// Content type is Native ID
        /// </summary>
        public override OfferColumnType ColumnContentType
        {
            get
            {
                return OfferColumnType.nativeID;
            }
        }

        /// <summary>
        /// Native ID is indexed as whole value
        /// </summary>
        public override SearchIndexFieldType IndexType
        {
            get
            {
                return SearchIndexFieldType.whole;
            }
        }

        /// <summary>
        /// Create OfferColumnInfoNativeID
        /// </summary>
        /// <returns></returns>
        public override OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            var info = new OfferColumnInfoNativeID();
            info.DisplayName = this.Caption;
            return info;
        }

        /// <summary>
        /// Compare two NativeIDs.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            return x.NativeID.CompareTo(y.NativeID);
        }
    }
}
