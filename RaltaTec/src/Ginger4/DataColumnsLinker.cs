/*
 * Maps columns of a source DataTable onto the columns of a target table and moves row values along
 * those mappings. Each DataColumnsLinker pairs one target column with an optional source column.
 * DataColumnsLinkerManager keeps the linkers in a list plus a case-insensitive lookup from source
 * column name to linker, rebuilt at the end of each mutating method, so a caller that sets a
 * linker's SourceColumn directly must call RebuildIndex afterwards. Targets are registered first,
 * sources are then attached with LinkColumn, and the static helpers copy row values using the
 * mapped linkers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;

namespace RaltaTec.Ginger4
{
    /// <summary>
    /// One target column and the source column feeding it; SourceColumn stays null while the target
    /// is unmapped.
    /// </summary>
    public class DataColumnsLinker
    {
        public DataColumnsLinker()
        {
        }

        public DataColumnsLinker(DataColumn targetColumn)
        {
            TargetColumn = targetColumn;
        }
        public DataColumn SourceColumn { get; set; }
        public DataColumn TargetColumn { get; set; }
        /// <summary>
        /// When false, ReleaseColumn and ReleaseAllColumns leave this linker's source in place.
        /// </summary>
        public bool AllowChange { get; set; }
        public bool Requied { get; set; } 

        /// <summary>
        /// Appends an asterisk when Requied, e.g. a target captioned "Price" shows "Price*"; a
        /// linker with no target yields "Error".
        /// </summary>
        private string getCaption()
        {
            if (TargetColumn == null) return "Error";

            string caption = TargetColumn.Caption;
            if (Requied)
            {
                caption += "*";
            }
            return caption;
        }
        public string Caption { get { return getCaption(); } }

    }
    public class DataColumnsLinkerManager
    {
        public static string SOURCE_ROW_INDEX = "SourceRowIndex";
        /// <summary>
        /// A target column with exactly this name, compared case-sensitively, receives the source
        /// column's ordinal instead of its value in TransferValuesByLinkers.
        /// </summary>
        public static string SOURCE_COLUMN_OUTPUT_INDEX = "SourceColumnOutputIndex";
        public static string SOURCE_TABLE_NAME = "SourceTableName";

        private List<DataColumnsLinker> _lst = new List<DataColumnsLinker>();
        private Dictionary<String, DataColumnsLinker> _dict = new Dictionary<string, DataColumnsLinker>();

        public DataColumnsLinkerManager()
        {
            _lst = new List<DataColumnsLinker>();
            // Replaces the field-initialized dictionary with one that ignores case, so "price" and
            // "Price" name the same source column.
            _dict = new Dictionary<string, DataColumnsLinker>(StringComparer.CurrentCultureIgnoreCase);
        }

        bool GetHasMapping()
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                if ((_lst[i]).SourceColumn != null) return true;
            }
            return false;
        }
        public bool HasMapping { get { return GetHasMapping(); } }

        /// <summary>
        /// False if any required linker lacks a source; an empty list counts as fully mapped.
        /// </summary>
        bool GetAllRequiedColumnsMapped()
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].Requied && _lst[i].SourceColumn == null)
                { return false; }
            }
            return true;
        }
        public bool AllRequiedColumnsMapped { get { return GetAllRequiedColumnsMapped(); } }

        public void Clear()
        {
            _dict.Clear();
            _lst.Clear();

        }
        public void RebuildIndex()
        {
            _dict.Clear();
            for (int i = 0; i < _lst.Count; i++)
            {
                // Dictionary.Add throws when two mapped linkers have source names that match
                // ignoring case, so each source name may feed only one target; LinkColumn keeps
                // this by unlinking the earlier owner first.
                if (_lst[i].SourceColumn != null)
                    _dict.Add(_lst[i].SourceColumn.ColumnName, _lst[i]);
            }
        }

        /// <summary>
        /// Adds a free, changeable linker per target column; a column with AllowDBNull false
        /// becomes required.
        /// </summary>
        public void AddTargets(DataColumn[] columns)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                // Columns whose ExtendedProperties contain a "FromContext" or "Locked" key get no
                // linker.
                if (columns[i].ExtendedProperties.ContainsKey("FromContext"))
                    continue;
                if (columns[i].ExtendedProperties.ContainsKey("Locked"))
                    continue;
                DataColumnsLinker nl = new DataColumnsLinker(columns[i]);
                nl.AllowChange = true;
                nl.Requied = !columns[i].AllowDBNull;
                _lst.Add(nl);
            }
            RebuildIndex();
        }

        /// <summary>
        /// Registers an already mapped linker with AllowChange false, so the Release methods never
        /// detach it.
        /// </summary>
        public void AddStaticLinker(DataColumn sourceColumn, DataColumn targetColumn, bool requied)
        {
            DataColumnsLinker nl = new DataColumnsLinker(targetColumn);
            nl.SourceColumn = sourceColumn;
            nl.AllowChange = false;
            nl.Requied = requied;
            _lst.Add(nl);
            RebuildIndex();

        }

        /// <summary>
        /// Moves a source column to the given linker: if "Qty" feeds target A, LinkColumn(Qty, B)
        /// clears A's source and sets B's. A null column is ignored, and any source B had before is
        /// replaced.
        /// </summary>
        public void LinkColumn(DataColumn column, DataColumnsLinker linker)
        {
            if (column == null) return;

            if (_dict.ContainsKey(column.ColumnName))
            {
                _dict[column.ColumnName].SourceColumn = null;
            }

            linker.SourceColumn = column;

            RebuildIndex();
        }

        public DataColumnsLinker[] GetFreeLinkers()
        {
            List<DataColumnsLinker> freeList = new List<DataColumnsLinker>();
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].SourceColumn == null)
                    freeList.Add(_lst[i]);
            }
            return freeList.ToArray();
        }
        /// <summary>
        /// Mapped linkers in list order; this is the array the row-copy helpers expect, since each
        /// entry needs a SourceColumn.
        /// </summary>
        public DataColumnsLinker[] GetMappedLinkers()
        {
            List<DataColumnsLinker> freeList = new List<DataColumnsLinker>();
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].SourceColumn != null)
                    freeList.Add(_lst[i]);
            }
            return freeList.ToArray();
        }



        /// <summary>
        /// Matches with Equals on the column object rather than by name, and only on changeable
        /// linkers.
        /// </summary>
        public void ReleaseColumn(DataColumn column)
        {
            if (column == null) return;
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].SourceColumn != null && _lst[i].AllowChange)
                {
                    if (_lst[i].SourceColumn.Equals(column))
                    {
                        _lst[i].SourceColumn = null;

                    }
                }
            }
            RebuildIndex();

        }
        public void ReleaseAllColumns()
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].SourceColumn != null && _lst[i].AllowChange)
                {
                    _lst[i].SourceColumn = null;

                }
            }
            RebuildIndex();

        }
        public bool ColumnIsLinked(string columnName)
        {
            return _dict.ContainsKey(columnName);
        }
        /// <summary>
        /// Looks at the first linker whose target name matches ignoring case; false when no target
        /// has that name.
        /// </summary>
        public bool TargetColumnIsLink(string columnName)
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].TargetColumn.ColumnName.Equals(columnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return (_lst[i].SourceColumn != null);
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the target's plain Caption, without the asterisk the linker's Caption adds;
        /// empty string when the name is not linked.
        /// </summary>
        public string GetLinkedColumnCaption(string columnName)
        {
            if (_dict.ContainsKey(columnName))
            {
                return _dict[columnName].TargetColumn.Caption;
            }
            return string.Empty;
        }
        public DataColumnsLinker GetLinkerBySource(string columnName)
        {
            if (_dict.ContainsKey(columnName))
            {
                return _dict[columnName];
            }
            return null;
        }
        public DataColumnsLinker GetLinkerByTarget(string columnName)
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                if (_lst[i].TargetColumn.ColumnName.Equals(columnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return _lst[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Copies cells as they are; every linker needs both columns, and each source column must
        /// belong to sourceRow's table.
        /// </summary>
        public static void SyncRowsByLinkers(DataRow targetRow, DataRow sourceRow, DataColumnsLinker[] linkers)
        {
            for (int i = 0; i < linkers.Length; i++)
            {
                DataColumnsLinker linker = linkers[i];
                targetRow[linker.TargetColumn] = sourceRow[linker.SourceColumn];
            }

        }
        /// <summary>
        /// Returns false without writing when the source row has errors, and false when any write
        /// throws, leaving the source row intact while target cells written before the failure keep
        /// their values.
        /// </summary>
        public static bool TransferValuesByLinkers(DataRow targetRow, DataRow sourceRow, DataColumnsLinker[] linkers)
        {
            if (sourceRow.HasErrors)
                return false;
            try
            {
                for (int i = 0; i < linkers.Length; i++)
                {
                    DataColumnsLinker linker = linkers[i];
                    if (linker.TargetColumn.ColumnName.Equals(SOURCE_COLUMN_OUTPUT_INDEX))
                    {

                        // Writes the source column's position, e.g. 3 for the fourth column;
                        // IndexOf yields -1 if the column is not in that table.
                        targetRow[linker.TargetColumn] = sourceRow.Table.Columns.IndexOf(linker.SourceColumn);
                    }
                    else
                    {

                        // Other targets get trimmed text, so a DBNull source becomes an empty
                        // string.
                        targetRow[linker.TargetColumn] = sourceRow[linker.SourceColumn].ToString().Trim();
                    }
                }
            }
            catch { return false; }
            // Reached only when every write succeeded; emptying the source cells marks them as
            // taken, so transferring the same row again writes empty strings.
            for (int i = 0; i < linkers.Length; i++)
            {
                DataColumnsLinker linker = linkers[i];
                sourceRow[linker.SourceColumn] = DBNull.Value;
            }
            return true;
        }
    }
}
