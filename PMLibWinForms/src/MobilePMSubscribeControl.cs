/*
 * Lists the subscribers of an online account and lets the user refresh, add, change a password,
 * delete or open a subscriber's order. SetAccount must be called first: it stores the account,
 * gets a subscriber manager, routes its errors to the app manager and then calls Reload. Reload
 * fills the list with each subscriber's login, code, expiry and order flag, and keeps the
 * subscriber object in the item Tag. Each toolbar action works on the single selected item: it
 * calls the manager, mirrors a successful change through a virtual hook that is empty here, and
 * reloads. Derived controls can override those hooks, GetPassword and previewOrder.
 */
using System;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Подписчики учетной записи ZenlaTo Online и их заказы: добавление, смена пароля, удаление, просмотр заказа
    /// </summary>
    public class MobilePMSubscribeControl : UserControl
    {
        private MobilePMAccount _account;
        private MobilePMSubscribeManager _manager;
        private ListView listView1 = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        protected ToolStrip toolStrip1 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };

        public MobilePMSubscribeControl()
        {
            listView1.Columns.Add("Логин", 150);
            listView1.Columns.Add("Код", 100);
            listView1.Columns.Add("Действует до", 100);
            listView1.Columns.Add("Заказ", 60);
            toolStrip1.Items.Add("Обновить", Properties.Resources.refresh, (s, e) => Reload());
            toolStrip1.Items.Add("Добавить", Properties.Resources.add, (s, e) => AddSubscriber());
            toolStrip1.Items.Add("Пароль", Properties.Resources.gear, (s, e) => ChangePassword());
            toolStrip1.Items.Add("Удалить", Properties.Resources.delete, (s, e) => RemoveSubscriber());
            toolStrip1.Items.Add("Заказ", Properties.Resources.document_text, (s, e) => ViewOrder());
            Controls.Add(listView1);
            Controls.Add(toolStrip1);
            listView1.DoubleClick += (s, e) => ViewOrder();
        }

        public IOfferService Service { get; set; }

        public bool SetAccount(MobilePMAccount account)
        {
            _account = account;
            _manager = account.GetSubscribers(true);
            // The handler reads Service, so Service must be assigned before the manager reports
            // any error.
            _manager.OnError += (s, e) => Service.AppManager.SendMessage(e.Value, Caption, MessageLevel.Error);
            return Reload();
        }

        public bool Reload()
        {
            // The list is cleared before Fill, so a failed fill leaves it empty and returns false.
            listView1.Items.Clear();
            if (!_manager.Fill())
                return false;
            foreach (MobilePMSubsribe subs in _manager.List)
            {
                ListViewItem item = new ListViewItem(new[] { subs.Login, subs.SubscribeID, subs.Expired, subs.HaveOrder ? "есть" : string.Empty });
                item.Tag = subs;
                listView1.Items.Add(item);
            }
            return true;
        }

        private MobilePMSubsribe SelectedSubscriber
        {
            get { return listView1.SelectedItems.Count == 0 ? null : (MobilePMSubsribe)listView1.SelectedItems[0].Tag; }
        }

        private void AddSubscriber()
        {
            string login, pass;
            // Cancelling either prompt, or entering a blank value, stops before the manager is
            // called. A non-null result means the manager added the subscriber, and only then is
            // it stored through StoreSubscriber.
            if (!InputUtils.EditStringShort(string.Empty, "Новый подписчик", "Логин", out login) || string.IsNullOrWhiteSpace(login))
                return;
            if (!InputUtils.EditStringShort(string.Empty, "Новый подписчик", "Пароль", out pass) || string.IsNullOrWhiteSpace(pass))
                return;
            MobilePMSubsribe subs = _manager.AddSubsribe(login, pass);
            if (subs != null)
                StoreSubscriber(subs.SubscribeID, login, pass);
            Reload();
        }

        private void ChangePassword()
        {
            MobilePMSubsribe subs = SelectedSubscriber;
            string pass;
            // The prompt is prefilled with the known password from GetPassword. If nothing is
            // selected or the prompt is cancelled, nothing changes.
            if (subs == null || !InputUtils.EditStringShort(GetPassword(subs.Login), subs.Login, "Пароль", out pass))
                return;
            // The EditSubscriber hook runs only when the manager reports success, but the list
            // reloads either way.
            if (_manager.EditSubscribe(subs, subs.Login, pass))
                EditSubscriber(subs.Login, pass);
            Reload();
        }

        private void RemoveSubscriber()
        {
            MobilePMSubsribe subs = SelectedSubscriber;
            if (subs == null || MessageBox.Show("Удалить подписчика " + subs.Login + "?", Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            if (_manager.DeleteSubscribe(subs.SubscribeID))
                DeleteSubscriber(subs.Login);
            Reload();
        }

        private void ViewOrder()
        {
            MobilePMSubsribe subs = SelectedSubscriber;
            // An order opens only for a selected subscriber that has one. It is shown only if Load
            // succeeds, and after CheckExistance has run against Service.
            if (subs == null || !subs.HaveOrder)
                return;
            MobilePMOrderDocument doc = new MobilePMOrderDocument(_account);
            doc.SubscriberLogin = subs.Login;
            if (doc.Load(_account, subs.SubscribeID))
            {
                doc.CheckExistance(Service);
                previewOrder(doc, subs);
            }
        }

        protected virtual string GetPassword(string login)
        {
            // Returns null when the manager finds no subscriber with that login.
            return _manager.Find(login)?.Password;
        }

        /// <summary>
        /// Запись нового подписчика у себя
        /// </summary>
        protected virtual void StoreSubscriber(string subsID, string login, string pass)
        {
        }

        protected virtual void EditSubscriber(string login, string pass)
        {
        }

        protected virtual void DeleteSubscriber(string login)
        {
        }

        /// <summary>
        /// Просмотр заказа подписчика и его разнесение по заказам поставщикам
        /// </summary>
        protected virtual void previewOrder(MobilePMOrderDocument doc, MobilePMSubsribe subs)
        {
            // The default preview opens a new order preview control, bound to Service, in a tab.
            MobilePMOrderPreviewControl ctrl = new MobilePMOrderPreviewControl();
            ctrl.Service = Service;
            ctrl.SetMobilePMOrder(doc);
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Tab);
        }

        /// <summary>
        /// Просмотр заказа настроенным компонентом обработки заказа
        /// </summary>
        protected void previewOrderCustom(MobilePMOrderDocument doc, int componentID)
        {
            // A component that cannot be created, or that does not implement the processing
            // interface, is ignored without a message.
            IMobilePMOrderProcessingComponent comp = Service.AppManager.CreateComponent(componentID) as IMobilePMOrderProcessingComponent;
            if (comp == null)
                return;
            comp.Service = Service;
            comp.SetMobilePMOrder(doc);
            // When the component is the standard preview control, its cancel button closes the tab
            // it was shown in.
            if (comp is MobilePMOrderPreviewControl ctrl)
                ctrl.OnCancelBtnClick += (s, e) => Service.AppManager.VisualComponentsManager.Close(ctrl);
            Service.AppManager.VisualComponentsManager.Show((IVisualGingerElement)comp, VisualElementLocation.Tab);
        }

        public bool Closeable { get { return true; } }

        public string Caption { get { return "Подписчики"; } }

        public void Release()
        {
        }
    }
}
