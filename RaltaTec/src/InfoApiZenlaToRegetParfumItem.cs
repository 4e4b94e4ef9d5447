/*
 * Fetches all data of one element. The numeric value of the item type goes into "elementReqID" and
 * the item ID into "id".
 */
using System;

namespace RaltaTec
{
    public class InfoApiZenlaToRegetParfumItem : InfoApiZenlaTo
    {
        public InfoApiZenlaToRegetParfumItem(MobilePMService owner, ZenlaToItemType itemType, long itemID) : base(owner)
        {
            // Convert.ToInt32 on an enum value gives its underlying number.
            var elementID = Convert.ToInt32(itemType);
            DisplayName = "Получение всех данных по ID";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "get_complete_element_data";
            Headers.Add("elementReqID", elementID.ToString());
            Headers.Add("id", itemID.ToString());
        }
    }
}
