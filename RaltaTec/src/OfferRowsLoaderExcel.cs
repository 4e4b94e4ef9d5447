/*
 * Turns an Excel workbook into offer rows: ExcelDataReader reads it into a DataSet, one DataTable
 * per sheet, and a list of column mappers, each bound to a sheet index, converts that sheet's rows
 * into OfferRowData entries. The mapper list comes from the document at construction, is edited
 * through AddMapper, RemoveMapper and GetMapper, and is pruned and handed back by WriteSettings.
 * _sampleDataSet is shared state. FullPreload stores the whole workbook and UpdateFromPreload
 * consumes it once. FillRows can keep a 100-row copy, and GetMappingDataSet serves the mapping
 * screen, loading a 300-row cut when nothing is stored.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using ExcelDataReader;
using GingerCore;

namespace RaltaTec {
    /// <summary>
    /// Represents loader (converter from source structure to offer rows structure)
    /// </summary>
    public class OfferRowsLoaderExcel : OfferRowsLoaderBase {
        /// <summary>
        /// AddMapper keeps at most one mapper per table index, and the lookups return the first
        /// match.
        /// </summary>
        private OfferSourceColumnMapperList _mappersList;
        /// <summary>
        /// Builds a ColumnMappers root with one child per mapper, named by list position. Two
        /// mappers give Mapper0 and Mapper1, each holding that mapper's serialize string as text.
        /// </summary>
        private XmlDocument ProduceXML() {
            XmlDocument d = new XmlDocument();
            XmlElement el = d.CreateElement("ColumnMappers");
            d.AppendChild(el);
            for (int i = 0; i < _mappersList.Count; i++) {
                XmlNode n = d.CreateNode(XmlNodeType.Element, "Mapper" + i.ToString(), string.Empty);
                n.InnerText = _mappersList[i].GetSerializeString();
                el.AppendChild(n);
            }
            return d;
        }

        /// <summary>
        /// Reads every child of the root whatever its element name, dropping mappers whose
        /// deserialized table index is negative.
        /// </summary>
        private void ReadXML(XmlDocument dx) {
            _mappersList.Clear();
            foreach (XmlNode n in dx.DocumentElement.ChildNodes) {
                OfferSourceColumnMapper m = new OfferSourceColumnMapper(Document.Rows);
                m.SetSerializeString(n.InnerText);
                if (m.SourceTableIndex >= 0)
                {
                    _mappersList.Add(m);
                }

            }
        }

        /// <summary>
        /// The XML list setting takes priority. Only when it is empty is the single MappingSettings
        /// string loaded as one mapper, without clearing the list or checking its index. Parse
        /// errors are shown through AppManager at error level instead of being thrown.
        /// </summary>
        private void ReadSettings(IOfferDocument doc) {
            if (string.IsNullOrEmpty(doc.MappingListSettings)) {
                if (!string.IsNullOrEmpty(doc.MappingSettings)) {
                    OfferSourceColumnMapper m = new OfferSourceColumnMapper(Document.Rows);
                    m.SetSerializeString(doc.MappingSettings);
                    _mappersList.Add(m);
                }
            } else {
                try {
                    XmlDocument x = new XmlDocument();
                    x.LoadXml(doc.MappingListSettings);
                    ReadXML(x);
                } catch (Exception ex) {
                    Document.AppManager.SendMessage(ex.Message, Document.GetTitleString(), MessageLevel.error);
                }
            }
        }

        /// <summary>
        /// Either a cut-down sample or the full preloaded workbook, depending on which method
        /// filled it.
        /// </summary>
        private DataSet _sampleDataSet;

        /// <summary>
        /// Before any clearing, a null set or an empty mapper list returns early, leaving the
        /// target as it was.
        /// </summary>
        private OfferLoadResult LoadDataSet(DataSet ds, OfferRowsCollection target) {
            if (ds == null)
                return OfferLoadResult.sourceNotExists;
            if (_mappersList.Count == 0)
                return OfferLoadResult.noTableMarked;
            target.Clear();
            int incompletedCount = 0;
            int missingCount = 0;
            for (int imapper = 0; imapper < _mappersList.Count; imapper++) {
                OfferSourceColumnMapper mapper = _mappersList[imapper];
                // A mapper pointing past the workbook's sheets counts as incomplete rather than
                // failing.
                if (mapper.SourceTableIndex < 0 || mapper.SourceTableIndex >= ds.Tables.Count) {
                    incompletedCount++;
                } else {
                    DataTable table = ds.Tables[mapper.SourceTableIndex];
                    mapper.ValidateIndexes(table);
                    // Required columns still unmapped after index validation skip the whole sheet.
                    if (!mapper.IsAllRequiedMapped()) {
                        missingCount++;
                    } else {
                        int missingRowsCount = 0;
                        for (int irow = 0; irow < table.Rows.Count; irow++) {
                            // Every row is built with the target as its parent, but only rows that
                            // pass IsValid are added.
                            OfferRowData rd = new OfferRowData(target, table.Rows[irow], mapper);
                            if (!rd.IsValid()) {
                                missingRowsCount++;
                            } else {
                                target.Add(rd);
                            }
                        }
                        // A sheet whose rows are all invalid, including an empty sheet where 0
                        // equals 0, counts as incomplete.
                        if (missingRowsCount == table.Rows.Count) {
                            incompletedCount++;
                        }
                    }
                }
            }
            if (incompletedCount == _mappersList.Count)
                return OfferLoadResult.allDataMissing;
            if (missingCount == _mappersList.Count)
                return OfferLoadResult.notAllRequiedMapped;
            // Mixed failures count too: with 3 mappers, 1 out of range and 2 unmapped give 1 + 2 =
            // 3, so allDataMissing. One mapper with a valid row is enough for success.
            if (incompletedCount + missingCount == _mappersList.Count)
                return OfferLoadResult.allDataMissing;
            return OfferLoadResult.successfull;
        }

        public OfferRowsLoaderExcel(IOfferDocument doc)
            : base(doc) {
            // The finally block marks the loader as not preloaded and raises FullPreloadedChanged
            // even if GetMapping throws; the exception still propagates.
            try {
                _mappersList = doc.GetMapping(OfferSourceType.externalFileXLS);
            } finally {
                SetFullPreloaded(false);
            }
        }

        public override OfferLoadResult FillRows(OfferRowsCollection collection, string fileName, bool leaveSampleDataset) {
            // Clearing first means every failure return leaves the collection empty.
            collection.Clear();
            if (string.IsNullOrEmpty(fileName))
                return OfferLoadResult.sourceMissing;
            if (!System.IO.File.Exists(fileName))
                return OfferLoadResult.sourceMissing;
            DataSet ds = LoadExcelDataSet(fileName, FileCodePages.WINDOWS_1251);
            // Null here covers any read failure, because LoadExcelDataSet swallows exceptions.
            if (ds == null)
                return OfferLoadResult.errorDuringLoad;
            OfferLoadResult res = LoadDataSet(ds, collection);
            // The old sample is replaced only on success. With leaveSampleDataset, a 100-row clone
            // is kept and the full set is emptied and disposed. Without it, the sample stays null
            // and GetMappingDataSet reloads from disk later.
            if (res == OfferLoadResult.successfull) {
                if (_sampleDataSet != null) {
                    DataUtils.EmptyDataSet(_sampleDataSet);
                    _sampleDataSet = null;
                }
                if (leaveSampleDataset) {
                    _sampleDataSet = DataUtils.CloneSampleDataSet(ds, 100);
                    DataUtils.EmptyDataSet(ds);
                    ds.Dispose();
                    SetFullPreloaded(false);
                }
            }
            return res;
        }

        public override OfferLoadResult FillDocument() {
            string fileName = Document.GetSourcePath();
            return FillDocument(fileName);
        }

        /// <summary>
        /// Always keeps the 100-row sample for the mapping screen.
        /// </summary>
        public override OfferLoadResult FillDocument(string fileName) {
            return FillRows(Document.Rows, fileName, true);
        }

        /// <summary>
        /// The file is opened read-only. The code page sets ExcelDataReader's FallbackEncoding,
        /// which it uses only when the file itself carries no encoding. Any exception yields null.
        /// </summary>
        public static DataSet LoadExcelDataSet(string fileName, int codePage = FileCodePages.WINDOWS_1251) {
            DataSet ds = null;
            try {
                using (FileStream file = File.Open(fileName, FileMode.Open, FileAccess.Read)) {
                    var conf = new ExcelDataReader.ExcelReaderConfiguration();
                    conf.FallbackEncoding = Encoding.GetEncoding(codePage);
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(file, conf)){
                        ds = reader.AsDataSet();
                    }
                }
            } catch { }
            return ds;
        }

        /// <summary>
        /// Returns the existing mapper for that sheet when there is one, so repeated calls don't
        /// duplicate it.
        /// </summary>
        public OfferSourceColumnMapper AddMapper(int tableIndex) {
            OfferSourceColumnMapper res;
            for (int i = 0; i < _mappersList.Count; i++) {
                if (_mappersList[i].SourceTableIndex == tableIndex)
                    return _mappersList[i];
            }
            res = new OfferSourceColumnMapper(Document.Rows);
            res.SourceTableIndex = tableIndex;
            _mappersList.Add(res);
            return res;
        }

        /// <summary>
        /// Removes the first match only and does nothing when none exists.
        /// </summary>
        public void RemoveMapper(int tableIndex) {
            for (int i = 0; i < _mappersList.Count; i++) {
                if (_mappersList[i].SourceTableIndex == tableIndex) {
                    _mappersList.RemoveAt(i);
                    return;
                }
            }
        }

        public OfferSourceColumnMapper GetMapper(int tableIndex) {
            for (int i = 0; i < _mappersList.Count; i++) {
                if (_mappersList[i].SourceTableIndex == tableIndex)
                    return _mappersList[i];
            }
            return null;
        }

        public override void WriteSettings() {

            // Walking backwards keeps RemoveAt from skipping entries. The pruning changes the live
            // list, so incomplete mappers added through AddMapper are lost.
            for (int i = _mappersList.Count - 1; i >= 0; i--)
            {
                if (!_mappersList[i].IsAllRequiedMapped())
                    _mappersList.RemoveAt(i);
            }

            XmlDocument x = ProduceXML();
            // Kept for GetLastMappingString; the document receives the list itself through
            // SetMapping.
            _lastMappingString = x.OuterXml;
            Document.SetMapping(_mappersList, OfferSourceType.externalFileXLS);
        }

        /// <summary>
        /// Reloads on each call while loading keeps failing, and then returns null.
        /// </summary>
        public override DataSet GetMappingDataSet() {
            if (_sampleDataSet == null) {
                _sampleDataSet = LoadExcelDataSet(Document.GetSourcePath());
                if (_sampleDataSet != null)
                    DataUtils.CutRowsInDataSet(_sampleDataSet, 300);
            }
            return _sampleDataSet;
        }

        public override OfferLoadResult FullPreload(string fileName) {
            if (string.IsNullOrEmpty(fileName))
                return OfferLoadResult.sourceMissing;
            if (!System.IO.File.Exists(fileName))
                return OfferLoadResult.sourceMissing;
            DataSet ds = LoadExcelDataSet(fileName, FileCodePages.WINDOWS_1251);
            if (ds == null)
                return OfferLoadResult.errorDuringLoad;
            // Unlike FillRows, the previous set is both emptied and disposed here before being
            // replaced.
            if (_sampleDataSet != null) {
                DataUtils.EmptyDataSet(_sampleDataSet);
                _sampleDataSet.Dispose();
            }
            _sampleDataSet = ds;
            SetFullPreloaded(true);
            return OfferLoadResult.successfull;
        }

        /// <summary>
        /// The stored set is detached before loading, so it is used once. A second call without a
        /// new FullPreload passes null and gets sourceNotExists. FullPreloaded is left as it was.
        /// </summary>
        public override OfferLoadResult UpdateFromPreload() {
            DataSet ds = _sampleDataSet;
            _sampleDataSet = null;
            return LoadDataSet(ds, Document.Rows);
        }

        public override OfferSourceType GetOfferSourceType() {
            return OfferSourceType.externalFileXLS;
        }
    }
}
