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

        public static DataTable Read(string[] lines, char delimeter, bool firstRowIsHeader)
        {
            DataTable result = new DataTable();
            if (firstRowIsHeader && lines.Length > 0)
            {
                string[] strs = lines[0].Split(delimeter);
                for (int ii = 0; ii < strs.Length; ii++)
                {
                    if (string.IsNullOrEmpty(strs[ii]))
                    {
                        result.Columns.Add("Column" + ii.ToString());
                    }
                    else
                    {
                        result.Columns.Add(strs[ii]);
                    }
                }
            }
            int startrow = 0;
            if (firstRowIsHeader)
            {
                startrow = 1;
            }
            for (int ii = startrow; ii < lines.Length; ii++)
            {
                string[] values = lines[ii].Split(delimeter);
                for (int iii = 0; iii < values.Length; iii++)
                {
                    if (result.Columns.Count==iii)
                    {
                        result.Columns.Add("Column" + iii.ToString());
                    }
                }
                DataRow r = result.NewRow();
                for (int iii = 0; iii < values.Length; iii++)
                {
                    r[iii] = values[iii];
                }
                result.Rows.Add(r);
            }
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
            if (!CanRead(SourceString)) return result;
            DataTable tbl = Read(File.ReadAllLines(SourceString, Encoding.GetEncoding(CodePage != 0 ? CodePage : 65001)), '\t', true);
            tbl.TableName = "Table1";
            result.Tables.Add(tbl);
            return result;
        }
    }
}
