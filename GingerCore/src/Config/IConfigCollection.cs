/*
 * Internal contract exposing a configuration collection's contents as one readable and writable
 * string.
 */
namespace GingerCore.Config
{
    internal interface IConfigCollection
    {
        string SerializeString { get; set; }
    }
}
