/*
 * Typed parfum entity manager for flankers that relies entirely on base-class behaviour.
 */
using GingerCore;
using GingerCore.Data;
using Newtonsoft.Json;

namespace RaltaTec.Models
{
    public class FlankerPMEntity : ParfumPropertyEntityManagerTyped<FlankerPM>, IParfumServiceEntity, IDataControllerListener
    {
    }
}
