using System;

namespace RaltaTec
{
    /// <summary>
    /// BarCode field without lexem indexing and not requied
    /// </summary>
    public class OfferRowDataFieldBarCode : OfferRowDataField
    {
        public OfferRowDataFieldBarCode()
        {
            this.FieldName = OfferServiceBase.DN_BARCODE;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_BARCODE;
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
        /// Column Content type is BarCode
        /// </summary>
        public override OfferColumnType ColumnContentType
        {
            get
            {
                return OfferColumnType.barCode;
            }
        }

        /// <summary>
        /// BarCode lexem index is "whole"
        /// </summary>
        public override SearchIndexFieldType IndexType
        {
            get
            {
                return SearchIndexFieldType.whole;
            }
        }

        /// <summary>
        /// Create barcode mapping info for mapping
        /// </summary>
        /// <returns></returns>
        public override OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            var info = new OfferColumnInfoBarCode();
            info.DisplayName = this.Caption;
            return info;
        }

        /// <summary>
        /// Compare barcode property if two rows
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            return x.BarCode.CompareTo(y.BarCode);
        }
    }
}
