/*
 * Fills the value columns of parent rows in a DataTable with the matching values of their child
 * rows, joined into one string. A row counts as a parent when its parent field is empty. A row is
 * its child when the child's parent field text equals the parent's id text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using GingerCore;

namespace DataServices
{
    public static class WPUtils
    {
        /// <summary>
        /// Example: a parent with id 5 whose children hold "x" and "y", with delimeter ";", gets
        /// "x;y". A parent with no children gets "". The value columns are made writable with
        /// unlimited length for the writes and read-only again afterwards.
        /// </summary>
        public static void SetChildValuesInlineParent(DataTable table, string idField, string parentField, string[] valuesField, string delimeter)
        {
            for(int i=0; i < valuesField.Length; i++)
            {
                table.Columns[valuesField[i]].ReadOnly = false;
                table.Columns[valuesField[i]].MaxLength = -1;
            }

            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                // Child rows keep their own values, and only parents are rewritten.
                if (ValueUtils.IsNullOrEmpty(row[parentField]))
                {
                    // Scans the whole table once for each parent row, and children are joined in
                    // table order.
                    DataRow[] childrenRows = SelectRows(table, parentField, row[idField].ToString());
                    for (int j = 0; j < valuesField.Length; j++)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int k = 0; k < childrenRows.Length; k++)
                        {
                            // The delimiter goes before every value except the first.
                            if (k > 0) sb.Append(delimeter);                            
                            sb.Append(childrenRows[k][valuesField[j]]);
                        }
                        row[valuesField[j]] = sb.ToString();
                    }                                    
                }
            }
            // Commits the written values so they do not show as pending edits.
            table.AcceptChanges();
            for (int i = 0; i < valuesField.Length; i++)
            {
                table.Columns[valuesField[i]].ReadOnly = true;
            }            
        }

        /// <summary>
        /// Rows with an empty field are skipped. Matching is exact ordinal equality of ToString
        /// text, so an id of 5 matches "5" but not "05".
        /// </summary>
        private static DataRow[] SelectRows(DataTable table, string fieldName, string fieldValue)
        {
            List<DataRow> result = new List<DataRow>();
            for(int i=0; i<table.Rows.Count; i++)
            {
                if (!ValueUtils.IsNullOrEmpty(table.Rows[i][fieldName])
                    && table.Rows[i][fieldName].ToString().Equals(fieldValue))
                {
                    result.Add(table.Rows[i]);
                    
                }
            }
            return result.ToArray();
        }
    }
}
