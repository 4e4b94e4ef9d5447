/*
 * Typed parfum entity manager for genders that turns on two base-class hooks, required-data
 * appending and the start-up existence check, by returning true from both.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using Newtonsoft.Json;

namespace RaltaTec.Models
{
    [ConfigDisplayName("Пол PM - сущность")]
    public class GenderPMEntity : ParfumPropertyEntityManagerTyped<GenderPM>, IParfumServiceEntity, IDataControllerListener
    {

        protected override bool appendRequiedData()
        {
            return true;
        }

        protected override bool checkExistanceDataOnStart()
        {
            return true;
        }

    }
}
