/*
 * Backs up, compacts and restores a single file-based database whose path comes from a configured
 * data connector, either through an online account or through local ZIP archives.
 * InitInstanceProperties must succeed first, because it builds the account from application
 * variables and fills _dbFileName, which every command method then reads. The plain Execute entry
 * point only reports an error. The real work is done by calling Backup, Vacuum, BackupLocal,
 * BackupFtp, Restore, RestoreLocal or CreateNew by name. The restore-type commands first copy the
 * live file to an underscore-prefixed shadow copy beside it and ask the user to confirm, and a
 * successful restore ends by restarting the application.
 */
using GingerCore;
using GingerCore.Config;
using Config = GingerCore.Config;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RaltaTec
{
    [Config.ConfigDescription("Копирование и восстановление файловой БД в ZenlaTo Online")]
    public class MobilePMBackupComponent : GingerComponentBase, IGingerExecutableComponent
    {
        #region Fields

        /// <summary>
        /// Full path of the live database file, returned by the data connector's GetFileNameDB
        /// during initialisation; it stays null until InitInstanceProperties succeeds.
        /// </summary>
        private string _dbFileName;

        /// <summary>
        /// Account built from the three application variables and checked with Check before any
        /// command can use it.
        /// </summary>
        private MobilePMAccount _account;

        #endregion

        #region Support functions

        /// <summary>
        /// Puts an underscore before the file name in the same folder, e.g. base.db becomes
        /// _base.db; Restore, RestoreLocal and CreateNew keep the previous database there.
        /// </summary>
        private string GetShadowCopyFileName()
        {
            string dir = Path.GetDirectoryName(_dbFileName);
            string fileName = Path.GetFileName(_dbFileName);
            fileName = "_" + fileName;
            return Path.Combine(dir, fileName);
        }

        #endregion

        #region IGingerExecuteContext

        private GingerContext _execContext = new GingerContext();

        public GingerContext ExecuteContext
        {
            get
            {
                return _execContext;
            }
        }

        #endregion

        #region Configs

        /// <summary>
        /// Identifier of the data connector that both supplies the database file name and runs the
        /// VACUUM statement.
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        public int DataConnectorID { get; set; }


        /// <summary>
        /// Identifier of the service used by BackupFtp; it must resolve to a MobilePMService,
        /// otherwise that command reports a configuration error.
        /// </summary>
        [Configurable(typeof(ConfigService)), SelectType(typeof(MobilePMService))]
        public int ServicePM { get; set; }

        #endregion


        #region IGingerExecutableComponent

        /// <summary>
        /// Set to false at the start of each command except BackupFtp and set to true only on the
        /// success path, so any early return leaves it false.
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Always fails. The component works only through its named command methods, so running it
        /// without a method name reports a configuration error.
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            AppManager.SendConfigurationError("Use Backup or Restore method names");
        }

        #endregion

        #region Public commands

        /// <summary>
        /// Passes the live file to MobilePMUtils.BackupFile for upload to the account; on failure
        /// the wait indicator is closed and the returned error text is shown.
        /// </summary>
        public void Backup()
        {
            ExecuteResult = false;
            AppManager.WaitBegin("Загрузка архивной копии БД в личный кабинет.");
            if (!MobilePMUtils.BackupFile(_account, _dbFileName, out string error))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(error, GetDisplayName(), MessageLevel.Error);
                return;
            }
            ExecuteResult = true;
            AppManager.WaitEnd();
            AppManager.SendMessage("Копия БД успешно создана", GetDisplayName(), MessageLevel.Info);
        }

        /// <summary>
        /// Size of the database file in bytes, or 0 if the file cannot be read, so a failed size
        /// lookup does not fail Vacuum.
        /// </summary>
        long getDBSize()
        {
            try
            {
                return new FileInfo(_dbFileName).Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Compacts the database in place after first saving the current file as BeforeVacuum.zip
        /// beside it, then shows the size before and after. If the safety archive cannot be made,
        /// VACUUM is not run at all.
        /// </summary>
        public void Vacuum()
        {
            ExecuteResult = false;
            AppManager.WaitBegin("Идет сжатие данных.");
            // Integer division truncates to whole kilobytes, e.g. 5,000,000 bytes gives 4882.
            long lBefore = getDBSize() / 1024;
            string zipFile = Path.Combine(Path.GetDirectoryName(_dbFileName), "BeforeVacuum.zip");
            // The Backup folder is emptied and refilled with only a copy of the database, so the
            // archive holds that single file at its root; BackupLocal writes the same layout and
            // RestoreLocal expects it.
            string dir = Path.Combine(Path.GetDirectoryName(_dbFileName), "Backup");
            try
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
                File.Copy(_dbFileName, Path.Combine(dir, Path.GetFileName(_dbFileName)));
                // An earlier archive is deleted first because ZipFile.CreateFromDirectory throws
                // when the target file already exists.
                if (File.Exists(zipFile))
                    File.Delete(zipFile);
                ZipFile.CreateFromDirectory(dir, zipFile);
            }
            catch (Exception exc)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            // The connector is resolved only after the archive step, so a missing connector ends
            // the command with the archive already written.
            var dc = AppManager.GetDataConnector(DataConnectorID);
            if (dc == null)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Не найден коннектор", GetDisplayName(), MessageLevel.Error);
                return;
            }
            try
            {
                using (IDbConnection conn = dc.GetConnection())
                {
                    conn.Open();
                    // VACUUM rebuilds the database file, which is why its size is read again
                    // afterwards.
                    dc.ExecuteSQLText("VACUUM;", conn);
                    conn.Close();
                }
            }
            catch (Exception exc)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            long lAfter = getDBSize() / 1024;
            string name = string.Format("Размер базы уменьшен с {0} до {1}", lBefore, lAfter);
            AppManager.WaitEnd();
            AppManager.SendPopupMessage(name, GetDisplayName(), MessageLevel.Info);
            ExecuteResult = true;
        }

        /// <summary>
        /// Uses the same archive layout as Vacuum but writes it to a path the user picks;
        /// cancelling the dialog leaves ExecuteResult false and shows no message.
        /// </summary>
        public void BackupLocal()
        {
            ExecuteResult = false;
            if (AppManager.SelectFileNameToSave("ZIP|*.zip", out string zipFile, ".zip"))
            {
                string dir = Path.Combine(Path.GetDirectoryName(_dbFileName), "Backup");
                try
                {
                    if (Directory.Exists(dir))
                        Directory.Delete(dir, true);
                    Directory.CreateDirectory(dir);
                    File.Copy(_dbFileName, Path.Combine(dir, Path.GetFileName(_dbFileName)));
                    if (File.Exists(zipFile))
                        File.Delete(zipFile);
                    ZipFile.CreateFromDirectory(dir, zipFile);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    return;
                }
                ExecuteResult = true;
            }
        }

        /// <summary>
        /// Delegates the upload entirely to the service's BackupDataBaseFileFtp, passing the
        /// database path.
        /// </summary>
        public void BackupFtp()
        {
            var ap = AppManager.GetService(ServicePM) as MobilePMService;
            if (ap == null)
            {
                AppManager.SendConfigurationError("Не определен сервис ZenlaTo Online");
                return;
            }
            ap.BackupDataBaseFileFtp(_dbFileName);
        }

        /// <summary>
        /// Replaces the live database with the archive stored in the online account. Order matters:
        /// the shadow copy is made before the user confirms, PrepareToExist finishes current tasks
        /// before the file is overwritten, and a failed download puts the shadow copy back so the
        /// original data survive.
        /// </summary>
        public void Restore()
        {
            ExecuteResult = false;
            // Any older shadow copy is removed first, because File.Copy without the overwrite flag
            // throws when the target exists.
            string shadowFile = GetShadowCopyFileName();
            if (File.Exists(shadowFile))
            {
                try
                {
                    File.Delete(shadowFile);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }
            try
            {
                File.Copy(_dbFileName, shadowFile);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            // Declining stops here; the fresh shadow copy stays on disk and ExecuteResult stays
            // false.
            if (!AppManager.Confirm("ВНИМАНИЕ! Дальнейшие действия приведут к перезаписи текущих данных. После этого программа будет перезапущена. ", MessageLevel.Warn))
                return;
            AppManager.WaitBegin("Завершение текущих задач");
            AppManager.PrepareToExist();
            AppManager.WaitEnd();
            AppManager.WaitBegin("Загрузка и распаковка архива БД из личного кабинета");
            // On failure the out value holds the error text. On success it may still hold a note,
            // which is shown as information below.
            if (!MobilePMUtils.DownloadBackup(_account, _dbFileName, out string warning))
            {
                AppManager.SendMessage(warning, GetDisplayName(), MessageLevel.Error);
                // The possibly partial file is deleted before the shadow copy is copied back,
                // since File.Copy would otherwise throw on the existing target.
                if (File.Exists(_dbFileName))
                {
                    try
                    {
                        File.Delete(_dbFileName);
                    }
                    catch (Exception exc)
                    {
                        AppManager.WaitEnd();
                        AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                        return;
                    }
                }
                File.Copy(shadowFile, _dbFileName);
                AppManager.WaitEnd();
                AppManager.SendMessage("База не была изменена. Ошибка: " + warning, GetDisplayName(), MessageLevel.Warn);
                return;
            }
            AppManager.WaitEnd();
            if (!string.IsNullOrWhiteSpace(warning))
                AppManager.SendMessage(warning, GetDisplayName(), MessageLevel.Info);
            var sb = new StringBuilder();
            sb.Append("База данных успешно перезаписана копией из архива. \r\n");
            sb.Append("Предыдущая версия сохранена под именем ");
            sb.Append(Path.GetFileName(shadowFile));
            sb.Append(" в  домашней папке");
            ExecuteResult = true;
            AppManager.SendMessage(sb.ToString(), GetDisplayName(), MessageLevel.Info);
            // The application restarts only on this success path; every failure above returns
            // without restarting.
            AppManager.Restart();
        }

        /// <summary>
        /// Restores from a local ZIP the user picks, normally one made by BackupLocal. The archive
        /// is unpacked into the Backup folder beside the database and must hold exactly one
        /// top-level file, and that file replaces the live database.
        /// </summary>
        public void RestoreLocal()
        {
            ExecuteResult = false;
            if (!AppManager.SelectFile("ZIP|*.zip", out string zipFile))
                return;
            string shadowFile = GetShadowCopyFileName();
            if (File.Exists(shadowFile))
            {
                try
                {
                    File.Delete(shadowFile);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }
            try
            {
                File.Copy(_dbFileName, shadowFile);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            if (!AppManager.Confirm("ВНИМАНИЕ! Дальнейшие действия приведут к перезаписи текущих данных. После этого программа будет перезапущена. ", MessageLevel.Warn))
                return;
            // The database folder is created if it is missing, so the extraction folder can then
            // be made inside it.
            string dir = Path.GetDirectoryName(_dbFileName);
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc.Message, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }
            // The extraction folder is cleared first because ZipFile.ExtractToDirectory throws if
            // a file it would write already exists there.
            string extractDir = Path.Combine(dir, "Backup");
            if (Directory.Exists(extractDir))
            {
                try
                {
                    Directory.Delete(extractDir, true);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }
            try
            {
                Directory.CreateDirectory(extractDir);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            try
            {
                ZipFile.ExtractToDirectory(zipFile, extractDir);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            // Directory.GetFiles does not recurse, so only files at the archive root count. A ZIP
            // with base.db at its root passes, while one with two root files, or one whose only
            // file sits in a subfolder, is rejected.
            string[] files = Directory.GetFiles(extractDir);
            if (files.Length != 1)
            {
                AppManager.SendMessage("В архиве больше одного файла или ни одного", GetDisplayName(), MessageLevel.Error);
                return;
            }
            if (File.Exists(_dbFileName))
            {
                try
                {
                    File.Delete(_dbFileName);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }
            try
            {
                // If copying the extracted file fails, the shadow copy is copied back so the
                // database path is not left without a file.
                File.Copy(files[0], _dbFileName);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                File.Copy(shadowFile, _dbFileName);
                return;
            }
            ExecuteResult = true;
            AppManager.SendMessage("База данных успешно перезаписана копией из архива. \r\nПредыдущая версия сохранена под именем " + Path.GetFileName(shadowFile) + " в  домашней папке", GetDisplayName(), MessageLevel.Info);
            AppManager.Restart();
        }

        /// <summary>
        /// Only prepares for a new database: it refreshes the shadow copy, asks for confirmation
        /// and sets ExecuteResult to true when the user agrees. Nothing here deletes or replaces
        /// the live file.
        /// </summary>
        public void CreateNew()
        {
            ExecuteResult = false;
            string shadowFile = GetShadowCopyFileName();
            if (File.Exists(shadowFile))
            {
                try
                {
                    File.Delete(shadowFile);
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }
            try
            {
                File.Copy(_dbFileName, shadowFile);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                return;
            }
            if (!AppManager.Confirm("ВНИМАНИЕ! Дальнейшие действия приведут к перезаписи текущих данных. После этого программа будет перезапущена. ", MessageLevel.Warn)) 
                return;
            ExecuteResult = true;
        }

        #endregion

        /// <summary>
        /// Runs before the commands and fills _account and _dbFileName. Returning false at any
        /// failed step leaves the component without a usable database path.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ApplicationVariables.Contains("ZenlaToOnlineAdress") ||
                !AppManager.ApplicationVariables.Contains("ZenlaToOnlineLogin") ||
                !AppManager.ApplicationVariables.Contains("ZenlaToOnlinePass"))
            {
                AppManager.SendMessage("Не заданы параметры аккаунта ZenlaTo Online", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // The constructor takes login, password and address, in that order.
            _account = new MobilePMAccount(
                AppManager.ApplicationVariables["ZenlaToOnlineLogin"].ToString(),
                AppManager.ApplicationVariables["ZenlaToOnlinePass"].ToString(),
                AppManager.ApplicationVariables["ZenlaToOnlineAdress"].ToString());

            // The account is verified now, so bad credentials stop initialisation instead of
            // failing a later command.
            if (!_account.Check(out string errorText, out string htmlText))
            {
                AppManager.SendMessage(errorText, GetDisplayName(), MessageLevel.Error);
                return false;
            }

            // A missing connector returns false without a message, unlike the other failed checks
            // in this method.
            var dc = AppManager.GetDataConnector(DataConnectorID);
            if (dc == null)
            {
                return false;
            }

            // No static type exposes GetFileNameDB on the connector, so the public method is found
            // by reflection, invoked with no arguments, and its result converted with ToString.
            var method = dc.GetType().GetMethod("GetFileNameDB");
            if (method == null)
            {
                AppManager.SendConfigurationError(((IGingerComponent)dc).GetDisplayName() + " have no method GetFileNameDB");
                return false;
            }
            object fn = method.Invoke(dc, null);
            if (fn == null)
            {
                AppManager.SendMessage("Method 'GetFileNameDB' return empty result", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            _dbFileName = fn.ToString();
            return true;
        }
    }
}
