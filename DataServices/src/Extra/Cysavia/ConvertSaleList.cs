/*
 * Copies a template workbook from the application home folder next to a user-chosen source file
 * and fills it from the source through ExcelExportUtils.TransferExcelList, guided by a mapping of
 * string pairs. InitInstanceProperties checks that the template exists and that the mapping query
 * is available. Execute then reloads the mapping into _mapper, asks for the source file, creates
 * the "Converted_" copy of the template, runs the transfer on the first sheet, and opens the
 * result. ExecuteResult becomes true only after every step returns.
 */
using GingerCore;
using GingerCore.Config;
using System.Collections.Generic;
using System;
using System.Data;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace DataServices.Extra.Cysavia
{
    public class ConvertSaleList : GingerComponentBase, IGingerExecutableComponent
    {
        private GingerContext _executeContext = new GingerContext();
        /// <summary>
        /// Keys are compared case-insensitively under the current culture. Keys that differ only in
        /// letter case are therefore duplicates, and Dictionary.Add in loadMapper throws on them.
        /// </summary>
        private Dictionary<string, string> _mapper = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Query)]
        public int SelectMappingCommandID { get; set; }

        /// <summary>
        /// A file name resolved against AppManager.HomePath in both InitInstanceProperties and
        /// Execute.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("Цена_пусто.xlsx")]
        public string TemplateFile { get; set; }

        public GingerContext ExecuteContext { get { return _executeContext; } }

        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Rebuilds the mapping from scratch on every call. Returns false when the query yields no
        /// reader, leaving _mapper empty.
        /// </summary>
        private bool loadMapper()
        {
            _mapper.Clear();

            IDataReader reader;

            if (AppManager.ExecuteReader(out reader, SelectMappingCommandID, _executeContext))
            {
                try
                {
                    while (reader.Read())
                    {
                        // Column 0 is the key and column 1 is the value. A duplicate key throws
                        // out of the loop; the finally block still closes the reader, and the
                        // exception reaches the caller.
                        _mapper.Add(reader.GetString(0), reader.GetString(1));
                    }
                }
                finally
                {
                    reader.Close();
                    reader.Dispose();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads every sheet of the workbook into a DataSet. Returns null if AsDataSet gives null
        /// or if the workbook does not have exactly one sheet; the sheet-count case also shows a
        /// popup error.
        /// </summary>
        private DataTable readTable(string fileName)
        {
            DataSet dataSet = null;
            // Auto-detect format, supports:
            //  - Binary Excel files (2.0-2003 format; *.xls)
            //  - OpenXml Excel files (2007 format; *.xlsx)
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                var configuration = new ExcelDataReader.ExcelReaderConfiguration
                {

                    FallbackEncoding = Encoding.GetEncoding(1251),
                };
                using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream, configuration))
                {
                    dataSet = reader.AsDataSet();
                }
            }


            if (dataSet == null)
                return null;

            // Rejects a workbook with no sheets and one with several sheets alike.
            if (dataSet.Tables.Count != 1)
            {
                AppManager.SendPopupMessage("Источник должен содержать только ОДИН лист", GetDisplayName(), MessageLevel.Error);
                return null;
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Example: the source C:\data\prices.xlsx gives the target C:\data\Converted_prices.xlsx.
        /// A file already at that path is deleted first, because File.Copy without overwrite throws
        /// when the target exists.
        /// </summary>
        private string createTargetFile(string sourceFile, string templateFile) 
        {
            string fName = "Converted_" + Path.GetFileName(sourceFile);
            string result = Path.Combine(Path.GetDirectoryName(sourceFile), fName);

            if (File.Exists(result))
                File.Delete(result);

            File.Copy(templateFile, result);

            return result;
        }

        public void Execute()
        {
            ExecuteResult = false;
            // The mapping is loaded before the file dialog, so a failed query ends the run without
            // prompting the user.
            if (!loadMapper())
                return;

            string sourceFileName;
            if (!AppManager.SelectFile("Источник|*.xlsx", out sourceFileName)) {
                return;
            }

            // From this point the target exists as a plain copy of the template, even if the
            // transfer that follows fails.
            string targetFileName = createTargetFile(sourceFileName, Path.Combine(AppManager.HomePath, TemplateFile));
            // Sheet index 0 and the value 1 are passed along with the case-insensitive mapping.
            ExcelExportUtils.TransferExcelList(sourceFileName, targetFileName, 0, 1, _mapper);
            ShellUtils.OpenFile(targetFileName);
            ExecuteResult = true;
        }


        protected override bool InitInstanceProperties()
        {
            
            // Checking the template here lets configuration fail early, instead of File.Copy
            // throwing later in Execute.
            if (!File.Exists(Path.Combine(AppManager.HomePath, TemplateFile)))
            {
                AppManager.SendConfigurationError("Не найден файл шаблона");
                return false;
            }
            // Initialisation succeeds only when the mapping command is also reported available.
            return AppManager.CheckCommandAvailable(SelectMappingCommandID, true);
        }
    }
}
