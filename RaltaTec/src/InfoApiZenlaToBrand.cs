/*
 * Request types for the brand list, the flanker list and the aromas of one brand. The last keeps
 * the brand ID in Headers under "designerID". FragranticaBrandID reads and writes it as a long.
 * The lists come from two different scripts.
 */
using System;

namespace RaltaTec
{
    public class InfoApiZenlaToBrand : InfoApiZenlaTo
    {
        public InfoApiZenlaToBrand(MobilePMService service) : base(service)
        {
            DisplayName = "Список брендов";
            PHPFile = "/service/fra_api_v2.php";
            Action = "getAllDesignersJSON";
        }
    }
    public class InfoApiZenlaToFlanker : InfoApiZenlaTo
    {
        public InfoApiZenlaToFlanker(MobilePMService service) : base(service)
        {
            DisplayName = "Получение списка флакеров";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "get_flankers";
        }
    }

    public class InfoApiZenlaToAromatByBrand : InfoApiZenlaTo
    {
        public InfoApiZenlaToAromatByBrand(MobilePMService service) : base(service)
        {
            DisplayName = "Список ароматов";
            PHPFile = "/service/fra_api_v2.php";
            Action = "getAllLinesByDesignerIDJSON";
            // Starts as "0", so a query sent before FragranticaBrandID is set asks for designer 0.
            Headers.Add(BRAND_KEY, "0");
        }

        static String BRAND_KEY = "designerID";

        /// <summary>
        /// Returns 0 when the header is absent or cannot be parsed. Parsing as long accepts IDs
        /// beyond the int range.
        /// </summary>
        long getDesignerID()
        {
            long result;
            if (Headers.ContainsKey(BRAND_KEY) &&
                long.TryParse(Headers[BRAND_KEY], out result))
                return result;
            return 0;
        }

        /// <summary>
        /// Writes the decimal string of the value. The key is re-added if it was removed.
        /// </summary>
        void setDesignerID(long value)
        {
            if (Headers.ContainsKey(BRAND_KEY))
                Headers[BRAND_KEY] = value.ToString();
            else
                Headers.Add(BRAND_KEY, value.ToString());
        }

        public long FragranticaBrandID
        {
            get { return getDesignerID(); }
            set { setDesignerID(value); }
        }

    }
    
}
