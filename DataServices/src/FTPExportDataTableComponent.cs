/*
 * Runs a configured select command, writes its rows to an Excel file in a Temp folder under the
 * application home path, and uploads that file with FTPUtils.UploadFile. The file name, server
 * address, user and password are configurable strings, and all four must be non-blank or the run
 * stops with a popup. InitInstanceProperties returns true here without changes; the settings
 * subclass overrides it to take the four values from user properties.
 */
using System;
using System.Data;
using System.IO;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Запись данных в файл и его выгрузка на FTP сервер
    /// </summary>
    [ConfigDescription("Выгрузка результата запроса во временный файл Excel и его загрузка на FTP")]
    public class FTPExportDataTableComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Котекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }

        /// <summary>
        /// Результат последнего выполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// команда выполнения выборки данных
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        [PropertyDisplayName("Получение данных")]
        public int SelectCommandID { get; set; }

        /// <summary>
        /// выгружаемый файл
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Имя файла")]
        public string ExportFileName { get; set; }

        /// <summary>
        /// Адрес FTP
        /// </summary>
        [Configurable]
        public string FTPAdress { get; set; }

        /// <summary>
        /// User login
        /// </summary>
        [Configurable]
        public string FTPUser { get; set; }

        /// <summary>
        /// Pass  login
        /// </summary>
        [Configurable]
        public string FTPPass { get; set; }

        /// <summary>
        /// Метод выгрузки данных FTP
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            // All four settings are checked before any query runs, so no data is fetched for an
            // incomplete setup.
            if (String.IsNullOrWhiteSpace(ExportFileName)
                || String.IsNullOrWhiteSpace(FTPAdress)
                || String.IsNullOrWhiteSpace(FTPUser)
                || String.IsNullOrWhiteSpace(FTPPass))
            {
                AppManager.SendPopupMessage("Не заданы необходимые параметры для выгрузки", GetDisplayName(), MessageLevel.Error);
                return;
            }
            // The query runs with a null context rather than ExecuteContext.
            DataTable table = AppManager.ExecuteSelectCommand(SelectCommandID, null);
            if (table == null)
            {
                AppManager.SendPopupMessage("Не удалось получить данные", GetDisplayName(), MessageLevel.Error);
                return;
            }
            // The Temp folder is created on first use if it does not exist.
            string tmpFileDir = Path.Combine(AppManager.HomePath, "Temp");
            if (!Directory.Exists(tmpFileDir))
            {
                Directory.CreateDirectory(tmpFileDir);
            }
            // ExportFileName is used as given; for example, home C:\App and name report.xlsx give
            // C:\App\Temp\report.xlsx. An existing file there is deleted first, so each run writes
            // a new file.
            string tmpFileName = Path.Combine(tmpFileDir, ExportFileName);
            if (File.Exists(tmpFileName))
            {
                File.Delete(tmpFileName);
            }
            // Запись в файл
            ExcelExportUtils.WriteDataTable(table, tmpFileName, true, true);

            // Выгрузка на сервер
            string errorMessage;
            // On upload failure the error text from FTPUtils is shown and ExecuteResult stays
            // false; the temporary file remains in the Temp folder on every path.
            if (!FTPUtils.UploadFile(FTPAdress, FTPUser, FTPPass, tmpFileName, out errorMessage))
            {
                AppManager.SendMessage(errorMessage, GetDisplayName(), MessageLevel.Error);
                return;
            }
            AppManager.SendMessage("Данные загружены", GetDisplayName(), MessageLevel.Information);
            // Set only after a successful upload.
            ExecuteResult = true;
        }

        /// <summary>
        /// УС
        /// </summary>
        /// <returns></returns>
        protected override bool InitInstanceProperties()
        {
            // No per-instance setup is needed here, so initialization returns true.
            return true;
        }
    }
}
