/*
 * Lists the aggregate kinds for data-object totals, with none for no total.
 */
namespace GingerCore.DataObjects
{
    public enum DataObjectsTotalType { sum, avg, min, max, none };
}
