/*
 * Writes a list of self-offer rows into an xlsx file with EPPlus, laid out by a
 * SelfOfferExportRules object. ExportToFile first produces the output file, either as a copy of
 * the rules' template under the app home path or as a new workbook with one sheet. It then reopens
 * that file and writes into the worksheet at index 1. It may write a title cell, sorts the list by
 * group or by name, and may write a styled column header row. Finally it writes one bordered row
 * per item, with a bold group heading row each time the group name changes.
 */
using GingerCore;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;
using System.IO;

namespace RaltaTec
{
    public static class SelfOfferExcelExporter
    {
        /// <summary>
        /// Heading style: font colour, a solid fill in the back colour, a thin outline and, unless
        /// setCenter is false, centred text. Every call in this class passes true.
        /// </summary>
        private static void SetRangeColors(ExcelRange range, Color foreColor, Color backColor, bool setCenter = true)
        {
            SetRangeColors(range, foreColor);
            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(backColor);
            range.Style.Border.BorderAround(ExcelBorderStyle.Thin);
            if (setCenter)
            {
                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
        }

        private static void SetRangeColors(ExcelRange range, Color foreColor)
        {
            range.Style.Font.Color.SetColor(foreColor);
        }

        /// <summary>
        /// The product name and price columns are written without any check, so the rules must give
        /// valid indexes for both. The product ID, barcode and comment columns are written only
        /// when their index is above zero.
        /// </summary>
        public static void ExportToFile(GingerAppManager appManager, SelfOfferRowList list, SelfOfferExportRules rules, string outputFileName)
        {
            // Deleted first because File.Copy without overwrite throws when the target already
            // exists, and the new-workbook branch should also start without an existing file.
            if (File.Exists(outputFileName))
            {
                File.Delete(outputFileName);
            }

            string templateFileName = Path.Combine(appManager.HomePath, rules.TemplateFileName);
            if (File.Exists(templateFileName))
            {
                //Копируем изначальный файл в целевой
                File.Copy(templateFileName, outputFileName);
            }
            else
            {
                //Создаем новый файл excel
                using (ExcelPackage workbook = new ExcelPackage())
                {
                    workbook.Workbook.Worksheets.Add(rules.WorkSheetName);
                    workbook.SaveAs(new FileInfo(outputFileName));
                }
            }

            //Записываем данные в файл excel.
            using (ExcelPackage workbook = new ExcelPackage(new FileInfo(outputFileName)))
            {
                // Data goes into the worksheet at index 1, whether it came from the template or
                // was just created.
                ExcelWorksheet workSheet = workbook.Workbook.Worksheets[1];
                // Column headers and data start at TopRowIndex, while the title goes to its own
                // HeaderRowIndex/HeaderColumnIndex cell, so the rules have to keep the two apart.
                int iRec = rules.TopRowIndex;

                //Заголовок
                if (!string.IsNullOrWhiteSpace(rules.HeaderText))
                {
                    string headerText = rules.HeaderText;
                    if (rules.AddDateTimeToHeaderText)
                    {
                        // Today's date is appended after a space, in the current culture's short
                        // date format.
                        headerText += " " + System.DateTime.Today.ToShortDateString();
                    }
                    //Добавим заголовок в ячейку (строка:столбец)
                    workSheet.Cells[rules.HeaderRowIndex, rules.HeaderColumnIndex].Value = headerText;
                    workSheet.Cells[rules.HeaderRowIndex, rules.HeaderColumnIndex].Style.Font.Size = 14;
                    workSheet.Cells[rules.HeaderRowIndex, rules.HeaderColumnIndex].Style.Font.Bold = true;
                }

                // Sorting by group keeps each group's rows together, and the heading logic below
                // relies on that to print each group heading once.
                if (rules.UseProductGroup)
                {
                    list.SortByGroup();
                }
                else
                {
                    list.SortByName();
                }

                //Печатаем заголовки столбцов.
                if (rules.PrintHeaders())
                {
                    // An index of zero or less leaves the optional column out, both here and in
                    // the data rows.
                    if (rules.ColumnIndexProductID > 0)
                    {
                        workSheet.Cells[iRec, rules.ColumnIndexProductID].Value = "Артикул";
                        SetRangeColors(workSheet.Cells[iRec, rules.ColumnIndexProductID], Color.Black, Color.LightGray, true);
                        workSheet.Column(rules.ColumnIndexProductID).Width = 15;
                    }
                    if (rules.ColumnIndexBarCode > 0)
                    {
                        workSheet.Cells[iRec, rules.ColumnIndexBarCode].Value = "Штрих-код";
                        SetRangeColors(workSheet.Cells[iRec, rules.ColumnIndexBarCode], Color.Black, Color.LightGray, true);
                        workSheet.Column(rules.ColumnIndexBarCode).Width = 15;
                    }
                    workSheet.Cells[iRec, rules.ColumnIndexProductName].Value = "Наименование";
                    workSheet.Column(rules.ColumnIndexProductName).Width = 75;
                    SetRangeColors(workSheet.Cells[iRec, rules.ColumnIndexProductName], Color.Black, Color.LightGray, true);
                    workSheet.Cells[iRec, rules.ColumnIndexPrice].Value = ("Цена");
                    workSheet.Column(rules.ColumnIndexPrice).Width = 15;
                    SetRangeColors(workSheet.Cells[iRec, rules.ColumnIndexPrice], Color.Black, Color.LightGray, true);
                    if (rules.ColumnIndexComment > 0)
                    {
                        workSheet.Cells[iRec, rules.ColumnIndexComment].Value = "Примечание";
                        workSheet.Column(rules.ColumnIndexComment).Width = 75;
                        SetRangeColors(workSheet.Cells[iRec, rules.ColumnIndexComment], Color.Black, Color.LightGray, true);
                    }
                    // The header row takes one row, so the item rows start right below it.
                    iRec++;
                }
                // lastName starts empty, so when the first group's name string is empty, that
                // group gets no heading row.
                string lastName = string.Empty;
                for (int i = 0; i < list.Count; i++)
                {
                    string gName = ValueUtils.ValueToString(list[i].GroupName);
                    // Example: groups A, A, B produce heading A, two item rows, heading B and one
                    // item row, each heading on its own row in the product name column.
                    if (rules.UseProductGroup)
                    {
                        //Сменилась группа
                        if (!gName.Equals(lastName))
                        {
                            lastName = gName;
                            workSheet.Cells[iRec, rules.ColumnIndexProductName].Value = lastName;
                            workSheet.Cells[iRec, rules.ColumnIndexProductName].Style.Font.Bold = true;
                            SetRangeColors(workSheet.Cells[iRec, rules.ColumnIndexProductName], Color.Black, Color.LightGray, true);
                            iRec++;
                        }
                    }
                    if (rules.ColumnIndexProductID > 0)
                    {
                        workSheet.Cells[iRec, rules.ColumnIndexProductID].Value = list[i].ProductID;
                        workSheet.Cells[iRec, rules.ColumnIndexProductID].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                    }
                    if (rules.ColumnIndexBarCode > 0)
                    {
                        workSheet.Cells[iRec, rules.ColumnIndexBarCode].Value = list[i].BarCode;
                        workSheet.Cells[iRec, rules.ColumnIndexBarCode].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                    }
                    workSheet.Cells[iRec, rules.ColumnIndexProductName].Value = list[i].ProductName;
                    workSheet.Cells[iRec, rules.ColumnIndexProductName].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                    workSheet.Cells[iRec, rules.ColumnIndexPrice].Value = list[i].Price;
                    workSheet.Cells[iRec, rules.ColumnIndexPrice].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                    // Prices are displayed with two decimals; the stored cell value keeps its full
                    // precision.
                    workSheet.Cells[iRec, rules.ColumnIndexPrice].Style.Numberformat.Format = "0.00";
                    if (rules.ColumnIndexComment > 0)
                    {
                        workSheet.Cells[iRec, rules.ColumnIndexComment].Value = list[i].Comment;
                        workSheet.Cells[iRec, rules.ColumnIndexComment].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                    }
                    iRec++;
                }
                // Saved back over the same file it was opened from.
                workbook.SaveAs(new FileInfo(outputFileName));
            }
        }
    }
}
