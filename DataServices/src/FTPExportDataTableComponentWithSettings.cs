/*
 * FTP export variant whose file name, server address, login and password come from per-user
 * properties instead of the shared configuration. Only instance initialization differs; the query,
 * the temporary file and the upload are inherited unchanged.
 */
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Запись данных в файл и его выгрузка на FTP сервер по настройкам пользователя
    /// </summary>
    [ConfigDescription("Выгрузка результата запроса во временный файл Excel и его загрузка на FTP по настройкам пользователя")]
    public class FTPExportDataTableComponentWithSettings : FTPExportDataTableComponent
    {
        /// <summary>
        /// файл выгрузки
        /// </summary>
        [UserProperty(true)]
        [PropertyDisplayName("Имя файла")]
        public string UserExportFile { get; set; }

        /// <summary>
        /// Адрес
        /// </summary>
        [UserProperty(true)]
        [PropertyDisplayName("Адрес FTP")]
        public string UserFtpAdress { get; set; }

        /// <summary>
        /// пользователь
        /// </summary>
        [UserProperty(true)]
        [PropertyDisplayName("Пользователь")]
        public string UserFtpLogin { get; set; }

        /// <summary>
        /// пароль
        /// </summary>
        [UserProperty(true)]
        [PropertyDisplayName("Пароль")]
        public string UserFtpPass { get; set; }

        /// <summary>
        /// УС
        /// </summary>
        /// <returns></returns>
        protected override bool InitInstanceProperties()
        {
            // Restores the user's stored values into the four UserProperty properties, which are
            // then copied over the configured ones. User values therefore replace any configured
            // file name, address, login and password.
            AppManager.Settings.RestoreGingerComponentUserProperties(this);
            ExportFileName = UserExportFile;
            FTPAdress = UserFtpAdress;
            FTPUser = UserFtpLogin;
            FTPPass = UserFtpPass;
            // Blank user values are caught here with a popup and a false result. Because they have
            // already overwritten the configured values, the configured ones are not used as a
            // fallback.
            if (string.IsNullOrWhiteSpace(ExportFileName)
                || string.IsNullOrWhiteSpace(FTPAdress)
                || string.IsNullOrWhiteSpace(FTPUser)
                || string.IsNullOrWhiteSpace(FTPPass))
            {
                AppManager.SendPopupMessage("Не заданы необходимые параметры для выгрузки", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            return true;
        }
    }
}
