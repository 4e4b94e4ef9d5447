/*
 * Splits delimited text into rows and cells using configurable end-of-line and delimiter strings.
 * Markers are matched one character at a time, so multi-character markers work. The row methods
 * read either a whole string or a StreamReader, and SplitCells then breaks one row into cells
 * while ignoring delimiters inside double quotes. The four settings can be saved to and restored
 * from XML.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace GingerCore
{
    public class StringSplitter
    {
        [UserProperty(true)]
        public UsingCharType Delimeter { get; set; }
        [UserProperty(true)]
        public string DelimeterCustom { get; set; }
        [UserProperty(true)]
        public UsingCharType EndOfLine { get; set; }
        [UserProperty(true)]
        public string EndOfLineCustom { get; set; }

        /// <summary>
        /// Named choices map to fixed markers; any other choice uses the custom string, or CRLF
        /// when it is empty.
        /// </summary>
        private string GetStringEol()
        {
            if (EndOfLine == UsingCharType.CR) return "\r";
            if (EndOfLine == UsingCharType.CRLF) return "\r\n";
            if (EndOfLine == UsingCharType.LF) return "\n";
            if (string.IsNullOrEmpty(EndOfLineCustom)) return "\r\n"; // Default EOL
            return EndOfLineCustom;
        }
        /// <summary>
        /// Named choices map to fixed strings; any other choice uses the custom string, or a tab
        /// when it is empty.
        /// </summary>
        private string GetStringDelimeter()
        {
            if (Delimeter == UsingCharType.comma) return ";";
            if (Delimeter == UsingCharType.tab) return "\t";
            if (string.IsNullOrEmpty(DelimeterCustom)) return "\t"; // Default delimeter
            return DelimeterCustom;
        }

        /// <summary>
        /// currentBuilder holds the part of the marker matched so far. The character must equal the
        /// marker's next character, otherwise the partial match is discarded. Returns true once the
        /// whole marker is matched, and the caller must then clear the builder.
        /// </summary>
        private bool IsEndOfLine(char c, string eol, StringBuilder currentBuilder)
        {
            if (c.Equals(eol[currentBuilder.Length]))
            {
                currentBuilder.Append(c);
            }
            else
            {
                currentBuilder.Clear();
                return false;
            }
            if (currentBuilder.Length.Equals(eol.Length)) return true;
            return false;
        }
        /// <summary>
        /// Uses the same incremental match as IsEndOfLine, applied to the cell delimiter.
        /// </summary>
        private bool IsDelimeter(char c, string delim, StringBuilder currentBuilder)
        {
            if (c.Equals(delim[currentBuilder.Length]))
            {
                currentBuilder.Append(c);
            }
            else
            {
                currentBuilder.Clear();
                return false;
            }
            if (currentBuilder.Length.Equals(delim.Length)) return true;
            return false;
        }

        public string[] SplitRows(string source)
        {
            List<string> rows = new List<string>();
            string eol = GetStringEol();
            StringBuilder eolBuilder = new StringBuilder();
            StringBuilder rowBuilder = new StringBuilder();
            // Each character is kept in the row; when a full marker completes, its length is cut
            // off the end, so a\r\nb with CRLF gives a and b.
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                rowBuilder.Append(c);
                if (IsEndOfLine(c, eol, eolBuilder))
                {
                    string fullRow = rowBuilder.ToString();
                    rows.Add(fullRow.Substring(0, fullRow.Length - eolBuilder.Length));
                    rowBuilder.Clear();
                    eolBuilder.Clear();
                }
            }
            // Text after the last marker becomes a final row. A trailing marker adds no empty row,
            // and an empty source gives an empty array.
            if (rowBuilder.Length > 0) rows.Add(rowBuilder.ToString());
            return rows.ToArray();
        }
        public string[] SplitRows(StreamReader sr, int maxRowsCount = 0)
        {
            List<string> rows = new List<string>();
            string eol = GetStringEol();
            StringBuilder eolBuilder = new StringBuilder();
            StringBuilder rowBuilder = new StringBuilder();
            while (sr.Peek() >= 0)
            {
                char c = (char)sr.Read();
                rowBuilder.Append(c);
                if (IsEndOfLine(c, eol, eolBuilder))
                {
                    string fullRow = rowBuilder.ToString();
                    rows.Add(fullRow.Substring(0, fullRow.Length - eolBuilder.Length));
                    rowBuilder.Clear();
                    eolBuilder.Clear();
                }
                // A positive maxRowsCount stops right after that many rows have ended, leaving the
                // reader at the start of the next row; 0 reads to the end.
                if (maxRowsCount > 0 && rows.Count == maxRowsCount) return rows.ToArray();
            }
            if (rowBuilder.Length > 0) rows.Add(rowBuilder.ToString());
            return rows.ToArray();
        }
        public string[] SplitCells(string row)
        {
            string delim = GetStringDelimeter();
            List<string> cells = new List<string>();
            StringBuilder delimiterBuilder = new StringBuilder();
            StringBuilder cellBuilder = new StringBuilder();
            // Quote characters toggle quoted mode and reset any partial delimiter match, so
            // delimiters inside quotes are kept as text.
            bool inQuote = false;
            for(int i = 0; i < row.Length; i++)
            {
                cellBuilder.Append(row[i]);
                if (row[i].Equals('\"')) inQuote = !inQuote;
                if (inQuote) delimiterBuilder.Clear();
                if (!inQuote && IsDelimeter(row[i], delim, delimiterBuilder))
                {
                    string fullCell = cellBuilder.ToString();
                    cells.Add(fullCell.Substring(0, fullCell.Length - delimiterBuilder.Length));
                    delimiterBuilder.Clear();
                    cellBuilder.Clear();
                }
                else if (i == row.Length - 1)
                {
                    // The last character closes the final cell unless it was a delimiter, so a row
                    // ending in a delimiter has no trailing empty cell.
                    cells.Add(cellBuilder.ToString());
                }
            }
            // Quotes stay in the cell while splitting, and only one leading and one trailing quote
            // are removed here; with a tab delimiter, a<tab>"b<tab>c" gives a and b<tab>c.
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].StartsWith("\"")) cells[i] = cells[i].Substring(1);
                if (cells[i].EndsWith("\"")) cells[i] = cells[i].Substring(0, cells[i].Length - 1);
            }
            return cells.ToArray();
        }
        /// <summary>
        /// Reads up to and through the first marker and returns the row without it; if no marker is
        /// found, all remaining text is returned.
        /// </summary>
        public string GetFirstRow(StreamReader sr)
        {
            string eol = GetStringEol();
            StringBuilder eolBuilder = new StringBuilder();
            StringBuilder rowBuilder = new StringBuilder();
            while (sr.Peek() >= 0)
            {
                char c = (char)sr.Read();
                rowBuilder.Append(c);
                if (IsEndOfLine(c, eol, eolBuilder))
                {
                    string fullRow = rowBuilder.ToString();
                    return fullRow.Substring(0, fullRow.Length - eolBuilder.Length);
                }
            }
            return rowBuilder.ToString(); // Only one row in stream
        }
        public string GetSerializeString()
        {
            XmlDocument xmlDoc = ReflectionUtils.GetPropertiesXML(this, typeof(UserPropertyAttribute));
            return xmlDoc.OuterXml;
        }
        public void SetSerializeString(string value)
        {
            // Null or empty input leaves the settings unchanged; malformed XML makes LoadXml
            // throw.
            if (string.IsNullOrEmpty(value)) return;
            XmlDocument source = new XmlDocument();
            source.LoadXml(value);
            ReflectionUtils.SetPropertiesFromXML(this, source, typeof(UserPropertyAttribute));
        }
    }
}
