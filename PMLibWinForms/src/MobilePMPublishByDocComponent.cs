/*
 * Shows, inside a document, a grid of the clients chosen in the document's selected-clients field,
 * with each client's name and mobile login, and uploads a subscriber database for them.
 * SetAppManager must run first: it applies the configured field names and service IDs and adds the
 * toolbar buttons. SetDocument then reads those names to build the shared _publishList and bind it
 * to the grid. The toolbar buttons reload, refill or prune that same list, or open a data preview.
 * The OK button asks for confirmation, builds an SQLite file through CreateDB, uploads it with the
 * list's subscriber IDs and closes the document on success.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PMLibWinForms
{
    /// <summary>
    /// Визуальный компопнент документа для публикации БД подписчиков 
    /// </summary>
    [ConfigDisplayName("Публикатор БД подписчика")]
    [ConfigDescription("Визуальный компопнент документа для публикации БД подписчиков")]
    public class MobilePMPublishByDocComponent : GingerWinForms.ListObjectGridControl, IGingerDocumentVisualComponent
    {
        #region Fields

        /// <summary>
        /// Set by SetAppManager; ConfigID, GetDescription and GetDisplayName read it, so they need
        /// a successful SetAppManager call first.
        /// </summary>
        private ConfigGingerComponent _config;
        /// <summary>
        /// Created by SetDocument and bound to the grid; the toolbar handlers, BtnOK_Click and
        /// GetSubscribersList all work on this same instance.
        /// </summary>
        private MobilePMPublishList _publishList;
        private ToolStripButton _btnReloadPublishList;
        private ToolStripButton _btnRefillPublishList;
        private ToolStripButton _btnRemoveNotExistsSubscribers;
        private ToolStripButton _btnPreviewData;

        #endregion //Fields

        #region Properties

        /// <summary>
        /// The FieldName* properties are keys into Document.ValuesController, and their values come
        /// from the configuration applied in SetAppManager.
        /// </summary>
        [Configurable]
        public string FieldNameSelectedClients//ВыбранныеКлиенты
        {
            get;
            set;
        }

        [Configurable]
        public string FieldNameSelectedPartners//ВыбранныеПоставщики
        {
            get;
            set;
        }

        [Configurable]
        public string FieldNameSiteCaption//Название_страницы
        {
            get;
            set;
        }

        [Configurable]
        public string FieldNameAverageRules//УсредняющиеПравила
        {
            get;
            set;
        }

        [Configurable]
        public string FieldNameExRate//Курс
        {
            get;
            set;
        }

        [Configurable]
        public string FieldNamePartnerNameFormat//ФорматНазПоставщика
        {
            get;
            set;
        }

        [Configurable]
        public string FieldNameUseSalePrice//ЦенаРозничная
        {
            get;
            set;
        }

        /// <summary>
        /// Поле мобильного аккаунта подписчика в таблице клиенты "ЛогинМобПМ"
        /// </summary>
        [Configurable]
        public string ClientDataPropertyLoginPM//ЛогинМобПМ
        {
            get;
            set;
        }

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
        /// Получить сервис мобильная ПМ
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(MobilePMService))]
        public int PMServiceID
        {
            get;
            set;
        }

        public bool UsePMServiceForUpload
        {
            get;
            set;
        }

        /// <summary>
        /// Chooses the separator, ',' when true and ';' otherwise, that CreateDB and CreatePreview
        /// pass on as SelectedPartnerSplitter for the selected-partners value.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Использовать запятую в поставщиках")]
        [PropertyDescription("Вместо точки с запятой как разделитель значений использовать запятую в поле выбранных поставщиков")]
        [PropertyDefaultValue(false)]
        public bool UseCommaSeparatorInsted { get; set; }

        #endregion //Properties

        #region IGingerDocumentVisualComponent

        public IGingerDocument Document
        {
            get; private set;
        }

        #endregion //IGingerDocumentVisualComponent

        #region IGingerVisualHostComponent

        public int ConfigID
        {
            get { return _config.ID; }
        }

        /// <summary>
        /// The new modifier hides the inherited AppManager; with the private setter, only
        /// SetAppManager and Release change it here.
        /// </summary>
        public new GingerAppManager AppManager
        {
            get
            {
                return _appManager;
            }
            private set
            {
                _appManager = value;
            }
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Drops only the manager reference; the list, the grid binding and the toolbar buttons
        /// stay as they are.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
                AppManager = null;
        }

        /// <summary>
        /// Returns false without adding buttons when the manager is null or the config is not a
        /// ConfigGingerComponent; in the second case the manager has already been stored.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;

            _config = config as ConfigGingerComponent;
            if (_config == null) return false;

            // Applies the configured extended properties to this instance, which is how the
            // Configurable members get the values that SetDocument and CreateDB read later. Each
            // successful call adds four new buttons to toolStrip1.
            _config.GetExtendedConfigProperties().Apply(this);
            _btnReloadPublishList = new ToolStripButton("Обновить список подписчиков");
            _btnReloadPublishList.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStrip1.Items.Add(_btnReloadPublishList);
            _btnReloadPublishList.Click += BtnReloadPublishList_Click;

            _btnRefillPublishList = new ToolStripButton("Обновить сведения о подписке");
            _btnRefillPublishList.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStrip1.Items.Add(_btnRefillPublishList);
            _btnRefillPublishList.Click += BtnRefillPublishList_Click;

            _btnRemoveNotExistsSubscribers = new ToolStripButton("Удалить клиентов без подписки");
            _btnRemoveNotExistsSubscribers.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStrip1.Items.Add(_btnRemoveNotExistsSubscribers);
            _btnRemoveNotExistsSubscribers.Click += BtnRemoveNotExistsSubscribers_Click;

            _btnPreviewData = new ToolStripButton("Предпросмотр");
            _btnPreviewData.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStrip1.Items.Add(_btnPreviewData);
            _btnPreviewData.Click += BtnPreviewData_Click;

            return true;
        }

        private void BtnPreviewData_Click(object sender, EventArgs e)
        {
            PreviewExportData();
        }

        /// <summary>
        /// Rebuilds the grid from the current value of the selected-clients field. Unlike
        /// SetDocument, it does not call FillItemsSubscribe, so subscription details are looked up
        /// only through the separate refill button.
        /// </summary>
        private void BtnReloadPublishList_Click(object sender, EventArgs e)
        {
            // The code expects a DataFieldStringEntityIDCollection field, which both names the
            // client entity through GetSelectorEntityID and splits the stored value into ID
            // strings.
            var field = Document.ValuesController[FieldNameSelectedClients].Field as DataFieldStringEntityIDCollection;

            IEntityManager em = AppManager.GetEntityManager(field.GetSelectorEntityID());
            // Without an entity manager the handler returns before clearing, so the current list
            // stays in the grid.
            if (em == null) return;

            var clientIDs = field.GetItems(Document.ValuesController[FieldNameSelectedClients].Value);

            // Clearing and refilling the bound instance keeps the grid's binding, so the list is
            // not replaced here.
            _publishList.Clear();

            for (int i = 0; i < clientIDs.Length; i++)
            {
                // IDs that are not integers are skipped: items "12", "abc", "7" give two rows, for
                // clients 12 and 7.
                if (!int.TryParse(clientIDs[i], out int id))
                    continue;

                var item = new MobilePMPublishItem();
                item.ClientID = id;
                item.ClientName = em.GetEntityDisplayName(item.ClientID);
                var value = em.GetItemPropertyValue(item.ClientID, ClientDataPropertyLoginPM);
                item.ClientLoginPM = ValueUtils.ValueToString(value);
                _publishList.Add(item);
            }
            // Raised once after the loop so the grid shows the rebuilt list.
            _publishList.RaiseListChanged();
        }

        private void BtnRefillPublishList_Click(object sender, EventArgs e)
        {
            _publishList.FillItemsSubscribe(AppManager);
        }

        private void BtnRemoveNotExistsSubscribers_Click(object sender, EventArgs e)
        {
            _publishList.RemoveItemsWithoutSubscribe();
        }

        /// <summary>
        /// A null document is stored and nothing else changes. Otherwise the list is rebuilt as in
        /// the reload handler and then bound to the grid.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            if (Document == null) return;
            var field = Document.ValuesController[FieldNameSelectedClients].Field as DataFieldStringEntityIDCollection;

            IEntityManager em = AppManager.GetEntityManager(field.GetSelectorEntityID());
            // When the client entity has no manager, an empty list is still bound, so the handlers
            // find a list rather than null.
            if (em == null)
            {
                _publishList = new MobilePMPublishList();
                List = _publishList;
                return;
            }

            var clientIDs = field.GetItems(Document.ValuesController[FieldNameSelectedClients].Value);

            _publishList = new MobilePMPublishList();


            for (int i = 0; i < clientIDs.Length; i++)
            {
                if (!int.TryParse(clientIDs[i], out int id))
                    continue;

                var item = new MobilePMPublishItem();
                item.ClientID = id;
                item.ClientName = em.GetEntityDisplayName(item.ClientID);
                var loginValue = em.GetItemPropertyValue(item.ClientID, ClientDataPropertyLoginPM);
                item.ClientLoginPM = ValueUtils.ValueToString(loginValue);
                _publishList.Add(item);
            }

            // Subscription details are looked up for the whole list before it is bound, so the
            // grid's first view already reflects that lookup.
            _publishList.FillItemsSubscribe(AppManager);

            List = _publishList;
        }

        #endregion //IGingerDocumentVisualComponent

        #region Methods

        /// <summary>
        /// Hooks the base control's OK and Cancel buttons; Cancel closes the document without
        /// uploading.
        /// </summary>
        protected override void InitializeCustom()
        {
            btnOK.Click += BtnOK_Click;
            btnCancel.Click += BtnCancel_Click;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            AppManager.CloseDocument(Document.DocumentTypeID, Document.DocumentID);
        }

        #endregion

        #region ACTION

        /// <summary>
        /// Builds the export database from the document's values and uploads it, returning true
        /// only when the sender reports Loaded afterwards. On a build error or a missing account it
        /// reports a message and returns false, and the caller then keeps the document open.
        /// </summary>
        bool CreateDB()
        {
            ExportMobileCreaterForSubscribers creater = new ExportMobileCreaterForSubscribers();
            creater.Service = AppManager.GetService(OfferServiceID) as IOfferService;
            creater.SelectedPartnerSplitter = UseCommaSeparatorInsted ? ',' : ';';
            creater.SelectedPartnersID = Document.ValuesController[FieldNameSelectedPartners].ValueAsString();
            creater.Averages = Document.ValuesController[FieldNameAverageRules].ValueAsString();
            creater.SiteCaption = Document.ValuesController[FieldNameSiteCaption].ValueAsString();
            creater.ExRate = Document.ValuesController[FieldNameExRate].ValueAsDecimal();
            // A rate of 0 is replaced by 1; any other value, including a negative one, is passed
            // on as read.
            if (creater.ExRate == decimal.Zero)
                creater.ExRate = decimal.One;
            creater.PartnerNameFormat = Document.ValuesController[FieldNamePartnerNameFormat].ValueAsString();
            // TryGetValue with a default of false lets a document without the retail-price field
            // export with UseSalePrice false.
            creater.UseSalePrice = ValueUtils.ValueAsBool(Document.ValuesController.TryGetValue(FieldNameUseSalePrice, false), false);
            // The file always goes to the application home path under one fixed name, and any
            // previous export there is deleted first, so CreateDB starts with no file present.
            string fileName = Path.Combine(AppManager.HomePath, "export.sqlite");
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // The wait indicator is ended on both the failure path and the success path before any
            // message or upload.
            AppManager.WaitBegin("Формируем БД для выгрузки...");

            ErrorMessageHandler errors = new ErrorMessageHandler();
            if (!creater.CreateDB(fileName, errors, null))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(errors.Error, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            AppManager.WaitEnd();

            MobilePMSender sender = new MobilePMSender();
            sender.StatusChanged += SenderDB_StatusChanged;
            sender.OutputFileName = fileName;
            // The account is checked only after the file has been built, so a missing account
            // leaves the new file in the home path and returns false.
            sender.Account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            if (sender.Account == null)
            {
                AppManager.SendMessage("Сведения об аккаунте отсутствуют в текущем контексте приложения", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // The wait cursor is reset once UploadSubscribers returns; status changes raised by
            // the sender go to SenderDB_StatusChanged.
            Cursor = Cursors.WaitCursor;
            // Subscribers are passed as the comma-joined IDs from GetSubscribersList. An empty
            // list passes an empty string, which BtnOK_Click describes to the user as an upload
            // for all subscribers.
            sender.UploadSubscribers(MobilePMExportDBFileFormat.sqlite3, GetSubscribersList());
            Cursor = Cursors.Default;
            if (sender.GetStatus() == StatusClient.Loaded)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the creator up the same way CreateDB does but asks for a DataSet instead of a file,
        /// so a change to the export settings has to be made in both methods to keep the preview
        /// matching the upload.
        /// </summary>
        DataSet CreatePreview()
        {
            ExportMobileCreaterForSubscribers creater = new ExportMobileCreaterForSubscribers();
            creater.Service = AppManager.GetService(OfferServiceID) as IOfferService;
            creater.SelectedPartnerSplitter = UseCommaSeparatorInsted ? ',' : ';';
            creater.SelectedPartnersID = Document.ValuesController[FieldNameSelectedPartners].ValueAsString();
            creater.Averages = Document.ValuesController[FieldNameAverageRules].ValueAsString();
            creater.SiteCaption = Document.ValuesController[FieldNameSiteCaption].ValueAsString();
            creater.ExRate = Document.ValuesController[FieldNameExRate].ValueAsDecimal();
            if (creater.ExRate == decimal.Zero)
                creater.ExRate = decimal.One;
            creater.PartnerNameFormat = Document.ValuesController[FieldNamePartnerNameFormat].ValueAsString();
            creater.UseSalePrice = ValueUtils.ValueAsBool(Document.ValuesController.TryGetValue(FieldNameUseSalePrice, false), false);

            return creater.CreatePreview(null);
        }

        /// <summary>
        /// Joins the non-blank subscriber IDs with commas and no spaces: IDs "A", "", "B" give
        /// "A,B", and a list with no IDs gives an empty string.
        /// </summary>
        string GetSubscribersList()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in _publishList)
            {
                if (string.IsNullOrWhiteSpace(item.SubscriberID))
                    continue;
                if (sb.Length > 0)
                    sb.Append(",");
                sb.Append(item.SubscriberID);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps the sender's status to the wait indicator: Loading starts it; Error and Loaded end
        /// it and show the sender's Error or Info text; any other status just ends it.
        /// </summary>
        private void SenderDB_StatusChanged(object sender, EventArgs e)
        {
            var s = sender as MobilePMSender;

            if (s == null)
                return;
            StatusClient st = s.GetStatus();
            if (st == StatusClient.Loading)
            {
                AppManager.WaitBegin("Пожалуйста подождите...");
            }
            else if(st == StatusClient.Error)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(s.Error, GetDisplayName(), MessageLevel.Error);
            }
            else if (st == StatusClient.Loaded)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(s.Info, GetDisplayName(), MessageLevel.Info);
            }
            else
            {
                AppManager.WaitEnd();
            }
        }
                
        /// <summary>
        /// Asks for confirmation with a warning when the list is empty, because the upload is then
        /// described as covering all subscribers, and with an info message otherwise. The document
        /// closes only when CreateDB returns true; a declined confirmation or a failed upload
        /// leaves it open.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (_publishList.Count == 0)
            {
                if (AppManager.Confirm("Нет выбранных клиентов. БД будет выгружена для всех подписчиков. ", MessageLevel.Warning))
                {
                    if (CreateDB())
                    {
                        AppManager.CloseDocument(Document.DocumentTypeID, Document.DocumentID);
                    }
                }
            }
            else if (AppManager.Confirm("Будет выгружена новая БД для клиентов. ", MessageLevel.Info))
            {
                if (CreateDB())
                {
                    AppManager.CloseDocument(Document.DocumentTypeID, Document.DocumentID);
                }
            }
        }
        #endregion //ACTION

        #region Preview

        /// <summary>
        /// Opens a modeless window with one tab per table of the preview DataSet, each holding a
        /// grid that lets the user neither add, delete nor resize rows. An exception while building
        /// the preview is reported through AppManager and the window is not shown; the cursor is
        /// restored either way.
        /// </summary>
        public void PreviewExportData()
        {
            var form = new Form();
            form.Width = 800;
            form.Height = 400;
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            form.Controls.Add(tabs);

            this.Cursor = Cursors.WaitCursor;
            try
            {
                DataSet ds = this.CreatePreview();
                foreach (DataTable dt in ds.Tables)
                {
                    TabPage tpt = new TabPage(dt.TableName);
                    DataGridView dgv = new DataGridView();
                    dgv.AllowUserToAddRows = false;
                    dgv.AllowUserToResizeRows = false;
                    dgv.AllowUserToDeleteRows = false;
                    dgv.DataSource = dt;
                    dgv.Dock = DockStyle.Fill;
                    tpt.Controls.Add(dgv);
                    tabs.TabPages.Add(tpt);
                }

                form.Text = "Preview";
                form.Show();
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.Error);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

        }

        #endregion
    }
}
