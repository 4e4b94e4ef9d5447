/*
 * Rebuilds a .xls workbook read from a stream as a new .xlsx workbook with NPOI and returns its
 * bytes. Each sheet is copied row by row: row heights, cell values or formula text, and cell
 * styles. Column widths are then copied for the columns up to the widest row, followed by the
 * merged regions. Styles pass through CopyStyle, which keeps one new style per source style index
 * in a dictionary shared by all sheets, so cells that share a style in the source share one in the
 * result.
 */
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace DataServices
{
    /// <summary>
    /// Переводит книгу MS Excel 97 (.xls) в книгу Excel 2007 (.xlsx): листы, значения, формулы,
    /// объединенные ячейки, размеры строк и колонок и оформление ячеек
    /// </summary>
    public static class XLSToXLSXConverter
    {
        public static byte[] Convert(Stream source)
        {
            HSSFWorkbook xls = new HSSFWorkbook(source);
            XSSFWorkbook xlsx = new XSSFWorkbook();
            Dictionary<short, ICellStyle> styles = new Dictionary<short, ICellStyle>();

            for (int sheetIndex = 0; sheetIndex < xls.NumberOfSheets; sheetIndex++)
            {
                ISheet srcSheet = xls.GetSheetAt(sheetIndex);
                ISheet dstSheet = xlsx.CreateSheet(srcSheet.SheetName);
                int maxColumn = 0;

                // Runs from FirstRowNum to LastRowNum inclusive. Missing rows come back null and
                // are skipped, and each copied row keeps its index so positions match.
                for (int rowIndex = srcSheet.FirstRowNum; rowIndex <= srcSheet.LastRowNum; rowIndex++)
                {
                    IRow srcRow = srcSheet.GetRow(rowIndex);
                    if (srcRow == null) continue;
                    IRow dstRow = dstSheet.CreateRow(rowIndex);
                    dstRow.Height = srcRow.Height;
                    // LastCellNum is one past the last cell index, so it works as a column count.
                    // For example, a last cell in column E (index 4) gives 5, and widths are
                    // copied for columns 0 to 4.
                    if (srcRow.LastCellNum > maxColumn) maxColumn = srcRow.LastCellNum;

                    // Only existing cells are listed, and ColumnIndex keeps each one in its
                    // original column.
                    foreach (ICell srcCell in srcRow.Cells)
                    {
                        ICell dstCell = dstRow.CreateCell(srcCell.ColumnIndex);
                        dstCell.CellStyle = CopyStyle(srcCell.CellStyle, xls, xlsx, styles);
                        // Blank cells keep only their style. For formulas only the text is copied,
                        // not the cached result.
                        switch (srcCell.CellType)
                        {
                            case CellType.Numeric: dstCell.SetCellValue(srcCell.NumericCellValue); break;
                            case CellType.String: dstCell.SetCellValue(srcCell.StringCellValue); break;
                            case CellType.Boolean: dstCell.SetCellValue(srcCell.BooleanCellValue); break;
                            case CellType.Formula: dstCell.SetCellFormula(srcCell.CellFormula); break;
                            case CellType.Error: dstCell.SetCellErrorValue(srcCell.ErrorCellValue); break;
                        }
                    }
                }

                for (int columnIndex = 0; columnIndex < maxColumn; columnIndex++)
                {
                    dstSheet.SetColumnWidth(columnIndex, srcSheet.GetColumnWidth(columnIndex));
                }
                for (int regionIndex = 0; regionIndex < srcSheet.NumMergedRegions; regionIndex++)
                {
                    dstSheet.AddMergedRegion(srcSheet.GetMergedRegion(regionIndex));
                }
            }

            // Because cached formula results were not copied, this makes Excel recalculate the
            // formulas when the file is opened.
            xlsx.SetForceFormulaRecalculation(true);
            using (MemoryStream result = new MemoryStream())
            {
                xlsx.Write(result);
                return result.ToArray();
            }
        }

        /// <summary>
        /// The key is the source style index. The first time an index is seen, a new font and style
        /// are created; later calls return the cached one. Colours are copied as the same index
        /// numbers.
        /// </summary>
        private static ICellStyle CopyStyle(ICellStyle src, HSSFWorkbook xls, XSSFWorkbook xlsx, Dictionary<short, ICellStyle> styles)
        {
            ICellStyle dst;
            if (styles.TryGetValue(src.Index, out dst)) return dst;

            IFont srcFont = src.GetFont(xls);
            IFont dstFont = xlsx.CreateFont();
            dstFont.FontName = srcFont.FontName;
            dstFont.FontHeight = srcFont.FontHeight;
            dstFont.IsBold = srcFont.IsBold;
            dstFont.IsItalic = srcFont.IsItalic;
            dstFont.Underline = srcFont.Underline;
            dstFont.Color = srcFont.Color;

            dst = xlsx.CreateCellStyle();
            dst.SetFont(dstFont);
            // The format is found by its format string, and GetFormat adds it to the new workbook
            // if it is not there yet.
            dst.DataFormat = xlsx.CreateDataFormat().GetFormat(src.GetDataFormatString());
            dst.Alignment = src.Alignment;
            dst.VerticalAlignment = src.VerticalAlignment;
            dst.WrapText = src.WrapText;
            dst.BorderTop = src.BorderTop;
            dst.BorderBottom = src.BorderBottom;
            dst.BorderLeft = src.BorderLeft;
            dst.BorderRight = src.BorderRight;
            dst.FillPattern = src.FillPattern;
            dst.FillForegroundColor = src.FillForegroundColor;
            dst.FillBackgroundColor = src.FillBackgroundColor;

            // Caching the style here lets later cells with the same source index reuse it instead
            // of creating a new style for each cell.
            styles.Add(src.Index, dst);
            return dst;
        }
    }
}
