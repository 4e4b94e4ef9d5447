/*
 * Maps the columns of one table in a DataSet onto offer fields and reads field values from its
 * rows. The constructor asks each field of an OfferRowsCollection for a column-info object, keeps
 * them in InfoList, exposes the built-in kinds through typed properties, and indexes custom kinds
 * by their internal mapping ID. Each info object holds an ordered list of source column indexes:
 * single infos keep at most one, and multi-source infos join their cells with spaces. The mapping
 * can be saved to and restored from a semicolon-separated string. Rows are accepted only when they
 * have a nonzero price and a non-empty name.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RaltaTec
{
    /// <summary>
    /// Owns the info objects for one offer source, plus the chosen table index and code page, and
    /// answers which info is mapped to which column.
    /// </summary>
    public class OfferSourceColumnMapper
    {
        /// <summary>
        /// Holds the info objects in field order; lookups that scan this list return the earliest
        /// match.
        /// </summary>
        public readonly List<OfferColumnInfoBase> InfoList = new List<OfferColumnInfoBase>();

        /// <summary>
        /// Index into DataSet.Tables; -1 means no table is chosen, and GetAvailableRows then
        /// returns no rows.
        /// </summary>
        public int SourceTableIndex { get; set; } = -1;        
        /// <summary>
        /// Only stored and round-tripped through the serialize string here; -1 is the starting
        /// value.
        /// </summary>
        public int ColumnOrderIndex { get; set; } = -1;
        
        //mappingID -> OfferColumnInfoBase
        Dictionary<int, OfferColumnInfoBase> _indexInfoList = new Dictionary<int, OfferColumnInfoBase>();

        /// <summary>
        /// Fields whose ProduceMappingColumnInfo returns null get no info and can never be mapped.
        /// </summary>
        public OfferSourceColumnMapper(OfferRowsCollection collection)
        {
            for (int i = 0; i < collection.FieldsCount; i++)
            {
                OfferColumnInfoBase cif = collection.GetField(i).ProduceMappingColumnInfo();
                if (cif != null)
                {
                    InfoList.Add(cif);
                }
            }        
                                     
            // Second pass sorts infos by kind; if two infos share a built-in kind, the later one
            // in InfoList wins the typed property.
            for (int i = 0; i < InfoList.Count; i++)
            {
                if(InfoList[i].ColumnType == OfferColumnType.barCode)
                {
                    BarCode = (OfferColumnInfoBarCode)InfoList[i];
                }
                else if (InfoList[i].ColumnType == OfferColumnType.comment)
                {
                    Comment = (OfferColumnInfoComment)InfoList[i];
                }
                else if (InfoList[i].ColumnType == OfferColumnType.nativeID)
                {
                    NativeID = (OfferColumnInfoNativeID)InfoList[i];
                }
                else if (InfoList[i].ColumnType == OfferColumnType.nativeName)
                {
                    NativeName = (OfferColumnInfoNativeName)InfoList[i];
                }
                else if (InfoList[i].ColumnType == OfferColumnType.nativePrice)
                {
                    NativePrice = (OfferColumnInfoNativePrice)InfoList[i];
                }
                else if (InfoList[i].ColumnType == OfferColumnType.custom)
                {
                    OfferColumnInfoCustom customInfo = (OfferColumnInfoCustom)(InfoList[i]);
                    // Dictionary.Add throws ArgumentException if two custom fields share an
                    // InternalMappingID.
                    _indexInfoList.Add(customInfo.Config.InternalMappingID, customInfo);
                }
            }            
        }
        //Properties        
        public int CodePage { get; set; }

        /// <summary>
        /// Stays null when the collection produced no info of this kind, so callers such as
        /// GetAvailableRows need NativeName and NativePrice to exist.
        /// </summary>
        public OfferColumnInfoNativeID NativeID { get; }
        public OfferColumnInfoNativeName NativeName { get;  }
        public OfferColumnInfoBarCode BarCode { get;  }
        public OfferColumnInfoNativePrice NativePrice { get; }
        public OfferColumnInfoComment Comment { get; }
        //Methods

        #region Serialize deserialize

        private OfferColumnInfoBase GetInfoByElement(string element)
        {
            // Uses the text before the first '=' as the name and compares it to DataPropertyName
            // case-insensitively under the current culture; an element without '=' matches
            // nothing.
            int separatorIndex = element.IndexOf("=");
            if (separatorIndex < 0) { return null; }
            string dpName = element.Substring(0,separatorIndex);
            for (int i = 0; i < InfoList.Count; i++)
            {
                if(InfoList[i].DataPropertyName.Equals(dpName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return InfoList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Builds e.g. "SourceTableIndex=0;ColumnOrderIndex=-1;CodePage=1251;nativeName=2,5" with
        /// the three header keys first, then one element per info that has at least one source
        /// index, in InfoList order.
        /// </summary>
        public string GetSerializeString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SourceTableIndex=");
            sb.Append(SourceTableIndex);
            sb.Append(";");
            sb.Append("ColumnOrderIndex=");
            sb.Append(ColumnOrderIndex);
            sb.Append(";");
            sb.Append("CodePage=");
            sb.Append(CodePage);
            for (int i = 0; i < InfoList.Count; i++)
            {
                // Unmapped infos are left out, so restoring the string leaves them as they were
                // rather than clearing them.
                if(InfoList[i].HaveSource())
                {
                    sb.Append(";");
                    sb.Append(InfoList[i].GetSerializeString());
                }
            }            
            return sb.ToString();
        }

        public void SetSerializeString(string value)
        {            
            // Empty segments are dropped, so ";;" or a trailing ';' is harmless; header values
            // that fail int.TryParse leave the current property unchanged.
            string[] elements = value.Split(new char[] { ';'}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < elements.Length; i++)
            {
                // A prefix match on the key, so anything starting with the key text is read as the
                // header value after the first '='.
                if(elements[i].StartsWith("SourceTableIndex"))
                {
                    int parsed;
                    if(int.TryParse(elements[i].Substring(elements[i].IndexOf("=")+1), out parsed))
                    {
                        SourceTableIndex = parsed;
                    }
                }
                else if (elements[i].StartsWith("ColumnOrderIndex"))
                {
                    int parsed;
                    if (int.TryParse(elements[i].Substring(elements[i].IndexOf("=") + 1), out parsed))
                    {
                        ColumnOrderIndex = parsed;
                    }
                }
                else if (elements[i].StartsWith("CodePage"))
                {
                    int parsed;
                    if (int.TryParse(elements[i].Substring(elements[i].IndexOf("=") + 1), out parsed))
                    {
                        CodePage = parsed;
                    }
                }
                else
                {
                    // Any other segment goes to the info whose DataPropertyName matches its name;
                    // segments that match no info are ignored.
                    OfferColumnInfoBase csi = GetInfoByElement(elements[i]);
                    if(csi != null)
                    {
                        csi.SetSerializeString(elements[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Checks only that there are at least two non-empty segments; a string from
        /// GetSerializeString always has three header segments and passes.
        /// </summary>
        public static bool TestSerializeString(string value)
        {
            string[] elements = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (elements.Length < 2) return false;
            return true;
        }
        #endregion


        //Info methods
        virtual public OfferColumnInfoBase[] GetAllInfos()
        {
            return InfoList.ToArray();
        }

        /// <summary>
        /// Returns the first info in InfoList order whose mapping contains the column, or null; if
        /// two infos share a column, the earlier one is reported.
        /// </summary>
        public OfferColumnInfoBase GetMappedInfo(int columnIndex)
        {
            for (int i = 0; i < InfoList.Count; i++)
            {
                if(InfoList[i].IsMapped(columnIndex))
                {
                    return InfoList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A single info is emptied before the new index goes in, so it ends up mapped only to
        /// columnIndex; a multi-source info gets columnIndex added after its existing indexes.
        /// </summary>
        public void SetMappedInfo(OfferColumnInfoBase info, int columnIndex)
        {
            if(info.Single)
            {
                info.ClearMapping();
            }
            info.SetSourceIndex(columnIndex);
        }
               
        /// <summary>
        /// Returns an empty list when the table index is out of range, NativeName is unmapped, or
        /// the price column is outside the table's columns.
        /// </summary>
        public List<DataRow> GetAvailableRows (DataSet source)
        {            
            List<DataRow> ret = new List<DataRow>();
            if(SourceTableIndex < 0 || SourceTableIndex >= source.Tables.Count)
            {
                return ret;
            }
            if(NativeName.SourceIndex < 0)
            {
                return ret;
            }
            if(NativePrice.SourceIndex < 0 || NativePrice.SourceIndex >= source.Tables[SourceTableIndex].Columns.Count)
            {
                return ret;
            }

            for (int i = 0; i < source.Tables[SourceTableIndex].Rows.Count; i++)
            {
                DataRow v = source.Tables[SourceTableIndex].Rows[i];
                // The price is parsed from the cell's text, so an unparsable or empty cell gives 0
                // and the row is skipped along with rows priced at exactly 0.
                if(NativePrice.GetPrice(v[NativePrice.SourceIndex].ToString()) == 0){ continue; }
                // The name is built by NativeName.GetNativeName, so a multi-column name is empty
                // only when all its mapped cells are null, DBNull or out of range.
                if(string.IsNullOrEmpty(NativeName.GetNativeName(v))) { continue; }
                ret.Add(v);
            }
            return ret;
        }

        /// <summary>
        /// Applies the same accept rule as GetAvailableRows to one row, but reads the price through
        /// GetPrice(DataRow), which returns a decimal cell value as is.
        /// </summary>
        public bool IsRowValid(DataRow row)
        {
            if (NativePrice.SourceIndex < 0 || NativePrice.SourceIndex >= row.Table.Columns.Count)
            {
                return false;
            }
            if (NativePrice.SourceIndex < 0)
            {
                return false;
            }
            if (NativePrice.GetPrice(row) == 0) { return false; }
            if (string.IsNullOrEmpty(NativeName.GetNativeName(row))) { return false; }
            return true;
        }

        /// <summary>
        /// Collects the infos whose Requied flag is set: NativeName and NativePrice, plus custom
        /// infos whose config does not allow empty values.
        /// </summary>
        public OfferColumnInfoBase[] GetRequiedInfos()
        {
            List<OfferColumnInfoBase> ret = new List<OfferColumnInfoBase>();
            OfferColumnInfoBase[] infos = GetAllInfos();            
            for (int i = 0; i < infos.Length; i++)
            {
                if(infos[i].Requied)
                {
                    ret.Add(infos[i]);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// True when every required info has at least one source index; with no required infos it
        /// returns true.
        /// </summary>
        public bool IsAllRequiedMapped()
        {
            var required = GetRequiedInfos();
            foreach (var item in required)
            {
                if(item.SourceIndex < 0) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Clears mappings that point past the table's last column, using each info's own
        /// ValidateIndex rule.
        /// </summary>
        public void ValidateIndexes(DataTable source)
        {
            for (int i = 0; i < InfoList.Count; i++)
            {
                InfoList[i].ValidateIndex(source);
            }
        }

        /// <summary>
        /// True as soon as any info has a source index; false when InfoList is empty.
        /// </summary>
        public bool HaveMappingInfos()
        {
            for (int i = 0; i < InfoList.Count; i++)
            {
                if (InfoList[i].HaveSource()) return true;
            }
            return false;
        }

        /// <summary>
        /// Custom infos are searched first, so a custom InternalMappingID equal to one of the
        /// OfferServiceBase MN_ values hides that built-in info. An ID that matches neither gives
        /// null, and a matched built-in property can itself be null.
        /// </summary>
        public OfferColumnInfoBase GetMappingColumnInfo(int mappingID)
        {
            if(_indexInfoList.ContainsKey(mappingID))
            {
                return _indexInfoList[mappingID];
            }
            else
            {
                if(mappingID == OfferServiceBase.MN_BARCODE)
                {
                    return BarCode;
                }
                if (mappingID == OfferServiceBase.MN_COMMENT)
                {
                    return Comment;
                }
                if (mappingID == OfferServiceBase.MN_NATIVE_ID)
                {
                    return NativeID;
                }
                if (mappingID == OfferServiceBase.MN_NATIVE_NAME)
                {
                    return NativeName;
                }
                if (mappingID == OfferServiceBase.MN_NATIVE_PRICE)
                {
                    return NativePrice;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetMappedInfo, reduced to whether any info claims the column.
        /// </summary>
        public bool IsMappedByData(int columnIndex)
        {
            for (int i = 0; i < InfoList.Count; i++)
            {
                if(InfoList[i].IsMapped(columnIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops every info's column indexes; SourceTableIndex, ColumnOrderIndex and CodePage keep
        /// their values.
        /// </summary>
        public void Clear()
        {
            foreach (var item in InfoList)
            {
                item.ClearMapping();
            } 
        }
        
    }

    /// <summary>
    /// Base for one offer field's column mapping: subclasses fix its kind, whether it takes one or
    /// several source columns, whether it may be empty, and its property name, while this class
    /// manages the list of source indexes and its text form.
    /// </summary>
    public abstract class OfferColumnInfoBase
    {
        private string _displayName = string.Empty;
        /// <summary>
        /// Ordered source column indexes; the first entry is what SourceIndex reports, and single
        /// infos never hold more than one because SetSourceIndex replaces it.
        /// </summary>
        protected List<int> sourceColumnIndexList = new List<int>();

        public int SourceIndex { get { return GetSourceIndex(); } }
        public OfferColumnType ColumnType { get { return GetColumnType(); } }
        public bool Single { get { return GetSingle(); } }
        public bool AllowEmpty { get { return GetAllowEmpty(); } }
        public bool Requied { get { return GetRequied(); } }
        public string DataPropertyName { get { return GetDataPropertyName(); } }
        /// <summary>
        /// The setter only takes effect where GetDisplayName is not overridden; an empty value
        /// falls back to the ColumnType name.
        /// </summary>
        public string DisplayName { get { return GetDisplayName(); } set { _displayName = value; } }

        protected abstract OfferColumnType GetColumnType();
        protected abstract bool GetSingle();
        protected abstract bool GetAllowEmpty();
        protected abstract bool GetRequied();
        protected abstract string GetDataPropertyName();
        protected virtual string GetDisplayName()
        {
            if (string.IsNullOrEmpty(_displayName))
            {
                return ColumnType.ToString();
            }
            return _displayName;
        }

        /// <summary>
        /// Returns -1 when nothing is mapped, which the range checks elsewhere treat as unmapped.
        /// </summary>
        protected int GetSourceIndex()
        {
            if (sourceColumnIndexList.Count == 0)
            {
                return -1;
            }
            return sourceColumnIndexList[0];
        }
        public void ClearSourceIndexes()
        {
            sourceColumnIndexList.Clear();
        }
        public bool HaveSource()
        {
            return sourceColumnIndexList.Count > 0;
        }

        /// <summary>
        /// The first index is always appended; after that a single info overwrites slot 0, e.g. [3]
        /// then 7 gives [7], while a multi-source info appends, e.g. [3] then 7 gives [3,7], even
        /// when the value is already in the list.
        /// </summary>
        public void SetSourceIndex(int value)
        {
            if (sourceColumnIndexList.Count == 0)
            {
                sourceColumnIndexList.Add(value);
                return;
            }

            if (Single)
            {
                sourceColumnIndexList[0] = value;
            }
            else
            {                
                sourceColumnIndexList.Add(value);
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence, so an index added twice to a multi-source
        /// info stays mapped once.
        /// </summary>
        public void RemoveSourceIndex(int value)
        {
            if (sourceColumnIndexList.Contains(value))
            {
                sourceColumnIndexList.Remove(value);
            }
        }

        /// <summary>
        /// The name written before '=' in GetSerializeString; built-in kinds use their ColumnType
        /// name, while custom infos override it.
        /// </summary>
        protected virtual string GetSerializeName()
        {
            return ColumnType.ToString();
        }

        /// <summary>
        /// Writes the name, '=', then the indexes comma-joined in list order, e.g. "comment=4,6";
        /// with no indexes it writes "comment=".
        /// </summary>
        public virtual string GetSerializeString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetSerializeName());            
            sb.Append("=");
            for (int i = 0; i < sourceColumnIndexList.Count; i++)
            {
                if(i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(sourceColumnIndexList[i]);
            }            
            return sb.ToString();
        }

        /// <summary>
        /// Mapping is cleared first, so even a malformed element leaves the info unmapped. The
        /// element must split into exactly two parts on '='. Each comma-separated integer goes
        /// through SetSourceIndex and non-integers are skipped, so "nativePrice=3,4" on a single
        /// info ends with [4].
        /// </summary>
        public virtual void SetSerializeString(string element)
        {
            ClearSourceIndexes();
          
            if (string.IsNullOrEmpty(element))
            {
                return;
            }
            string[] args = element.Split(new char[] { '=' });
            if(args.Length != 2)
            {
                return;
            }
            var indexes = args[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in indexes)
            {
                int val;
                if (int.TryParse(item, out val))
                {
                    SetSourceIndex(val);
                }
            }
        }

        /// <summary>
        /// For a single info only the first index exists, so comparing with SourceIndex is enough;
        /// multi-source infos also search the whole list.
        /// </summary>
        public bool IsMapped(int columnIndex)
        {
            if (SourceIndex == columnIndex)
            {
                return true;
            }
            if (!Single)
            {
                if (sourceColumnIndexList.Contains(columnIndex))
                {
                    return true;
                }
            }
            return false;
        }
        public void ClearMapping()
        {
            sourceColumnIndexList.Clear();
        }

        /// <summary>
        /// The base rule checks only the first index; SourceIndex -1 never exceeds Count - 1, so
        /// unmapped infos are left alone.
        /// </summary>
        public virtual void ValidateIndex(DataTable source)
        {
            if(SourceIndex > source.Columns.Count - 1)
            {
                ClearMapping();
            }            
        }
        
    }

    /// <summary>
    /// Optional, single-column native identifier of an offer row.
    /// </summary>
    public class OfferColumnInfoNativeID : OfferColumnInfoBase
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.nativeID;
        }
        protected override bool GetAllowEmpty() { return true; }
        protected override bool GetSingle()
        {
            return true;
        }
        protected override bool GetRequied() { return false; }
        
        protected override string GetDataPropertyName()
        {
            return OfferServiceBase.DN_NATIVE_ID;
        }

        /// <summary>
        /// Returns an empty string when unmapped or when the column is past the row's table; a
        /// DBNull cell also gives an empty string through ToString.
        /// </summary>
        public string GetNativeID(DataRow row)
        {
            if(SourceIndex < 0 || SourceIndex >= row.Table.Columns.Count)
            {
                return string.Empty;
            }
            return row[SourceIndex].ToString();
        }
        
    }

    /// <summary>
    /// Required, multi-source name: several columns can be combined into one name.
    /// </summary>
    public class OfferColumnInfoNativeName : OfferColumnInfoBase
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.nativeName;
        }
        protected override bool GetAllowEmpty() { return false; }        
        protected override bool GetSingle()
        {
            return false;
        }
        protected override bool GetRequied() { return true; }

        protected override string GetDataPropertyName()
        {
            return OfferServiceBase.DN_NATIVE_NAME;
        }

        public int[] SourceIndexes
        {
            get { return sourceColumnIndexList.ToArray(); }
        }
                
        /// <summary>
        /// With exactly one index the raw cell text is returned; with zero or several indexes the
        /// non-null cells are joined with single spaces. For example, indexes [1,2,3] over "Acme",
        /// DBNull and "Bolt" give "Acme Bolt", and an empty list gives "".
        /// </summary>
        public string GetNativeName(DataRow row)
        {
            if(sourceColumnIndexList.Count == 1)
            {
                if (sourceColumnIndexList[0] >= row.Table.Columns.Count)
                {
                    return string.Empty;
                }
                return row[sourceColumnIndexList[0]].ToString();
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < sourceColumnIndexList.Count; i++)
                {
                    if(sourceColumnIndexList[i] < row.Table.Columns.Count)
                    {
                        object o = row[sourceColumnIndexList[i]];
                        if(!ValueUtils.IsNullOrDBNull(o))
                        {
                            if(sb.Length > 0)
                            {
                                sb.Append(" ");
                            }
                            sb.Append(o);
                        }
                    }
                }
                return sb.ToString();
            }            
        }
        /// <summary>
        /// Same rule over an already split line of text cells, where null or empty strings are
        /// skipped instead of DBNull.
        /// </summary>
        public string GetNativeName(string[] cells)
        {
            if (sourceColumnIndexList.Count == 1)
            {
                if (sourceColumnIndexList[0] >= cells.Length)
                {
                    return string.Empty;
                }
                return cells[sourceColumnIndexList[0]];
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < sourceColumnIndexList.Count; i++)
                {
                    if (sourceColumnIndexList[i] < cells.Length)
                    {
                        string o = cells[sourceColumnIndexList[i]];
                        if (!string.IsNullOrEmpty(o))
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(" ");
                            }
                            sb.Append(o);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Any out-of-range index clears the whole name mapping, not just that index.
        /// </summary>
        public override void ValidateIndex(DataTable source)
        {
            for (int i = 0; i < sourceColumnIndexList.Count; i++)
            {
                if (sourceColumnIndexList[i] >= source.Columns.Count)
                {
                    ClearMapping();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Optional, single-column barcode.
    /// </summary>
    public class OfferColumnInfoBarCode : OfferColumnInfoBase
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.barCode;
        }
        protected override bool GetAllowEmpty() { return true; }        
        protected override bool GetSingle()
        {
            return true;
        }
        protected override bool GetRequied() { return false; }

        protected override string GetDataPropertyName()
        {
            return OfferServiceBase.DN_BARCODE;
        }
        
        /// <summary>
        /// Same contract as GetNativeID: empty string when unmapped or out of range.
        /// </summary>
        public string GetBarCode(DataRow row)
        {
            if (SourceIndex < 0 || SourceIndex >= row.Table.Columns.Count)
            {
                return string.Empty;
            }
            return row[SourceIndex].ToString();
        }        
    }

    /// <summary>
    /// Required, single-column price; a value of 0 is read elsewhere as "no usable price".
    /// </summary>
    public class OfferColumnInfoNativePrice : OfferColumnInfoBase
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.nativePrice;
        }
        protected override bool GetAllowEmpty() { return false; }      

        protected override bool GetSingle()
        {
            return true;
        }
        
        protected override bool GetRequied() { return true; }

        protected override string GetDataPropertyName()
        {
            return OfferServiceBase.DN_NATIVE_PRICE;
        }

        /// <summary>
        /// Relies on ValueUtils.ExtractPrice and returns 0 when it fails, so a failed parse and a
        /// real zero price look the same.
        /// </summary>
        public decimal GetPrice(string source)
        {
            decimal value;
            if (ValueUtils.ExtractPrice(source, out value))
            {
                return value;
            }
            return 0;
        }
        /// <summary>
        /// A decimal cell is returned directly; any other non-null cell is turned into text and
        /// parsed, and unmapped, out-of-range, null or DBNull cells give 0.
        /// </summary>
        public decimal GetPrice(DataRow row)
        {
            if (SourceIndex < 0 || SourceIndex >= row.Table.Columns.Count)
            {
                return 0;
            }
            object o = row[SourceIndex];
            
            if (ValueUtils.IsNullOrDBNull(o))
            {
                return 0;
            }
            if (o is decimal)
            {
                return (decimal)o;
            }
            else
            {
                return GetPrice(o.ToString());
            }           
        }
    }

    /// <summary>
    /// Optional comment that may join several columns.
    /// </summary>
    public class OfferColumnInfoComment : OfferColumnInfoBase
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.comment;
        }
        protected override bool GetAllowEmpty() { return true; }
        
        protected override bool GetSingle()
        {
            return false;
        }
        
        protected override bool GetRequied() { return false; }

        protected override string GetDataPropertyName()
        {
            return OfferServiceBase.DN_COMMENT;
        }

        /// <summary>
        /// As with the name, one column past the table clears every comment index.
        /// </summary>
        public override void ValidateIndex(DataTable source)
        {
            for (int i = 0; i < sourceColumnIndexList.Count; i++)
            {
                if (sourceColumnIndexList[i] >= source.Columns.Count)
                {
                    ClearMapping();
                    return;
                }
            }
        }

        /// <summary>
        /// Joins all in-range, non-null cells with single spaces and never returns the raw single
        /// cell, so one mapped column gives that cell's text and no mapping gives "".
        /// </summary>
        public string GetComment(DataRow row)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sourceColumnIndexList.Count; i++)
            {
                if (sourceColumnIndexList[i] < row.Table.Columns.Count)
                {
                    object o = row[sourceColumnIndexList[i]];
                    if (!ValueUtils.IsNullOrDBNull(o))
                    {
                        if(sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        sb.Append(o);
                    }
                }
            }
            return sb.ToString();
        }
    }
    /// <summary>
    /// Field defined by a ConfigOfferRowField; its kind flags, caption and property name all come
    /// from that config, and the mapper indexes it by Config.InternalMappingID.
    /// </summary>
    public class OfferColumnInfoCustom : OfferColumnInfoBase
    {
        private ConfigOfferRowField _config=null;
        public OfferColumnInfoCustom(ConfigOfferRowField configField)
        {
            _config = configField;
        }
        /// <summary>
        /// Builds a config from a data field; AllowEmpty is set to the opposite of Requied, so
        /// GetRequied reports the field's own Requied value.
        /// </summary>
        public OfferColumnInfoCustom(OfferRowDataField df)
        {
            _config = new ConfigOfferRowField(df.Service, df.FieldName, df.InternalMappingID);
            _config.SingleSource = df.SingleSource;
            _config.UseForSourceMapper = true;
            _config.AllowEmpty = !df.Requied;
            _config.Caption = df.Caption;
            _config.SingleSource = df.SingleSource;
        }
        protected override bool GetAllowEmpty()
        {
            return _config.AllowEmpty;
        }
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.custom;
        }
        protected override bool GetRequied()
        {
            return !_config.AllowEmpty;
        }
        protected override bool GetSingle()
        {
            return _config.SingleSource;
        }
        /// <summary>
        /// Returns the config caption, so a value assigned through DisplayName is not shown for
        /// custom infos.
        /// </summary>
        protected override string GetDisplayName()
        {
            return _config.Caption;
        }
        protected override string GetDataPropertyName()
        {
            return _config.DataPropertyName;
        }

        /// <summary>
        /// Serializes under DataPropertyName, the same name GetInfoByElement compares against when
        /// the mapping is restored.
        /// </summary>
        protected override string GetSerializeName()
        {
            return _config.DataPropertyName;
        }
        /// <summary>
        /// Always joins non-null, in-range cells with spaces, so one column gives its text and no
        /// mapping gives "".
        /// </summary>
        public string GetStringValue(DataRow row)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sourceColumnIndexList.Count; i++)
            {
                if (sourceColumnIndexList[i] < row.Table.Columns.Count)
                {
                    object o = row[sourceColumnIndexList[i]];
                    if (!ValueUtils.IsNullOrDBNull(o))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        sb.Append(o);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Unlike the DataRow overload, one index returns the raw cell even if it is empty; several
        /// indexes are joined with spaces, skipping null or empty cells.
        /// </summary>
        public string GetStringValue(string[] cells)
        {
            if (sourceColumnIndexList.Count == 1)
            {
                if (sourceColumnIndexList[0] >= cells.Length)
                {
                    return string.Empty;
                }
                return cells[sourceColumnIndexList[0]];
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < sourceColumnIndexList.Count; i++)
                {
                    if (sourceColumnIndexList[i] < cells.Length)
                    {
                        string o = cells[sourceColumnIndexList[i]];
                        if (!string.IsNullOrEmpty(o))
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(" ");
                            }
                            sb.Append(o);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        public ConfigOfferRowField Config { get { return _config; } }
    }
}
