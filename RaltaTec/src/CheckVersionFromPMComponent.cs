/*
 * Logs in to a mobile PM account built from application variables, asks it for the available
 * version of this application type, and reports the outcome as a startup item. Execute drives the
 * whole flow. IsVersionNewer decides whether the update menu item is offered instead of a plain
 * message. A failed login, a failed fetch or a missing AppVersion variable leaves ExecuteResult
 * false and sends an error.
 */
using System;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Получение версии програамы по серверу.
    /// </summary>
    [ConfigDescription("Получение версии программы на PM. Сравнивает с текущей и если там новее записывает в стартап.")]
    public class CheckVersionFromPMComponent : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// Содержит ли версия большее значение, чем текущая
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        bool IsVersionNewer(string currentVersion, string version)
        {
            // A version string that cannot be parsed, on either side, is caught and treated as not
            // newer, so bad input never offers the update menu.
            try
            {
                Version v = new Version(currentVersion);
                // Example: current 1.2.0 against available 1.10.0 compares part by part, 2 < 10,
                // so this returns true; equal versions compare as 0 and give false.
                if (v.CompareTo(new Version(version)) < 0)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ИД меню-пункта для запуска обновления
        /// </summary>
        [Configurable(typeof(ConfigMenuItem))]
        [PropertyDisplayName("Меню запуска обновления")]
        public int UpdateMenuItemID { get; set; }

        GingerContext _execContext = new GingerContext();
        /// <summary>
        /// Контекст выполнения. Пустой
        /// </summary>
        public GingerCore.GingerContext ExecuteContext
        {
            get { return _execContext; }
        }
        /// <summary>
        /// Результат. Истина если выполнен успешно.
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Запуск компоненты.
        /// </summary>
        [ScriptableMethod("Получает версию с PM и сравнивает ее с текущей.")]
        public void Execute()
        {
            // Reset first so that every early return below leaves the result false.
            ExecuteResult = false;
            //попытка входа
            MobilePMAccount acc = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            // A null account means login failed; this is shown as a startup message and nothing
            // else runs.
            if (acc == null)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, GetDisplayName(), MessageLevel.Error);
                return;
            }
            //тип приложения
            MobilePMGingerAppType at = MobilePMUtils.GetMobilePMGingerAppType(AppManager);
            string version;
            string errorMessage;
            if (acc.GetAvailableVersion(at, out version, out errorMessage))
            {
                //Текущая версия приложения
                if (AppManager.ApplicationVariables.Contains("AppVersion"))
                {
                    string strCur = AppManager.ApplicationVariables["AppVersion"].ToString();
                    string message = string.Format(CHECK_VERSION_MESSAGE, version, strCur);
                    // The menu item is offered only when the configured ID exists and the server
                    // version is strictly newer; otherwise the same text becomes an informational
                    // message.
                    if (AppManager.ConfigManager.MenuItems.Exists(UpdateMenuItemID) && IsVersionNewer(strCur, version))
                    {
                        AppManager.AddStartupMenuItem(UpdateMenuItemID,message, MessageLevel.Information);
                    }
                    else
                    {
                        AppManager.AddStartupMessageItem(message, GetDisplayName(), MessageLevel.Information);
                    }
                    // Success means the versions were reported, whether or not an update is
                    // available.
                    ExecuteResult = true;                    
                }
                else
                {
                    AppManager.SendMessage("Не задана переменная текущей версии", GetDisplayName(), MessageLevel.Error);
                }
            }
            else
            {
                AppManager.SendMessage(errorMessage, GetDisplayName(), MessageLevel.Error);
            }
        }

        /// <summary>
        /// Надпись для сообщения, с версией
        /// </summary>
        static string CHECK_VERSION_MESSAGE = "Доступная версия приложения {0}, текущая версия {1}";

        /// <summary>
        /// Проверка конфигурации. Нет проверок.
        /// </summary>
        /// <returns>Истина</returns>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
