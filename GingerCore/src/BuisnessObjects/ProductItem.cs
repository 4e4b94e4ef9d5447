/*
 * Describes a product record as four string properties, each tagged with a PropertyDisplayName
 * attribute, on top of GingerSerialObjectBase; the class itself adds no logic.
 */
using GingerCore;

namespace GingerCore.BuisnessObjects
{
    public class ProductItem : GingerSerialObjectBase
    {
        [PropertyDisplayName("Код номенклатуры")]
        public string SKU { get; set; }

        [PropertyDisplayName("Наименование")]
        public string ProductName { get; set; }

        [PropertyDisplayName("Ед. измерения")]
        public string Measure { get; set; }

        [PropertyDisplayName("Код ОКЕИ")]
        public string OKEI { get; set; }
    }
}
