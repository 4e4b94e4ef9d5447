/*
 * Runs the remote offer check. It builds an account from application variables, resolves the two
 * configured services by id, hands them to a fresh MobilePMOfferList and posts the resulting
 * message as a startup item. Each failing step posts a warning and returns early, leaving
 * ExecuteResult false. InitInstanceProperties only checks that both service ids exist in the
 * configuration.
 */
using GingerCore;
using GingerCore.Config;
using System.Text;

namespace RaltaTec
{
    [ConfigDescription("Компонент проверки наличия новых прайсов в PM Online и выдачи сообщения.")]
    public class MobilePMOffersCheckComponent : GingerComponentBase, IGingerExecutableComponent
    {        
        GingerContext _execContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get
            {
                return this._execContext;
            }
        }
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Resolved anew on each Execute from the configured ids.
        /// </summary>
        PartnerService _partService;
        IOfferService _offerService;

        #region Настраеваемые свойства

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(PartnerService))]
        [PropertyDisplayName("Сервис поставщиков")]
        [PropertyDescription("Убедитесь в функционировании метода получения кода поставщика по email")]
        public int PartnerServiceID { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID { get; set; }

        [Configurable(typeof(ConfigMenuItem))]
        [PropertyDisplayName("Пункт меню")]
        [PropertyDescription("Пункт меню отвечающмй за запуск проверки обновлений")]
        public int ExecMenuItem { get; set; }

        #endregion

        [ScriptableMethod("Запускает проверку")]
        public void Execute()
        {
            // Reset first, so every early return reports failure.
            ExecuteResult = false;
            // получаем список от сервера - не зная размер заранее
            MobilePMOfferList offList = new MobilePMOfferList();
            // создаем аккаунт
            MobilePMAccount account = MobilePMAccount.CreateFromApplicationVaraiables( AppManager);
            // A null account is reported with the login-failure message.
            if (account == null)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, GetDisplayName(), MessageLevel.warn);
                return;
            }
            // инициализируем сервисы после старта
            _partService = AppManager.GetService(this.PartnerServiceID) as PartnerService;
            _offerService = AppManager.GetService(this.OfferServiceID) as IOfferService;
            StringBuilder missingServicesMessage = new StringBuilder();
            missingServicesMessage.Append("Проверка не выполнена. Следуюущие сервисы необходимы:");
            bool serviceMissing = false;
            if (_partService == null)
            { missingServicesMessage.Append("\r\n - сервис поставщиков"); serviceMissing = true; }
            if (_offerService == null)
            { missingServicesMessage.Append("\r\n - сервис предложений"); serviceMissing = true; }
            if (serviceMissing)
            {
                AppManager.AddStartupMessageItem(missingServicesMessage.ToString(), GetDisplayName(), MessageLevel.warn);
                return;
            }
            offList.SetServices(_partService, _offerService);

            string msg;
            // Fetch errors are already shown inside CheckNewOffers. A false result here therefore
            // adds no second message.
            bool result = offList.CheckNewOffers(account, out msg);
            // если ошибка - кинулась ранее в этом же методе
            // проверяем наличие обновлений за время пока работали
            if (result)
            {
                // When the configured menu item exists, the message is attached to it so the check
                // can be started from there. Otherwise it becomes a plain startup message.
                if (AppManager.ConfigManager.MenuItems.Exists(this.ExecMenuItem))
                    AppManager.AddStartupMenuItem(this.ExecMenuItem, msg, "Новые предложения от поставщиков", MessageLevel.info);
                else AppManager.AddStartupMessageItem(msg, GetDisplayName(), MessageLevel.info);
            }

            // Set to true even when no news was found, because the check itself completed.
            ExecuteResult = true;
        }        

        protected override bool InitInstanceProperties()
        {
            // Both ids are required, and the first missing one ends the check with its own
            // configuration error.
            if (!AppManager.ConfigManager.Services.Exists(this.PartnerServiceID))
            {
                AppManager.SendConfigurationError("Не задан сервис поставщиков");
                return false;
            }
            if (!AppManager.ConfigManager.Services.Exists(this.OfferServiceID))
            {
                AppManager.SendConfigurationError("Не задан сервис предложений");
                return false;
            }
            return true;
        }

    }
}
