using System;

namespace RaltaTec
{
    /// <summary>
    /// Additiona comment field
    /// </summary>
    public class OfferRowDataFieldComment : OfferRowDataField
    {
        public OfferRowDataFieldComment()
        {
            this.FieldName = OfferServiceBase.DN_COMMENT;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_COMMENT;
        }

        /// <summary>
        /// Optional in any case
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
                return false;
            }
        }

        /// <summary>
        /// content type is comment
        /// </summary>
        public override OfferColumnType ColumnContentType
        {
            get
            {
                return OfferColumnType.comment;
            }
        }

        /// <summary>
        /// comment is not lexem indexed
        /// </summary>
        public override SearchIndexFieldType IndexType
        {
            get
            {
                return SearchIndexFieldType.none;
            }
        }

        /// <summary>
        /// Create mapping info for comment fields
        /// </summary>
        /// <returns></returns>
        public override OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            var info = new OfferColumnInfoComment();
            info.DisplayName = this.Caption;
            return info;
        }

        /// <summary>
        /// Compare two comment fields
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            return x.Comment.CompareTo(y.Comment);
        }
    }
}
