/*
 * Holds an ordered list of data fields describing table columns or type properties, plus a
 * name-keyed index of the fields that calculate their values. Fields enter through the Parse,
 * Retrieve and Update methods, built from DataTable columns, reflected properties or config
 * fields. They leave through ProduceTable and MapToDataTable, which turn them back into columns.
 * Name lookups in the list are linear and ignore case. The Add, Remove, Replace and Clear declared
 * here keep CalculatedFields in step with the list, and Add and Replace point each field's
 * FieldSet at this set. LockSort makes Sort throw and IsReOrdable false.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
    public class DataFieldSet : List<DataField>
    {
        /// <summary>
        /// True when the set was built with an application manager, or from a table that has a
        /// controller; only the constructors set it.
        /// </summary>
        private bool _isManaged;
        /// <summary>
        /// Set only by LockSort; once true, Sort throws and both Sortable and IsReOrdable report
        /// false.
        /// </summary>
        private bool _lockSort;
        /// <summary>
        /// Field name stored by SetMainFieldName and resolved by GetMainField at call time, so it
        /// may name a field that is not in the set, in which case GetMainField returns null.
        /// </summary>
        private string _mainFieldName;

        /// <summary>
        /// Comparison used by SortByOrderRange: ascending by each field's OrderRange.
        /// </summary>
        private static int compare_fields_by_order_range(DataField f1, DataField f2)
        {
            return f1.OrderRange.CompareTo(f2.OrderRange);
        }

        #region Calculation

        /// <summary>
        /// Backs HasTotal and is rescanned on every read; true as soon as one field has a total
        /// type other than none.
        /// </summary>
        private bool GetHaveTotals()
        {
            foreach (DataField df in this)
            {
                if (df.Total != TotalType.none)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Backs HasGlobalContext with the same per-read scan: true if any field sends application
        /// context.
        /// </summary>
        private bool GetHaveGlobalContextFieldsExist()
        {
            foreach (DataField df in this)
            {
                if (df.IsAppContextSender)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Backs HasVirtualFields with the same per-read scan.
        /// </summary>
        private bool GetHaveVirtualFields()
        {
            foreach (DataField df in this)
            {
                if (df.IsVirtual) return true;
            }
            return false;
        }

        /// <summary>
        /// The set is re-orderable unless sorting is locked or some secondary-ordered field has a
        /// DataPropertyName different from its FieldName. That comparison is ordinal and
        /// case-sensitive, so Code and code count as different.
        /// </summary>
        private bool GetIsReOrdable()
        {
            if(_lockSort)
            {
                return false;
            }

            for (int i = 0; i < Count; ++i)
            {
                if(this[i].SecondaryOrder != DataFieldSecondaryOrder.none && !this[i].DataPropertyName.Equals(this[i].FieldName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Managed set bound to an application manager; a null manager throws, because New,
        /// RetrieveType and UpdateFromType create fields through it.
        /// </summary>
        public DataFieldSet(GingerAppManager am)
        {
            if (am == null)
            {
                throw new Exception("Application manager requied!");
            }
            AppManager = am;
            CalculatedFields = new DataFieldSelection();
            _isManaged = true;
        }

        /// <summary>
        /// Takes its manager from the table's controller when DataUtils finds one; otherwise the
        /// set is unmanaged and AppManager stays null, so methods that call AppManager directly
        /// cannot be used. The table's columns are not read here.
        /// </summary>
        public DataFieldSet(DataTable table)
        {
            CalculatedFields = new DataFieldSelection();
            IDataTableController dtc = DataUtils.GetTableController(table);
            if (dtc == null)
            {
                AppManager = null;
                _isManaged = false;
            }
            else
            {
                AppManager = dtc.AppManager;
                _isManaged = true;
            }
        }

        public DataFieldSet Clone()
        {
            // Without a manager the clone goes through the table constructor with an empty table.
            // Only the fields are copied, each one cloned; the sort lock and main field name start
            // at their defaults.
            DataFieldSet clone = AppManager != null ? new DataFieldSet(AppManager) : new DataFieldSet(new DataTable());
            foreach (DataField df in this)
            {
                clone.Add(df.Clone());
            }
            return clone;
        }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Name-keyed index, ignoring case, of the fields whose IsCalculating was true at the
        /// moment they were added or replaced.
        /// </summary>
        public DataFieldSelection CalculatedFields { get; }

        /// <summary>
        /// Null or blank names are never found.
        /// </summary>
        public bool Contains(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return false;
            }

            for (int i = 0; i < Count; ++i)
            {
                if (this[i].FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first match in list order, or null.
        /// </summary>
        public DataField Find(string fieldName)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return this[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Position of the first match in list order, or -1.
        /// </summary>
        public int IndexOf(string fieldName)
        {
            for(int i=0; i< Count; ++i)
            {
                if(this[i].FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// An existing field with the same name absorbs df through RetrieveOtherDataField and df
        /// itself is not added; otherwise df joins the set and its FieldSet is pointed here.
        /// </summary>
        public void Merge(DataField df)
        {
            if(Contains(df.FieldName))
            {
                DataField ndf = Find(df.FieldName);
                ndf.RetrieveOtherDataField(df);
            }
            else
            {
                Add(df);
            }
        }

        public void ParseTable(DataTable table)
        {
            // The set is emptied even when table is null.
            Clear();
            if(table == null)
            {
                return;
            }

            for (int i = 0; i < table.Columns.Count; ++i)
            {
                // Unlike RetrieveDataTable, an exception from creating or reading a column leaves
                // this method, keeping the columns read so far in the set.
                DataField df = GingerAppManager.CreateDataField(table.Columns[i].DataType);
                df.RetrieveDataColumn(table.Columns[i]);
                Add(df);
            }
        }

        /// <summary>
        /// Needs AppManager, which builds the field from the config type and ID.
        /// </summary>
        public DataField New(Type configType, int configID)
        {
            DataField df = AppManager.CreateDataField(configType, configID);
            // On a duplicate name the new field is dropped and null is returned, so callers must
            // check the result.
            if(Contains(df.FieldName))
            {
                return null;
            }
            Add(df);
            return df;
        }

        /// <summary>
        /// Rebuilds from scratch: each config field ID goes through New, and an ID that yields a
        /// name already used is skipped.
        /// </summary>
        public void RetrieveConfig(ConfigDataFieldSet cdfs)
        {
            Clear();
            for(int i=0; i<cdfs.Count; ++i)
            {
                New(typeof(ConfigDataField), cdfs[i].ID);
            }
        }

        public void RetrieveConfig(string configPropertyValue, string configPropertyName, ConfigItem owner)
        {
            // Parses the config property into a config field set first, then rebuilds from it.
            ConfigDataFieldSet cdfs = new ConfigDataFieldSet(configPropertyValue, configPropertyName, owner);
            RetrieveConfig(cdfs);
        }

        /// <summary>
        /// Rebuilds the set from the columns of the table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="withExternalAutoIncreamentKeyIfExists"></param>
        public void RetrieveDataTable(DataTable table, bool withExternalAutoIncreamentKeyIfExists = false)
        {
            Clear();
            if (table == null) return;
            for (int i = 0; i < table.Columns.Count; ++i)
            {
                // The external auto-increment branch needs all three conditions: the column is in
                // the primary key, the caller asked for it, and the column auto-increments. Every
                // other column, including an auto-increment key when the flag is false, gets a
                // field of the column's data type.
                if (table.PrimaryKey.Contains(table.Columns[i])
                    && withExternalAutoIncreamentKeyIfExists != false
                    && table.Columns[i].AutoIncrement)
                {
                    // Retrieve external auto-increment
                    DataFieldInteger df = new DataFieldInteger();
                    df.AutoIncreament = true;
                    df.IdentType = IdentificatorType.externalAutoincreament;
                    df.RetrieveDataColumn(table.Columns[i]);
                    Add(df);
                }
                else
                {
                    // A column that fails is skipped and the loop continues; it is reported as a
                    // warning only when a manager exists.
                    try
                    {
                        DataField df = GingerAppManager.CreateDataField(table.Columns[i].DataType);
                        df.RetrieveDataColumn(table.Columns[i]);
                        Add(df);
                    }
                    catch (Exception e)
                    {
                        if(AppManager != null)
                        {
                            AppManager.SendMessage(e, "Error", MessageLevel.warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs AppManager. Each public property becomes a field, and Contains skips names already
        /// taken, such as two properties differing only in letter case.
        /// </summary>
        public void RetrieveType(Type type)
        {
            Clear();
            PropertyInfo[] pis = type.GetProperties();
            for(int i = 0; i< pis.Length; ++i)
            {
                if(Contains(pis[i].Name)) continue;
                DataField df = AppManager.CreateDataField(pis[i], null);
                df.RetrievePropertyInfo(pis[i]);
                Add(df);
            }
        }

        /// <summary>
        /// Append fields that is missing in the set
        /// </summary>
        /// <param name="table"></param>
        public bool UpdateFromTable(DataTable table)
        {
            // Returns false for a null table or when any column fails; true otherwise, including a
            // table with no columns or with every column already present.
            bool rs = false;
            if (table == null) return rs;
            rs = true;
            for (int i = 0; i < table.Columns.Count; ++i)
            {
                // A column whose name is already a field, in any letter case, is left as it is.
                if (!Contains(table.Columns[i].ColumnName))
                {
                    try
                    {
                        DataField df = GingerAppManager.CreateDataField(table.Columns[i].DataType);
                        df.RetrieveDataColumn(table.Columns[i]);
                        Add(df);
                    }
                    catch(Exception e)
                    {
                        if (AppManager != null)
                        {
                            AppManager.SendMessage(e, "Error", MessageLevel.warning);
                        }
                        // A failing column is skipped and reported when a manager exists, and it
                        // marks the result false while the loop goes on.
                        rs = false;
                    }
                    
                }
            }
            return rs;
        }

        /// <summary>
        /// Append fields that is missing in the set from object instance
        /// </summary>
        /// <param name="inst"></param>
        public void UpdateFromGingerObject(object inst)
        {
            // Only properties marked with DBReflectedAttribute are read. A name already in the set
            // is not skipped: Merge makes the existing field take the new property's data.
            PropertyInfo[] pis = ReflectionUtils.ExtractPropertiesByAttribute(inst.GetType(), typeof(DBReflectedAttribute));
            foreach (PropertyInfo pi in pis)
            {
                DataField df = GingerAppManager.CreateDataField(pi.PropertyType);
                df.RetrievePropertyInfo(pi);
                Merge(df);
            }
        }
        /// <summary>
        /// Append fields that is missing in the set from object instance type
        /// </summary>
        /// <param name="t"></param>
        public void UpdateFromGingerObjectType(Type t)
        {
            // Same as UpdateFromGingerObject but works from the type, so no instance is needed.
            PropertyInfo[] pis = ReflectionUtils.ExtractPropertiesByAttribute(t, typeof(DBReflectedAttribute));
            foreach (PropertyInfo pi in pis)
            {
                DataField df = GingerAppManager.CreateDataField(pi.PropertyType);
                df.RetrievePropertyInfo(pi);
                Merge(df);
            }

        }

        /// <summary>
        /// Append fields from they will be found in the config set
        /// </summary>
        /// <param name="cdfs"></param>
        public void UpdateFromConfigDataFieldSet(ConfigDataFieldSet cdfs, bool useConfiguratedType = false)
        {
            // With useConfiguratedType and a manager, the manager builds the field from the config
            // entry. If it returns null, or either condition is missing, the field is built from
            // the entry's value type. Either way Merge updates a same-named field instead of
            // adding a second one.
            for (int i = 0; i < cdfs.Count; ++i)
            {
                DataField df;
                if (useConfiguratedType && AppManager != null) {
                    df = AppManager.CreateDataField(cdfs[i]);
                    if (df != null) {
                        Merge(df);
                        continue;
                    }
                }
                df = GingerAppManager.CreateDataField(cdfs[i].ValueType);
                df.RetrieveConfigField(cdfs[i]);
                Merge(df);
            }
        }

        /// <summary>
        /// obtain enabled fields from static type
        /// </summary>
        /// <param name="t"></param>
        public void UpdateFromType(Type t)
        {
            // Needs AppManager. Reads only properties marked with PropertyIsDataFieldAttribute and
            // leaves existing names untouched.
            PropertyInfo[] pis = ReflectionUtils.ExtractPropertiesByAttribute(t, typeof(PropertyIsDataFieldAttribute));
            foreach (PropertyInfo pi in pis)
            {
                if (Contains(pi.Name)) continue;
                DataField df = AppManager.CreateDataField(pi, null);
                Add(df);
            }
        }

        /// <summary>
        /// Appends fields to the datatable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="appendMissingColumns"></param>
        public void MapToDataTable(DataTable table, bool appendMissingColumns = false)
        {
            foreach (DataField df in this)
            {
                // Fields are matched to columns by FieldName. A matched column is updated from the
                // field, and an unmatched field gets a new column only when appendMissingColumns
                // is true. Columns that have no field are left alone.
                int i = table.Columns.IndexOf(df.FieldName);
                if(i >= 0)
                {
                    DataUtils.MapDataFieldToColumn(table.Columns[i], df);
                    continue;
                }
                if(appendMissingColumns)
                {
                    table.Columns.Add(df.ProduceDataColumn());
                }
            }
        }
        #endregion

        /// <summary>
        /// These members hide the List&lt;DataField&gt; ones rather than override them. Code
        /// holding the set as a List&lt;DataField&gt; reaches the base methods, which neither set
        /// FieldSet nor update CalculatedFields.
        /// </summary>
        public new void Add(DataField dataField)
        {
            // A null field is ignored.
            if(dataField == null) return;
            base.Add(dataField);
            // set field link
            dataField.FieldSet = this;
            //PREPARE CALCULATION
            if (dataField.IsCalculating)
            {
                // The index is a Dictionary, so adding a second calculating field whose name
                // matches an indexed one in any letter case throws ArgumentException.
                CalculatedFields.Add(dataField.FieldName, dataField);
            }
        }

        public new void Remove(DataField dataField)
        {
            // The index entry is found by name, so it is dropped whichever field object it holds.
            if(CalculatedFields.ContainsKey(dataField.FieldName))
            {
                CalculatedFields.Remove(dataField.FieldName);
            }
            base.Remove(dataField);
        }

        public void Remove(string fieldName)
        {
            DataField df = Find(fieldName);
            if(df != null)
            {
                Remove(df);
            }
        }

        public new void Clear()
        {
            CalculatedFields.Clear();
            base.Clear();
        }

        /// <summary>
        /// index must be a valid position. The outgoing field's index entry is removed, and the
        /// incoming field is linked to this set and indexed if it calculates. The outgoing field's
        /// FieldSet is not changed here.
        /// </summary>
        public new void Replace(int index, DataField df)
        {
            if (CalculatedFields.ContainsKey(this[index].FieldName))
            {
                CalculatedFields.Remove(this[index].FieldName);
            }
            base[index] = df;
            df.FieldSet = this;
            if (df.IsCalculating)
            {
                CalculatedFields.Add(df.FieldName, df);
            }
        }

        /// <summary>
        /// Builds a fresh table with one column per field in list order, then the primary key from
        /// the fields marked IsKey. For fields Id (key) and Name the table has columns Id and Name
        /// and PrimaryKey {Id}.
        /// </summary>
        public DataTable ProduceTable(string tableName)
        {
            DataTable rs = new DataTable(tableName);
            for (int i = 0; i < Count; i++)
            {
                rs.Columns.Add(this[i].ProduceDataColumn());
            }
            List<DataColumn> primary = new List<DataColumn>();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IsKey)
                {
                    // The key column is looked up by FieldName, so this relies on
                    // ProduceDataColumn naming the column after the field.
                    primary.Add(rs.Columns[this[i].FieldName]);
                }
            }
            rs.PrimaryKey = primary.ToArray();
            return rs;
        }

        /// <summary>
        /// Empties the set and drops the manager; IsManaged keeps its value.
        /// </summary>
        public void Release()
        {
            Clear();
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Retrieves all fields that sending the context
        /// </summary>
        /// <returns></returns>
        public DataFieldSelection GetAppContextSenderFields()
        {
            // Duplicate names keep the first field in list order, and the selection's keys ignore
            // case.
            DataFieldSelection rs = new DataFieldSelection();
            foreach (DataField df in this)
            {
                if (df.IsAppContextSender == false) continue;
                if (!rs.ContainsKey(df.FieldName))
                {
                    rs.Add(df.FieldName, df);
                }
            }
            return rs;
        }

        public string[] GetAppContextSenderFieldNames()
        {
            List<string> rs = new List<string>();
            foreach (DataField df in this)
            {
                if (df.IsAppContextSender == false) continue;
                // Same filter as GetAppContextSenderFields, returned as names in list order with
                // later duplicates, ignoring case, left out.
                if (!rs.Contains(df.FieldName, StringComparer.CurrentCultureIgnoreCase))
                {
                    rs.Add(df.FieldName);
                }
            }
            return rs.ToArray();
        }

        /// <summary>
        /// Fields of other whose names are new here are cloned before being added, so the two sets
        /// do not share those objects. Names already present are merged from other only when
        /// overWrite is true.
        /// </summary>
        public void Join(DataFieldSet other, bool overWrite = false)
        {
            for (int i = 0; i < other.Count; ++i)
            {
                if (Contains(other[i].FieldName))
                {
                    if (overWrite) Merge(other[i]);
                }
                else
                {
                    DataField df = other[i].Clone();
                    Add(df);
                }
            }
        }

        public bool IsManaged
        {
            get
            {
                return _isManaged;
            }
        }

        public bool HasTotal
        {
            get
            {
                return GetHaveTotals();
            }
        }

        public bool HasGlobalContext
        {
            get
            {
                return GetHaveGlobalContextFieldsExist();
            }
        }

        public bool HasVirtualFields
        {
            get
            {
                return GetHaveVirtualFields();
            }
        }

        /// <summary>
        /// The function creates context that corresponds to fields where IsAppContextSender
        /// and extracts appropriate values from the row.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public GingerContext GetGlobalContext(DataRow row)
        {
            // A null row yields an empty context. Each context-sending field contributes its value
            // read from the row, keyed by field name.
            GingerContext rs = new GingerContext();
            if (row == null) return rs;
            foreach (DataField df in this)
            {
                if (df.IsAppContextSender) {
                    rs.Add(df.FieldName, df.GetValue(row));
                }
            }
            return rs;
        }

        /// <summary>
        /// The function creates context that corresponds to fields where IsAppContextSender
        /// and extracts appropriate values from the passed context and so filters it.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public GingerContext GetGlobalContext(IGingerValuesContext context)
        {
            // Filters the given context: only keys that belong to context-sending fields of this
            // set and that the context contains are copied.
            GingerContext rs = new GingerContext();
            if (context == null) return rs;
            foreach (DataField df in this)
            {
                if (df.IsAppContextSender && context.Contains(df.FieldName))
                {
                    rs.Add(df.FieldName, context[df.FieldName]);
                }
            }
            return rs;
        }

        /// <summary>
        /// Joins the display values of the named fields with single spaces, in the order of
        /// fieldNames, skipping names with no field. For names Code, X and Name, where X is unknown
        /// and the display values are A12 and Widget, the result is A12 Widget.
        /// </summary>
        public string GetDisplayString(DataRow row, string[] fieldNames)
        {
            if (row == null)
            {
                return string.Empty;
            }
            StringBuilder rs = new StringBuilder();
            DataField df;
            for(int i = 0; i<fieldNames.Length; ++i)
            {
                df = Find(fieldNames[i]);
                if (df != null)
                {
                    // The space goes only after a value has been written, so none leads the
                    // string.
                    if (rs.Length > 0)
                        rs.Append(" ");
                    rs.Append(df.GetDisplayValueFromRow(row));
                }
                    
            }
            return rs.ToString();
        }

        /// <summary>
        /// Goes through the Sort declared here, so it throws when sorting is locked.
        /// </summary>
        public void SortByOrderRange()
        {
            Sort(compare_fields_by_order_range);
        }

        public DataField GetRowImageField()
        {
            for(int i = 0; i<Count; ++i)
            {
                if(this[i].IsRowImageResource)
                {
                    return this[i];
                }
            }
            return null;
        }

        public void LockSort()
        {
            _lockSort = true;
        }

        public bool Sortable
        {
            get
            {
                return !_lockSort;
            }
        }

        /// <summary>
        /// Throws once LockSort has been called; otherwise this is a List sort, which is not
        /// stable, so fields with equal keys may change places.
        /// </summary>
        public new void Sort(Comparison<DataField> comparison)
        {
            if (!Sortable)
            {
                throw new Exception("Этот набор полей нельзя сортировать");
            }
            base.Sort(comparison);
        }

        public DataField[] GetConditionFields()
        {
            List<DataField> rs = new List<DataField>();
            foreach (DataField df in this)
            {
                if(df.IsCondition)
                {
                    rs.Add(df);
                }
            }
            return rs.ToArray();
        }

        public void SetMainFieldName(string value)
        {
            _mainFieldName = value;
        }

        public DataField GetMainField()
        {
            if(string.IsNullOrWhiteSpace(_mainFieldName))
            {
                return null;
            }

            return Find(_mainFieldName);
        }

        /// <summary>
        /// A blank argument falls back to the stored main field name; any other value is matched
        /// against FieldName, not DataPropertyName.
        /// </summary>
        public DataField GetMainField(string dataProperty)
        {
            if(string.IsNullOrWhiteSpace(dataProperty))
            {
                return GetMainField();
            }
            return Find(dataProperty);
        }

        /// <summary>
        /// Distinct names, ignoring case; the array follows the hash set's enumeration order, which
        /// is not guaranteed to match list order.
        /// </summary>
        public string[] GetFieldNames()
        {
            HashSet<string> hs = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach(DataField df in this)
            {
                hs.Add(df.FieldName);
            }
            return hs.ToArray();
        }

        public bool IsReOrdable
        {
            get
            {
                return GetIsReOrdable();
            }
        }
        
    }
}
