/*
 * Lists the receive accounts of a mail service as a tree and opens a message list for the account
 * or folder the user double-clicks. SetAppManager applies the component's configuration and
 * resolves the service from MailServiceID, and assigning Service refills the tree. Folder names
 * are fetched from the service only when an account node is first expanded, replacing the
 * placeholder child added when the tree was filled.
 */
using System;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;

namespace GingerWinForms.Mail
{
    /// <summary>
    /// Почтовые аккаунты сервиса и их папки. Двойной щелчок по аккаунту или папке - AccountSelect.
    /// </summary>
    public class MailAccountsBrowser : UserControl, IVisualGingerElement
    {
        private readonly TreeView _tree = new TreeView() { Dock = DockStyle.Fill, HideSelection = false };
        private MailService _service;
        private ConfigGingerComponent _config;

        public MailAccountsBrowser()
        {
            _tree.BeforeExpand += Tree_BeforeExpand;
            _tree.NodeMouseDoubleClick += Tree_NodeMouseDoubleClick;
            Controls.Add(_tree);
        }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(MailService))]
        public int MailServiceID { get; set; }

        public MailService Service
        {
            get { return _service; }
            set { _service = value; FillAccounts(); }
        }

        public GingerAppManager AppManager { get; private set; }

        public int ConfigID
        {
            get { return _config?.ID ?? 0; }
        }

        public bool Closeable
        {
            get { return true; }
        }

        public string Caption
        {
            get { return _config?.DisplayName ?? "Почта"; }
        }

        public string GetDisplayName()
        {
            return Caption;
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        /// <summary>
        /// Returns false when there is no manager, or after reporting an error when the config is
        /// not a ConfigGingerComponent; otherwise it applies the config's extended properties to
        /// this control before resolving the service, and succeeds only if a service was found.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            SetServices(AppManager);
            return Service != null;
        }

        protected virtual void SetServices(GingerAppManager appManager)
        {
            Service = appManager.GetService(MailServiceID) as MailService;
        }

        /// <summary>
        /// Открывает список сообщений аккаунта (folder = null - папка по умолчанию) за последние сутки
        /// </summary>
        public virtual void AccountSelect(MailAccount account, string folder)
        {
            if (account == null)
                return;
            // DateAfter is midnight at the start of the previous day, so a call made at any time
            // on day D lists messages from D-1 and D.
            MailListBrowser listBrowser = new MailListBrowser() { Account = account, Service = Service, DateAfter = DateTime.Now.Date.AddDays(-1), Folder = folder };
            listBrowser.LoadData();
            Service.AppManager.VisualComponentsManager.Show(listBrowser, VisualElementLocation.main);
        }

        public void Release()
        {
        }

        private void FillAccounts()
        {
            _tree.Nodes.Clear();
            if (_service == null || _service.AccountManager == null)
                return;
            foreach (MailAccount account in _service.GetAvailableRecieveMailAccount())
            {
                TreeNode node = _tree.Nodes.Add(account.ToString());
                node.Tag = account;
                // папки читаются с сервера при раскрытии
                node.Nodes.Add(string.Empty);
            }
        }

        private void Tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            MailAccount account = e.Node.Tag as MailAccount;
            // Loads folders only when the node's sole child is the untagged placeholder; folder
            // nodes carry their name as Tag, so an account that was already expanded, even one
            // with a single folder, is not reloaded.
            if (account == null || e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
                return;
            e.Node.Nodes.Clear();
            foreach (string folder in _service.GetFolderNames(account))
                e.Node.Nodes.Add(folder).Tag = folder;
        }

        private void Tree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Account nodes open the default folder, and folder nodes pass their parent's account
            // and their own name; the untagged placeholder matches neither branch.
            if (e.Node.Tag is MailAccount)
                AccountSelect((MailAccount)e.Node.Tag, null);
            else if (e.Node.Tag is string)
                AccountSelect((MailAccount)e.Node.Parent.Tag, (string)e.Node.Tag);
        }
    }
}
