/*
 * Exports the rows of a configured select command to a delimited text file and opens the folder
 * that holds it. Execute runs the command and writes a header line of column names, then one line
 * per row with values escaped by QuoteValue. It saves the text to the path from GetExportFileName,
 * replacing any earlier file. The delimiter and end-of-line settings resolve exactly as in the CSV
 * data connector.
 */
using GingerCore;
using GingerCore.Config;
using System.Data;
using System.IO;
using System.Text;

namespace DataServices
{
    public class CSVExportComponent : GingerComponentBase
    {
        private string GetStringEol()
        {
            if (EndOfLine == UsingCharType.CR)
            {
                return "\r";
            }
            else if (EndOfLine == UsingCharType.CRLF)
            {
                return "\r\n";
            }
            else if (EndOfLine == UsingCharType.LF)
            {
                return "\n";
            }
            else if (string.IsNullOrEmpty(EndOfLineCustom))
            {
                return "\r\n";
            }
            else
            {
                return EndOfLineCustom;
            }
        }

        private string GetStringDelimeter()
        {
            if (Delimeter == UsingCharType.COMA)
            {
                return ";";
            }
            else if (Delimeter == UsingCharType.TAB)
            {
                return "\t";
            }
            else if (string.IsNullOrEmpty(DelimeterCustom))
            {
                return "\t";
            }
            else
            {
                return DelimeterCustom;
            }
        }

        /// <summary>
        /// With no name set, the result is Export plus ConfigID plus .csv in the app home path, so
        /// ConfigID 7 gives Export7.csv. A bare file name is placed in the home path, and a name
        /// with a directory is used as given.
        /// </summary>
        private string GetExportFileName()
        {
            if (string.IsNullOrEmpty(ExportFileName))
            {
                string fileName = "Export" + ConfigID.ToString() + ".csv";
                return Path.Combine(AppManager.HomePath, fileName);
            }
            else if (string.IsNullOrEmpty(Path.GetDirectoryName(ExportFileName)))
            {
                return Path.Combine(AppManager.HomePath, ExportFileName);
            }
            else
            {
                return ExportFileName;
            }
        }

        [Configurable(typeof(ConfigCommand))]
        public int SelectCommandID { get; set; }

        [Configurable]
        public string ExportFileName { get; set; }

        [Configurable]
        public UsingCharType Delimeter { get; set; }

        [Configurable]
        public string DelimeterCustom { get; set; }

        [Configurable]
        public UsingCharType EndOfLine { get; set; }

        [Configurable]
        public string EndOfLineCustom { get; set; }

        /// <summary>
        /// Does nothing if the select command returns no table. A line break comes before each data
        /// row, so the file has no trailing end-of-line, and an empty result still writes the
        /// header line.
        /// </summary>
        public void Execute()
        {
            DataTable table = AppManager.ExecuteSelectCommand(SelectCommandID, null);
            if (table == null)
            {
                return;
            }

            string delim = GetStringDelimeter();
            string lineBreak = GetStringEol();
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (i > 0)
                {
                    result.Append(delim);
                }

                result.Append(table.Columns[i].ColumnName);
            }

            for (int i = 0; i < table.Rows.Count; i++)
            {
                result.Append(lineBreak);
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    if (j > 0)
                    {
                        result.Append(delim);
                    }

                    result.Append(QuoteValue(table.Rows[i][j], delim, lineBreak));
                }
            }

            string fileName = GetExportFileName();
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            File.WriteAllText(fileName, result.ToString());
            // Opens the folder of the export, not the file itself.
            ShellUtils.OpenFile(Path.GetDirectoryName(fileName));
        }

        protected override bool InitInstanceProperties()
        {
            return true;
        }

        /// <summary>
        /// Wraps a value in quotes and doubles its inner quotes when it contains a quote, CR, LF,
        /// the delimiter or the line break; for example, a"b becomes "a""b". Null gives an empty
        /// field, as does DBNull, whose ToString is empty.
        /// </summary>
        private static string QuoteValue(object value, string delim, string lineBreak)
        {
            string text = value == null ? string.Empty : value.ToString();
            if (text.Contains("\"") || text.Contains("\r") || text.Contains("\n")
                || (delim.Length > 0 && text.Contains(delim))
                || (lineBreak.Length > 0 && text.Contains(lineBreak)))
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }

            return text;
        }
    }
}
