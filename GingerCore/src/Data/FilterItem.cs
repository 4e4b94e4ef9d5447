/*
 * Enumerations for building filters: how conditions join, a value's data type, and the comparison
 * used.
 */
namespace GingerCore.Data
{
    internal enum FilterActJoin { none, and, or }

    public enum FilteringDataType
    {
        /// <summary>
        /// These data-type members carry explicit, non-sequential values, so stored or cast values
        /// depend on these numbers rather than on declaration order.
        /// </summary>
        numeric = -1,
        boolean = -4,
        stringexpression = 0,
        datetime = -2,
        gingeritem = -5
    }

    public enum FilteringMethodType { equal, notEqual, lessThan, moreThan, contains, notContains, startWith, endsWith }
}
