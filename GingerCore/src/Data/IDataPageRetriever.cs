/*
 * Contract that supplies one page of rows as a DataTable, given a lower boundary and a row count.
 */
using System.Data;

namespace GingerCore.Data
{
    public interface IDataPageRetriever
    {
        DataTable SupplyPageOfData(int lowerPageBoundary, int rowsPerPage);
    }
}
