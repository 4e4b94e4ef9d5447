/*
 * Describes the row-ID column of an offer row: it takes no part in column mapping, is not
 * search-indexed, reports a single source, and orders rows by GetRowID.
 */
using System;

namespace RaltaTec
{
    public class OfferRowDataFieldRowID : OfferRowDataField
    {
        public OfferRowDataFieldRowID()
        {
            this.FieldName = OfferServiceBase.DN_ROWID;
        }

        /// <summary>
        /// Mapping type ID
        /// </summary>
        /// <returns></returns>
        protected override int GetInternalMappingID()
        {
            return OfferServiceBase.MN_ROWID;
        }

        /// <summary>
        /// None in any case
        /// </summary>
        public override MappingFieldType MappingType
        {
            get
            {
                // Fixed to none; a value stored through the inherited setter is never returned
                // here.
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
            // Returns null instead of column info, so callers must handle a missing result for
            // this field.
            return null;
        }

        /// <summary>
        /// Compare id's
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(IOfferRow x, IOfferRow y)
        {
            // Ascending by row ID; e.g. IDs 3 and 7 give a negative result, placing row 3 first.
            return x.GetRowID().CompareTo(y.GetRowID());
        }
    }
}
