/*
 * Read-only keyed values, with key listing, lookup and an emptiness check.
 */
namespace GingerCore
{
    public interface IGingerValuesContext
    {
        string[] Keys { get; }
        bool Contains(string dataPropertyName);
        object this[string key] { get; }
        bool IsEmpty { get; }
    }
}
