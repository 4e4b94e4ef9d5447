/*
 * Pack entity manager that checks for and appends missing table rows during CheckLocalData.
 */
using GingerCore;
using GingerCore.Config;


namespace RaltaTec.Models
{
    [ConfigDisplayName("Упаковка PM - сущность")]
    public class PackPMEntity : ParfumPropertyEntityManagerTyped<PackPM>
    {
        protected override bool checkExistanceDataOnStart()
        {
            return true;
        }
    }
}
