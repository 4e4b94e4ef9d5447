/*
 * Holds a document's offer rows together with the field definitions its service produces and
 * several lookup indexes over those rows. ResetDataFields loads the fields into an ordered list
 * and a case-insensitive name map, and ResetIndex uses each field's index type to build the lexem,
 * articul, product-ID and row-ID lookups. Rows are not indexed as they are added, so ResetIndex
 * must run after rows or fields change before the lookups see them. Rows can also be written to a
 * tab-separated Windows-1251 file headed by field IDs, read back after the header is checked, and
 * exported to a DataTable that includes calculated columns.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Text;
using GingerCore;

namespace RaltaTec
{
    public class OfferRowsCollection: List<IOfferRow>
    {
        /// <summary>
        /// Keyed case-insensitively by the current culture. When two fields share a name, only the
        /// first is kept here, while _fieldsList keeps both.
        /// </summary>
        protected Dictionary<string, OfferRowDataField> _fieldsDict = new Dictionary<string, OfferRowDataField>(StringComparer.CurrentCultureIgnoreCase);

        private void SetFields(OfferRowDataField[] fields)
        {
            //Очищает _fieldsList
            ClearFields();
            _fieldsList.AddRange(fields);
            for (int i = 0; i < _fieldsList.Count; i++)
                if (!_fieldsDict.ContainsKey(_fieldsList[i].FieldName))
                    _fieldsDict.Add(_fieldsList[i].FieldName, _fieldsList[i]);
        }

        /// <summary>
        /// Copies the current fields, in list order, into a new DataFieldSet bound to the
        /// document's AppManager.
        /// </summary>
        internal DataFieldSet ProduceDataFields()
        {
            DataFieldSet result = new DataFieldSet(Document.AppManager);
            for (int i = 0; i < _fieldsList.Count; i++)
                result.Add(_fieldsList[i]);
            return result;
        }

        List<OfferRowDataField> _fieldsList = new List<OfferRowDataField>();

        /// <summary>
        /// Detaches every field from its service by nulling Service before the list is dropped.
        /// SetFields calls this first, and derived collections may override it since it is virtual.
        /// </summary>
        internal virtual void ClearFields()
        {
            _fieldsDict.Clear();
            foreach (OfferRowDataField drf in _fieldsList)
                drf.Service = null;
            _fieldsList.Clear();
        }

        /// <summary>
        /// Protected, so only derived classes use it, and it leaves Document null until they set
        /// it; members that read Document fail before then.
        /// </summary>
        protected OfferRowsCollection()
        {
            IndexLexem = new OfferIndex();
            IndexArticul = new IndexArticuls();
            IndexProductID = new IndexArticuls();
            _rowsDict = new Dictionary<int, IOfferRow>();
        }

        public OfferRowsCollection(IOfferDocument doc)
        {
            Document = doc;
            IndexLexem = new OfferIndex();
            IndexArticul = new IndexArticuls();
            IndexProductID = new IndexArticuls();
            _rowsDict = new Dictionary<int, IOfferRow>();

        }

        public IOfferDocument Document { get; protected set; }

        public OfferIndex IndexLexem { get; private set; }

        public IndexArticuls IndexArticul { get; private set; }

        public IndexArticuls IndexProductID { get; private set; }

        public int FieldsCount
        {
            get
            {
                return _fieldsList.Count;
            }
        }

        /// <summary>
        /// An index at or past the end gives null, but a negative index reaches the list indexer
        /// and throws.
        /// </summary>
        public OfferRowDataField GetField(int fieldIndex)
        {
            if (fieldIndex < _fieldsList.Count)
                return _fieldsList[fieldIndex];
            else
                return null;
        }

        public OfferRowDataField GetField(string dataPropertyName)
        {
            if (_fieldsDict.ContainsKey(dataPropertyName))
                return _fieldsDict[dataPropertyName];
            else
                return null;
        }

        /// <summary>
        /// Collects the mapping IDs of fields indexed as whole values; ResetIndex passes these to
        /// the articul index.
        /// </summary>
        private int[] GetArtikulIndexFieldsInternalMappingID()
        {
            List<int> list = new List<int>();
            for (int i = 0; i < _fieldsList.Count; i++)
                if (_fieldsList[i].IndexType == SearchIndexFieldType.whole)
                    list.Add(_fieldsList[i].InternalMappingID);
            return list.ToArray();
        }

        /// <summary>
        /// Collects the mapping IDs of fields indexed by lexem; ResetIndex parses these fields'
        /// values for the lexem index.
        /// </summary>
        private int[] GetLexemIndexFieldsInternalMappingID()
        {
            List<int> list = new List<int>();
            for (int i = 0; i < _fieldsList.Count; i++)
                if (_fieldsList[i].IndexType == SearchIndexFieldType.lexem)
                    list.Add(_fieldsList[i].InternalMappingID);
            return list.ToArray();
        }

        /// <summary>
        /// Splits the string value of each selected field with the parser and concatenates all the
        /// lexems into one array, in field-ID order.
        /// </summary>
        private string[] GetParsedLexemsFromOfferRowSelectedFields(IOfferRow row, ZenlaToCore.NameParser parser, int[] ids)
        {
            List<string> parsedLexems = new List<string>();
            for (int i = 0; i < ids.Length; i++)
                parsedLexems.AddRange(parser.Split(row.GetStringValue(ids[i]), true));
            return parsedLexems.ToArray();
        }

        /// <summary>
        /// Maps row ID to row and is filled only by ResetIndex.
        /// </summary>
        private Dictionary<int, IOfferRow> _rowsDict;

        public IOfferRow FindRow(int rowID)
        {
            if(_rowsDict.ContainsKey(rowID))
                return _rowsDict[rowID];
            else
                return null;
        }

        /// <summary>
        /// Scans the rows in list order and returns the first case-insensitive match on NativeName,
        /// so unlike FindRow(int) it works without ResetIndex.
        /// </summary>
        public IOfferRow FindRow(string nativeName)
        {
            foreach (IOfferRow row in this)
                if (row.NativeName.Equals(nativeName, StringComparison.CurrentCultureIgnoreCase))
                    return row;
            return null;
        }


        /// <summary>
        /// Returns 0 for a name that matches no field.
        /// </summary>
        public int GetInternalMappingID(string dataPropertyName)
        {
            OfferRowDataField dataField = GetField(dataPropertyName);
            if (dataField == null)
                return 0;
            return dataField.InternalMappingID;
        }

        public void ResetDataFields(OfferServiceBase service)
        {
            SetFields(service.ProduceOfferRowFields());
        }

        /// <summary>
        /// If both arrays are null the result is an empty list; a null except set uses the
        /// select-only overload of the lexem index.
        /// </summary>
        public List<IOfferRow> SelectOfferRows(string[][] selectLexems, string[][] exceptLexems)
        {
            if (selectLexems == null && exceptLexems == null)
                return new List<IOfferRow>();
            if (exceptLexems == null)
                return IndexLexem.Select(selectLexems);
            else
                return IndexLexem.Select(selectLexems, exceptLexems);
        }

        /// <summary>
        /// Merges the matches from the lexem and articul indexes through a HashSet, so a row found
        /// by both appears once and the order of the result is not defined.
        /// </summary>
        public List<IOfferRow> SelectOfferRowsWith(string template)
        {
            HashSet<IOfferRow> resultHash = IndexLexem.SelectAllEntries(template);
            resultHash.UnionWith(IndexArticul.SelectAllEntries(template));
            List<IOfferRow> result = new List<IOfferRow>(resultHash.Count);
            result.AddRange(resultHash);
            return result;
        }

        public List<IOfferRow> SelectOfferRowsUndefined()
        {
            List<IOfferRow> result = new List<IOfferRow>(Count);
            foreach (IOfferRow row in this)
            {
                if (!row.Defined)
                    result.Add(row);
            }
            return result;
        }

        

        /// <summary>
        /// Rebuilds every lookup from scratch over the current rows. Each row goes into the lexem
        /// index with its parsed lexems and into the articul index with the whole-value field IDs.
        /// Only defined rows enter the product-ID index, keyed by ProductID.ToString().
        /// </summary>
        internal void ResetIndex(ZenlaToCore.NameParser parser)
        {
            IndexLexem.Clear();
            IndexArticul.Clear();
            IndexProductID.Clear();
            _rowsDict.Clear();
            int[] artikulIDs = GetArtikulIndexFieldsInternalMappingID();
            int[] lexemIDs = GetLexemIndexFieldsInternalMappingID();
            for (int i = 0; i < Count; i++)
            {
                IndexLexem.AddOfferRow(GetParsedLexemsFromOfferRowSelectedFields(this[i], parser, lexemIDs), this[i]);
                IndexArticul.AddOfferRow(artikulIDs, this[i]);
                if (this[i].Defined)
                    IndexProductID.AddKey(this[i].ProductID.ToString(), this[i]);
                int rowID = this[i].GetRowID();
                // Row IDs of 0 or below are skipped, so rows from tables without a RowID column
                // cannot be found by ID; a repeated positive ID makes Dictionary.Add throw.
                if (rowID > 0)
                    _rowsDict.Add(rowID, this[i]);
            }
        }

        public void ClearIndex()
        {
            IndexLexem.Clear();
            IndexArticul.Clear();
            IndexProductID.Clear();
            _rowsDict.Clear();
        }

        /// <summary>
        /// Empties the indexes before the rows so that no lookup keeps pointing at removed rows.
        /// </summary>
        public void Clear()
        {
            ClearIndex();
            base.Clear();
        }

        /// <summary>
        /// Tab character that separates field IDs and values in the internal file.
        /// </summary>
        static char SPLITTER = (char)9;

        public int GetInternalEncoding()
        {
            return FileCodePages.WINDOWS_1251;
        }
        /// <summary>
        /// Writes a header line of the service's sorted field IDs joined by tabs, then one line per
        /// row serialized in that same field order; for IDs 3 and 7 the header is 3, a tab, then 7.
        /// The file is overwritten rather than appended.
        /// </summary>
        public void WriteToInternalFile(string fileName)
        {
            List<int> sortedFields=Document.Service.GetSortedFieldsID(true);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sortedFields.Count; i++)
            {
                if (i > 0)
                    sb.Append(SPLITTER);
                sb.Append(sortedFields[i]);
            }
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding(GetInternalEncoding())))
            {
                writer.WriteLine(sb.ToString());
                for (int i = 0; i < Count; i++)
                    writer.WriteLine(this[i].GetSerializeString(sortedFields, SPLITTER));
            }
        }

        /// <summary>
        /// Accepts the file only if its first line holds exactly the given IDs in the same order.
        /// IDs are compared as strings: for fieldsID {3, 7} the header 3 tab 7 passes, while 7 tab
        /// 3, or 3 alone, fails. Repeated tabs are collapsed by RemoveEmptyEntries. An unreadable
        /// file is reported through SendMessage and counts as invalid, as does an empty first line.
        /// </summary>
        public bool ValidateInternalFile(string fileName, int[] fieldsID)
        {
            string line=string.Empty;
            try
            {
                using (StreamReader reader = new StreamReader(fileName, Encoding.GetEncoding(GetInternalEncoding())))
                    line = reader.ReadLine();
            }
            catch (Exception e)
            {
                Document.Service.AppManager.SendMessage(e.Message, Document.PartnerName, MessageLevel.error);
                return false;
            }
            if (!string.IsNullOrEmpty(line))
            {
                string[] lineIDs = line.Split(new char[] { SPLITTER }, StringSplitOptions.RemoveEmptyEntries);
                if (lineIDs.Length != fieldsID.Length)
                    return false;
                for (int i = 0; i < fieldsID.Length; i++)
                {
                    //Нет такого ID в строке настроек
                    if (fieldsID[i].ToString()!=lineIDs[i])
                            return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears rows and indexes and marks the source unknown before anything else, so a failed
        /// load never reports internalFile. A missing file gives casheMissing, and a header that
        /// differs from the current field IDs gives notAllRequiedMapped. The first invalid row
        /// stops loading with errorDuringLoad, and the rows read before it stay in the list. Loaded
        /// rows are not indexed here.
        /// </summary>
        public OfferLoadResult ReadInternalFile(string fileName)
        {
            _sourceType = OfferSourceType.unkown;
            Clear();
            if(!File.Exists(fileName))//Не обязательно в ситуации когда в документе подгружается источник из исходного файла
                return OfferLoadResult.casheMissing;
            int[] fieldsID = Document.Service.GetSortedFieldsID(true).ToArray();
            if (!ValidateInternalFile(fileName, fieldsID))
                return OfferLoadResult.notAllRequiedMapped;
            Document.GetParser();
            // On the first pass through the loop, skipLine discards the header line that
            // ValidateInternalFile has already checked.
            bool skipLine = false;
            char[] splitter = new char[] { SPLITTER };
            using (StreamReader reader = new StreamReader(fileName, Encoding.GetEncoding(GetInternalEncoding())))
            {
                while (reader.Peek() >= 0)
                {
                    if (!skipLine)
                    {
                        reader.ReadLine();
                        skipLine = true;
                    }
                    else
                    {
                        OfferRowInternalStringBased row = new OfferRowInternalStringBased(Document);
                        row.ReadString(reader.ReadLine(), splitter, fieldsID);
                        if (row.IsValid())
                            Add(row);
                        else
                            return OfferLoadResult.errorDuringLoad;
                    }
                }
            }
            GC.Collect(0, GCCollectionMode.Forced);
            _sourceType = OfferSourceType.internalFile;
            return OfferLoadResult.successfull;
        }

        /// <summary>
        /// Set only by ReadInternalFile and holds the enum's default value until the first load.
        /// </summary>
        OfferSourceType _sourceType;

        public OfferSourceType GetOfferSourceType()
        {
            return _sourceType;
        }


        /// <summary>
        /// Maps each field name to the row's value for that field's mapping ID, giving calculated
        /// fields the inputs they evaluate against.
        /// </summary>
        public GingerContext GetContext(IOfferRow row)
        {
            GingerContext result = new GingerContext();
            for (int i = 0; i < _fieldsList.Count; i++)
                result.Add(_fieldsList[i].FieldName, row.GetValue(_fieldsList[i].InternalMappingID));
            return result;
        }

        /// <summary>
        /// A calculated field is evaluated first; otherwise the context name, if present, is used
        /// before the plain field name.
        /// </summary>
        public object GetValue(IOfferRow row, DataField df)
        {
            if (df.IsCalculating)
                return df.GetCalculatedValue(GetContext(row));
            if (df.HasContextName)
                return row.GetValue(df.ContextName);
            return row.GetValue(df.FieldName);
        }

        /// <summary>
        /// Fills a table built from dfs in two passes. The first pass fills every non-calculated
        /// column row by row, storing nulls as DBNull. The second computes each calculated column
        /// from a context built on the finished DataRow, so those values can use the other columns
        /// of the same row.
        /// </summary>
        public DataTable ToDataTable(string tableName, DataFieldSet dfs)
        {
            DataTable result = DataUtils.CreateTable(tableName, dfs, null);
            string docIDFieldName = Document.AppManager.ConfigManager.Documents.Find(Document.ConfigID).ConfigFieldDocumentID.ColumnName;
            // When the table lacks the document-ID column configured for this document, a field of
            // the primary key's type is appended both to the caller's dfs and to the table, and
            // that field is then filled through GetValue by its field name.
            if (result.Columns.IndexOf(docIDFieldName) < 0)
            {
                DataField df = GingerAppManager.CreateDataField(Document.PrimaryKeyValue.GetType());
                df.FieldName = docIDFieldName;
                dfs.Add(df);
                result.Columns.Add(df.ToDataColumn(true));
            }
            for (int r = 0; r < Count; r++)
            {
                DataRow dr = result.NewRow();
                for (int c = 0; c < result.Columns.Count; c++)
                {
                    DataField df = DataUtils.GetMappedDataField(result.Columns[c]);
                    if (df.IsCalculating)
                        continue;
                    object value = GetValue(this[r], df);
                    if (value == null)
                        dr[c] = DBNull.Value;
                    else
                        dr[c] = value;
                }
                result.Rows.Add(dr);
            }
            for (int c = 0; c < result.Columns.Count; c++)
            {
                DataField df = DataUtils.GetMappedDataField(result.Columns[c]);
                if (df.IsCalculating)
                    for (int r = 0; r < result.Rows.Count; r++)
                    {
                        GingerContext context = new GingerContext(result.Rows[r]);
                        result.Rows[r][c] = df.GetCalculatedValue(context);
                    }
            }

            return result;
        }

        
    }
}
