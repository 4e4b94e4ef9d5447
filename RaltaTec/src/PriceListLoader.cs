/*
 * Holds the settings for one price-list import: partner, document date, configurable data fields
 * and an import manager class name.
 */
using GingerCore.Config;
using System;

namespace RaltaTec
{
    public class PriceListLoader
    {
        public int PartnerID { get; set; }
        public DateTime DocDate { get; set; }

        [ConfigurableAttribute(typeof(ConfigDataField))]
        public string ConfigDataFields { get; set; }
        
        public string ImportManagerClassName { get; set; }
    }
}
