/*
 * Supplies the subscriber and order control with its configured back end. Each hook it overrides
 * (reading a password, storing, editing and deleting a subscriber, previewing an order) runs a
 * configured command or component through AppManager, passing values in a GingerContext under
 * configurable key names. SetAppManager has to succeed first: it applies the configuration,
 * resolves the offer service, optionally adds an import button and finally hands the account from
 * the application variables to SetAccount.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System;
using System.Windows.Forms;

namespace PMLibWinForms
{
    /// <summary>
    /// Визуальный компонент управления заказами подписчиков
    /// </summary>
    [ConfigDisplayName("Заказы подписчиков")]
    [ConfigDescription("Визуальный компонент управления подписчиками и заказами подписчиков")]
    public class MobilePMSubscribeOrderComponent : MobilePMSubscribeControl, IVisualGingerComponent
    {
        #region Fields

        /// <summary>
        /// Set by SetAppManager; ConfigID, GetDescription and GetDisplayName need it.
        /// </summary>
        private ConfigGingerComponent _config;

        #endregion //Fields

        #region Methods
        /// <summary>
        /// The password is the scalar result of the configured command, run with the login under
        /// the ContextNameLogin key and converted to a string.
        /// </summary>
        protected override string GetPassword(string login)
        {
            return ValueUtils.ValueToString(AppManager.ExecuteScalar(GetPasswordCommandID, new GingerContext(ContextNameLogin, login)));
        }

        protected override void StoreSubscriber(string subsID, string login, string pass)
        {
            GingerContext context = new GingerContext();
            context.Add(ContextNameSubscriberID, subsID);
            context.Add(ContextNameLogin, login);
            context.Add(ContextNamePass, pass);

            // If the store command is not found in the configuration, the method returns and the
            // subscriber is not stored; otherwise the command runs as a dialog with the three
            // values in its context.
            ConfigCommand configCommandDBI = AppManager.ConfigManager.Commands.Find(StoreSubscriberCommandID);
            if (configCommandDBI == null)
                return;
            AppManager.ExecuteCommandDialog(configCommandDBI, true, context);
        }

        /// <summary>
        /// Runs the command by ID with no lookup first, unlike StoreSubscriber.
        /// </summary>
        protected override void EditSubscriber(string login, string pass)
        {
            GingerContext context = new GingerContext();
            context.Add(ContextNameLogin, login);
            context.Add(ContextNamePass, pass);
            AppManager.ExecuteCommand(EditSubscriberPassCommandID, context);
        }

        protected override void DeleteSubscriber(string login)
        {
            AppManager.ExecuteCommand(DeleteSubscriberCommandID, new GingerContext(ContextNameLogin, login));
        }

        /// <summary>
        /// Uses the separate document component only when its ID exists in the configuration;
        /// otherwise the base class preview is shown, with subs passed on to it.
        /// </summary>
        protected override void previewOrder(MobilePMOrderDocument doc, MobilePMSubsribe subs)
        {
            if (AppManager.ConfigManager.Components.Exists(ImportOrderAsDocumentComponentID))
            {
                previewOrderCustom(doc, ImportOrderAsDocumentComponentID);
            }
            else
                base.previewOrder(doc, subs);
        }
        #endregion //Methods

        #region Properties

        /// <summary>
        /// Получить сервис ПМКоммерц
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID
        {
            get;
            set;
        }

        /// <summary>
        /// Идентификатор Компонента импорта подписчиков
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(MobilePMSubscriberInportComponent))]
        public int ImportComponentID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.StoredProcedureExecuteScalar)]
        public int GetPasswordCommandID
        {
            get;
            set;
        }
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.StoredProcedureDialog)]
        public int StoreSubscriberCommandID
        {
            get;
            set;
        }

        /// <summary>
        /// Команда вызова формы редактирования пароля подписчика
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.StoredProcedureDialog)]
        public int EditSubscriberPassCommandID
        {
            get;
            set;
        }

        /// <summary>
        /// Команда удаления подписчика
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.StoredProcedureDialog)]
        public int DeleteSubscriberCommandID
        {
            get;
            set;
        }

        /// <summary>
        /// The three ContextName properties give the keys under which the subscriber ID, login and
        /// password are put into each command's GingerContext.
        /// </summary>
        [Configurable]
        public string ContextNameSubscriberID
        {
            get;
            set;
        }

        [Configurable]
        public string ContextNameLogin
        {
            get;
            set;
        }

        [Configurable]
        public string ContextNamePass
        {
            get;
            set;
        }
        /// <summary>
        /// Идентификатор Компонента просмотра предзаказа как отдельного документа
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(MobilePMOrderPreviewComponent))]
        public int ImportOrderAsDocumentComponentID
        {
            get;
            set;
        }
        #endregion //Properties

        #region IGingerVisualHostComponent

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        public bool AllowCloseNow()
        {
            return true;
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void RefreshView()
        {
        }

        /// <summary>
        /// Returns false at the first failing step: no manager, a config of the wrong type (also
        /// reported as a configuration error), no offer service, or no account. The configuration
        /// is applied before GetService because OfferServiceID comes from it.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);
            Service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (Service == null)
                return false;

            // An ImportComponentID of zero or less, or one not found in the configuration, adds no
            // import button.
            var cc = ImportComponentID > 0 ? AppManager.ConfigManager.Components.Find(ImportComponentID) : null;
            if (cc != null)
            {
                var btn = new ToolStripButton(cc.DisplayName, Properties.Resources.down_alt);
                btn.ToolTipText = cc.Description;
                btn.DisplayStyle = ToolStripItemDisplayStyle.Image;
                // The button keeps the component's config in Tag so the click handler knows which
                // component to create.
                btn.Tag = cc;
                btn.Click += BtnImport_Click;
                toolStrip1.Items.Add(btn);
            }


            MobilePMAccount acc;
            acc = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            if (acc == null)
            {
                AppManager.SendMessage("Аккаунт не инициализирован!", GetDisplayName(), MessageLevel.Error);
                return false;
            }

            // The result of SetAccount becomes the result of the whole setup.
            return SetAccount(acc);
        }

        /// <summary>
        /// Creates and runs a new import component on each click; the reminder to refresh the
        /// client directory appears only when ExecuteResult is true.
        /// </summary>
        private void BtnImport_Click(object sender, EventArgs e)
        {
            var tag = ((ToolStripButton)sender).Tag as ConfigGingerComponent;
            var cmp = AppManager.CreateComponent(tag.ID) as MobilePMSubscriberInportComponent;
            cmp.Execute();
            if (cmp.ExecuteResult)
            {
                AppManager.SendMessage("Обновите данные в справочнике клиентов", GetDisplayName(), MessageLevel.Info);
            }
        }
        #endregion //IGingerVisualHostComponent
    }
}
