/*
 * Controllable Ginger item exposing a ZenlaTo id, its names, translations and exception strings,
 * all read-only.
 */
using GingerCore;
using GingerCore.ZenlaTo;

namespace RaltaTec
{
    public interface IZenlaToGingerItem : IGingerItem, IControllable
    {
        int id { get; }
        string name { get; }
        string[] translations { get; }
        string[] exceptions { get; }
        string base_name { get; }
        string filtering_name { get; }
    }
}
