/*
 * Ginger item bound to a ParfumService, with an entity type and a check that an id exists.
 */
using GingerCore;

namespace RaltaTec
{
    public interface IParfumDataEntity : IEntityManagerGingerItem
    {
        ParfumService ParfumService { get; }
        ZenlaToItemType EntityType { get; }
        bool Exist(long id);
    }
}
