/*
 * An offer document is a Ginger document with single-data control and an enumerable collection of
 * offer rows.
 */
using GingerCore.Data;

namespace GingerCore.ZenlaTo
{
    public interface IGingerOfferDocument : IGingerDocument, IDataSingleController
    {
        IGingerOfferRowsCollection Rows { get; }

    }

    public interface IGingerOfferRowsCollection : System.Collections.Generic.IEnumerable<IGingerOfferRow>
    {
    }
}
