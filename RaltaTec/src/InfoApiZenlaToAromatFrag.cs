/*
 * Request types for the data of one aroma by its ID and for the list of concentrations. The aroma
 * request keeps its ID as text in Headers under "id". FragranticaAromatID reads and writes it as
 * an int.
 */
using GingerCore;
using System;

namespace RaltaTec
{
    public class InfoApiZenlaToAromatFrag : InfoApiZenlaTo
    {
        public InfoApiZenlaToAromatFrag(MobilePMService service) : base(service)
        {
            DisplayName = "Информация по аромату";
            PHPFile = "/service/fra_api_v2.php";
            Action = "getInfoByLineID";
            // Seeded with "0", so the "id" parameter is present from construction even before an
            // ID is assigned.
            Headers.Add(AROMAT_KEY, "0");
        }

        static String AROMAT_KEY = "id";

        /// <summary>
        /// Returns 0 when the key is missing or the text is not a valid int, for example "abc" or
        /// "3000000000".
        /// </summary>
        int GetAromatID()
        {
            int result;
            if (Headers.ContainsKey(AROMAT_KEY) &&
                int.TryParse(Headers[AROMAT_KEY], out result))
                return result;
            return 0;
        }

        /// <summary>
        /// Stores the value as its decimal string. The key is added again if a caller removed it
        /// from Headers.
        /// </summary>
        void SetAromatID(int value)
        {
            if (Headers.ContainsKey(AROMAT_KEY))
                Headers[AROMAT_KEY] = value.ToString();
            else
                Headers.Add(AROMAT_KEY, value.ToString());
        }

        public int FragranticaAromatID
        {
            get { return GetAromatID(); }
            set { SetAromatID(value); }
        }

    }

    public class InfoApiZenlaToConcentree : InfoApiZenlaTo
    {
        public InfoApiZenlaToConcentree(MobilePMService service) : base(service)
        {
            DisplayName = "Список клнцентраций";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "get_concentree";
        }
    }
}
