/*
 * Turns a tab-separated .txt file into a DataSet that holds one table. The instance Read checks
 * the extension of SourceString, reads every line with the configured code page, and passes the
 * lines to the static Read. The static Read takes column names from the first line and adds one
 * DataRow for each later line. It creates any column the header does not name when it is first
 * needed, naming it "Column" plus its zero-based index.
 */
using System.Data;
using System.IO;
using System.Text;
using GingerCore;

namespace DataServices
{
    /// <summary>
    /// Чтение текстового файла для разделения по переносу строки. Внутренний разделитель - TAB
    /// </summary>
    public class PlainTextReader : IDataSetReader
    {
        public DataSetReaderSourceType SourceType
        {
            get
            {
                return DataSetReaderSourceType.File;
            }
        }

        public string SourceFilter
        {
            get
            {
                return "Plain text file|*.txt";
            }
        }

        public string SourceString { get; set; }
        public int CodePage { get; set; }

        /// <summary>
        /// Builds columns before filling rows, so every value has a slot. Example: a header
        /// "a\t\tc" gives the columns a, Column1 and c, and a later line "1\t2\t3\t4" adds Column3.
        /// DataTable.Columns.Add throws on a duplicate name, so a header that repeats a name fails
        /// here. A header cell named like a generated column can also clash later.
        /// </summary>
        public static DataTable Read(string[] lines, char delimeter, bool firstRowIsHeader)
        {
            DataTable result = new DataTable();
            if (firstRowIsHeader && lines.Length > 0)
            {
                string[] strs = lines[0].Split(delimeter);
                for (int columnIndex = 0; columnIndex < strs.Length; columnIndex++)
                {
                    if (string.IsNullOrEmpty(strs[columnIndex]))
                    {
                        result.Columns.Add("Column" + columnIndex.ToString());
                    }
                    else
                    {
                        result.Columns.Add(strs[columnIndex]);
                    }
                }
            }
            // The header line is skipped even if firstRowIsHeader was set and lines is empty, in
            // which case the loop simply does not run.
            int startrow = 0;
            if (firstRowIsHeader)
            {
                startrow = 1;
            }
            for (int rowIndex = startrow; rowIndex < lines.Length; rowIndex++)
            {
                string[] values = lines[rowIndex].Split(delimeter);
                for (int columnIndex = 0; columnIndex < values.Length; columnIndex++)
                {
                    // Columns grow one at a time whenever the index reaches Count, so a line wider
                    // than all earlier ones adds its missing trailing columns. A shorter line
                    // leaves its remaining cells as DBNull.
                    if (result.Columns.Count==columnIndex)
                    {
                        result.Columns.Add("Column" + columnIndex.ToString());
                    }
                }
                DataRow r = result.NewRow();
                for (int columnIndex = 0; columnIndex < values.Length; columnIndex++)
                {
                    r[columnIndex] = values[columnIndex];
                }
                result.Rows.Add(r);
            }
            // Marks all rows Unchanged, so they count as loaded data rather than pending inserts.
            result.AcceptChanges();
            return result;
        }

        public bool CanRead(string fileName)
        {
            return Path.GetExtension(fileName).Equals(".txt", System.StringComparison.CurrentCultureIgnoreCase);
        }

        public DataSet Read()
        {
            DataSet result = new DataSet("PlainText");
            // A name without the .txt extension gives an empty DataSet with no tables rather than
            // an error.
            if (!CanRead(SourceString)) return result;
            // A CodePage of 0 falls back to 65001 (UTF-8). The delimiter is always TAB and the
            // first line is always treated as the header.
            DataTable tbl = Read(File.ReadAllLines(SourceString, Encoding.GetEncoding(CodePage != 0 ? CodePage : 65001)), '\t', true);
            tbl.TableName = "Table1";
            result.Tables.Add(tbl);
            return result;
        }
    }
}
