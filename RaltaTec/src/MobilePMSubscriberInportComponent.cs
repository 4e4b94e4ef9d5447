/*
 * Imports subscribers from the online account into the local database by running two configured
 * commands for each subscriber: a scalar check of whether it already exists, and an import command
 * when it does not. InitInstanceProperties only confirms that both command IDs exist. Execute then
 * verifies the account, fetches the subscriber list and runs both commands over one connection.
 * Each subscriber's properties are passed to the commands as their value context.
 */
using GingerCore;
using GingerCore.Config;
using Config = GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;

namespace RaltaTec
{
    /// <summary>
    /// Класс компонента выполняющего импорт подписчиков из личного кабинета с помощью команды проверки и импорта
    /// </summary>
    [Config.ConfigDescription("Исполняемый компонент для импорта подписчиков по 'Login'"),
     Config.ConfigDisplayName("Импорт подписчиков")]
    public class MobilePMSubscriberInportComponent : GingerComponentBase, IGingerExecutableComponent
    {
        #region IGingerContext

        private GingerContext _executeContext = new GingerContext();

        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }
        #endregion

        [Config.Configurable(typeof(ConfigCommand)),
         Config.ConfigCommandMethod(CommandMethod.ExecuteScalar)]
        public int CheckExistanceCommand { get; set; }

        [Config.Configurable(typeof(ConfigCommand)),
         Config.ConfigCommandMethod(CommandMethod.Execute)]
        public int ImportCommand { get; set; }

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            ExecuteResult = false;
            var account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            if (account == null)
            {
                AppManager.SendMessage("Не удалось получить аккаунт из контекста приложения", GetDisplayName(), MessageLevel.Error);
                return;
            }
            // A failed account check shows its error text as an HTML message and leaves
            // ExecuteResult false.
            if (!account.Check(out string errorText, out string htmlText))
            {
                AppManager.SendHtmlMessage(errorText, GetDisplayName(), MessageLevel.Error);
                return;
            }
            // An empty subscriber list is reported as information and leaves ExecuteResult false.
            var manager = account.GetSubscribers(false);
            if (manager.List.Count == 0)
            {
                AppManager.SendMessage("Нет зарегистрированных подписчиков.", GetDisplayName(), MessageLevel.Info);
                return;
            }
            var cmd = AppManager.ConfigManager.Commands.Find(CheckExistanceCommand);
            // The connection comes from the check command's data connector and is also used for
            // the import command, so both commands must target the same database.
            using (IDbConnection conn = AppManager.GetDataConnector(cmd).GetConnection())
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exc)
                {
                    AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
                    conn.Dispose();
                    return;
                }
                foreach (var item in manager.List)
                {
                    // When the scalar query itself fails, that subscriber is skipped and the loop
                    // moves on to the next one.
                    if (AppManager.ExecuteScalar(CheckExistanceCommand, ReflectionUtils.GetPropertiesContext(item), conn, out object scalar))
                    {
                        // The second argument is the fallback, so a result that cannot be read as
                        // a boolean counts as not existing and leads to an import.
                        bool result = ValueUtils.ValueAsBool(scalar, false);
                        if (!result)
                        {
                            if (!AppManager.ExecuteCommand(ImportCommand, ReflectionUtils.GetPropertiesContext(item), conn))
                            {
                                // A failed import stops the whole run with ExecuteResult false.
                                // Subscribers already imported stay imported, since no transaction
                                // is opened here.
                                return;
                            }
                        }
                    }
                }
                conn.Close();
                conn.Dispose();
            }
            ExecuteResult = true;
        }

        /// <summary>
        /// Only checks that both configured command IDs exist; the account and the subscribers are
        /// read later, in Execute.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ConfigManager.Commands.Exists(CheckExistanceCommand))
            {
                AppManager.SendConfigurationError("Не задана команда проверки существования клиента");
                return false;
            }
            if (!AppManager.ConfigManager.Commands.Exists(ImportCommand))
            {
                AppManager.SendConfigurationError("Не задана команда импорта клиента");
                return false;
            }
            return true;
        }
    }
}
