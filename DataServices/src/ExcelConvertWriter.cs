/*
 * Writes cell values into Excel .xlsx workbooks through the EPPlus ExcelPackage API. Export first
 * converts legacy .xls bytes to .xlsx in memory and then fills cells. The UpdateFile overloads
 * load an existing workbook and save the edited copy under a new name, and WriteArray builds a
 * one-sheet workbook from a jagged array. Each write adds 1 to zero-based sheet, row and column
 * indexes before handing them to EPPlus.
 */
using System;
using System.IO;
using GingerCore;
using OfficeOpenXml;
namespace DataServices
{
    public class ExcelConvertWriter : IExporter
    {
        public string DisplayName => "MS EXCEL 97 -> 2007";

        public ExportType TypeExport => ExportType.File;

        public string ExportFilter => "Excel 2007|*.xlsx";

        public string ExportString => String.Empty;

        public string SourceExtensionString => "xls";

        public void Export(CellValuesCollection cellValues, byte[] sourceBytes, string outputFileName)
        {
            byte[] excelData;
            // The .xls bytes are converted through a stream that is disposed as soon as the .xlsx
            // byte array comes back.
            using (MemoryStream memStream = new MemoryStream(sourceBytes))
            {
                excelData = XLSToXLSXConverter.Convert(memStream);
            }
            using (ExcelPackage excelPackage = new ExcelPackage(new MemoryStream(excelData)))
            {
                // Every key's sheet index is checked in a separate pass before any cell is
                // written, so one bad key throws before SaveAs and no output file is produced;
                // with 3 sheets, TableIndex 0 to 2 pass and 3 throws.
                foreach (CellAdress cellAdress in cellValues.Keys)
                {
                    if (cellAdress.TableIndex < 0 || cellAdress.TableIndex >= excelPackage.Workbook.Worksheets.Count)
                    {
                        throw new Exception("Worksheet with index " + cellAdress.TableIndex + " not found");
                    }
                }
                foreach (CellAdress cellAdress in cellValues.Keys)
                {
                    // Example: TableIndex 0, RowIndex 2, ColumnIndex 4 writes sheet 1, row 3,
                    // column 5, which is cell E3.
                    excelPackage.Workbook.Worksheets[cellAdress.TableIndex + 1].Cells[cellAdress.RowIndex + 1, cellAdress.ColumnIndex + 1].Value = cellValues[cellAdress];
                }
                excelPackage.SaveAs(new FileInfo(outputFileName));
            }
        }

        /// <summary>
        /// This overload ignores each key's TableIndex and writes every value into the one sheet
        /// chosen by workSheetIndex.
        /// </summary>
        public void UpdateFile(CellValuesCollection cellValues, int workSheetIndex, string existFileName, string newFileName)
        {
            using (ExcelPackage excelPackage = new ExcelPackage(new FileInfo(existFileName)))
            {
                // The single sheet index is checked once, before the workbook is changed.
                if (workSheetIndex < 0 || workSheetIndex >= excelPackage.Workbook.Worksheets.Count)
                {
                    throw new Exception("Worksheet with index " + workSheetIndex + " not found");
                }
                var workSheet = excelPackage.Workbook.Worksheets[workSheetIndex + 1];
                foreach (CellAdress cellAdress in cellValues.Keys)
                {
                    workSheet.Cells[cellAdress.RowIndex + 1, cellAdress.ColumnIndex + 1].Value = cellValues[cellAdress];
                }
                excelPackage.SaveAs(new FileInfo(newFileName));
            }
        }

        /// <summary>
        /// This overload picks the target sheet from each key's TableIndex, so one call can write
        /// across several sheets.
        /// </summary>
        public void UpdateFile(CellValuesCollection cellValues, string existFileName, string newFileName)
        {
            using (ExcelPackage excelPackage = new ExcelPackage(new FileInfo(existFileName)))
            {
                foreach (CellAdress cellAdress in cellValues.Keys)
                {
                    if (cellAdress.TableIndex < 0 || cellAdress.TableIndex >= excelPackage.Workbook.Worksheets.Count)
                    {
                        throw new Exception("Worksheet with index " + cellAdress.TableIndex + " not found");
                    }
                }
                foreach (CellAdress cellAdress in cellValues.Keys)
                {
                    excelPackage.Workbook.Worksheets[cellAdress.TableIndex + 1].Cells[cellAdress.RowIndex + 1, cellAdress.ColumnIndex + 1].Value = cellValues[cellAdress];
                }
                excelPackage.SaveAs(new FileInfo(newFileName));
            }
        }

        public void WriteArray(object[][] itemsArray, string workSheetName, string fileName)
        {
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                var workSheet = excelPackage.Workbook.Worksheets.Add(workSheetName);
                for (int rowIndex = 0; rowIndex < itemsArray.Length; rowIndex++)
                {
                    // Rows may differ in length; each row fills only as many columns as it has,
                    // leaving the rest empty.
                    for (int colIndex = 0; colIndex < itemsArray[rowIndex].Length; colIndex++)
                    {
                        workSheet.Cells[rowIndex + 1, colIndex + 1].Value = itemsArray[rowIndex][colIndex];
                    }
                }
                excelPackage.SaveAs(new FileInfo(fileName));
            }
        }


    }
}
