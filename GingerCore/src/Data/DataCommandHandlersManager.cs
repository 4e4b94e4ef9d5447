/*
 * Command handlers keyed by their command configuration ID.
 */
using System.Collections.Generic;
namespace GingerCore.Data
{
    public class DataCommandHandlersManager : Dictionary<int, IDBDataCommandHandler>
    {
    }
}
