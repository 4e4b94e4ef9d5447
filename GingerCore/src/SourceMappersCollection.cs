/*
 * Holds the source mappers for one source table and drives the import of its rows into a target
 * table. Mappers are created from the editable fields of a target field set, and their mappings
 * are saved to and restored from a semicolon-separated string. A collection is attached to a
 * source DataTable through its ExtendedProperties. CreateTargetTable then walks each source table
 * of a data set, copies the rows that pass validation through the mapped columns, fills defaults
 * and computes calculated fields, optionally logging which source row produced each target row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

namespace GingerCore
{
    public class SourceMappersCollection : List<SourceMapper>
    {
        public static string SOURCE_MAPPER_PROPERTY = "SourceMapper";
        public static string SOURCE_LOG_LIST_PROPERTY = "SourceLogList";


        private void Add(SourceMapper mapper)
        {
            base.Add(mapper);
        }

        private void AddRange(IEnumerable<SourceMapper> collection)
        {
            base.AddRange(collection);
        }

        /// <summary>
        /// Each new mapper knows this collection as its owner.
        /// </summary>
        public SourceMapper Add(DataField df)
        {
            SourceMapper res = new SourceMapper(df, this);
            base.Add(res);
            return res;
        }

        /// <summary>
        /// Returns the first mapper that uses the index, or null.
        /// </summary>
        public SourceMapper GetMapperBySourceIndex(int index)
        {
            foreach (SourceMapper mapper in this)
            {
                if (mapper.IsSource(index))
                {
                    return mapper;
                }
            }
            return null;
        }

        public SourceMapper GetMapperByFieldName(string fname)
        {
            foreach (SourceMapper mapper in this)
            {
                // Field names match ignoring case under the current culture.
                if ((mapper.TargetDataField != null) && (mapper.TargetDataField.FieldName.Equals(fname, StringComparison.CurrentCultureIgnoreCase)))
                {
                    return mapper;
                }
            }
            return null;
        }

        public void RetrieveTargetDataFields(DataFieldSet dfs)
        {
            for (int i = 0; i < dfs.Count; i++)
            {
                // Only editable fields of the listed value types get a mapper, and the field set
                // order is kept.
                if (dfs[i].Editable)
                {
                    if ( // only valid data types
                        (dfs[i].ValueType == GingerValueType.gUnknown) ||
                        (dfs[i].ValueType == GingerValueType.gDecimal) ||
                        (dfs[i].ValueType == GingerValueType.gInt) ||
                        (dfs[i].ValueType == GingerValueType.gDateTime)
                        )
                    {
                        Add(dfs[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Every mapper is checked, mapped or not. An unmapped single mapper yields null, which is
        /// invalid unless the field allows DBNull, so one unmapped field without null support
        /// rejects every row.
        /// </summary>
        public bool IsValid(DataRow row)
        {
            foreach (SourceMapper mapper in this)
            {
                object val = mapper.GetMappedValue(row);
                if (!mapper.IsValid(val))
                {
                    return false;
                }
            }
            return true;
        }
        public int SourceTableIndex { get; set; }

        /// <summary>
        /// 0 means no code page; GetSerializeString writes it only when it is non-zero.
        /// </summary>
        public int CodePage { get; set; }

        /// <summary>
        /// Example: SourceTableIndex 0, CodePage 1251 and mapped fields Name and Price give
        /// "SourceTableIndex=0;CodePage=1251;Name=1,4;Price=3". With CodePage 0 the result has ";;"
        /// before Name, which SetSerializeString skips as an empty entry. Unmapped mappers are left
        /// out.
        /// </summary>
        public string GetSerializeString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SourceTableIndex=");
            sb.Append(SourceTableIndex);
            sb.Append(";");  // Separator!
            if (CodePage!=0)
            {
                sb.Append("CodePage=");
                sb.Append(CodePage);
            }
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Mapped)
                {
                    sb.Append(";"); // Separator!
                    sb.Append(this[i].GetSerializeString());

                }
            }
            return sb.ToString();
        }

        public void SetSerializeString(string value)
        {
            // An empty string clears every mapper but keeps SourceTableIndex and CodePage.
            if (string.IsNullOrEmpty(value))
            {
                // Clear all
                foreach (SourceMapper mapper in this)
                {
                    mapper.ClearSourceIndexes();
                }
                return;
            }
            // Each entry is either a setting or one mapper's "Field=indexes" text. Mappers not
            // named in the string keep their current indexes, and names that match no mapper are
            // ignored.
            string[] words = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].StartsWith("SourceTableIndex"))
                {
                    // The value is whatever follows the first '='; a value that fails to parse
                    // leaves the setting unchanged.
                    if (int.TryParse(words[i].Substring(words[i].IndexOf("=") + 1), out int stid))
                    {
                        SourceTableIndex = stid;
                    }
                    continue;
                }
                if (words[i].StartsWith("CodePage"))
                {
                    if (int.TryParse(words[i].Substring(words[i].IndexOf("=") + 1), out int cpg))
                    {
                        CodePage = cpg;
                    }
                    continue;
                }
                string fieldName = words[i].Split('=')[0];
                SourceMapper mapper = GetMapperByFieldName(fieldName);
                if (mapper != null)
                {
                    mapper.SetSerializeString(words[i]);
                }
            }
        }
        public bool MappingExists()
        {
            foreach (SourceMapper mapper in this)
            {
                if (mapper.Mapped)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mappers without a target field, and fields not marked required, are skipped; a single
        /// unmapped required field makes the whole collection unusable for CreateTargetTable.
        /// </summary>
        public bool IsAllRequiedMapped()
        {
            foreach (SourceMapper mapper in this)
            {
                if (mapper.TargetDataField != null)
                {
                    if (mapper.TargetDataField.Requied)
                    {
                        if (!mapper.Mapped)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Errors on every row are cleared first so that results from an earlier check do not
        /// linger. Each mapped mapper then sets a column error where validation fails, and the
        /// result is 1 if any row got an error, else 0.
        /// </summary>
        public int CheckErrors(DataTable source)
        {
            // Return 1 if any row has errors, otherwise 0
            int res = 0;
            for (int i = 0; i < source.Rows.Count; i++)
            {
                // Clear rows marked with errors for further recheck
                source.Rows[i].ClearErrors();
                foreach (SourceMapper mapper in this)
                {
                    if (mapper.Mapped)
                    {
                        mapper.CheckForErrors(source.Rows[i]);
                        if (source.Rows[i].HasErrors)
                        {
                            res = 1;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Lists the rows that carry any error, as set by CheckErrors.
        /// </summary>
        public DataRow[] GetErros(DataTable source)
        {
            List<DataRow> list = new List<DataRow>();
            for (int i = 0; i < source.Rows.Count; i++)
            {
                if (source.Rows[i].HasErrors)
                {
                    list.Add(source.Rows[i]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Transfers matched columns between data tables
        /// </summary>
        public void Transfer(DataTable source, DataTable target)
        {
            // Rows that fail IsValid are skipped without any message. Values are written by field
            // name, so the target needs a column for each mapped field.
            for (int i = 0; i < source.Rows.Count; i++)
            {
                if (IsValid(source.Rows[i]))
                {
                    DataRow row = target.NewRow();
                    foreach (SourceMapper mapper in this)
                    {
                        if (mapper.Mapped)
                        {
                            var value = mapper.GetMappedValue(source.Rows[i]);
                            row[mapper.TargetDataField.FieldName] = value;
                        }
                    }
                    target.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Transfers matched columns between data tables and logs rows mapping
        /// </summary>

        public void TransferWithLog(DataTable source, DataTable target, SourceTargetRowsLogItemsList logList)
        {
            // Works like Transfer, but decimal fields are parsed again with ExtractPrice, and a
            // null or unparsable value drops the row from the target. The log entry is still added
            // for such a row, so its target row is a detached row that is not in the table.
            for (int i = 0; i < source.Rows.Count; i++)
            {
                if (IsValid(source.Rows[i]))
                {
                    DataRow row = target.NewRow();
                    bool priceError = false;
                    foreach (SourceMapper mapper in this)
                    {
                        if (mapper.Mapped)
                        {
                            var value = mapper.GetMappedValue(source.Rows[i]);
                            if (mapper.TargetDataField.DataType.Equals(typeof(decimal)))
                            {
                                if (value == null)
                                {
                                    priceError = true;
                                }
                                else
                                {
                                    if (ValueUtils.ExtractPrice(value.ToString(), out decimal price))
                                    {
                                        row[mapper.TargetDataField.FieldName] = price;
                                    }
                                    else
                                    {
                                        priceError = true;
                                    }
                                }
                            }
                            else
                            {
                                row[mapper.TargetDataField.FieldName] = value;
                            }
                        }
                    }
                    if (!priceError)
                    {
                        target.Rows.Add(row);
                    }
                    if (logList != null)
                    {
                        logList.Add(row, source.Rows[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Only unlocked fields become columns. A source table takes part only if a mapping
        /// collection is attached to it and all of that collection's required fields are mapped.
        /// </summary>
        public static DataTable CreateTargetTable(
            DataSet sourceDataSet, DataFieldSet targetFields,
            GingerContext defaultValuesContext = null,
            SourceTargetRowsLogItemsList logList = null)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < targetFields.Count; i++)
            {
                if (!targetFields[i].Locked)
                {
                    table.Columns.Add(targetFields[i].FieldName, targetFields[i].DataType);
                }
            }
            // Add all tables from source!
            foreach (DataTable source in sourceDataSet.Tables)
            {
                SourceMappersCollection colMap = GetMappers(source);
                if (colMap != null)
                {
                    if (colMap.IsAllRequiedMapped())
                    {
                        // Exists a valid mapping collection!
                        if (logList == null)
                        {
                            colMap.Transfer(source, table);
                        }
                        else
                        {
                            colMap.TransferWithLog(source, table, logList);
                        }
                    }
                }
            }
            // Fill default Value Fields     
            if (defaultValuesContext != null)
            {
                // Defaults fill only the cells still null after the transfer and skip calculated
                // fields; this runs before the calculation pass, so calculated values see the
                // filled defaults.
                foreach (DataField df in targetFields)
                {
                    if (!df.IsCalculating)
                    {
                        int index = table.Columns.IndexOf(df.FieldName);
                        if (index >= 0)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                if (row.IsNull(index))
                                {
                                    row[index] = defaultValuesContext.GetValueOrDBNull(df.FieldName);
                                }
                            }
                        }
                    }
                }
            }
            // Make calculated fileds
            foreach (DataField df in targetFields)
            {
                if (df.IsCalculating)
                {
                    int index = table.Columns.IndexOf(df.FieldName);
                    if (index >= 0)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            // Each calculated cell is computed from a context built over its own
                            // row.
                            row[index] = df.GetCalculatedValue(new GingerContext(row));
                        }
                    }
                }

            }
            return table;
        }

        /// <summary>
        /// Child elements are named by prefix plus array position, so the prefix "Map" gives Map0,
        /// Map1 and so on, each holding one collection's serialized string.
        /// </summary>
        public static XmlDocument GetXML(SourceMappersCollection[] collections, string rootNodeName, string elementPrefix)
        {
            // with prefix named Elemente!!!
            XmlDocument res = new XmlDocument();
            XmlElement root = res.CreateElement(rootNodeName);
            res.AppendChild(root);
            for (int i = 0; i < collections.Length; i++)
            {
                XmlNode node = res.CreateNode(XmlNodeType.Element, elementPrefix + i.ToString(), string.Empty); ;
                node.InnerText = collections[i].GetSerializeString();
                root.AppendChild(node);
            }
            return res;
        }


        /// <summary>
        /// Looks for the element whose name is the prefix plus this collection's SourceTableIndex,
        /// so it matches GetXML output only when the array position equals that index. It returns
        /// false and changes nothing when no element matches, and searches the document itself when
        /// it has no root element.
        /// </summary>
        public static bool ReadSettings(SourceMappersCollection collection, XmlDocument doc, string elementPrefix)
        {
            foreach (XmlNode child in (doc.DocumentElement ?? (XmlNode)doc).ChildNodes)
            {
                if (child.Name.Equals(elementPrefix + collection.SourceTableIndex.ToString()))
                {
                    collection.SetSerializeString(child.InnerText);
                    return true;
                }
            }
            return false;
        }

        public static void ClearMapping(DataTable table)
        {
            if (table.ExtendedProperties.Contains(SOURCE_MAPPER_PROPERTY))
            {
                table.ExtendedProperties.Remove(SOURCE_MAPPER_PROPERTY);
            }
        }

        /// <summary>
        /// Returns the collection stored under SOURCE_MAPPER_PROPERTY, or null when the table has
        /// none or the stored object is of another type.
        /// </summary>
        public static SourceMappersCollection GetMappers(DataTable tbl)
        {
            if (tbl.ExtendedProperties.Contains(SOURCE_MAPPER_PROPERTY))
            {
                return tbl.ExtendedProperties[SOURCE_MAPPER_PROPERTY] as SourceMappersCollection;
            }
            return null;
        }

        public static void ClearMapping(DataSet ds)
        {
            foreach (DataTable tbl in ds.Tables)
            {
                ClearMapping(tbl);
            }
        }
    }
}
