/*
 * Phrase list request. It also carries the action names used to add and to delete a phrase.
 * UpdateAction stays null.
 */
using System;

namespace RaltaTec
{
    public class InfoApiZenlaToPhrase : InfoApiZenlaTo
    {
        public InfoApiZenlaToPhrase(MobilePMService service) : base(service)
        {
            DisplayName = "Список фраз";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "get_phrases";
            CreateAction = "add_phrase";
            DeleteAction = "delete_phrase";
        }
    }

}
