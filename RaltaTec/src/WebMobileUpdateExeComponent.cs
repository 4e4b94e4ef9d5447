/*
 * Downloads a file from WebAdress into a freshly emptied folder under the application's home path,
 * then opens either the file or the folder and shuts the application down. InitInstanceProperties
 * requires a non-blank address and, when UseAccount is set, a PM account that passes its check.
 * Execute prepares the folder first, then validates the file name, downloads with a wait indicator
 * shown, and on success calls PrepareToExist and Exit in that order. A failed download leaves the
 * application running.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.IO;
using System.Net;

namespace RaltaTec
{
    [ConfigDisplayName("Обновление программы из PM")]
    [ConfigDescription("Исполняемый компонент для обновления программы из PM Online")]
    public class WebMobileUpdateExeComponent : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// Address downloaded with a single request; checked for blank in InitInstanceProperties.
        /// </summary>
        [Configurable]
        public string WebAdress { get; set; }

        [Configurable]
        public MobilePMGingerAppType AppType { get; set; }

        /// <summary>
        /// When true, InitInstanceProperties also builds and checks the PM account.
        /// </summary>
        [Configurable]
        public bool UseAccount { get; set; }

        [Configurable]
        public bool IsZippedArchive { get; set; }

        /// <summary>
        /// Name under which the download is saved inside the download folder.
        /// </summary>
        [Configurable]
        public string FileNameToExecute { get; set; }

        [Configurable]
        public bool ExecuteDownloadedFile { get; set; }

        private GingerContext _execContext = new GingerContext();

        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            // Reset first, so every early return below leaves the result false.
            ExecuteResult = false;
            string downloadPath;
            if (!EnforceDownloadPath(out downloadPath))
            {
                return;
            }
            if (IsZippedArchive)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(FileNameToExecute))
            {
                AppManager.SendConfigurationError("Не указано имя файла");
                return;
            }
            string downloadFileName = Path.Combine(downloadPath, FileNameToExecute);
            AppManager.WaitBegin("Загрузка файла");
            // DownloadLinkDirectly catches its own exceptions, so WaitEnd is reached on both
            // success and failure.
            bool bDone = DownloadLinkDirectly(downloadFileName);
            AppManager.WaitEnd();
            if (bDone)
            {
                if (ExecuteDownloadedFile)
                {
                    // When ExecuteDownloadedFile is false, the folder path is passed to
                    // ShellUtils.OpenFile instead of the file.
                    ShellUtils.OpenFile(downloadFileName);
                }
                else
                {
                    ShellUtils.OpenFile(downloadPath);
                }
                //Закрываем приложение, чтобы корректно запустилось обновление
                AppManager.PrepareToExist();
                AppManager.Exit();
            }
        }

        /// <summary>
        /// Always ends with an empty folder: e.g. a HomePath of "C:\App" gives
        /// "C:\App\PMOnlineDownloadUpdates", which is created if absent, or deleted recursively and
        /// recreated if present, so files from earlier runs are removed.
        /// </summary>
        private bool EnforceDownloadPath(out string downloadPath)
        {
            downloadPath = Path.Combine(AppManager.HomePath, "PMOnlineDownloadUpdates");
            if (!Directory.Exists(downloadPath))
            {
                try
                {
                    Directory.CreateDirectory(downloadPath);
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            else
            {
                try
                {
                    // The recursive delete fails if any file in the folder is locked; the error is
                    // reported and Execute stops before downloading.
                    Directory.Delete(downloadPath, true);
                    Directory.CreateDirectory(downloadPath);
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            return true;
        }

        private bool DownloadLinkDirectly(string downloadFileName)
        {
            //Скачиваем файл
            try
            {
                var webRequest = new WebClient();
                // DownloadData holds the whole response in memory before anything is written to
                // disk.
                byte[] fileRawData = webRequest.DownloadData(WebAdress);
                // WriteAllBytes overwrites an existing file of the same name.
                File.WriteAllBytes(downloadFileName, fileRawData);
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            return true;
        }

        private MobilePMAccount _account = null;
        protected override bool InitInstanceProperties()
        {
            //Адрес ссылки
            if (string.IsNullOrWhiteSpace(WebAdress))
            {
                AppManager.SendConfigurationError("Не указан адрес ссылки");
                return false;
            }

            // Without UseAccount, no account is built and the component initialises on the address
            // alone.
            if (UseAccount)
            {
                //проверим параметры аккаунта PM
                _account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
                if (_account == null)
                {
                    //ошибка, пользователь введет данные в Config
                    return false;
                }

                string errCaption;
                string errMsg;
                if (!_account.Check(out errCaption, out errMsg))
                {
                    AppManager.SendMessage(errCaption, GetDisplayName(), MessageLevel.Error, false, false);
                    return false;
                }
            }

            return true;
        }
    }
}
