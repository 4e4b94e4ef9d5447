/*
 * Loads semicolon-separated text files, read with the FileCodePages.WINDOWS_1251 encoding, into an
 * offer document. GetMappingDataSet and FullPreload fill a DataSet of raw string columns cached in
 * _mappingDataSet. FillRows builds an OfferRowStringBased from each line and keeps only the valid
 * ones. The constructor applies the document's saved mapping to the mapper before any row is
 * built, and WriteSettings stores the mapper's current state back. UpdateFromPreload drops the
 * cached DataSet and rereads the file into the document's rows.
 */
using GingerCore;
using System;
using System.Data;
using System.IO;
using System.Text;

namespace RaltaTec
{
    public class OfferRowsLoaderCSV : OfferRowsLoaderBase
    {
        /// <summary>
        /// Null until first filled. It holds at most 100 rows when built by GetMappingDataSet and
        /// every line after FullPreload.
        /// </summary>
        DataSet _mappingDataSet;

        public OfferRowsLoaderCSV(IOfferDocument doc) : base(doc)
        {
            // Rows read the mapper when they are constructed, so the saved mapping must be applied
            // here before any load.
            Document.Mapper.SetSerializeString(doc.MappingSettings);
            SetFullPreloaded(false);
        }

        public override OfferLoadResult FullPreload(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return OfferLoadResult.sourceMissing;
            }

            if (!File.Exists(fileName))
            {
                return OfferLoadResult.sourceNotExists;
            }

            if (_mappingDataSet != null)
            {
                DataUtils.EmptyDataSet(_mappingDataSet);
            }

            _mappingDataSet = new DataSet();
            _mappingDataSet.DataSetName = "CSV";
            DataTable tbl = _mappingDataSet.Tables.Add("PlainText");

            char[] separator = new char[] { ';' };

            using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(FileCodePages.WINDOWS_1251)))
            {
                while (sr.Peek() >= 0)
                {
                    string str = sr.ReadLine();
                    AddStringToTable(tbl, str, separator);
                }
            }
            // Marks the added rows as unchanged, so the table holds no pending changes.
            tbl.AcceptChanges();
            SetFullPreloaded(true);
            return OfferLoadResult.successfull;
        }

        public override DataSet GetMappingDataSet()
        {
            if (_mappingDataSet == null)
            {
                _mappingDataSet = new DataSet();
                _mappingDataSet.DataSetName = "CSV";

                DataTable tbl = _mappingDataSet.Tables.Add("PlainText");

                char[] separator = new char[] { ';' };

                string fileName = Document.GetSourcePath();

                // With no usable file, the caller gets a DataSet holding only the empty PlainText
                // table. The field is reset to null so that the next call tries the file again.
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                {
                    DataSet emptySet = _mappingDataSet;
                    _mappingDataSet = null;
                    return emptySet;
                }

                using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(FileCodePages.WINDOWS_1251)))
                {
                    while (sr.Peek() >= 0)
                    {
                        string str = sr.ReadLine();
                        AddStringToTable(tbl, str, separator);
                        // Only the first 100 lines are read (a 5000-line file gives a 100-row
                        // sample), so the set is flagged as not fully preloaded.
                        if (tbl.Rows.Count >= 100)
                        {
                            break;
                        }
                    }
                }
                tbl.AcceptChanges();
                SetFullPreloaded(false);
            }
            return _mappingDataSet;
        }

        public override OfferLoadResult FillRows(OfferRowsCollection collection,
                                                 string fileName,
                                                 bool leaveSampleDataset)
        {
            // The collection is cleared first, so it is left empty when the file name is missing
            // or the file does not exist.
            collection.Clear();
            if (string.IsNullOrEmpty(fileName))
            {
                return OfferLoadResult.sourceMissing;
            }

            if (!File.Exists(fileName))
            {
                return OfferLoadResult.sourceNotExists;
            }

            using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(FileCodePages.WINDOWS_1251)))
            {
                while (sr.Peek() >= 0)
                {
                    string str = sr.ReadLine();
                    OfferRowStringBased row = new OfferRowStringBased(collection, str);
                    if (row.IsValid())
                    {
                        collection.Add(row);
                    }
                }
            }
            // Returned even when no line passed IsValid, so an empty collection can still mean
            // success.
            return OfferLoadResult.successfull;
        }

        public override OfferLoadResult FillDocument()
        {
            string fileName = Document.GetSourcePath();
            return FillDocument(fileName);
        }

        public override OfferLoadResult FillDocument(string fileName)
        {
            return FillRows(Document.Rows, fileName, true);
        }

        /// <summary>
        /// Same steps as FillRows, but it builds rows bound to the document and fills Document.Rows
        /// directly.
        /// </summary>
        private OfferLoadResult FillDocument_OLD_VERSION(string fileName)
        {
            Document.Rows.Clear();
            if (string.IsNullOrEmpty(fileName))
            {
                return OfferLoadResult.sourceMissing;
            }

            if (!File.Exists(fileName))
            {
                return OfferLoadResult.sourceNotExists;
            }

            using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(FileCodePages.WINDOWS_1251)))
            {
                while (sr.Peek() >= 0)
                {
                    string str = sr.ReadLine();
                    OfferRowStringBased row = new OfferRowStringBased(Document, str);
                    if (row.IsValid())
                    {
                        Document.Rows.Add(row);
                    }
                }
            }
            return OfferLoadResult.successfull;
        }

        /// <summary>
        /// Counterpart of the constructor: the mapper's serialized state becomes the document's
        /// MappingSettings and is also kept in _lastMappingString.
        /// </summary>
        public override void WriteSettings()
        {
            _lastMappingString = Document.Mapper.GetSerializeString();
            Document.MappingSettings = _lastMappingString;
        }

        /// <summary>
        /// The table widens as needed. If the first line has 3 cells and a later one has 5,
        /// Column_3 and Column_4 are added and the earlier rows hold DBNull there. Only the first
        /// separator character is used, and quotes are stripped as in OfferRowStringBased.
        /// </summary>
        public static void AddStringToTable(DataTable tbl, string sourceRow, char[] separator)
        {
            string[] cells = OfferRowStringBased.SplitRow(sourceRow, separator[0]);
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].StartsWith("\""))
                {
                    cells[i] = cells[i].Substring(1);
                }
                if (cells[i].EndsWith("\""))
                {
                    cells[i] = cells[i].Substring(0, cells[i].Length - 1);
                }
                if (tbl.Columns.Count <= i)
                {
                    tbl.Columns.Add("Column_" + i.ToString(), typeof(string));
                }
            }
            DataRow row = tbl.NewRow();
            for (int i = 0; i < cells.Length; i++)
            {
                row[i] = cells[i];
            }
            tbl.Rows.Add(row);
        }

        /// <summary>
        /// Discards the cached sample so that a later GetMappingDataSet rereads the file, then
        /// loads every line into the document's rows.
        /// </summary>
        public override OfferLoadResult UpdateFromPreload()
        {
            if (_mappingDataSet != null)
            {
                DataUtils.EmptyDataSet(_mappingDataSet);
                _mappingDataSet = null;
            }
            return FillDocument();
        }

        public OfferSourceColumnMapper Mapper => Document.Mapper;

        public override OfferSourceType GetOfferSourceType()
        {
            return OfferSourceType.externalFileCSV;
        }
    }
}
