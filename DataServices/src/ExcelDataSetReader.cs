/*
 * Loads an Excel workbook from the path in SourceString into a DataSet with ExcelDataReader, whose
 * factory picks the reader for the file's format and whose AsDataSet turns each sheet into a
 * table. CanRead decides by the extension alone.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using ExcelDataReader;
using GingerCore;

namespace DataServices
{
    /// <summary>
    /// Чтение книги Excel (xls, xlsx): по таблице на лист, колонки Column0..ColumnN
    /// </summary>
    public class ExcelDataSetReader : IDataSetReader
    {
        public DataSetReaderSourceType SourceType {
            get { return DataSetReaderSourceType.File; }
        }

        public string SourceFilter {
            get { return "Excel Files|*.xls;*.xlsx"; }
        }

        public string SourceString { get; set; }

        public int CodePage { get; set; }

        public bool CanRead(string fileName) {
            string ext = Path.GetExtension(fileName);
            // The test ignores case, so 'Report.XLSX' is accepted; a name with no extension gives
            // an empty string and false.
            return ext.Equals(".xls", StringComparison.CurrentCultureIgnoreCase) || ext.Equals(".xlsx", StringComparison.CurrentCultureIgnoreCase);
        }

        public DataSet Read() {
            using (var stream = File.Open(SourceString, FileMode.Open, FileAccess.Read)) {
                // ExcelDataReader uses the fallback encoding only when the workbook carries no
                // encoding of its own.
                var configuration = new ExcelReaderConfiguration { FallbackEncoding = Encoding.GetEncoding(1251) };
                using (var reader = ExcelReaderFactory.CreateReader(stream, configuration)) {
                    return reader.AsDataSet();
                }
            }
        }
    }
}
