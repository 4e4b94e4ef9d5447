/*
 * Extends ExcelExportUtils with two kinds of work: copying values between two xlsx files by
 * matching header names through EPPlus, and driving a desktop Excel instance through late-bound
 * COM to run a workbook macro or to start and shut down the application. TransferExcelList reads
 * the whole source sheet into memory and closes it before opening the target, so the two files are
 * never open in EPPlus at the same time. The COM helpers call Type.InvokeMember on objects created
 * from the Excel.Application ProgID. StartExcel and StopExcel form a pair, while RunExcelModule
 * creates its own instance.
 */
using GingerCore;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DataServices
{
    public static partial class ExcelExportUtils
    {
        /// <summary>
        /// Returns the zero-based position of the first header cell in row 1 whose text equals text
        /// exactly (case-sensitive), or -1. A match in cell C1 returns 2, so a caller adds 1 to
        /// address the sheet column.
        /// </summary>
        private static int getColumnIndex(ExcelWorksheet ws, string text)
        {
            for (int col = 0; col < ws.Dimension.Columns; col++)
            {
                if (ValueUtils.ValueToString(ws.Cells[1, col + 1].Value).Equals(text)) return col;
            }
            return -1;
        }

        public static void TransferExcelList(string sourceFile,
                                             string targetFile,
                                             int workSheetIndex,
                                             int topRowsSkipped,
                                             Dictionary<string,string> mapper)
        {
            // Source rows are kept under their zero-based row index, each as a
            // header-name-to-value map that ignores case.
            Dictionary<int, Dictionary<string, object>> values = new Dictionary<int, Dictionary<string, object>>();

            using (ExcelPackage package = new ExcelPackage(new FileInfo(sourceFile)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[workSheetIndex + 1];
                // r is a zero-based row index read from sheet row r + 1. Starting at
                // topRowsSkipped skips the header rows, and stopping below Dimension.Rows reaches
                // sheet row Dimension.Rows.
                for (int r = topRowsSkipped; r < worksheet.Dimension.Rows; r++)
                {
                    if (!values.ContainsKey(r))
                    {
                        values.Add(r, new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase));
                    }
                    for (int col = 0; col < worksheet.Dimension.Columns; col++)
                    {
                        // Only columns with a non-blank header in row 1 are captured, and a
                        // repeated header keeps the value of its rightmost column.
                        string colName = ValueUtils.ValueToString(worksheet.Cells[1, col + 1].Value);
                        if (!string.IsNullOrWhiteSpace(colName))
                        {
                            values[r][colName] = worksheet.Cells[r + 1, col + 1].Value;
                        }
                    }
                }
            }

            // The target is opened at the same worksheet index and saved over itself.
            using (ExcelPackage package = new ExcelPackage(new FileInfo(targetFile)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[workSheetIndex + 1];
                foreach (int row in values.Keys)
                {
                    for (int col = 0; col < worksheet.Dimension.Columns; col++)
                    {
                        string colName = ValueUtils.ValueToString(worksheet.Cells[1, col + 1].Value);
                        // mapper maps a target header to a source header, and target columns with
                        // no entry keep their contents. A source header missing from the captured
                        // row makes the dictionary indexer throw KeyNotFoundException.
                        if (mapper.ContainsKey(colName))
                        {
                            string sourceName = mapper[colName];
                            // Values go to the same sheet row they came from, so source and target
                            // rows must line up.
                            worksheet.Cells[row + 1, col + 1].Value = values[row][sourceName];
                        }
                    }                    
                }
                package.SaveAs(new FileInfo(targetFile));
            }
        }

        /// <summary>
        /// Opens the file in a visible Excel instance and runs the named macro with the given
        /// string arguments through Application.Run. On failure it returns false with error set to
        /// the exception message, plus the inner message when present, because failures inside a
        /// late-bound call arrive wrapped in an outer exception.
        /// </summary>
        public static bool RunExcelModule(string fileName, string methodName, string[] parameters, out string error)
        {
            try
            {
                object excelObj = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
                object workbooks = excelObj.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, excelObj, null);
                // Workbooks.Add with a path creates a new workbook based on that file, and its
                // Name is used to qualify the macro.
                object oWorkBook = workbooks.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, workbooks, new object[] { fileName });
                excelObj.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, excelObj, new object[] { true });

                // The macro reference has the form WorkbookName!methodName, so Run looks the macro
                // up in this workbook.
                string methodREF = oWorkBook.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, oWorkBook, new object[] { }) + "!" + methodName;

                List<object> myParams = new List<object>();
                myParams.Add(methodREF);
                for (int i = 0; i < parameters.Length; i++)
                {
                    myParams.Add(parameters[i]);
                }

                // Run receives the reference first, then each parameter in order.
                excelObj.GetType().InvokeMember("Run", BindingFlags.InvokeMethod, null, excelObj, myParams.ToArray());

                // Clean up
                oWorkBook = null;
                workbooks = null;
                excelObj = null;
            }
            catch (Exception ex)
            {
                string m = ex.Message;
                if (ex.InnerException != null)
                {
                    m = m + " " + ex.InnerException.Message;
                }
                error = m;
                return false;
            }
            error = String.Empty;
            return true;
        }


        public static object StartExcel(out bool newInstance)
        {
            object excelObj;
            try
            {
                // GetActiveObject attaches to an already running Excel and throws when none is
                // registered, which falls through to starting a new instance.
                excelObj = Marshal.GetActiveObject("Excel.Application");
                newInstance = false;
            }
            catch
            {
                excelObj = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
                // newInstance tells the caller whether Excel was started here. StopExcel does not
                // check it and quits whatever instance it is given.
                newInstance = true;
            }
            return excelObj;           
        }

        public static void StopExcel(object app)
        {
            if (app == null) return;
            // Closing the workbooks is tried first. Quit and the COM release in finally run even
            // if Close throws, and that exception still propagates afterwards.
            try
            {
                object workbooks = app.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, app, null);
                workbooks.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, workbooks, new object[] { });
            }
            finally
            {
                app.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, app, new object[] { });
                Marshal.FinalReleaseComObject(app);
                app = null;
                // Collect followed by WaitForPendingFinalizers lets any remaining runtime-callable
                // wrappers be finalized so the Excel process can exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }



        /// <summary>
        /// Save bytes into file, open in EppPlus and change values in cells
        /// </summary>
        /// <param name="sourceBytes">byte array of xlsx file</param>
        /// <param name="cellValues">collection of values in cells</param>
        /// <param name="newFileName"> full file name for saving, could not be same as input</param>
        public static void WriteCellValuesToSourceOLE(byte[] sourceBytes, CellValuesCollection cellValues, string newFileName)
        {
            // Writes the bytes to newFileName, replacing any file already at that path.
            File.WriteAllBytes(newFileName, sourceBytes);
        }
     }
}
