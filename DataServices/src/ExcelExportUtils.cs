/*
 * Builds and edits .xlsx workbooks through the EPPlus ExcelPackage API. It writes DataTables,
 * DataViews, object lists and jagged arrays into new sheets, patches cells of existing files,
 * removes rows that fail a value check, and lays out formatted offer and invoice sheets. Public
 * methods open their own package inside a using block, work on one worksheet and finish with Save
 * or SaveAs, so no state is kept between calls. Sheet cells are 1-based, so callers that pass
 * zero-based indexes (CellValuesCollection keys, workSheetIndex in several methods) are shifted by
 * one here. Row deletions walk from the bottom up, and the shared SetRangeColors helpers give
 * header cells their gray fill and hair border.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using GingerCore;
using System.Drawing;

namespace DataServices
{
    /// <summary>
    /// Export data to Excel using EPPlus open source library
    /// </summary>
    public static partial class ExcelExportUtils
    {
        /// <summary>
        /// Creates empty export file with specified list of worksheets
        /// </summary>
        /// <param name="fileName">name of the output file</param>
        /// <param name="worksheets">array of worksheet names</param>
        /// <returns></returns>
        public static bool CreateEmptyFile(string fileName, string[] worksheets)
        {
            // Any exception from adding the worksheets or saving, such as a sheet name the library
            // rejects or a path that cannot be written, is swallowed and reported as false instead
            // of being thrown.
            try
            {
                // The package starts with no sheets; only the ones added below end up in the saved
                // file, created in array order.
                using (ExcelPackage package = new ExcelPackage())
                {
                    foreach(string wsName in worksheets)
                    {
                        package.Workbook.Worksheets.Add(wsName);
                    }

                    package.SaveAs(new FileInfo(fileName));
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write data to Excel file
        /// </summary>
        /// <param name="table">source for data</param>
        /// <param name="fileName">output file with full path</param>
        /// <param name="writeHeaders">Print column's header, default True</param>
        /// <param name="useCaptions">Use Captions for column's header, foundes False will use FieldName</param>
        public static void WriteDataTable(DataTable table, string fileName, bool writeHeaders = true, bool useCaptions = true)
        {
            // The worksheet takes the table's name, and a null or empty TableName falls back to
            // the fixed name Export so the sheet always gets a non-empty name.
            string ws = table.TableName;
            if (string.IsNullOrEmpty(ws)) ws = "Export";
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(ws);
                // curRow is the 1-based sheet row to write next. It is 1 for the header and moves
                // to 2 before the data when headers are written; otherwise data starts on row 1.
                int curRow = 1;

                if (writeHeaders)
                {
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        // DataColumn.Caption returns the ColumnName when no caption was set, so
                        // useCaptions only changes the output for columns with an explicit
                        // caption.
                        if (useCaptions)
                            worksheet.Cells[curRow, c + 1].Value = table.Columns[c].Caption;
                        else
                            worksheet.Cells[curRow, c + 1].Value = table.Columns[c].ColumnName;
                    }
                    curRow++;
                }
                // Rows are written in the table's own order, with every column as the raw cell
                // object and the zero-based column index c shifted to sheet column c + 1.
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        worksheet.Cells[curRow, c + 1].Value = table.Rows[r][c];
                    }
                    curRow++;
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Write data to Excel file from DataView
        /// </summary>
        /// <param name="view">DataView to write from</param>
        /// <param name="fileName">output file</param>
        /// <param name="writeHeaders">Print column's header, default True</param>
        /// <param name="useCaptions">Use Captions for column's header, founded False will use FieldName</param>
        public static void WriteDataView(DataView view, string fileName, bool writeHeaders=true, bool useCaptions = true)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                // The sheet name and the column list come from the view's underlying table, so
                // every table column is written even when the view only filters and sorts rows.
                DataTable tbl = view.Table;
                string ws = tbl.TableName;
                if (string.IsNullOrEmpty(ws)) ws = "Export";
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(ws);
                int curRow = 1;

                if (writeHeaders)
                {
                    for (int c = 0; c < tbl.Columns.Count; c++)
                    {
                        if (useCaptions)
                            worksheet.Cells[curRow, c + 1].Value = tbl.Columns[c].Caption;
                        else
                            worksheet.Cells[curRow, c + 1].Value = tbl.Columns[c].ColumnName;
                    }
                    curRow++;
                }
                // view.Count and view[r] follow the view's RowFilter and Sort, so only rows the
                // view exposes are exported, in the view's order. view[r].Row[c] reads from the
                // underlying DataRow.
                for (int r = 0; r < view.Count; r++)
                {
                    for (int c = 0; c < tbl.Columns.Count; c++)
                    {
                        worksheet.Cells[curRow, c + 1].Value = view[r].Row[c];
                    }
                    curRow++;
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Picks a sheet column width from the field's value type. A Boolean field gets 5, a
        /// DateTime 15, an Int32 10 and a String 50, while the file, mapping and text box types get
        /// 100. Any other type returns defValue, which is 25 unless the caller passes another
        /// value.
        /// </summary>
        static int GetColumnWidthByDataField(DataField df, int defValue = 25)
        {
            if (df.ValueType == GingerValueType.String)
                return 50;
            if (df.ValueType == GingerValueType.Boolean)
                return 5;
            if (df.ValueType == GingerValueType.DateTime)
                return 15;
            if (df.ValueType == GingerValueType.Int32)
                return 10;
            if (df.ValueType == GingerValueType.Base64File)
                return 100;
            if (df.ValueType == GingerValueType.FilePath)
                return 100;
            if (df.ValueType == GingerValueType.MappingList)
                return 100;
            if (df.ValueType == GingerValueType.Mapping)
                return 100;
            if (df.ValueType == GingerValueType.TextBox)
                return 100;
            return defValue;
        }

        /// <summary>
        /// Exports an IGingerObjectList to a new workbook with one sheet named Export. The field
        /// set comes from the list through appManager and is filtered once. That filtered list then
        /// drives both the header row and every data row, so headers and values stay aligned column
        /// by column.
        /// </summary>
        public static void WriteObjectList(IGingerObjectList list, GingerAppManager appManager, string fileName, bool useDisplayValue = true)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add("Export");
                DataFieldSet fields = list.GetDataFieldSet(appManager);
                List<DataField> outFields = new List<DataField>();
                int curRow = 1;


                // With useDisplayValue only fields marked Visible are exported. Without it every
                // field is exported, hidden ones included, because the check short-circuits on
                // !useDisplayValue.
                for (int f=0;f < fields.Count; f++)
                {
                    if (!useDisplayValue || fields[f].Visible)
                        outFields.Add(fields[f]);
                }

                //print header
                for(int f= 0; f< outFields.Count;f++)
                {
                    // Display mode writes the field caption as a gray styled header and sizes the
                    // column by value type; raw mode writes only the FieldName, with no styling or
                    // width change.
                    if (useDisplayValue)
                    {
                        worksheet.Cells[curRow, f + 1].Value = outFields[f].Caption;
                        SetRangeColors(worksheet.Cells[curRow, f + 1], System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                        worksheet.Column(f + 1).Width = GetColumnWidthByDataField(outFields[f]);
                    }
                    else
                    {
                        worksheet.Cells[curRow, f + 1].Value = outFields[f].FieldName;
                    }
                }
                // The header row is always written, so data begins on sheet row 2. The loop below
                // adds r to curRow instead of advancing it, so list item 0 lands on row 2 and item
                // 1 on row 3.
                curRow++;

                //printing data
                for (int r=0;r<list.Count;r++)
                {
                    for(int c = 0; c<outFields.Count;c++)
                    {
                        if (useDisplayValue)
                        {
                            // The type test is an exact match on DataFieldDecimal, so a subclass
                            // of it falls through to the later branches. Decimal fields keep the
                            // raw value so Excel stores a number, take their number format from
                            // the field and are right aligned.
                            if (outFields[c].GetType().Equals(typeof(DataFieldDecimal)))
                            {
                                worksheet.Cells[r+curRow, c + 1].Value = list.GetValue(outFields[c], r);
                                worksheet.Cells[r + curRow, c + 1].Style.Numberformat.Format = ((DataFieldDecimal)outFields[c]).Format;
                                worksheet.Cells[r + curRow, c + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                            else
                            {
                                // Integer fields are also kept as raw numbers and are centered.
                                // Every other field type is written as the result of
                                // GetDisplayValue applied to the raw value.
                                if (outFields[c].GetType().Equals(typeof(DataFieldInteger)))
                                {
                                    worksheet.Cells[r + curRow, c + 1].Value = list.GetValue(outFields[c], r);
                                    worksheet.Cells[r + curRow, c + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                }
                                else
                                {
                                    worksheet.Cells[r + curRow, c + 1].Value = outFields[c].GetDisplayValue(list.GetValue(outFields[c], r));
                                }
                            }
                        }
                        else
                        {
                            // Raw mode writes the unconverted value for every field, whatever its
                            // type.
                            worksheet.Cells[r + curRow, c + 1].Value = list.GetValue(outFields[c], r);
                        }
                    }
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Writing array of array items to Excel file
        /// </summary>
        /// <param name="itemsArray">source Array</param>
        /// <param name="workSheetName">Name of worksheet to write in</param>
        /// <param name="fileName">name of output file</param>
        public static void WriteArray(object[][] itemsArray, string workSheetName, string fileName)
        {
            // Each inner array becomes one sheet row starting at column 1. Inner arrays may differ
            // in length, so rows can end at different columns.
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(workSheetName);
                for (int r = 0; r < itemsArray.Length; r++)
                {
                    for (int c = 0; c < itemsArray[r].Length; c++)
                    {
                        worksheet.Cells[r + 1, c + 1].Value = itemsArray[r][c];
                    }
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Update existed file with specified values into specified [row,col] cells
        /// </summary>
        /// <param name="cellValues">class, contains collection of same table values in Cell as [row,col]</param>
        /// <param name="workSheetIndex">zerro based index of workshhet in file</param>
        /// <param name="existFileName">name of file to update</param>
        /// <param name="newFileName">name of new file to save, it could be the same as existed</param>
        /// <exception cref="Exception">Workshhet index not found in file</exception>
        public static void UpdateFile(CellValuesCollection cellValues, int workSheetIndex, string existFileName, string newFileName)
        {
            // The existing file is loaded into memory, edited and saved to newFileName; when both
            // paths are the same, the original is overwritten.
            using (ExcelPackage package = new ExcelPackage(new FileInfo(existFileName)))
            {
                // workSheetIndex is zero-based and must be below the sheet count. Any other value
                // raises the exception before any cell is touched.
                if (workSheetIndex < 0 || workSheetIndex >= package.Workbook.Worksheets.Count) 
                    throw new Exception("Worksheet with index " + workSheetIndex.ToString() + " not found");
                // The worksheet collection is addressed from 1 here, so zero-based index 0 selects
                // the first sheet.
                ExcelWorksheet worksheet = package.Workbook.Worksheets[workSheetIndex + 1];
                foreach(var c in cellValues.Keys)
                {
                    // Cell keys are zero-based too: a key with RowIndex 0 and ColumnIndex 2 writes
                    // sheet row 1, column 3 (cell C1).
                    worksheet.Cells[c.RowIndex + 1, c.ColumnIndex + 1].Value = cellValues[c];
                }
                package.SaveAs(new FileInfo(newFileName));
            }
        }

        /// <summary>
        /// Source file is an Excel list with information which should be changed
        /// Source table is a collection of cell values with are taken to change value in the list
        /// rules is a set of parameters which coordinantes where is candidate search values and where is values to update
        /// File output could be same as input, or new
        /// </summary>
        /// <param name="sourceTable">Source data which should be update in target excel list</param>
        /// <param name="rules">Set of rules how to link source table and excel listy</param>
        /// <param name="inputFileName">Excel list in which should be updated some values</param>
        /// <param name="outputFileName">full path for output file with updates, could be same as input, original is to remane by user</param>
        public static void UpdateFile(DataTable sourceTable, 
                              ExcelExportDictinayValuesRules rules, 
                              string inputFileName, 
                              string outputFileName)
        {
            // The source table is loaded into a lookup keyed by the rules before the file is
            // opened. Each sheet row later asks that lookup for a value by its key cell and a
            // column.
            ExcelExportDictinary dictinay = new ExcelExportDictinary();
            dictinay.LoadDataTable(sourceTable, rules);
            // The output positions are sheet column numbers and are also passed as the lookup's
            // column argument. The same number therefore names both where a value is read from the
            // lookup and where it is written.
            int[] positions = rules.GetOutputColumnPositions();
            using (ExcelPackage package = new ExcelPackage(new FileInfo(inputFileName)))
            {
                // WorkSheetPosition, FirstRowPosition and KeyColumnPosition are passed to EPPlus
                // unchanged, so they must already be 1-based sheet positions.
                ExcelWorksheet worksheet = package.Workbook.Worksheets[rules.WorkSheetPosition];
                // Dimension.End.Row is the last row of the used range. Rows from FirstRowPosition
                // through it are visited, so rows above FirstRowPosition, such as headers, are
                // left alone.
                int rowsInList = worksheet.Dimension.End.Row;
                for (int r = rules.FirstRowPosition; r <= rowsInList; r++)
                {
                    object cellKeyValue = worksheet.Cells[r, rules.KeyColumnPosition].Value;
                    for (int pi = 0; pi<positions.Length; pi++)
                    {
                        int columnIndex = positions[pi];
                        // Whatever the lookup returns for this key and column is written,
                        // replacing the cell's previous content.
                        object value = dictinay.GetValue(cellKeyValue, columnIndex);
                        worksheet.Cells[r, columnIndex].Value = value;
                    }
                }
                package.SaveAs(new FileInfo(outputFileName));
            }
            // The lookup is cleared only after the save; if an exception escapes the using block,
            // this line is not reached.
            dictinay.Clear();
        }

        public static void UpdateFile(DataTable sourceTable,
                              ExcelExportDataTableRules rules,
                              string inputFileName,
                              string outputFileName)
        {
            // mapping pairs a source column name with a 1-based sheet column number; source
            // columns without an entry are not written.
            Dictionary<string, int> mapping = rules.GetMapping();
            using (ExcelPackage package = new ExcelPackage(new FileInfo(inputFileName)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[rules.WorkSheetPosition];
                int rowsInList = worksheet.Dimension.End.Row;

                for (int r = 0; r < sourceTable.Rows.Count; r++)
                {
                    for(int k = 0; k< sourceTable.Columns.Count; k++)
                    {
                        string colName = sourceTable.Columns[k].ColumnName;
                        if (mapping.ContainsKey(colName))
                        {
                            // Source row r goes to sheet row FirstRowPosition + r. With
                            // FirstRowPosition 2, table row 0 fills sheet row 2 and table row 1
                            // fills row 3, overwriting what was there.
                            worksheet.Cells[rules.FirstRowPosition + r, mapping[colName]].Value = sourceTable.Rows[r][k];
                        }
                    }
                }
                package.SaveAs(new FileInfo(outputFileName));
            }
        }

        /// <summary>
        /// Keeps only the data rows whose check-column value, turned into a string by
        /// ValueUtils.ValueToString, is in requiedValues, and deletes the rest from the sheet.
        /// </summary>
        public static void DeleteRowsInFile(HashSet<string> requiedValues,
                                            ExcelExportModifyRemoveRules rules,
                                            string inputFileName,
                                            string outputFileName)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(inputFileName)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[rules.WorkSheetPosition]; 
                int rowsInList = worksheet.Dimension.End.Row;
                // The loop runs from the last used row upward because DeleteRow shifts lower rows
                // up; going top-down would skip the row that moves into a deleted slot. Rows above
                // FirstRowPosition are never checked.
                for (int r = rowsInList; r >= rules.FirstRowPosition; r--)
                {
                    object value = worksheet.Cells[r, rules.CheckValueColumn].Value;
                    string sValue = ValueUtils.ValueToString(value);
                    // The match uses whatever comparer the caller's HashSet was built with; the
                    // set is only read here.
                    if (!requiedValues.Contains(sValue))
                    {
                        worksheet.DeleteRow(r);
                    }
                }
                package.SaveAs(new FileInfo(outputFileName));
            }
        }

        /// <summary>
        /// Fills the first worksheet of a template with table rows sorted by sortFieldName, and
        /// first by groupFieldName when one is given. A bold group caption row is inserted whenever
        /// the group value changes, and the result is saved to outputFile; the template file itself
        /// is only read.
        /// </summary>
        public static void WriteDataTableToTemplate(DataTable table,
                                                    int firstRowIndex,
                                                    string templateFile,
                                                    string outputFile,
                                                    string sortFieldName,
                                                    string groupFieldName = null,
                                                    int groupColumnIndex = 0)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(templateFile)))
            {
                // Worksheets[1] is the template's first sheet.
                ExcelWorksheet worksheet = package.Workbook.Worksheets[1];
                // firstRowIndex is zero-based, so 0 starts writing on sheet row 1;
                // groupColumnIndex is shifted the same way for the caption cell.
                int curRow = firstRowIndex + 1;
                string curMainGroup = String.Empty;
                int groupCellIndex = groupColumnIndex + 1;

                DataView view = new DataView(table);

                if (!string.IsNullOrEmpty(groupFieldName))
                {
                    // Sorting by the group field first keeps each group's rows together, which the
                    // change detection below relies on; within a group, rows follow sortFieldName.
                    view.Sort = groupFieldName + ", " + sortFieldName;
                }
                else
                {
                    view.Sort = sortFieldName;
                }
                for (int r = 0; r < view.Count; r++)
                {
                    //Add groupheader
                    if (!string.IsNullOrEmpty(groupFieldName))
                    {
                        string newMainGroup = view[r].Row[groupFieldName].ToString();
                        //if group empty then same group as before (empty)
                        if (!string.IsNullOrEmpty(newMainGroup))
                        {
                            // The comparison ignores case under the current culture, so values
                            // such as A and a share one caption row. The caption goes in the group
                            // column and takes its own sheet row above the data row.
                            if (!view[r].Row[groupFieldName].ToString().Equals(curMainGroup, StringComparison.CurrentCultureIgnoreCase))
                            {
                                curMainGroup = view[r].Row[groupFieldName].ToString();
                                worksheet.Cells[curRow, groupCellIndex].Value = curMainGroup;
                                worksheet.Cells[curRow, groupCellIndex].Style.Font.Bold = true;
                                curRow = curRow + 1;
                            }
                        }
                    }

                    //add data
                    int newColIndex = 0;
                    // The group column is left out of the data and the remaining columns are
                    // packed to the left. With columns Name, Group and Price and Group as
                    // groupFieldName, Name goes to sheet column 1 and Price to column 2. With no
                    // group field, Equals against null never matches, so every column is written.
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        if (!table.Columns[c].ColumnName.Equals(groupFieldName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            worksheet.Cells[curRow, newColIndex + 1].Value = view[r].Row[c];
                            newColIndex = newColIndex + 1;
                        }
                    }
                    curRow++;
                }
                package.SaveAs(new FileInfo(outputFile));
            }
        }

        /// <summary>
        /// Opens an existing file, sets one cell to the string and saves it back to the same path.
        /// row, col and workSheetIndex are passed to EPPlus as they are, so they are 1-based, and
        /// the default 1 is the first sheet.
        /// </summary>
        public static void WriteStringToFile(string fileName, string value, int row, int col, int workSheetIndex = 1)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(fileName)))
            {
                package.Workbook.Worksheets[workSheetIndex].Cells[row, col].Value = value;
                package.Save();
            }
        }

        /// <summary>
        /// Writes values down one column, values[0] at startRow and values[1] at startRow + 1, then
        /// saves over the same file. startRow, col and workSheetIndex are 1-based.
        /// </summary>
        public static void WriteStringsToFile(string fileName, string[] values, int startRow, int col, int workSheetIndex = 1)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(fileName)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[workSheetIndex];
                for (int c = 0; c < values.Length; c++)
                {
                    worksheet.Cells[c + startRow, col].Value = values[c];
                }
                package.Save();
            }
        }

        /// <summary>
        /// Save bytes into file, open in EppPlus and change values in cells
        /// </summary>
        /// <param name="sourceBytes">byte array of xlsx file</param>
        /// <param name="cellValues">collection of values in cells</param>
        /// <param name="newFileName"> full file name for saving, could not be same as input</param>
        public static void WriteCellValuesToSource(byte[] sourceBytes, CellValuesCollection cellValues, string newFileName)
        {
            // The bytes are written to newFileName first, replacing any file there, because the
            // package is then opened from that path. The edited package is saved back onto the
            // same path.
            File.WriteAllBytes(newFileName, sourceBytes);
            using (ExcelPackage package = new ExcelPackage(new FileInfo(newFileName)))
            {
                foreach (CellAdress c in cellValues.Keys)
                {
                    // TableIndex, RowIndex and ColumnIndex are zero-based, so TableIndex 0,
                    // RowIndex 0 and ColumnIndex 0 write cell A1 of the first sheet. Keys whose
                    // TableIndex falls outside the workbook are skipped without error.
                    if (c.TableIndex >= 0 && c.TableIndex < package.Workbook.Worksheets.Count)
                        package.Workbook.Worksheets[c.TableIndex + 1].Cells[c.RowIndex + 1, c.ColumnIndex + 1].Value = cellValues[c];
                }
                package.SaveAs(new FileInfo(newFileName));
            }
        }

        /// <summary>
        /// Styles a header-like range: font color through the two-argument overload, a solid
        /// background fill, a hair border around the range, and centered text unless setCenter is
        /// false. PatternType is set to Solid before the background color because EPPlus does not
        /// accept a fill color while no pattern is set.
        /// </summary>
        private static void SetRangeColors(ExcelRange range, System.Drawing.Color foreColor, System.Drawing.Color backColor, bool setCenter = true)
        {
            SetRangeColors(range, foreColor);
            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(backColor);
            range.Style.Border.BorderAround(ExcelBorderStyle.Hair);
            if (setCenter)
            {
                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Sets only the font color, leaving fill, border and alignment as they are.
        /// </summary>
        private static void SetRangeColors(ExcelRange range, System.Drawing.Color foreColor)
        {
            range.Style.Font.Color.SetColor(foreColor);
        }

        /// <summary>
        /// Builds an offer sheet from a table: an optional title, a styled header row at
        /// TopRowIndex, then one row per product sorted by group and name. Optional group caption
        /// rows and bar code, second price, comment and order columns are placed by rules. An
        /// optional column is switched off by a column index of 0, while product name and price are
        /// always written.
        /// </summary>
        public static void ExportOfferTable(GingerAppManager appManager, ExcelExportOfferRules rules, DataTable tbl, string outputFileName)
        {
            DataView view = new DataView(tbl);
            // The group field is used for sorting only when the table has that column and its name
            // is not empty; otherwise rows are sorted by product name alone.
            if (tbl.Columns.Contains(rules.FieldNameGroupName) == false)
            {
                view.Sort = rules.FieldNameProductName;
            }
            else
            {
                if (string.IsNullOrEmpty(rules.FieldNameGroupName))
                {
                    view.Sort = rules.FieldNameProductName;
                }
                else
                {
                    view.Sort = rules.FieldNameGroupName + ", " + rules.FieldNameProductName;
                }
            }
            // A workbook holding only the named sheet is saved first and then reopened from disk
            // below, so outputFileName is overwritten even if later steps fail.
            using (ExcelPackage package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add(rules.WorkSheetName);
                package.SaveAs(new FileInfo(outputFileName));
            }
                using (ExcelPackage package = new ExcelPackage(new FileInfo(outputFileName)))
                {
                // The freshly saved file has exactly one sheet, so Worksheets[1] is the one named
                // by rules.WorkSheetName.
                ExcelWorksheet worksheet = package.Workbook.Worksheets[1];
                // FreezePanes(TopRowIndex + 1, 1) keeps every row down to the header row at
                // TopRowIndex in view while scrolling and freezes no columns.
                worksheet.View.FreezePanes(rules.TopRowIndex + 1, 1);
                int curRow;                   

                // The title is written only for non-blank HeaderText, at HeaderRowIndex and
                // HeaderColumnIndex, in 14 point bold.
                if (string.IsNullOrWhiteSpace(rules.HeaderText) == false)
                {
                    string headerText = rules.HeaderText;
                    if (rules.AddDateTimeToHeaderText)
                    {
                        // Today's date is appended after a space, in the current culture's short
                        // date format.
                        headerText = headerText + " " + DateTime.Today.ToShortDateString();
                    }
                    worksheet.Cells[rules.HeaderRowIndex, rules.HeaderColumnIndex].Value = headerText;
                    worksheet.Cells[rules.HeaderRowIndex, rules.HeaderColumnIndex].Style.Font.Size = 14;
                    worksheet.Cells[rules.HeaderRowIndex, rules.HeaderColumnIndex].Style.Font.Bold = true;
                }

                curRow = rules.TopRowIndex;
                
                #region Export Headers
                // PrintHeaders decides whether the header row is written. The Order block inside
                // it also writes the order total row, so with headers off there is no order total.
                if (rules.PrintHeaders())
                {
                    #region Product ID
                    // Column indexes are 1-based sheet columns and 0 means the column is not
                    // exported, which is why both the header and the data parts check for > 0.
                    if (rules.ColumnIndexProductID > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexProductID].Value = rules.CaptionProductID;
                        SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexProductID], Color.Black, Color.LightGray);
                        worksheet.Column(rules.ColumnIndexProductID).Width = 15;
                    }
                    #endregion

                    #region Bar Code
                    if (rules.ColumnIndexBarCode > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexBarCode].Value = rules.CaptionBarCode;
                        SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexBarCode], Color.Black, Color.LightGray);
                        worksheet.Column(rules.ColumnIndexBarCode).Width = 15;
                    }
                    #endregion

                    #region Product
                    // Product name and price headers are written unconditionally, so their column
                    // indexes must be valid sheet columns above 0.
                    worksheet.Cells[curRow, rules.ColumnIndexProductName].Value = rules.CaptionProductName;
                    worksheet.Column(rules.ColumnIndexProductName).Width = 75;
                    SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexProductName], Color.Black, Color.LightGray);
                    #endregion

                    #region Price
                    worksheet.Cells[curRow, rules.ColumnIndexPrice].Value = rules.CaptionPrice;
                    worksheet.Column(rules.ColumnIndexPrice).Width = 15;
                    SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexPrice], Color.Black, Color.LightGray); 
                    #endregion

                    #region Price Second
                    if (rules.ColumnIndexPriceSecond > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexPriceSecond].Value = rules.CaptionPriceSecond;
                        worksheet.Column(rules.ColumnIndexPriceSecond).Width = 15;
                        SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexPriceSecond], Color.Black, Color.LightGray);
                    }
                    #endregion

                    #region Order
                    if (rules.UseOrder)
                    {
                        // With no second price, the order layout is fixed relative to the price
                        // column: quantity at Price + 1 and line sum at Price + 2. For example,
                        // Price in column 4 puts the order quantity in column 5 and the sum in
                        // column 6.
                        if (rules.ColumnIndexPriceSecond == 0)
                        {
                            int c = rules.ColumnIndexPrice + 1;
                            worksheet.Cells[curRow, c].Value = rules.CaptionOrder;
                            SetRangeColors(worksheet.Cells[curRow, c], Color.Black, Color.LightGray);
                            worksheet.Column(c).Width = 15;

                            // The order total row is HeaderRowIndex + 1. It holds a fixed label in
                            // column 1 and the total in the price column.
                            worksheet.Cells[rules.HeaderRowIndex + 1, 1].Value = "Сумма Вашего заказа:";
                            worksheet.Cells[rules.HeaderRowIndex + 1, 1].Style.Font.Bold = true;
                            SetRangeColors(worksheet.Cells[rules.HeaderRowIndex + 1, 1], Color.Black);

                            // In R1C1 notation C[2] is the whole column two to the right. With
                            // Price in column 4 this sums column 6, the line sums, into the price
                            // column of the total row.
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice].FormulaR1C1 = "=SUM(C[2])";
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice].Style.Numberformat.Format = rules.FormatPrice;
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice].Style.Font.Bold = true;
                            SetRangeColors(worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice], Color.Black, Color.LightGray, false);

                            c++;
                            worksheet.Cells[curRow, c].Value = rules.CaptionSumOrder;
                            SetRangeColors(worksheet.Cells[curRow, c], Color.Black, Color.LightGray);
                            worksheet.Column(c).Width = 15;
                            // Hiding only affects display; the sum column still holds its formulas
                            // and still feeds the total.
                            if (rules.HideOrderSumColumns)
                            {
                                worksheet.Column(c).Hidden = true;
                            }
                        }
                        else
                        {
                            // With a second price, the order quantity follows PriceSecond and two
                            // sum columns follow it. The offsets used in the totals and in the
                            // data formulas line up only when PriceSecond is the column right
                            // after Price. With Price 4 and PriceSecond 5, quantity is in column 6
                            // and the sums are in columns 7 and 8.
                            int c = rules.ColumnIndexPriceSecond + 1;
                            worksheet.Cells[curRow, c].Value = rules.CaptionOrder;
                            SetRangeColors(worksheet.Cells[curRow, c], Color.Black, Color.LightGray);
                            worksheet.Column(c).Width = 15;

                            worksheet.Cells[rules.HeaderRowIndex + 1, 1].Value = "Сумма Вашего заказа:";
                            worksheet.Cells[rules.HeaderRowIndex + 1, 1].Style.Font.Bold = true;
                            SetRangeColors(worksheet.Cells[rules.HeaderRowIndex + 1, 1], Color.Black);

                            // C[3] from Price is Price + 3, the first sum column (7 in the
                            // example). C[3] from PriceSecond below is PriceSecond + 3, the second
                            // sum column (8).
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice].FormulaR1C1 = "=SUM(C[3])";
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice].Style.Numberformat.Format = rules.FormatPrice;
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice].Style.Font.Bold = true;
                            SetRangeColors(worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPrice], Color.Black, Color.LightGray, false);

                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPriceSecond].FormulaR1C1 = "=SUM(C[3])";
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPriceSecond].Style.Numberformat.Format = rules.FormatPriceSecond;
                            worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPriceSecond].Style.Font.Bold = true;
                            SetRangeColors(worksheet.Cells[rules.HeaderRowIndex + 1, rules.ColumnIndexPriceSecond], Color.Black, Color.LightGray, false);

                            c++;
                            worksheet.Cells[curRow, c].Value = rules.CaptionSumOrder;
                            SetRangeColors(worksheet.Cells[curRow, c], Color.Black, Color.LightGray);
                            worksheet.Column(c).Width = 15;
                            if (rules.HideOrderSumColumns)
                            {
                                worksheet.Column(c).Hidden = true;
                            }
                            c++;
                            worksheet.Cells[curRow, c].Value = rules.CaptionSumOrderSecond;
                            SetRangeColors(worksheet.Cells[curRow, c], Color.Black, Color.LightGray);
                            worksheet.Column(c).Width = 15;
                            if (rules.HideOrderSumColumns)
                            {
                                worksheet.Column(c).Hidden = true;
                            }
                        }
                    }
                    #endregion

                    #region Comment
                    if (rules.ColumnIndexComment > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexComment].Value = rules.CaptionComment;
                        worksheet.Column(rules.ColumnIndexComment).Width = 75;
                        SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexComment], Color.Black, Color.LightGray);
                    }
                    #endregion                                        
                    // Data rows start on the row after the headers; without headers they start on
                    // TopRowIndex itself.
                    curRow++;
                }
                #endregion
                
                #region Export Date
                // curGroupName starts empty, so the first row writes a group caption unless its
                // own group value is empty too.
                string curGroupName = string.Empty;
                for (int i = 0; i < view.Count; i++)
                {
                    DataRow row = view[i].Row;
                    string rowGroupName = string.Empty;

                    if (rules.UseProductGroup)
                    {
                        // Group values are compared after ValueUtils.ValueToString with
                        // case-sensitive ordinal Equals, unlike the case-insensitive check in
                        // WriteDataTableToTemplate.
                        rowGroupName = ValueUtils.ValueToString(row[rules.FieldNameGroupName]);
                    }

                    #region Group Name
                    // A caption row goes into the product name column whenever the group changes.
                    // When the view is sorted by group, each group therefore gets one caption.
                    if (rules.UseProductGroup && rowGroupName.Equals(curGroupName) == false)
                    {
                        curGroupName = rowGroupName;
                        worksheet.Cells[curRow, rules.ColumnIndexProductName].Value = curGroupName;
                        worksheet.Cells[curRow, rules.ColumnIndexProductName].Style.Font.Bold = true;
                        worksheet.Cells[curRow, rules.ColumnIndexProductName].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        SetRangeColors(worksheet.Cells[curRow, rules.ColumnIndexProductName], Color.Black);
                        curRow++;
                    }
                    #endregion

                    #region Product ID
                    if (rules.ColumnIndexProductID > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexProductID].Value = row[rules.FieldNameProductID];
                        worksheet.Cells[curRow, rules.ColumnIndexProductID].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    }
                    #endregion

                    #region Bar Code
                    if (rules.ColumnIndexBarCode > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexBarCode].Value = row[rules.FieldNameBarCode];
                        worksheet.Cells[curRow, rules.ColumnIndexBarCode].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    }
                    #endregion

                    #region Product Name
                    worksheet.Cells[curRow, rules.ColumnIndexProductName].Value = row[rules.FieldNameProductName];
                    worksheet.Cells[curRow, rules.ColumnIndexProductName].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    #endregion

                    #region Price
                    // Price is converted to decimal with 0 passed as the fallback, so Excel stores
                    // a number that the format and the order formulas can use.
                    worksheet.Cells[curRow, rules.ColumnIndexPrice].Value = ValueUtils.ValueAsDecimal(row[rules.FieldNamePrice], 0);
                    worksheet.Cells[curRow, rules.ColumnIndexPrice].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    worksheet.Cells[curRow, rules.ColumnIndexPrice].Style.Numberformat.Format = rules.FormatPrice;
                    #endregion

                    #region Price Second
                    if (rules.ColumnIndexPriceSecond > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexPriceSecond].Value = ValueUtils.ValueAsDecimal(row[rules.FieldNamePriceSecond], 0);
                        worksheet.Cells[curRow, rules.ColumnIndexPriceSecond].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                        worksheet.Cells[curRow, rules.ColumnIndexPriceSecond].Style.Numberformat.Format = rules.FormatPriceSecond;
                    }
                    #endregion

                    #region Order
                    if (rules.UseOrder)
                    {
                        if (rules.ColumnIndexPriceSecond == 0)
                        {
                            // The order quantity cell is left empty, with only a border, for the
                            // reader to fill in; the formula beside it multiplies that quantity by
                            // the price.
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 1].Style.Border.BorderAround(ExcelBorderStyle.Hair);

                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 1].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                            // RC[-2]*RC[-1] in column Price + 2 multiplies the price column by the
                            // quantity column on the same row, so quantity 3 at price 2.50 shows
                            // 7.50.
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 2].FormulaR1C1 = "=RC[-2]*RC[-1]";
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 2].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 2].Style.Numberformat.Format = rules.FormatPrice;
                        }
                        else
                        {
                            worksheet.Cells[curRow, rules.ColumnIndexPriceSecond + 1].Style.Border.BorderAround(ExcelBorderStyle.Hair);

                            worksheet.Cells[curRow, rules.ColumnIndexPriceSecond + 1].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                            // Column Price + 3 multiplies the price (three to the left) by the
                            // quantity (one to the left), and PriceSecond + 3 multiplies the
                            // second price by the same quantity. With Price 4 and PriceSecond 5
                            // these become G = D*F and H = E*F.
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 3].FormulaR1C1 = "=RC[-3]*RC[-1]";
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 3].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                            worksheet.Cells[curRow, rules.ColumnIndexPrice + 3].Style.Numberformat.Format = rules.FormatPrice;
                            worksheet.Cells[curRow, rules.ColumnIndexPriceSecond + 3].FormulaR1C1 = "=RC[-3]*RC[-2]";
                            worksheet.Cells[curRow, rules.ColumnIndexPriceSecond + 3].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                            worksheet.Cells[curRow, rules.ColumnIndexPriceSecond + 3].Style.Numberformat.Format = rules.FormatPriceSecond;

                        }
                    }
                    #endregion

                    #region Comment
                    if (rules.ColumnIndexComment > 0)
                    {
                        worksheet.Cells[curRow, rules.ColumnIndexComment].Value = row[rules.FieldNameComment];
                        worksheet.Cells[curRow, rules.ColumnIndexComment].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    }
                    #endregion

                    // Each product advances one sheet row; a group caption adds its own row before
                    // it.
                    curRow++;
                }
                #endregion

                package.SaveAs(new FileInfo(outputFileName));
            }
        }

        /// <summary>
        /// Writes one document as an invoice sheet: title lines from the document's values, a fixed
        /// six-column table of its rows sorted by product name, and a totals row. A null rowsTable
        /// returns before any file is created.
        /// </summary>
        public static void ExportInvoice(IGingerDocument document, DataTable rowsTable, ExcelExportInvoiceRules rules, string outputFileName)
        {
            if (rowsTable == null)
            {
                return;
            }
            DataView view = new DataView(rowsTable);
            view.Sort = rules.FieldNameProductName;
                    // As in ExportOfferTable, a one-sheet workbook is saved first and then
                    // reopened from the same path.
                    using (ExcelPackage package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add(rules.DocumentName);
                package.SaveAs(new FileInfo(outputFileName));
            }
                    using (ExcelPackage package = new ExcelPackage(new FileInfo(outputFileName)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[1];

                // Row 1 joins the document name, the number field as text and the date field in
                // the current culture's short date format, separated by fixed connector text.
                worksheet.Cells[1, 1].Value = rules.DocumentName + " №" + 
                      document.ValuesController[rules.FieldNumber].ValueAsString() + " от " +
                      document.ValuesController[rules.FieldDate].ValueAsDateTime().ToShortDateString();
                worksheet.Cells[1, 1].Style.Font.Bold = true;
                worksheet.Cells[2, 1].Value = rules.ContrAgentTypeName + ": " + document.ValuesController[rules.FieldContrAgent].GetFormatedValue();

                // The title lines below start at row 3, and each optional line that is present
                // moves curRow down one. When lines are absent, the table header moves up.
                int curRow = 3;

                if (string.IsNullOrWhiteSpace(rules.SenderName) == false)
                {
                    worksheet.Cells[curRow, 1].Value = rules.SenderName;
                    curRow++;
                }

                if (string.IsNullOrWhiteSpace(rules.FieldComment) == false)
                {
                    worksheet.Cells[curRow, 1].Value = document.ValuesController[rules.FieldComment].GetFormatedValue();
                    curRow++;
                }

                // Each extended header string takes its own row in column 1, in array order.
                string[] extended = rules.GetExtendedHeaders();
                for (int h = 0; h< extended.Length;h++)
                {
                    worksheet.Cells[curRow, 1].Value = extended[h];
                    curRow++;
                }

                //headers
                bool hasBarCode = string.IsNullOrWhiteSpace(rules.FieldNameBarCode) == false;
                worksheet.Cells[curRow, 1].Value = "№№";
                SetRangeColors(worksheet.Cells[curRow, 1], Color.Black, Color.LightGray);
                worksheet.Cells[curRow, 2].Value = "Артикул";
                SetRangeColors(worksheet.Cells[curRow, 2], Color.Black, Color.LightGray);
                // Column 2 shows the bar code instead of the product ID when a bar code field name
                // is configured, and the header caption is swapped to match while keeping the
                // styling already applied.
                if (hasBarCode)
                {
                    worksheet.Cells[curRow, 2].Value = "Штрих-код";
                }
                worksheet.Cells[curRow, 3].Value = "Наименование";
                worksheet.Column(3).Width = 75;
                SetRangeColors(worksheet.Cells[curRow, 3], Color.Black, Color.LightGray);
                worksheet.Cells[curRow, 4].Value = "Кол-во";
                SetRangeColors(worksheet.Cells[curRow, 4], Color.Black, Color.LightGray);
                worksheet.Cells[curRow, 5].Value = "Цена";
                SetRangeColors(worksheet.Cells[curRow, 5], Color.Black, Color.LightGray);
                worksheet.Cells[curRow, 6].Value = "Сумма";
                SetRangeColors(worksheet.Cells[curRow, 6], Color.Black, Color.LightGray);
                curRow++;

                // firstRowOfRows is the first data row, and lastRowOfRows tracks the last one
                // written. With an empty view it stays at firstRowOfRows, so the totals land two
                // rows below the header with zeros, leaving one blank row.
                int firstRowOfRows = curRow;
                int lastRowOfRows = curRow;

                decimal totalSum = 0;
                decimal totalQuant = 0;

                for (int i = 0; i < view.Count; i++)
                {
                    // Rows are numbered by position in the sorted view, so column 1 shows 1, 2, 3
                    // whatever the source table's order.
                    int rowNumber = firstRowOfRows + i;
                    lastRowOfRows = rowNumber;
                    DataRow row = view[i].Row;

                    worksheet.Cells[rowNumber, 1].Value = i + 1;
                    worksheet.Cells[rowNumber, 1].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    if (hasBarCode)
                    {
                        worksheet.Cells[rowNumber, 2].Value = row[rules.FieldNameBarCode];
                    }
                    else
                    {
                        worksheet.Cells[rowNumber, 2].Value = row[rules.FieldNameProductID];
                    }
                    worksheet.Cells[rowNumber, 2].Style.Border.BorderAround(ExcelBorderStyle.Hair);

                    worksheet.Cells[rowNumber, 3].Value = row[rules.FieldNameProductName];
                    worksheet.Cells[rowNumber, 3].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    worksheet.Cells[rowNumber, 4].Value = row[rules.FieldNameQuant];
                    worksheet.Cells[rowNumber, 4].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    worksheet.Cells[rowNumber, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    worksheet.Cells[rowNumber, 5].Value = row[rules.FieldNamePrice];
                    worksheet.Cells[rowNumber, 5].Style.Numberformat.Format = rules.FormatPrice;
                    worksheet.Cells[rowNumber, 5].Style.Border.BorderAround(ExcelBorderStyle.Hair);

                    // The line sum is computed here rather than as a formula, with 0 passed as the
                    // fallback for both quantity and price, so quantity 3 and price 2.50 write
                    // 7.50. The quantity and price cells themselves hold the raw table values.
                    decimal cellTotal = (ValueUtils.ValueAsDecimal(row[rules.FieldNameQuant], 0)) * (ValueUtils.ValueAsDecimal(row[rules.FieldNamePrice], 0));
                    worksheet.Cells[rowNumber, 6].Value = cellTotal;
                    worksheet.Cells[rowNumber, 6].Style.Border.BorderAround(ExcelBorderStyle.Hair);
                    worksheet.Cells[rowNumber, 6].Style.Numberformat.Format = rules.FormatPrice;

                    // The totals are accumulated in decimal from the same converted values, so the
                    // totals row matches the sum of the written line sums.
                    totalSum = totalSum + cellTotal;
                    totalQuant = totalQuant + ValueUtils.ValueAsDecimal(row[rules.FieldNameQuant], 0);
                }

                // The totals row sits directly under the last data row, with the total quantity in
                // column 4 and the total sum in column 6.
                worksheet.Cells[lastRowOfRows + 1, 1].Value = "Итого:";
                worksheet.Cells[lastRowOfRows + 1, 1].Style.Font.Bold = true;
                worksheet.Cells[lastRowOfRows + 1, 4].Value = totalQuant;
                worksheet.Cells[lastRowOfRows + 1, 4].Style.Font.Bold = true;
                worksheet.Cells[lastRowOfRows + 1, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                worksheet.Cells[lastRowOfRows + 1, 6].Value = totalSum;
                worksheet.Cells[lastRowOfRows + 1, 6].Style.Font.Bold = true;
                worksheet.Cells[lastRowOfRows + 1, 6].Style.Numberformat.Format = rules.FormatPrice;

                package.SaveAs(new FileInfo(outputFileName));
            }
        }

        /* method deletes all rows in excel list, in which not all of validators return true on defined value cell
           param fileName - input file, 
           outputFileName - output file could be same as input, original file will be remane by user, 
           workSheetIndex - index of worksheet in workbook, 
           validators - there could be multi validatios for each row
           topRowsSkipped - number of rows on top without validation
        */
        public static void ShrinkExcelList(string fileName, string outputFileName, int workSheetIndex, ICellValueValidator[] validators, int topRowsSkipped = 1)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(fileName)))
            {
                // workSheetIndex is zero-based here and is shifted by one for the 1-based
                // collection.
                ExcelWorksheet worksheet = package.Workbook.Worksheets[workSheetIndex + 1];
                // Dimension.Rows, the row count of the used range, is taken as the last row to
                // check.
                int rows = worksheet.Dimension.Rows;
                // The loop goes bottom-up so that deleting a row does not shift rows still to be
                // checked. It stops above topRowsSkipped, so with the default 1 the header on
                // sheet row 1 is never validated or deleted.
                for (int r = rows; r > topRowsSkipped; r--)
                {
                    bool deleteRow = false;
                    // A row is deleted as soon as one validator rejects its cell, and the
                    // remaining validators are not called for that row. With an empty validators
                    // array, no row is deleted.
                    foreach (ICellValueValidator v in validators)
                    {
                        // Each validator reads its own column; ColumnIndex goes to EPPlus
                        // unchanged, so it is 1-based.
                        if (!v.Validate(worksheet.Cells[r, v.ColumnIndex].Value))
                        {
                            deleteRow = true;
                            break;
                        }
                    }
                    if (deleteRow)
                    {
                        worksheet.DeleteRow(r);
                    }
                }
                package.SaveAs(new FileInfo(outputFileName));
            }
        }

        /// <summary>
        /// Contract for the per-row checks in ShrinkExcelList: the sheet column to read, and a test
        /// whose false result has the row removed.
        /// </summary>
        public interface ICellValueValidator
        {
            int ColumnIndex { get; }
            bool Validate(object value);
        }
        
        /// <summary>
        /// Passes a cell when its ValueToString form is in the given set. The set is held by
        /// reference, so later changes to it affect validation.
        /// </summary>
        public class CellValueExistValidator : ICellValueValidator
        {
            HashSet<string> _hashSet;
            public CellValueExistValidator(HashSet<string> checkHash, int colIndex)
            {
                ColumnIndex = colIndex;
                _hashSet = checkHash;
            }

            public int ColumnIndex { get; }

            public bool Validate(object value)
            {
                string cellValue = ValueUtils.ValueToString(value);
                return _hashSet.Contains(cellValue);
            }
        }

        /// <summary>
        /// Passes a cell when its integer value is strictly below maxAllowed. With maxAllowed 10, a
        /// cell holding 9 passes and one holding 10 fails, so the row with 10 is deleted.
        /// </summary>
        public class CellValueNotMoreInt : ICellValueValidator
        {
            int _maxAllowed;
            public CellValueNotMoreInt(int maxAllowed, int colIndex)
            {
                _maxAllowed = maxAllowed;
                ColumnIndex = colIndex;
            }
            public int ColumnIndex { get; }

            public bool Validate(object value)
            {
                // 0 is passed to ValueAsInteger as the fallback value.
                int intValue = ValueUtils.ValueAsInteger(value, 0);
                return intValue < _maxAllowed;
            }
        }
    }
}
