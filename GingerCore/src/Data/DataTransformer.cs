/*
 * Records which target data property each source column maps to by storing the property name in
 * the column's ExtendedProperties under one fixed key. Failed checks append a message to errorList
 * and return false, while the release methods return true even when there was nothing to release.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace GingerCore.Data
{
    public class DataTransformer
    {
        public DataSet SourceDataSet { get; set; }
        public DataTable TargetTable { get; set; }


        List<string> errorList = new List<string>();

        /// <summary>
        /// Set by SelectSourceTable and reset to null when that fails; the release methods act only
        /// on this table.
        /// </summary>
        DataTable _selectedSourceTable;
        public bool SelectSourceTable(int tableIndex)
        {
            _selectedSourceTable = null;
            if (SourceDataSet == null)
            {
                errorList.Add("Source dataset is null");
                return false;
            }

            if (tableIndex < 0 || tableIndex >= SourceDataSet.Tables.Count)
            {
                errorList.Add("Requied source table with index " + tableIndex + " but source dataset have only " + SourceDataSet.Tables.Count + " tables");
                return false;
            }

            _selectedSourceTable = SourceDataSet.Tables[tableIndex];

            return true;
        }

        /// <summary>
        /// The single key under which a column's target property name is kept.
        /// </summary>
        static string mapProperty = "TARGET_DATAPROPERTY";

        public bool ReleaseMapping(int columnIndex)
        {

            if (_selectedSourceTable == null) return true;

            if (columnIndex < 0 || columnIndex >= _selectedSourceTable.Columns.Count) return true;

            var column = _selectedSourceTable.Columns[columnIndex];
            if (column.ExtendedProperties.Contains(mapProperty))
            {
                column.ExtendedProperties.Remove(mapProperty);
            }
            return true;
        }

        public bool ReleaseMappingInSelectedTable()
        {
            if (_selectedSourceTable == null) return true;

            for (int i = 0; i < _selectedSourceTable.Columns.Count; i++)
            {
                if (_selectedSourceTable.Columns[i].ExtendedProperties.Contains(mapProperty))
                {
                    _selectedSourceTable.Columns[i].ExtendedProperties.Remove(mapProperty);
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the dataset, table index and column index in that order, stopping at the first
        /// failure.
        /// </summary>
        public bool AddMapping(string dataPropertyName, int columnIndex, int tableIndex)
        {


            if (SourceDataSet == null)
            {
                errorList.Add("Source dataset is null");
                return false;
            }

            if (tableIndex < 0 || tableIndex >= SourceDataSet.Tables.Count)
            {
                errorList.Add("Requied source table with index " + tableIndex + " but source dataset have only " + SourceDataSet.Tables.Count + " tables");
                return false;
            }

            DataTable table = SourceDataSet.Tables[tableIndex];

            if (columnIndex < 0 || columnIndex >= table.Columns.Count)
            {
                errorList.Add("Requied column with index " + columnIndex + " is out of range for table in source dataset with index " + tableIndex);
                return false;
            }

            // ExtendedProperties is a Hashtable, whose Add throws on an existing key;
            // the key is first cleared on the column at columnIndex in the target source
            // table.
            table.Columns[columnIndex].ExtendedProperties.Remove(mapProperty);
            table.Columns[columnIndex].ExtendedProperties.Add(mapProperty, dataPropertyName);

            return true;
        }
    }
}
