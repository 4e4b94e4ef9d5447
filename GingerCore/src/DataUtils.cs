/*
 * Builds, fills, copies and empties ADO.NET DataTable and DataSet objects from Ginger
 * configuration types (ConfigDataField, ConfigDataFieldSet, DataFieldSet, GingerContext), and
 * builds the matching DataField and ValueController sets from native column and parameter
 * descriptions. Methods that write into rows first call GetReadOnlyColumns with makeWritable set,
 * then assign values, then set the collected columns back to read-only, so read-only stored
 * columns can still be filled. Per-table and per-column metadata is kept in ExtendedProperties
 * under the private key fields: the permission set, the mapped DataField, the table controller and
 * the original column index. The remaining helpers do serialization, text and CSV conversion, SQL
 * parameter parsing and reader-to-property mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.IO;
using System.Xml;
using GingerCore.Config;
using System.Linq;
using System.Text;

namespace GingerCore
{
    public static class DataUtils
    {
        #region Permissions

        /// <summary>
        /// ExtendedProperties key under which SetTablePermissionSet stores a table's
        /// DataPermissionSet and GetTablePermissionSet reads it back.
        /// </summary>
        private static string PERMISSION_SET_EXTENDED_PROPERTY = "PermissionSet";

        #endregion

        #region DataField Mapping

        /// <summary>
        /// ExtendedProperties key for the DataField attached to a column; MapDataFieldSetToTable
        /// and MapDataFieldToColumn write it, GetMappedDataField and
        /// GetDataColumnDataFieldExtendedProperty read it.
        /// </summary>
        private static string DATA_FIELD_EXTENDED_PROPERTY = "DataField";

        #endregion

        #region Rows

        #region Updating

        /// <summary>
        /// Copies values column by column from sourceRow into targetRow, matching columns by name,
        /// so the two rows may belong to tables with different layouts. Target columns with no
        /// match in the source keep their current value.
        /// </summary>
        public static void RefreshRowValues(DataRow targetRow, DataRow sourceRow, bool acceptChanges = false)
        {
            // Read-only stored columns are unlocked first so the assignment below can reach them;
            // the same array is used afterwards to lock them again.
            DataColumn[] readOnlyMutableCols = GetReadOnlyColumns(targetRow.Table, true);
            for (int i = 0; i < targetRow.Table.Columns.Count; i++)
            {
                // Primary key columns are skipped so the row keeps its identity, and computed
                // columns are skipped because they take no assigned values.
                if (!IsPrimaryKey(targetRow.Table.Columns[i]) && string.IsNullOrEmpty(targetRow.Table.Columns[i].Expression))
                {
                    int indx = sourceRow.Table.Columns.IndexOf(targetRow.Table.Columns[i].ColumnName);
                    if (indx >= 0)
                    {
                        try
                        {
                            targetRow[i] = sourceRow[indx];
                        }
                        catch (Exception exc)
                        {
                            // A failed assignment (for example a wrong type) is recorded as a
                            // column error on the row instead of stopping the copy, so the
                            // remaining columns are still copied and the caller can find the
                            // problem through HasErrors.
                            targetRow.SetColumnError(i, exc.Message);
                        }
                    }
                }
            }

            // Only the columns that GetReadOnlyColumns unlocked are locked again; columns that
            // were writable before stay writable.
            for (int i = 0; i < readOnlyMutableCols.Length; i++)
            {
                readOnlyMutableCols[i].ReadOnly = true;
            }

            // When requested, the copied values become the row's original values and the row state
            // becomes Unchanged, so the copy does not show up as a pending edit.
            if (acceptChanges)
                targetRow.AcceptChanges();

        }

        /// <summary>
        /// Same pattern as RefreshRowValues, but the values come from the GingerContext by column
        /// name; columns the context does not contain keep their value, and failed assignments
        /// become column errors.
        /// </summary>
        public static void UpdateRowValues(DataRow row, GingerContext context, bool acceptChanges = false)
        {
            DataColumn[] readOnlyMutableCols = GetReadOnlyColumns(row.Table, true);
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (!IsPrimaryKey(row.Table.Columns[i]) && string.IsNullOrEmpty(row.Table.Columns[i].Expression))
                {
                    if (context.Contains(row.Table.Columns[i].ColumnName))
                    {
                        try
                        {
                            row[i] = context[row.Table.Columns[i].ColumnName];
                        }
                        catch (Exception exc)
                        {
                            row.SetColumnError(i, exc.Message);
                        }
                    }
                }
            }
            for (int i = 0; i < readOnlyMutableCols.Length; i++)
            {
                readOnlyMutableCols[i].ReadOnly = true;
            }
            if (acceptChanges)
                row.AcceptChanges();
        }

        /// <summary>
        /// Creates a new row, fills it from the context and adds it to tbl. Unlike UpdateRowValues,
        /// primary key columns are not skipped, so a key value in the context is used; columns
        /// absent from the context keep the defaults and auto-increment values that NewRow gave
        /// them.
        /// </summary>
        public static DataRow InsertRowValues(DataTable tbl, GingerContext context, bool acceptChanges = false)
        {
            DataColumn[] readOnlyMutableCols = GetReadOnlyColumns(tbl, true);
            DataRow row = tbl.NewRow();
            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                if (context.Contains(tbl.Columns[i].ColumnName) && string.IsNullOrEmpty(tbl.Columns[i].Expression))
                {
                    row[i] = context[tbl.Columns[i].ColumnName];
                }
            }
            // Adding the row runs the table's constraint checks; here a failure is not caught and
            // leaves the method as an exception.
            tbl.Rows.Add(row);
            for (int i = 0; i < readOnlyMutableCols.Length; i++)
            {
                readOnlyMutableCols[i].ReadOnly = true;
            }
            if (acceptChanges)
                row.AcceptChanges();
            return row;
        }

        #endregion

        #region Reading

        /// <summary>
        /// True only when the column belongs to its table's primary key; a table without a key
        /// always gives false.
        /// </summary>
        public static bool IsPrimaryKey(DataColumn column)
        {
            if (column.Table.PrimaryKey.Length == 0)
                return false;
            return column.Table.PrimaryKey.Contains(column);
        }

        /// <summary>
        /// Returns the key value only for a single-column primary key; a null row, a table without
        /// a key or a composite key all give null.
        /// </summary>
        public static object PrimaryKeyValue(this DataRow row)
        {
            if (row == null)
                return null;
            if (row.Table.PrimaryKey.Length == 1)
                return row[row.Table.PrimaryKey[0]];
            return null;
        }

        /// <summary>
        /// Matches the DataField to key columns by name, ignoring case under the current culture,
        /// so a field "id" matches a key column "ID".
        /// </summary>
        public static bool IsDataFieldPrimaryKey(DataField df, DataTable tbl)
        {
            if (tbl.PrimaryKey.Length == 0)
                return false;
            foreach (DataColumn col in tbl.PrimaryKey)
            {
                if (df.FieldName.Equals(col.ColumnName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        #endregion

        #endregion

        #region Columns

        /// <summary>
        /// Gives a starting value for a column type. DateTime and Guid give a new value on each
        /// call (the current time, a fresh Guid); types not listed give DBNull.Value.
        /// </summary>
        public static object DefaultValueByType(Type type)
        {
            if (type.Equals(typeof(DateTime)))
                return DateTime.Now;
            if (type.Equals(typeof(Guid)))
                return Guid.NewGuid();
            // Every numeric type gets a boxed int 0, not a zero of the requested type, so a
            // decimal column receives an int that must be converted when stored.
            if (ReflectionUtils.IsNumericDataType(type))
                return 0;
            else if (type.Equals(typeof(string)))
                return string.Empty;
            else if (type.Equals(typeof(bool)))
                return false;
            else
                return DBNull.Value;
        }

        /// <summary>
        /// Builds a single DataColumn from its configuration with name, type, caption and null
        /// rule; unlike the CreateTable overloads it does not call ApplyTo.
        /// </summary>
        public static DataColumn CreateDataColumn(ConfigDataField info)
        {
            DataColumn column = new DataColumn(info.ColumnName, info.GetDataTypeFromConfig());
            column.Caption = info.Caption;
            column.AllowDBNull = info.AllowDBNull;
            if (info.AutoIncreament)
            {
                column.AutoIncrement = true;
                // With seed -1 and step -1 the generated values for new rows are -1, -2, -3 and so
                // on, which stay apart from any positive key.
                column.AutoIncrementSeed = -1;
                column.AutoIncrementStep = -1;
            }
            // The value expression is used only when no calculator class is named: for a
            // calculated field it becomes the column expression, otherwise it is turned into a
            // typed default value through ConfigurationManager.
            if (!string.IsNullOrEmpty(info.ValueExpression) && string.IsNullOrEmpty(info.ValueCalculatorClassName))
            {
                if (info.Calculated)
                    column.Expression = info.ValueExpression;
                else
                    column.DefaultValue = ConfigurationManager.GetDefaultValueOfType(column.DataType, info.ValueExpression);
            }
            return column;
        }
        #endregion

        #region Tables

        /// <summary>
        /// Builds a table from an array of field configurations; here the column type comes from
        /// ConfigurationManager.GetTypeOfGinger on the field's ValueType rather than from
        /// GetDataTypeFromConfig.
        /// </summary>
        public static DataTable CreateTable(string tableName, ConfigDataField[] fieldInfos, string primaryKey)
        {
            var result = new DataTable(tableName);
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                DataColumn column = result.Columns.Add(
                    fieldInfos[i].ColumnName, 
                    ConfigurationManager.GetTypeOfGinger(fieldInfos[i].ValueType));
                column.Caption = fieldInfos[i].Caption;
                column.AllowDBNull = fieldInfos[i].AllowDBNull;
                if (fieldInfos[i].AutoIncreament)
                {
                    column.AutoIncrement = true;
                    column.AutoIncrementSeed = -1;
                    column.AutoIncrementStep = -1;
                }
                if (!string.IsNullOrEmpty(fieldInfos[i].ValueExpression) && string.IsNullOrEmpty(fieldInfos[i].ValueCalculatorClassName))
                {
                    if (fieldInfos[i].Calculated)
                        column.Expression = fieldInfos[i].ValueExpression;
                    else
                        column.DefaultValue = ConfigurationManager.GetDefaultValueOfType(column.DataType, fieldInfos[i].ValueExpression);
                }
                // ApplyTo runs after the settings above, so anything it sets on the column takes
                // precedence over them.
                fieldInfos[i].ApplyTo(column);
            }
            // The primary key is set only when the named column exists; an unknown name silently
            // leaves the table without a key.
            if (!string.IsNullOrEmpty(primaryKey))
            {
                int p = result.Columns.IndexOf(primaryKey);
                if (p >= 0)
                    result.PrimaryKey = new DataColumn[] { result.Columns[p] };
            }
            return result;
        }

        /// <summary>
        /// Builds a table from a ConfigDataFieldSet. Each column is fully configured, including
        /// ApplyTo, before it is added to the table.
        /// </summary>
        public static DataTable CreateTable(string tableName, ConfigDataFieldSet configFields, string primaryKey = null)
        {
            var result = new DataTable(tableName);
            for (int i = 0; i < configFields.Count; i++)
            {
                ConfigDataField info = configFields[i];
                DataColumn column = new DataColumn(info.ColumnName, info.GetDataTypeFromConfig());
                column.AllowDBNull = info.AllowDBNull;
                if (info.AutoIncreament)
                {
                    column.AutoIncrement = true;
                    // Internal auto-increment fields count upward 1, 2, 3; every other identifier
                    // type counts downward -1, -2, -3 as in CreateDataColumn.
                    if (info.IdentType == IdentificatorType.internalAutoincreament)
                    {
                        column.AutoIncrementSeed = 1;
                        column.AutoIncrementStep = 1;
                    }
                    else
                    {
                        column.AutoIncrementSeed = -1;
                        column.AutoIncrementStep = -1;
                    }
                }
                if (!string.IsNullOrEmpty(info.ValueExpression) && string.IsNullOrEmpty(info.ValueCalculatorClassName))
                {
                    if (info.Calculated)
                        column.Expression = info.ValueExpression;
                    else
                        column.DefaultValue = ConfigurationManager.GetDefaultValueOfType(column.DataType, info.ValueExpression);
                }
                info.ApplyTo(column);
                result.Columns.Add(column);
            }
            if (!string.IsNullOrEmpty(primaryKey))
            {
                int p = result.Columns.IndexOf(primaryKey);
                if (p >= 0)
                    result.PrimaryKey = new DataColumn[] { result.Columns[p] };
            }
            return result;
        }

        /// <summary>
        /// Takes name, fields and key from the controller configuration; a blank table name is
        /// replaced by "Table_" plus the ID, so ID 7 gives "Table_7".
        /// </summary>
        public static DataTable CreateTable(ConfigDataTableController config)
        {
            string tableName = config.TableName;
            if (String.IsNullOrWhiteSpace(tableName))
                tableName = "Table_" + config.ID.ToString();
            return CreateTable(tableName, config.ConfigFieldSet, config.PrimaryKey);
        }

        /// <summary>
        /// Builds the columns from the DataFieldSet itself, each DataField producing its own
        /// DataColumn, and then sets a single-column key in the same way as the other overloads.
        /// </summary>
        public static DataTable CreateTable(string tableName, DataFieldSet dfs, string primaryKey = null)
        {
            DataTable result = new DataTable(tableName);
            for (int i = 0; i < dfs.Count; i++)
                result.Columns.Add(dfs[i].ToDataColumn(true));
            if (!string.IsNullOrEmpty(primaryKey))
            {
                int p = result.Columns.IndexOf(primaryKey);
                if (p >= 0)
                    result.PrimaryKey = new DataColumn[] { result.Columns[p] };
            }
            return result;
        }

        /// <summary>
        /// Adds configured columns that the table lacks, but only for fields that have a value
        /// expression and no calculator class; other missing fields are not added, and existing
        /// columns are left unchanged.
        /// </summary>
        public static void UpdateTableColumns(DataTable table, ConfigDataFieldSet configFields)
        {
            for (int i = 0; i < configFields.Count; i++)
            {
                ConfigDataField info = configFields[i];
                if (table.Columns.IndexOf(info.ColumnName) < 0)
                {
                    if (!string.IsNullOrEmpty(info.ValueExpression) && string.IsNullOrEmpty(info.ValueCalculatorClassName))
                    {
                        if (info.Calculated)
                        {
                            DataColumn column = new DataColumn(info.ColumnName, info.GetDataTypeFromConfig());
                            column.Expression = info.ValueExpression;
                            info.ApplyTo(column);
                            table.Columns.Add(column);
                        }
                        else
                        {
                            DataColumn column = new DataColumn(info.ColumnName, info.GetDataTypeFromConfig());
                            column.DefaultValue = ConfigurationManager.GetDefaultValueOfType(column.DataType, info.ValueExpression);
                            info.ApplyTo(column);
                            table.Columns.Add(column);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a copy of every valuesTable row to mainTable, matching columns by name, and
        /// returns the rows that were actually added, each already in the Unchanged state.
        /// </summary>
        public static DataRow[] AddTableFromOther(DataTable mainTable, DataTable valuesTable, bool raiseError = false)
        {
            DataColumn[] readOnlyMutableCols = GetReadOnlyColumns(mainTable, true);
            List<DataRow> newRows = new List<DataRow>();
            for (int i = 0; i < valuesTable.Rows.Count; i++)
            {
                DataRow currRow = valuesTable.Rows[i];
                DataRow newRow = mainTable.NewRow();
                for (int j = 0; j < valuesTable.Columns.Count; j++)
                {
                    int thisColumn = mainTable.Columns.IndexOf(valuesTable.Columns[j].ColumnName);
                    // Source columns with no same-named column in mainTable are dropped, and
                    // computed target columns are skipped because they calculate their own value.
                    if (thisColumn >= 0 && string.IsNullOrEmpty(mainTable.Columns[thisColumn].Expression))
                        newRow[thisColumn] = currRow[j];
                }
                // With raiseError set, the first row that breaks a constraint throws and ends the
                // copy; otherwise that row is skipped.
                if (raiseError)
                {
                    mainTable.Rows.Add(newRow);
                }
                else
                {
                    try
                    {
                        mainTable.Rows.Add(newRow);
                    }
                    catch
                    {
                        // A row that fails to add is left out of the returned array, so the result
                        // can hold fewer rows than valuesTable.
                        continue;
                    }
                }
                // Accepting each added row makes it look loaded rather than newly inserted, so it
                // is not reported as a pending insert.
                newRow.AcceptChanges();
                newRows.Add(newRow);
            }
            for (int i = 0; i < readOnlyMutableCols.Length; i++)
                readOnlyMutableCols[i].ReadOnly = true;
            return newRows.ToArray();
        }

        #endregion

        #region Extended properties

        /// <summary>
        /// Sets or replaces one named value in a column's ExtendedProperties; the DataSet overload
        /// below does the same for a DataSet.
        /// </summary>
        public static void SetExtendedProperty(DataColumn column, string propertyName, object propertyValue)
        {
            if (column.ExtendedProperties.Contains(propertyName))
                column.ExtendedProperties[propertyName] = propertyValue;
            else column.ExtendedProperties.Add(propertyName, propertyValue);
        }

        public static void SetExtendedProperty(DataSet ds, string propertyName, object propertyValue)
        {
            if (ds.ExtendedProperties.Contains(propertyName))
                ds.ExtendedProperties[propertyName] = propertyValue;
            else ds.ExtendedProperties.Add(propertyName, propertyValue);
        }

        /// <summary>
        /// Returns null when the key is missing, so a missing key and a stored null look the same
        /// to the caller.
        /// </summary>
        public static object GetExtendedProperty(DataSet ds, string propertyName)
        {
            if (ds.ExtendedProperties.Contains(propertyName))
                return ds.ExtendedProperties[propertyName];
            return null;
        }

        public static object GetExtendedProperty(DataColumn col, string propertyName)
        {
            if (col.ExtendedProperties.Contains(propertyName))
                return col.ExtendedProperties[propertyName];
            return null;
        }

        #endregion

        #region Permissions

        public static void SetTablePermissionSet(DataTable tb, DataPermissionSet pset)
        {
            if (tb.ExtendedProperties.Contains(PERMISSION_SET_EXTENDED_PROPERTY))
                tb.ExtendedProperties[PERMISSION_SET_EXTENDED_PROPERTY] = pset;
            else
                tb.ExtendedProperties.Add(PERMISSION_SET_EXTENDED_PROPERTY, pset);
        }

        /// <summary>
        /// Returns true with the stored permission set when the table has one; otherwise returns
        /// false and hands back a new DataPermissionSet, so pset is never null after the call.
        /// </summary>
        public static bool GetTablePermissionSet(DataTable tb, out DataPermissionSet pset)
        {
            if (tb.ExtendedProperties.Contains(PERMISSION_SET_EXTENDED_PROPERTY))
            {
                pset = (DataPermissionSet)tb.ExtendedProperties[PERMISSION_SET_EXTENDED_PROPERTY];
                return true;
            }
            pset = new DataPermissionSet();
            return false;
        }

        #endregion

        #region ValueType convertation

        /// <summary>
        /// Maps a few SQL type names to .NET types, ignoring case; both "money" and "decimal" map
        /// to decimal, and any other name gives null.
        /// </summary>
        public static Type ConvertSQLTypeNameInSystemType(string sqlTypeName)
        {
            if (sqlTypeName.Equals("int", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(int);
            }
            else if (sqlTypeName.Equals("DateTime", StringComparison.CurrentCultureIgnoreCase))
            {
                return typeof(DateTime);
            }
            else if (sqlTypeName.Equals("bit", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(bool);
            }
            else if (sqlTypeName.Equals("nvarchar", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(string);
            }
            else if (sqlTypeName.Equals("money", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(decimal);
            }
            else if (sqlTypeName.Equals("decimal", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(decimal);
            }
            return null;
        }

        /// <summary>
        /// Maps each Ginger value type to the .NET type a column uses; compound, custom, entity and
        /// image values, and any value not listed, become object.
        /// </summary>
        public static Type ConvertGingerTypeInSystemType(GingerValueType vt)
        {
            if (vt == GingerValueType.gBool)
                return typeof(bool);
            else if (vt == GingerValueType.gBytes)
                return typeof(byte[]);
            else if (vt == GingerValueType.gCompaund)
                return typeof(object);
            else if (vt == GingerValueType.gCustom)
                return typeof(object);
            else if (vt == GingerValueType.gDateTime)
                return typeof(DateTime);
            else if (vt == GingerValueType.gDecimal)
                return typeof(decimal);
            else if (vt == GingerValueType.gEntity)
                return typeof(object);
            else if (vt == GingerValueType.gImage)
                return typeof(object);
            else if (vt == GingerValueType.gInt)
                return typeof(int);
            else if (vt == GingerValueType.gString)
                return typeof(string);

            return typeof(object);
        }

        #endregion

        #region Ajustations

        /// <summary>
        /// Writes value into every row whose cell is null, DBNull or an empty string in this
        /// column, unlocking a read-only column for the time of the loop.
        /// </summary>
        public static void DataColumnEmptyStringsInValue(DataColumn column, object value)
        {
            DataTable table = column.Table;
            bool blockReadOnly = column.ReadOnly;
            if (blockReadOnly)
                column.ReadOnly = false;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                // The row state is read before the write, because the assignment itself changes an
                // Unchanged row to Modified.
                DataRowState rState = table.Rows[i].RowState;
                if (string.IsNullOrEmpty(row[column].ToString()))
                {
                    row[column] = value;
                    // Only rows that were Unchanged are accepted again, so the filled value looks
                    // original; Added or Modified rows keep their pending state.
                    if (rState == DataRowState.Unchanged)
                        row.AcceptChanges();
                }
            }
            if (blockReadOnly)
                column.ReadOnly = true;
        }

        /// <summary>
        /// Applies each ConfigDataField to the table column of the same name; with
        /// createMissingColumns, calculated fields that have no column yet are also added through
        /// CreateDataColumn. Non-calculated missing fields are never added here.
        /// </summary>
        public static void ConfigurateDataTable(DataTable table, ConfigDataFieldSet fieldSet, bool createMissingColumns = false)
        {
            for (int i = 0; i < table.Columns.Count; i++)
            {
                int indx = fieldSet.IndexOf(table.Columns[i].ColumnName);
                if (indx >= 0)
                    fieldSet[indx].ApplyTo(table.Columns[i]);
            }
            if (createMissingColumns)
            {
                for (int i = 0; i < fieldSet.Count; i++)
                {
                    if (fieldSet[i].Calculated && table.Columns.IndexOf(fieldSet[i].ColumnName) < 0)
                    {
                        table.Columns.Add(CreateDataColumn(fieldSet[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Collects the table's read-only stored columns and, when makeWritable is set, makes them
        /// writable; callers keep the array to lock them again. A null table gives an empty array.
        /// </summary>
        public static DataColumn[] GetReadOnlyColumns(DataTable table, bool makeWritable)
        {
            List<DataColumn> res = new List<DataColumn>();
            if (table == null)
                return res.ToArray();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Computed columns are read-only by nature and cannot be made writable, so they
                // are left out of the list.
                if (table.Columns[i].ReadOnly && string.IsNullOrEmpty(table.Columns[i].Expression))
                {
                    res.Add(table.Columns[i]);
                    if (makeWritable)
                        table.Columns[i].ReadOnly = false;
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Looks up only the first primary key column by name in the context; a table without a
        /// key, or a context without that name, gives null.
        /// </summary>
        public static object FindPrimaryKeyValueInContext(DataTable table, GingerContext context)
        {
            if (table.PrimaryKey.Length == 0)
                return null;
            string keyFieldName = table.PrimaryKey[0].ColumnName;
            if (context.Contains(keyFieldName))
                return context[keyFieldName];
            return null;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serializes the whole DataSet, schema included, as XML into a byte array, so
        /// ReadDataSetFromBinary can rebuild the tables with their column types.
        /// </summary>
        public static byte[] GetDataSetBinary(DataSet ds)
        {
            byte[] res = null;
            using (MemoryStream ms = new MemoryStream())
            {
                ds.WriteXml(ms, XmlWriteMode.WriteSchema);
                res = ms.ToArray();
            }
            return res;
        }

        /// <summary>
        /// Rebuilds a DataSet from bytes made by GetDataSetBinary. DTD processing is prohibited, so
        /// input with a document type definition throws, and with no XmlResolver no external
        /// resources are fetched.
        /// </summary>
        public static DataSet ReadDataSetFromBinary(byte[] byteArray)
        {
            DataSet res = new DataSet();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (MemoryStream ms = new MemoryStream(byteArray))
            using (XmlReader reader = XmlReader.Create(ms, settings))
            {
                // ReadSchema reads the inline schema first, creating tables and typed columns
                // before the rows are loaded.
                res.ReadXml(reader, XmlReadMode.ReadSchema);
            }
            return res;
        }

        #endregion

        #region DataSet tools

        /// <summary>
        /// For each table in feelingDataSet that has a same-named table in sourceDataSet, replaces
        /// its rows with copies of the source rows; tables with no match keep their rows.
        /// </summary>
        public static void FillDataSetFromSource(DataSet feelingDataSet, DataSet sourceDataSet)
        {
            for (int i = 0; i < feelingDataSet.Tables.Count; i++)
            {
                int srcTableIndx = sourceDataSet.Tables.IndexOf(feelingDataSet.Tables[i].TableName);
                if (srcTableIndx >= 0)
                {
                    // Accepting after Clear means no deletions stay pending, so the table holds
                    // only the copied rows, all Unchanged, after AddTableFromOther.
                    feelingDataSet.Tables[i].Rows.Clear();
                    feelingDataSet.Tables[i].AcceptChanges();
                    AddTableFromOther(feelingDataSet.Tables[i], sourceDataSet.Tables[srcTableIndx]);
                }
            }
        }

        /// <summary>
        /// Copies each table's structure and data into a new DataSet with the same name; only the
        /// tables are copied by this method, not relations between them.
        /// </summary>
        public static DataSet CopyDataSet(DataSet sourceDataSet)
        {
            DataSet res = new DataSet(sourceDataSet.DataSetName);
            for (int i = 0; i < sourceDataSet.Tables.Count; i++)
                res.Tables.Add(sourceDataSet.Tables[i].Copy());
            return res;
        }

        /// <summary>
        /// Empties every table and then removes and disposes it, leaving a DataSet with no tables.
        /// </summary>
        public static void EmptyDataSet(this DataSet ds)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
                EmptyDataTable(ds.Tables[i]);
            // Walking from the last index down keeps the remaining indexes valid while tables are
            // removed.
            for (int i = ds.Tables.Count - 1; i >= 0; i--)
            {
                DataTable emptyTable = ds.Tables[i];
                ds.Tables.Remove(emptyTable);
                emptyTable.Dispose();
            }
        }

        /// <summary>
        /// Strips a table down to nothing: rows, key, constraints and columns, leaving only its
        /// name.
        /// </summary>
        public static void EmptyDataTable(this DataTable table)
        {
            table.Rows.Clear();
            table.AcceptChanges();
            // The key and constraints are cleared before the columns, because a column that takes
            // part in a constraint cannot be removed.
            table.PrimaryKey = new DataColumn[] { };
            table.Constraints.Clear();
            table.Columns.Clear();
            table.AcceptChanges();
        }

        /// <summary>
        /// Keeps only rows that carry errors (for example those marked by SetColumnError in
        /// RefreshRowValues) and deletes the rest.
        /// </summary>
        public static void LeaveOnlyErrors(DataTable table)
        {
            List<DataRow> deletingRows = new List<DataRow>();
            // Rows are gathered first and deleted afterwards, because deleting a newly added row
            // removes it from the Rows collection that the foreach walks.
            foreach (DataRow dr in table.Rows)
            {
                if (!dr.HasErrors)
                    deletingRows.Add(dr);
            }
            foreach (DataRow dr in deletingRows)
            {
                dr.Delete();
            }
            deletingRows.Clear();
            // AcceptChanges removes the rows marked Deleted, so after the call a table of 5 rows
            // with 2 in error holds just those 2.
            table.AcceptChanges();
        }

        public static void LeaveOnlyErrors(DataSet ds)
        {
            foreach (DataTable tbl in ds.Tables)
            {
                LeaveOnlyErrors(tbl);
            }
        }

        /// <summary>
        /// True at the first cell that is not null, not DBNull and whose text is not empty; a 0 or
        /// a blank space counts as a value, and a table with no rows gives false.
        /// </summary>
        public static bool TableHasValues(DataTable tbl)
        {
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                for (int j = 0; j < tbl.Columns.Count; j++)
                    if (tbl.Rows[i][j] != null
                        && !tbl.Rows[i][j].Equals(DBNull.Value)
                        && !string.IsNullOrEmpty(tbl.Rows[i][j].ToString()))
                        return true;
                    else
                        continue;

            }
            return false;
        }

        /// <summary>
        /// Counts the tables for which TableHasValues is true.
        /// </summary>
        public static int TableWithValuesCount(DataSet ds)
        {
            int count = 0;
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                if (TableHasValues(ds.Tables[i]))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Deletes rows from index maxRowsCount onward, working from the end so indexes stay valid;
        /// with 5 rows and maxRowsCount 3, rows 4 and 3 go. A limit of 0 or less deletes every row.
        /// </summary>
        public static void CutRowsInTable(DataTable tbl, int maxRowsCount)
        {
            for (int i = tbl.Rows.Count - 1; i >= maxRowsCount; i--)
                tbl.Rows[i].Delete();
            tbl.AcceptChanges();
        }

        public static void CutRowsInDataSet(DataSet ds, int maxRowsCount)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
                CutRowsInTable(ds.Tables[i], maxRowsCount);
        }

        /// <summary>
        /// Returns a new table with the same schema and name holding copies of at most maxRowsCount
        /// rows from the start of tbl; the source table is not changed.
        /// </summary>
        public static DataTable CloneSampleTable(DataTable tbl, int maxRowsCount)
        {
            DataTable newTbl = tbl.Clone();
            newTbl.TableName = tbl.TableName;
            // BeginLoadData turns off notifications, index upkeep and constraint checks while rows
            // are added; EndLoadData turns them back on, and AcceptChanges marks the copies
            // Unchanged.
            newTbl.BeginLoadData();
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                if (i == maxRowsCount)
                    break;
                DataRow newRow = newTbl.NewRow();
                for (int j = 0; j < tbl.Columns.Count; j++)
                    newRow[j] = tbl.Rows[i][j];
                newTbl.Rows.Add(newRow);
            }
            newTbl.EndLoadData();
            newTbl.AcceptChanges();
            return newTbl;
        }

        /// <summary>
        /// Samples every table with CloneSampleTable into a new DataSet that carries the source
        /// name.
        /// </summary>
        public static DataSet CloneSampleDataSet(DataSet ds, int maxRowsCount)
        {
            DataSet res = new DataSet(ds.DataSetName);
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                res.Tables.Add(CloneSampleTable(ds.Tables[i], maxRowsCount));
            }
            return res;
        }

        #endregion

        #region Filling

        #region DataFieldSet

        /// <summary>
        /// Rebuilds dfs with one DataField per table column, in column order, taken from the
        /// configuration when one exists for the column name and otherwise from the column itself.
        /// </summary>
        public static void RetrieveDataFieldSet(DataFieldSet dfs, DataTable tbl, ConfigDataFieldSet cdfs, bool fetchCaptions = true)
        {
            dfs.Clear();
            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                if (cdfs.Contains(tbl.Columns[i].ColumnName))
                {
                    ConfigDataField cInfo = cdfs.GetConfig(tbl.Columns[i].ColumnName);
                    // With fetchCaptions the configured caption is also written back onto the
                    // table column.
                    if (fetchCaptions)
                        tbl.Columns[i].Caption = cInfo.Caption;
                    DataField df = dfs.AppManager.CreateDataField(cInfo);
                    dfs.Add(df);
                }
                else
                {
                    DataField df = GingerAppManager.CreateDataField(tbl.Columns[i]);
                    dfs.Add(df);
                }
            }
            // Calculated fields that are configured but have no column in the table are appended
            // after the column-based fields.
            for (int i = 0; i < cdfs.Count; i++)
            {
                if (cdfs[i].Calculated && !dfs.Contains(cdfs[i].ColumnName))
                {
                    DataField df = dfs.AppManager.CreateDataField(cdfs[i]);
                    dfs.Add(df);
                }
            }
            // CheckCompaundFields runs last, once every field is in the set, so it can look up the
            // display fields that compound fields point to.
            CheckCompaundFields(dfs);
        }

        /// <summary>
        /// Rebuilds dfs only from the configuration, in configuration order; the Contains check
        /// drops later entries whose column name repeats an earlier one.
        /// </summary>
        public static void RetrieveDataFieldSet(DataFieldSet dfs, ConfigDataFieldSet cdfs)
        {
            dfs.Clear();
            for (int i = 0; i < cdfs.Count; i++)
            {
                if (!dfs.Contains(cdfs[i].ColumnName))
                {
                    DataField df = dfs.AppManager.CreateDataField(cdfs[i]);
                    dfs.Add(df);
                }
            }
            CheckCompaundFields(dfs);
        }

        /// <summary>
        /// Appends one field per native column without clearing dfs first. A configured column uses
        /// the configuration, falling back to the native description when CreateDataField gives
        /// null.
        /// </summary>
        public static void RetrieveDataFieldSet(DataFieldSet dfs, NativeInfoColumn[] nInfos, ConfigDataFieldSet cdfs)
        {
            for (int i = 0; i < nInfos.Length; i++)
            {
                if (cdfs.Contains(nInfos[i].ColumnName))
                {
                    DataField df = dfs.AppManager.CreateDataField(cdfs.GetConfig(nInfos[i].ColumnName));
                    if (df == null)
                        df = nInfos[i].ToDataField();
                    dfs.Add(df);
                }
                else
                    dfs.Add(nInfos[i].ToDataField());
            }
        }

        /// <summary>
        /// Appends one field per native parameter and orders them with OrderRange: configured
        /// parameters take their index in cplst, unknown ones take cplst.Count, Count+1 and so on,
        /// so they sort after the configured ones.
        /// </summary>
        public static void RetrieveDataFieldSet(DataFieldSet dfs, NativeInfoParameter[] nParams, ConfigParametersList cplst)
        {
            // Example: with 3 configured parameters and native parameters A (config index 2), X
            // (unknown) and B (config index 0), the ranges are 2, 3 and 0, so the sort gives B, A,
            // X.
            int nextOrderRange = cplst.Count;
            for (int i = 0; i < nParams.Length; i++)
            {
                if (cplst.ParameterNameExists(nParams[i].ParameterName))
                {
                    ConfigParameter cp = cplst.GetParameterByName(nParams[i].ParameterName);
                    DataField df = dfs.AppManager.CreateDataField(cp);
                    if (df == null)
                        df = nParams[i].ToDataField();
                    dfs.Add(df);
                    df.OrderRange = cplst.IndexOf(cp);
                }
                else
                {
                    DataField df = nParams[i].ToDataField();
                    dfs.Add(df);
                    df.OrderRange = nextOrderRange;
                    nextOrderRange++;
                }
            }
            // The sort runs after every field has its OrderRange, so its result does not depend on
            // the order of nParams.
            dfs.SortByOrderRange();
        }

        /// <summary>
        /// Appends a field for each configured parameter with its position as OrderRange; entries
        /// for which CreateDataField gives null are skipped, leaving a gap in the ranges.
        /// </summary>
        public static void RetrieveDataFieldSet(DataFieldSet dfs, ConfigParametersList cpList)
        {
            for(int i = 0; i < cpList.Count; i++)
            {
                DataField df = dfs.AppManager.CreateDataField(cpList[i]);
                if (df != null)
                {
                    dfs.Add(df);
                    df.OrderRange = i;
                }
            }
        }

        #endregion

        #region ValueController

        /// <summary>
        /// Rebuilds vcs from a command's native parameters. Input parameters (direction 0) are
        /// editable, taken from the configuration when configured, or else from the optional
        /// dataFields mapping or the native description; all other directions are locked.
        /// </summary>
        public static void RetriveValuesController(ValueControllerSet vcs, NativeInfoParameter[] infosParam, ConfigParametersList configList, DataFieldSet dataFields = null)
        {
            vcs.Clear();
            // indx is raised before each use, so unconfigured and locked parameters get orders
            // from Length+2 upward: with 3 parameters they get 5, 6 and 7 by position.
            int indx = infosParam.Length + 1;
            for (int i = 0; i < infosParam.Length; i++)
            {
                indx = indx + 1;//declare next
                // Configured input parameters use their index in configList as order instead of
                // indx.
                if (infosParam[i].ParameterDirection == 0)
                {
                    ConfigParameter cp = configList.GetParameterByName(infosParam[i].ParameterName);
                    if (cp != null)
                    {
                        DataField df = vcs.AppManager.CreateDataField(cp);
                        ValueController vc = vcs.Add(df);
                        vc.Order = configList.IndexOf(cp);
                    }
                    else
                    {
                        DataField df = infosParam[i].ToDataField();
                        if (dataFields != null)//setting some from mapping
                        {
                            if (dataFields.Contains(df.FieldName))
                            {
                                // A mapped field is cloned, so changing the controller's copy does
                                // not touch the field in dataFields, and it is made editable.
                                DataField dfMap = dataFields.Find(df.FieldName).Clone();
                                dfMap.Editable = true;//clone always editable
                                ValueController vc = new ValueController(dfMap);
                                vc.Order = indx;
                                vcs.Add(vc);
                            }
                            else
                            {
                                ValueController vc = vcs.Add(df);
                                vc.Order = indx;
                            }
                        }
                        else
                        {
                            ValueController vc = vcs.Add(df);
                            vc.Order = indx;
                        }
                    }

                }
                else
                {
                    // Parameters that are not input get a locked field from the native
                    // description.
                    DataField df = infosParam[i].ToDataField();
                    df.Locked = true;
                    ValueController vc = new ValueController(df);
                    vc.Order = indx;
                    vcs.Add(vc);
                }
            }
            // Sorting by Order puts configured parameters in configuration order; the others
            // follow by position.
            vcs.SortByValueControllersOrder();
        }

        /// <summary>
        /// Looks up the command's native parameters and configured parameter list and rebuilds vcs
        /// from them with no field mapping; nothing happens when vcs has no AppManager or the
        /// command ID is unknown.
        /// </summary>
        public static void RetriveValuesController(ValueControllerSet vcs, int commandID)
        {
            if (vcs.AppManager == null)
                return;
            if (vcs.AppManager.ConfigManager.Commands.Exists(commandID))
            {
                NativeInfoParameter[] infosParam = vcs.AppManager.GetNativeInfoParameters(commandID);
                ConfigParametersList configList = vcs.AppManager.ConfigManager.Commands.Find(commandID).GetConfigParametersList();
                RetriveValuesController(vcs, infosParam, configList);
            }
        }

        /// <summary>
        /// Rebuilds vcs with one controller per configured parameter, in list order, without
        /// setting Order.
        /// </summary>
        public static void RetriveValuesController(ValueControllerSet vcs, ConfigParametersList configList)
        {
            vcs.Clear();
            for (int i = 0; i < configList.Count; i++)
            {
                DataField df = vcs.AppManager.CreateDataField(configList[i]);
                vcs.Add(df);
            }
        }

        /// <summary>
        /// Returns the row's position in the view's current sort and filter order by a linear
        /// search, or -1 when the row or view is null or the row is not shown in the view.
        /// </summary>
        public static int GetRowIndex(DataView view, DataRow row)
        {
            if (row == null)
                return -1;
            if (view == null)
                return -1;
            for (int i = 0; i < view.Count; i++)
            {
                if (view[i].Row.Equals(row))
                    return i;
            }
            return -1;
        }

        #endregion

        #endregion

        #region DataFields

        /// <summary>
        /// Attaches to each table column the DataField of the same name from dfs; columns with no
        /// field keep any mapping they already had.
        /// </summary>
        public static void MapDataFieldSetToTable(DataTable table, DataFieldSet dfs)
        {
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (dfs.Contains(table.Columns[i].ColumnName))
                {
                    DataUtils.SetExtendedProperty(table.Columns[i], DATA_FIELD_EXTENDED_PROPERTY, dfs.Find(table.Columns[i].ColumnName));
                }
            }
        }

        public static void MapDataFieldToColumn(DataColumn column, DataField df)
        {
            DataUtils.SetExtendedProperty(column, DATA_FIELD_EXTENDED_PROPERTY, df);
        }

        /// <summary>
        /// Checks every compound field: one with no display field name, or whose display field is
        /// not in the set, is replaced by a simple field; otherwise the display field is kept but
        /// hidden.
        /// </summary>
        private static void CheckCompaundFields(DataFieldSet dfs)
        {
            for (int i = 0; i < dfs.Count; i++)
            {
                if (dfs[i].ValueType == GingerValueType.gCompaund)
                {
                    DataFieldCompaund dfComp = dfs[i] as DataFieldCompaund;
                    if (dfComp != null)
                    {
                        if (string.IsNullOrEmpty(dfComp.DisplayFieldName))
                        {
                            // Replace swaps the item at index i, so the loop's count and positions
                            // stay the same.
                            dfs.Replace(i, dfComp.ToSimpleDataField());
                        }
                        else
                        {
                            DataField replacingDataField = dfs.Find(dfComp.DisplayFieldName);
                            if (replacingDataField == null)
                            {
                                dfs.Replace(i, dfComp.ToSimpleDataField());
                            }
                            else
                            {
                                // The display field stays in the set, since SetRowValue writes the
                                // display text into its column, but it is not shown on its own.
                                replacingDataField.Visible = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the DataField stored on the column by MapDataFieldToColumn or
        /// MapDataFieldSetToTable, or null when there is none or the stored object is not a
        /// DataField.
        /// </summary>
        public static DataField GetMappedDataField(DataColumn column)
        {
            object dfObj = GetExtendedProperty(column, DATA_FIELD_EXTENDED_PROPERTY);
            return dfObj as DataField;
        }

        /// <summary>
        /// Looks the column up by name first; an unknown name gives null.
        /// </summary>
        public static DataField GetMappedDataField(DataTable table, string dataPropertyName)
        {
            int index = table.Columns.IndexOf(dataPropertyName);
            if (index < 0)
                return null;
            return GetMappedDataField(table.Columns[index]);
        }

        #endregion

        #region Rows

        /// <summary>
        /// Writes val into the row under the field's name. A CompaundItem writes its Key there, and
        /// for a compound field also writes its Display text into the display field's column; any
        /// other value is written as is.
        /// </summary>
        public static void SetRowValue(DataRow row, DataField df, object val)
        {
            CompaundItem citem = val as CompaundItem;
            if (citem != null)
            {
                if (df.IsCompaund)
                {
                    row[df.FieldName] = citem.Key;
                    row[((DataFieldCompaund)df).DisplayFieldName] = citem.Display;
                }
                else
                {
                    row[df.FieldName] = citem.Key;
                }
            }
            else
                row[df.FieldName] = val;
        }


        #endregion

        #region TableGeneration

        /// <summary>
        /// Turns delimited text lines into a table of string columns; a null or empty array gives
        /// null instead of a table.
        /// </summary>
        public static DataTable TableFromTextLines(string[] lines, string valuesSeparator, bool firstRowAsColumnCaptions = false)
        {
            if (lines == null)
                return null;
            if (lines.Length == 0)
                return null;
            DataTable tbl = new DataTable();
            int indx = 0;
            if (firstRowAsColumnCaptions)
            {
                // Blank header cells are named by position, so the header "a;;c" with separator
                // ";" gives the columns a, Column1 and c.
                string[] columnNames = lines[0].Split(new string[] { valuesSeparator },StringSplitOptions.None);
                for (int j = 0; j < columnNames.Length; j++)
                {
                    if (!string.IsNullOrWhiteSpace(columnNames[j]))
                        tbl.Columns.Add(columnNames[j]);
                    else
                        tbl.Columns.Add("Column" + j.ToString());
                }
                indx = 1;
            }
            for (int i = indx; i < lines.Length; i++)
            {
                string[] values = lines[i].Split(new string[] { valuesSeparator }, StringSplitOptions.None);
                // A line with more values than columns adds columns named by the current count:
                // with 3 columns, the line "1;2;3;4" adds Column3. Shorter lines leave the
                // remaining cells DBNull.
                while (tbl.Columns.Count < values.Length)
                    tbl.Columns.Add("Column" + tbl.Columns.Count.ToString());
                DataRow newRow = tbl.NewRow();
                for (int j = 0; j < values.Length; j++)
                {
                    newRow[j] = values[j];
                }
                tbl.Rows.Add(newRow);
            }
            return tbl;
        }

        #endregion

        #region MDT with Pos.CS

        /// <summary>
        /// Records each column's current position in its ExtendedProperties, then appends an int
        /// column holding each row's current position, so the original order can be read back after
        /// columns or rows move.
        /// </summary>
        public static void SaveOriginalTableIndexes(DataTable tbl)
        {
            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                if (tbl.Columns[i].ExtendedProperties.Contains(ORIGINAL_COLUMN_INDEX))
                    tbl.Columns[i].ExtendedProperties[ORIGINAL_COLUMN_INDEX] = i;
                else
                    tbl.Columns[i].ExtendedProperties.Add(ORIGINAL_COLUMN_INDEX, i);
            }
            // This column is added after the loop, so it does not get a column index property
            // itself.
            DataColumn rowIndexCol = tbl.Columns.Add(ORIGINAL_ROW_INDEX, typeof(int));
            for (int j = 0; j < tbl.Rows.Count; j++)
            {
                tbl.Rows[j][rowIndexCol] = j;
            }
        }

        /// <summary>
        /// Adds a column filled with value: DefaultValue covers rows added later and the loop fills
        /// the existing ones. A blank name becomes "Column" plus the current count, so the fifth
        /// column is named "Column4".
        /// </summary>
        public static DataColumn AddColumnWithValue(DataTable tbl, Type dataType, object value, string columnName = null)
        {
            if (string.IsNullOrWhiteSpace(columnName))
            {
                columnName = "Column" + tbl.Columns.Count.ToString();
            }
            DataColumn dc = tbl.Columns.Add(columnName, dataType);
            dc.DefaultValue = value;
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                tbl.Rows[i][dc] = value;
            }
            return dc;
        }

        private static string ORIGINAL_COLUMN_INDEX = "OriginalIndex";

        private static string ORIGINAL_ROW_INDEX = "OriginalIndex";

        #endregion

        #region SQL MagicTools

        /// <summary>
        /// Returns the distinct parameter names in a SQL text, upper-cased; an empty or null text
        /// gives an empty array.
        /// </summary>
        public static string[] ParseSQLParameterNames(string sql, string paramPrfix = "@")
        {
            if (string.IsNullOrEmpty(sql))
                return new string[0];
            List<string> forReturn = new List<string>();
            // Tokens are cut at spaces, commas, brackets, "=", "+", "-", ";" and line breaks, so
            // "a=@Id" yields the token "@Id".
            string[] spl = sql.Split(new string[] { " ", ",", "(", ")", "=", "+", "-", ";", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < spl.Length; i++)
            {
                // Names are compared after upper-casing, so "@Id" and "@id" count once and the
                // result holds "@ID".
                if (spl[i].StartsWith(paramPrfix) && !forReturn.Contains(spl[i].ToUpper()))
                {
                    forReturn.Add(spl[i].ToUpper());
                }
            }
            return forReturn.ToArray();
        }

        #endregion

        #region Exceptions belong to columns

        /// <summary>
        /// ExtendedProperties key under which SetTableController stores a table's
        /// IDataTableController and GetTableController reads it.
        /// </summary>
        private static string TABLE_CONTROLLER = "TableController";



        /// <summary>
        /// Copies one row into targetTable by column name; columns whose value fails to assign keep
        /// their default. Returns false only when adding the row fails, for example on a duplicate
        /// key.
        /// </summary>
        public static bool TryCopyDataTableRow(DataRow sourceRow, DataTable targetTable)
        {
            DataRow newRow = targetTable.NewRow();
            for (int i = 0; i < targetTable.Columns.Count; i++)
            {
                string originColName = targetTable.Columns[i].ColumnName;
                int indx = sourceRow.Table.Columns.IndexOf(originColName);
                if (indx >= 0)
                {
                    try
                    {
                        newRow[i] = sourceRow[indx];
                    }
                    catch
                    {
                        //skip column error
                    }
                }
            }
            try
            {
                targetTable.Rows.Add(newRow);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each source row with TryCopyDataTableRow and counts the failures.
        /// </summary>
        public static bool TryCopyDataTable(DataTable sourceTable, DataTable targetTable)
        {
            int counterFails = 0;
            for (int i = 0; i < sourceTable.Rows.Count; i++)
            {
                if (!TryCopyDataTableRow(sourceTable.Rows[i], targetTable))
                    counterFails++;
            }
            // False only when there was at least one row and every row failed; with 3 rows, 3
            // failures give false and 2 give true, and an empty source gives true.
            if (counterFails > 0 && counterFails == sourceTable.Rows.Count)
                return false;
            return true;
        }

        /// <summary>
        /// Copies each source table into the target table of the same name; source tables with no
        /// match are skipped and not counted as failures.
        /// </summary>
        public static bool TryCopyDataSet(DataSet sourceDs, DataSet targetDs)
        {
            int counterFails = 0;
            for (int i = 0; i < sourceDs.Tables.Count; i++)
            {
                int tblTarget = targetDs.Tables.IndexOf(sourceDs.Tables[i].TableName);
                if (tblTarget >= 0)
                {
                    if (!TryCopyDataTable(sourceDs.Tables[i], targetDs.Tables[tblTarget]))
                        counterFails++;
                }
            }
            // False only when the failed count equals the number of source tables; with 2 source
            // tables where one has no match and the other fails, 1 is not 2, so the result is
            // true.
            if (counterFails > 0 && counterFails == sourceDs.Tables.Count)
                return false;
            return true;
        }

        /// <summary>
        /// Stores the controller on the table, replacing any earlier one.
        /// </summary>
        public static void SetTableController(DataTable table, IDataTableController controller)
        {
            if (table.ExtendedProperties.ContainsKey(TABLE_CONTROLLER))
                table.ExtendedProperties[TABLE_CONTROLLER] = controller;
            else
                table.ExtendedProperties.Add(TABLE_CONTROLLER, controller);
        }

        /// <summary>
        /// Returns the stored controller, or null when none is stored or the stored object is not
        /// an IDataTableController.
        /// </summary>
        public static IDataTableController GetTableController(DataTable table)
        {
            if (table.ExtendedProperties.ContainsKey(TABLE_CONTROLLER))
                return (table.ExtendedProperties[TABLE_CONTROLLER] as IDataTableController);
            return null;
        }

        public static DataField GetDataColumnDataFieldExtendedProperty(DataColumn column)
        {
            if (column.ExtendedProperties.ContainsKey(DATA_FIELD_EXTENDED_PROPERTY))
                return column.ExtendedProperties[DATA_FIELD_EXTENDED_PROPERTY] as DataField;
            return null;
        }

        /// <summary>
        /// Joins all cell values with the delimiter; null and DBNull become empty text but keep
        /// their delimiter, so 1, DBNull, "x" with " " gives "1  x".
        /// </summary>
        public static string DataRowToString(DataRow row, string delimeter = " ")
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                // An empty or null delimiter joins the values with nothing in between.
                if (i > 0 && !string.IsNullOrEmpty(delimeter))
                {
                    sb.Append(delimeter);
                }
                if (!ValueUtils.IsNullOrDBNull(row[i]))
                {
                    sb.Append(row[i].ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null fields show the whole row through DataRowToString; one field shows its display
        /// value; several fields are joined with spaces.
        /// </summary>
        public static string DataRowToDisplayString(DataRow row, DataField[] fields)
        {
            if (fields == null)
                return DataRowToString(row);
            // With no fields the row is shown by its primary key value, which is null unless the
            // key has exactly one column.
            if (fields.Length == 0)
                return ValueUtils.ValueToString(PrimaryKeyValue(row));
            if (fields.Length == 1)
                return fields[0].GetDisplayValueFromRow(row);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                // The space is added only once text exists, so fields whose display value is empty
                // at the start add no leading spaces.
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(fields[i].GetDisplayValueFromRow(row));
            }
            return sb.ToString();
        }

        /// <summary>
        /// One reference name shows that field's display value from the controller's value for the
        /// row, or empty text when the name is unknown; several names are handed to
        /// DataFields.GetDisplayString; no names give empty text.
        /// </summary>
        public static string DataRowToDisplayString(DataRow row, IDataTableController controller, string[] refFieldNames)
        {
            if (refFieldNames.Length == 0)
                return string.Empty;
            if (refFieldNames.Length == 1)
            {
                if (controller.DataFields.Contains(refFieldNames[0]))
                {
                    DataField df = controller.DataFields.Find(refFieldNames[0]);
                    return df.GetDisplayValue(controller.GetValue(row, df));
                }
                return string.Empty;
            }
            return controller.DataFields.GetDisplayString(row, refFieldNames);
        }

        /// <summary>
        /// Joins cell values with ", ", skipping primary key columns unless exceptKey is false.
        /// </summary>
        public static string DataRowToDisplayString(DataRow row, bool exceptKey = true)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (exceptKey && row.Table.PrimaryKey.Contains(row.Table.Columns[i]))
                    continue;
                // The separator depends on text already written, so empty leading cells produce no
                // separator.
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(row[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Takes the controller out of its AppManager cache and then strips its table with
        /// EmptyDataTable, if it has one.
        /// </summary>
        public static void DestroyTableController(IDataTableController controller)
        {
            controller.AppManager.RemoveControllerFromCashe(controller);
            if (controller.Table != null)
                EmptyDataTable(controller.Table);
        }

        #region DataMapper

        /// <summary>
        /// GetOrdinal throws IndexOutOfRangeException for an unknown name; that case is turned into
        /// -1, while other exceptions still propagate.
        /// </summary>
        public static int IndexOfFieldInReader(DataField df, IDataReader reader)
        {
            try
            {
                return reader.GetOrdinal(df.FieldName);
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Same as the DataField overload, and a blank name gives -1 without asking the reader.
        /// </summary>
        public static int IndexOfFieldInReader(string dataPropertyName, IDataReader reader)
        {
            if (string.IsNullOrWhiteSpace(dataPropertyName))
                return -1;
            try
            {
                return reader.GetOrdinal(dataPropertyName);
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Maps each writable property of mappingType (read-only ones too with allowReadOnly) to
        /// its column ordinal in the reader; with useDBReflected only properties carrying
        /// DBReflectedAttribute are used, under their reflected names.
        /// </summary>
        public static Dictionary<PropertyInfo, int> GetPropertyReaderMapper(IDataReader reader, Type mappingType, bool useDBReflected, bool allowReadOnly = false, bool mappingAll = false)
        {
            Dictionary<PropertyInfo, int> mapper = new Dictionary<PropertyInfo, int>();
            PropertyInfo[] entityProps;
            if (useDBReflected)
            {
                entityProps = ReflectionUtils.ExtractPropertiesByAttribute(mappingType, typeof(DBReflectedAttribute));
            }
            else
            {
                entityProps = mappingType.GetProperties();
            }
            foreach (PropertyInfo info in entityProps)
            {
                if (info.CanWrite || allowReadOnly)
                {
                    string propName;
                    if (useDBReflected)
                    {
                        propName = ReflectionUtils.GetPropertyDBReflectedName(info);
                    }
                    else
                    {
                        propName = info.Name;
                    }
                    int indx;
                    try
                    {
                        // A null reader gives -1 for every property, so the result is empty unless
                        // mappingAll is set.
                        indx = reader != null ? reader.GetOrdinal(propName) : -1;
                    }
                    catch (IndexOutOfRangeException)
                    {
                        indx = -1;
                    }
                    if (indx >= 0)
                    {
                        mapper.Add(info, indx);
                    }
                    // With mappingAll, properties with no reader column are added with -1, so
                    // callers must check the index before reading.
                    if (mappingAll && indx == -1)//add all want to add empty value
                    {
                        mapper.Add(info, indx);
                    }
                }
            }
            return mapper;
        }

        #endregion
        #region Export

        /// <summary>
        /// Writes the table as delimited text: an optional header of column names, then one line
        /// per row with each value written through its ToString, with no quoting or escaping.
        /// </summary>
        public static string TableToCsv(this DataTable table, string delimeter, string endLine, bool exportHeaders = true)
        {
            StringBuilder sb = new StringBuilder();
            if (exportHeaders)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (i > 0)
                        sb.Append(delimeter);
                    sb.Append(table.Columns[i].ColumnName);
                }
                sb.Append(endLine);
            }

            for (int i = 0; i < table.Rows.Count; i++)
            {
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    if (j > 0)
                        sb.Append(delimeter);
                    sb.Append(table.Rows[i][j]);
                }
                sb.Append(endLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Updates existing table rows from a reader by primary key. On failure it returns false
        /// with an error message; it never adds rows, and reader rows whose key is not in the table
        /// are skipped.
        /// </summary>
        public static bool UpdateTableRowsFromDataReader(DataTable table, IDataReader reader, out string error)
        {
            error = string.Empty;
            // A single-column key is required because Rows.Find is called with one key value.
            if (table.PrimaryKey.Length != 1)
            {
                error = "Обновление допускается только для таблицы с первичным индексом";
                return false;
            }
            int keyIndx = IndexOfFieldInReader(table.PrimaryKey[0].ColumnName, reader);
            if (keyIndx < 0)
            {
                error = "В считывателе нет поля совпадающего с первичным ключом таблицы";
                return false;
            }
            // Maps reader ordinals to table columns by name, leaving out the key; at least one
            // shared column is required.
            Dictionary<int, DataColumn> mapper = new Dictionary<int, DataColumn>();
            foreach (DataColumn column in table.Columns)
            {
                if (column.Equals(table.PrimaryKey[0]))
                    continue;
                int indx = IndexOfFieldInReader(column.ColumnName, reader);
                if (indx >= 0)
                    mapper[indx] = column;
            }
            if (mapper.Count == 0)
            {
                error = "Нет совпадающих полей в таблице и считывателе";
                return false;
            }
            while (reader.Read())
            {
                // Reads the reader to its end; true is returned even when no reader row matched a
                // table row.
                DataRow row = table.Rows.Find(reader.GetValue(keyIndx));
                if (row != null)
                {
                    foreach (int indx in mapper.Keys)
                        row[mapper[indx]] = reader.GetValue(indx);
                }
            }
            return true;
        }

        #endregion

        #region Custom

        /// <summary>
        /// Returns null when the column does not exist; an existing empty cell returns
        /// DBNull.Value, so the two cases can be told apart.
        /// </summary>
        public static object GetValueIfExists(DataRow row, string columnName)
        {
            if (row.Table.Columns.IndexOf(columnName) < 0)
                return null;
            return row[columnName];
        }

        #endregion

        #endregion
    }
}
