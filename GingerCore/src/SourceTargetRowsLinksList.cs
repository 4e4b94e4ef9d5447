/*
 * Pairs each target row created during an import with the source row it came from, so that target
 * row errors can be copied back onto the matching source rows.
 */
using System.Collections.Generic;
using System.Data;

namespace GingerCore
{
    public class SourceTargetRowsLogItem
    {
        public SourceTargetRowsLogItem(DataRow targetRow, DataRow sourceRow)
        {
            TargetRow = targetRow;
            SourceRow = sourceRow;
        }
        public DataRow TargetRow { get;set;}
        public DataRow SourceRow { get; set;}

        public void CopyErrorToSource()
        {
            // Overwrites the source row's error text, even with an empty text when the target row
            // has no error.
            SourceRow.RowError = TargetRow.RowError;
        }
    }
    public class SourceTargetRowsLogItemsList  : List<SourceTargetRowsLogItem>
    {
        public void Add(DataRow targetRow, DataRow sourceRow)
        {
            base.Add(new SourceTargetRowsLogItem(targetRow,sourceRow));
        }

        public void CopyErrorsToSource()
        {
            // Copy target RowErrors to parent source rows to show errors in SourceReader table!
            for(int i=0;i<Count;i++)
            {
                this[i].CopyErrorToSource();
            }
        }
    }
}
