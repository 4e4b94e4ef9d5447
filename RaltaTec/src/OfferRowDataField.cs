using GingerCore;
using GingerCore.Config;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    [ConfigHidden(true)]
    public class OfferRowDataField: DataField, IComparer<IOfferRow>
    {
        public OfferRowDataField()
        {
        }

        /// <summary>
        /// Return mapping type for field configuration
        /// </summary>
        [Configurable]
        public virtual MappingFieldType MappingType { get; set; }

        /// <summary>
        /// For hidden fields that calculated from another visible, set to return from SingleValueSource
        /// string of visible source column.
        /// </summary>
        [Configurable]
        public virtual bool SingleSource { get; set; }

        /// <summary>
        /// Set lexem search index type. See interface doc.
        /// </summary>
        [Configurable]
        public virtual SearchIndexFieldType IndexType { get; set; }

        /// <summary>
        /// The mapping Info type of standart fields, owerride for custom
        /// </summary>
        protected virtual int GetInternalMappingID()
        {
            return ((ConfigItem)Config).ID;
        }

        /// <summary>
        /// Checks if mapping is requied
        /// </summary>
        public bool Requied {  get { return MappingType == MappingFieldType.requied; } }

        /// <summary>
        /// Gets internal mapping type ID
        /// </summary>
        public int InternalMappingID { get { return GetInternalMappingID(); } }

        /// <summary>
        /// The content type of column standart fields, owerride for custom
        /// </summary>
        public virtual OfferColumnType ColumnContentType
        {
            get { return OfferColumnType.custom; }
        }

        /// <summary>
        /// Refrence to service that contains field
        /// </summary>
        public IOfferService Service { get; set; }

        /// <summary>
        /// Create mapping column info of row.
        /// </summary>
        /// <returns></returns>
        public virtual OfferColumnInfoBase ProduceMappingColumnInfo()
        {
            return new OfferColumnInfoCustom(this);
        }

        /// <summary>
        /// Compare procedure
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public virtual int Compare(IOfferRow x, IOfferRow y)
        {
            return 0;
        }
    }
}
