/*
 * Implements the WinForms side of an offer service by opening dialogs, tabs and side panes for
 * offer documents, search, mail and selection tasks, and returning what the user chose to the
 * caller. Every member reaches the application through the service assigned to Service, so that
 * property must be set before any other call. File-based flows share one pattern: pick a loader
 * for the file, fully preload it behind a wait indicator, then show a mapping form or control
 * bound to the document. Order-sending methods share the FormSendOrderDialog flow and persist the
 * copy-to-sender checkbox under one settings key. Selection forms are built on the fly around a
 * control whose events close the form with a result code and save its layout.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using RaltaTec;
using System.Diagnostics;
using GingerCore;
using GingerCore.Mail;
using GingerWinForms;
using System.Linq;
using GingerCore.Config;
using System.ComponentModel;
using RaltaTec.ZenlaToCore;

namespace PMLibWinForms
{
    /// <summary>
    /// Holds no state beyond the service reference; every UI element it opens is registered with,
    /// or found through, the application's visual components manager.
    /// </summary>
    public class OffersVisualComponentManager : IOffersVisualComponentManager
    {
        /// <summary>
        /// Backing field for Service; private helpers read it directly, and public methods mostly
        /// go through the property, so both see the same instance.
        /// </summary>
        private OfferServiceBase _service;

        /// <summary>
        /// Settings key, stored under the service's ConfigID, that remembers the last
        /// copy-to-sender choice made in any send-order dialog.
        /// </summary>
        private static readonly string ORDERMAILCOPY = "OrderMailCopy";

        /// <summary>
        /// The 'as' cast yields null when the application's manager is not the WinForms
        /// implementation, so callers that dereference the result need that implementation in
        /// place.
        /// </summary>
        private VisualComponentManagerWinForms GetParentVisualManager() { return _service.AppManager.VisualComponentsManager as VisualComponentManagerWinForms; }

        private void SetService(OfferServiceBase value)
        {
            _service = value;
        }

        /// <summary>
        /// Assigns a localized caption only when DataPropertyName matches one of six known field
        /// names, compared case-insensitively in the current culture; any other field keeps its
        /// existing caption. DataPropertyName must not be null, because Equals is called on it.
        /// </summary>
        public void SetDefaultCaptionForRequiedField(ConfigOfferRowField cf)
        {
            if (cf.DataPropertyName.Equals(OfferServiceBase.DN_BARCODE, StringComparison.CurrentCultureIgnoreCase))
                cf.Caption = Properties.Resources.strBarCode;
            else 
            if (cf.DataPropertyName.Equals(OfferServiceBase.DN_COMMENT, StringComparison.CurrentCultureIgnoreCase))
                cf.Caption = Properties.Resources.strComment;
            else
            if (cf.DataPropertyName.Equals(OfferServiceBase.DN_NATIVE_ID, StringComparison.CurrentCultureIgnoreCase))
                cf.Caption = Properties.Resources.strNativeID;
            else
            if (cf.DataPropertyName.Equals(OfferServiceBase.DN_NATIVE_NAME, StringComparison.CurrentCultureIgnoreCase))
                cf.Caption = Properties.Resources.strNativeName;
            else
            if (cf.DataPropertyName.Equals(OfferServiceBase.DN_NATIVE_PRICE, StringComparison.CurrentCultureIgnoreCase))
                cf.Caption = Properties.Resources.strNativePrice;
            else
            if (cf.DataPropertyName.Equals(OfferServiceBase.DN_PRICE, StringComparison.CurrentCultureIgnoreCase))
                cf.Caption = Properties.Resources.strOfferPrice;
        }

        public OfferServiceBase Service { get { return _service; } set { SetService(value); } }
        /// <summary>
        /// Returns null in three cases: the file does not exist, no loader matches the file, or the
        /// user closes the mapping form with anything other than OK. Otherwise it returns a new
        /// document whose rows were mapped in the form.
        /// </summary>
        public IOfferDocument ShowCreateOfferDialog(string fileName, GingerContext newDocumentContext = null)
        {
            if (!File.Exists(fileName))
                return null;

            IOfferDocument doc = Service.CreateDocument();
            // The optional context can supply a document date; when its value cannot be read as a
            // date, ValueAsDateTime is given DateTime.Now as the fallback.
            if (newDocumentContext!=null && newDocumentContext.Contains(doc.Service.FieldNameDocDate))
                doc.DocumentDate = ValueUtils.ValueAsDateTime(newDocumentContext[Service.FieldNameDocDate], DateTime.Now);
            doc.SourceFileName = fileName;
            // SetLoader picks a loader from the file name and stores it on the document; a null
            // LoaderSourceRows afterwards means no loader handles this file.
            OfferRowsLoaderUtil.SetLoader(doc, fileName);

            if (doc.LoaderSourceRows == null)
            {
                Service.AppManager.SendMessage("Не удалось найти загрузчик для файла '" + fileName + "'", Service.GetDisplayName(), MessageLevel.Error, false, false);
                return null;
            }

            // The whole source file is read here, before the form opens, so the mapping form can
            // work with already-loaded source rows.
            Service.AppManager.WaitBegin("Подождите идет загрузка...");
            doc.LoaderSourceRows.FullPreload(fileName);
            Service.AppManager.WaitEnd();


            using (FormNewOffersAndMapping frm = new FormNewOffersAndMapping())
            {
                frm.Name = "NewOfferMappingForm";
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.ShowInTaskbar = true;
                frm.Text = Path.GetFileName(fileName);
                // Size is restored from settings saved under the form name and written back after
                // the dialog closes, so the mapping form reopens at its last size.
                SettingForm settingsForm = new SettingForm();
                settingsForm.FormName = frm.Name;
                settingsForm.Width = frm.Width;
                settingsForm.Height = frm.Height;
                Service.AppManager.Settings.SettingFormRestore(settingsForm);
                frm.Width = settingsForm.Width;
                frm.Height = settingsForm.Height;
                if(newDocumentContext!=null)
                    frm.NewDocumentValuesContext = newDocumentContext;
                // Passing true marks this as a new document, unlike the update paths below, which
                // pass false for an existing one.
                frm.SetDocument(doc, true);
                if (frm.ShowDialog() != DialogResult.OK)
                {
                    // Clearing rows on cancel drops whatever the form mapped into the discarded
                    // document before the reference is released.
                    doc.Rows.Clear();
                    doc = null;
                }
                settingsForm.Width = frm.Width;
                settingsForm.Height = frm.Height;
                Service.AppManager.Settings.SettingFormStore(settingsForm);
            }
            return doc;
        }

        /// <summary>
        /// Reloads rows of an existing document from a new file in the same modal mapping form.
        /// Returns false for a missing file, no loader, or a cancelled form; only a confirmed
        /// dialog stores the form size back to settings.
        /// </summary>
        public bool ShowUpdateOfferRowsDialog(IOfferDocument doc, string fileName)
        {
            if (!File.Exists(fileName))
                return false;

            doc.SourceFileName = fileName;
            OfferRowsLoaderUtil.SetLoader(doc, fileName);

            if (doc.LoaderSourceRows == null)
            {
                Service.AppManager.SendMessage("Не удалось найти загрузчик для файла '" + fileName + "'", Service.GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            Service.AppManager.WaitBegin("Подождите идет загрузка...");
            doc.LoaderSourceRows.FullPreload(fileName);
            Service.AppManager.WaitEnd();

            using (FormNewOffersAndMapping frm = new FormNewOffersAndMapping())
            {
                frm.Name = "NewOfferMappingForm";
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.ShowInTaskbar = true;
                frm.Text = Path.GetFileName(fileName);
                SettingForm settingsForm = new SettingForm();
                settingsForm.FormName = frm.Name;
                settingsForm.Width = frm.Width;
                settingsForm.Height = frm.Height;
                Service.AppManager.Settings.SettingFormRestore(settingsForm);
                frm.Width = settingsForm.Width;
                frm.Height = settingsForm.Height;
                frm.SetDocument(doc, false);
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                settingsForm.Width = frm.Width;
                settingsForm.Height = frm.Height;
                Service.AppManager.Settings.SettingFormStore(settingsForm);
            }
            return true;

        }

        /// <summary>
        /// Non-modal counterpart of ShowUpdateOfferRowsDialog: it opens the mapping control in a
        /// tab and hands the outcome to UpdateOfferControl_OnResult. The missing-loader case is
        /// shown as a popup rather than a logged message.
        /// </summary>
        public void ShowOfferUpdater(IOfferDocument doc, string fileName)
        {
            if (!File.Exists(fileName))
                return;

            doc.SourceFileName = fileName;
            OfferRowsLoaderUtil.SetLoader(doc, fileName);

            if (doc.LoaderSourceRows == null)
            {
                Service.AppManager.SendPopupMessage("Не удалось найти загрузчик для файла '" + fileName + "'", Service.GetDisplayName(), MessageLevel.Error);
                return;
            }

            Service.AppManager.WaitBegin("Подождите идет загрузка...");
            doc.LoaderSourceRows.FullPreload(fileName);
            Service.AppManager.WaitEnd();


            NewOfferAndMappingControl ctrl = new NewOfferAndMappingControl();
            ctrl.SetDocument(doc, false);
            // The control keeps the file name so the result handler can pass it to
            // UpdateDocumentFromFile later.
            ctrl.FileName = fileName;
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Tab);
            ctrl.OnResult += UpdateOfferControl_OnResult;
        }

        /// <summary>
        /// On a negative result the document is reloaded to drop unsaved mapping changes and the
        /// tab is closed. On a positive result the tab closes only if the service reports a
        /// successful update, so on failure it stays open for another try.
        /// </summary>
        private void UpdateOfferControl_OnResult(object sender, BooleanEventArgs e)
        {
            NewOfferAndMappingControl ctrl = (NewOfferAndMappingControl)sender;
            if (!e.Result)
            {
                ctrl.Document.ReloadAll();
                Service.AppManager.VisualComponentsManager.Close(ctrl);
                return;
            }
            var res = Service.UpdateDocumentFromFile(ctrl.Document, ctrl.FileName);
            if (res)
            {
                ctrl.Document.ReloadAll();
                Service.AppManager.VisualComponentsManager.Close(ctrl);
            }
        }

        /// <summary>
        /// Always assigns sourceFile: an empty string when the dialog is cancelled, otherwise the
        /// chosen path. The filter comes from the service, and the title names the partner whose
        /// data is being refreshed.
        /// </summary>
        public bool ShowSelectOfferSourceDialog(IOfferDocument doc, out string sourceFile)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Обновить данные от " + doc.PartnerName;
            dlg.Filter = Service.SourceFileFilter;
            bool res = false;

            sourceFile = string.Empty;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                res = true;
                sourceFile = dlg.FileName;
            }
            dlg.Dispose();
            return res;
        }

        /// <summary>
        /// Does nothing unless the document has a loader that can produce a mapping data set. The
        /// sourceDataset and selectedTableIndex arguments are not read; the tab shows whatever
        /// source data the document's loader holds.
        /// </summary>
        public void ShowOfferDocumentImport(IOfferDocument doc, DataSet sourceDataset, int selectedTableIndex = 0)
        { 

            if (doc.LoaderSourceRows == null)
                return;

            if (doc.LoaderSourceRows.GetMappingDataSet() == null)
                return;

            OfferViewControl ctrl = new OfferViewControl();
            ctrl.DocumentOffer = doc;
            ctrl.ShowSourceDataSet();
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Tab);
        }

        /// <summary>
        /// Returns an empty array, never null, when the user cancels, so callers can iterate the
        /// result without a null check.
        /// </summary>
        public DataTable[] SelectSourceTablesForNewOffers(DataSet ds)
        {
            DataTable[] res = new DataTable[0];
            using (var form = new DataTablesSelectForm())
            {
                form.Description = Properties.Resources.strManySourceExcelDescription;
                form.SetDataSet(ds);
                form.Text = Properties.Resources.strSelectSource;
                if (form.ShowDialog() == DialogResult.OK)
                    res = form.GetSelected();
            }
            return res;
        }

        /// <summary>
        /// Either delegates entirely to the application manager or activates an already-open tab
        /// for the same document type and ID, so that case never creates a second view.
        /// </summary>
        public void ShowOfferDocument(IOfferDocument doc)
        {
            if (Service.UseAppManagerToShowOffer)
            {
                Service.AppManager.ShowDocument(doc);
                return;
            }

            if (Service.AppManager.VisualComponentsManager.ActivateDocument(doc.DocumentTypeID, doc.DocumentID))
                return;

            OfferViewControl ctrl = new OfferViewControl();
            ctrl.DocumentOffer = doc;

            // Picks the view: existing rows are shown directly; with no rows and runtime mapping
            // allowed the raw source data is shown; otherwise a database-backed document reloads
            // its rows from storage first.
            if (doc.Rows.Count > 0)
            {
                ctrl.ShowRows(false);
            }
            else 
            if (doc.AllowRuntimeMapping)
            {
                ctrl.ShowSourceDataSet();
            }
            else
            {
                // Exact type comparison, so a subclass of OfferDocumentDB falls through and gets
                // an empty view.
                if (doc.GetType().Equals(typeof(OfferDocumentDB)))
                {
                    ((OfferDocumentDB)doc).ReloadOfferRows();
                    ctrl.ShowRows(true);
                    // Refreshes this document's row in any open journal, for example to reflect
                    // the reloaded row count.
                    UpdateOffersTree(doc);
                }
            }
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Tab);
        }

        /// <summary>
        /// Activate looks for an existing left-pane browser by type and caption; only when none is
        /// found is a new one created, so at most one offers list is opened this way.
        /// </summary>
        public void ShowOffersTree()
        {
            if (Service.AppManager.VisualComponentsManager.Activate(typeof(OfferDocumentsDetailBrowser), Properties.Resources.strOffersList, VisualElementLocation.LeftPane))
                return;

            OfferDocumentsDetailBrowser ctrl = new OfferDocumentsDetailBrowser();
            ctrl.Service = Service as IOfferService;
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.LeftPane);
        }
        /// <summary>
        /// Each call opens a new search tab; unlike the offers tree there is no check for an
        /// existing instance.
        /// </summary>
        public void ShowOffersSearch()
        {
            SearchControl2 ctrl = new SearchControl2();
            ctrl.SetQueryProducer(new OfferQueryProducer(Service as IOfferService));
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Tab);
        }

        public void ShowOffersArticulSearch()
        {
            SearchControl3 ctrl = new SearchControl3();
            ctrl.Service = Service as IOfferService;
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Tab);
        }

        /// <summary>
        /// Reuses an existing selection view in the upper-right area if Activate finds one,
        /// otherwise creates it.
        /// </summary>
        public void ShowRowsSelection()
        {
            if (Service.AppManager.VisualComponentsManager.Activate(typeof(OfferRowsSelectionView), VisualElementLocation.RightUp))
                return;

            OfferRowsSelectionView ctrl = new OfferRowsSelectionView();
            ctrl.Service = Service as IOfferService;
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.RightUp);
        }

        /// <summary>
        /// Delivers a name to a SearchAutoControl, trying in order: one already visible in the
        /// bottom or upper-right area, then the first configured component of that type that can be
        /// created, and finally a new plain instance. Each path returns after the first success.
        /// </summary>
        public void SendSearchName(string searchName)
        {
            Object[] visible = Service.AppManager.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.Bottom);
            Object[] visibleRight = Service.AppManager.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.RightUp);
            // Capacity is only a sizing hint; bottom elements are added first, so a bottom control
            // wins over one in the upper-right area.
            List<Object> visibleElements = new List<object>(visibleRight.Length + visible.Length + 1);
            visibleElements.AddRange(visible);
            visibleElements.AddRange(visibleRight);

            foreach (Object v in visibleElements)
            {
                if (ReflectionUtils.IsTypeOrSubClass(v.GetType(), typeof(SearchAutoControl)))
                {
                    ((SearchAutoControl)v).SetInputName(searchName);
                    return;
                }
            }

            foreach (ConfigGingerComponent cc in Service.AppManager.ConfigManager.Components)
            {
                if (ReflectionUtils.IsTypeOrSubClass(cc.GetComponentType(), typeof(SearchAutoControl)))
                {
                    // A configured component that cannot be created as a visual component is
                    // skipped, and the loop moves on to the next configuration.
                    IVisualGingerComponent comp = Service.AppManager.CreateComponent(cc.ID) as IVisualGingerComponent;
                    if (comp != null)
                    {
                        // The component is shown before it gets the name, matching the order used
                        // for the new instance below.
                        Service.AppManager.VisualComponentsManager.Show(comp, VisualElementLocation.Bottom);
                        ((SearchAutoControl)comp).SetInputName(searchName);
                        return;
                    }
                }
            }

            SearchAutoControl ctrl = new SearchAutoControl();
            ctrl.SetService(Service as IOfferService);
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.Bottom);
            ctrl.SetInputName(searchName);
        }
        
        /// <summary>
        /// Silently does nothing when the service has no mail service; otherwise it activates the
        /// existing mail pane, found by type and the caption "Почта", or creates one bound to both
        /// the mail and offer services.
        /// </summary>
        public void ShowMailAccountsForDownload()
        {
            if (Service.MailService == null)
                return;

            if (Service.AppManager.VisualComponentsManager.Activate(typeof(AccountBroserForOffersDownload), "Почта", VisualElementLocation.LeftPane))
                return;

            AccountBroserForOffersDownload ctrl = new AccountBroserForOffersDownload();
            ctrl.Service = Service.MailService;
            ctrl.OfferSrv = Service as IOfferService;
            Service.AppManager.VisualComponentsManager.Show(ctrl, VisualElementLocation.LeftPane);
        }

        public void ShowDefineAlter(int configComponentID)
        {
        }

        /// <summary>
        /// Asks every visible offer journal to reload fully; the overload below refreshes just one
        /// document's row.
        /// </summary>
        public void UpdateOffersTree()
        {
            // The visual manager can be null, for example before the UI is built, so both refresh
            // overloads return quietly in that case.
            if (Service.AppManager.VisualComponentsManager == null)
                return;

            var objs = Service.AppManager.VisualComponentsManager.GetVisibleObjects(typeof(IOfferJournal), new GingerContext());
            for (int i = 0; i < objs.Length; i++)
            {
                // GetVisibleObjects is already filtered by type, and this check confirms the
                // interface before the cast.
                if (objs[i].GetType().InterfaceImplemented(typeof(IOfferJournal)))
                    ((IOfferJournal)objs[i]).Reload();
            }
        }

        public void UpdateOffersTree(IOfferDocument doc)
        {
            if (Service.AppManager.VisualComponentsManager == null)
                return;

            var objs = Service.AppManager.VisualComponentsManager.GetVisibleObjects(typeof(IOfferJournal), new GingerContext());
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].GetType().InterfaceImplemented(typeof(IOfferJournal)))
                    ((IOfferJournal)objs[i]).RefreshRow(doc);
            }
        }

        /// <summary>
        /// Returns true only when the user presses OK in the warning box; Cancel or closing the box
        /// gives false.
        /// </summary>
        public bool QueryForDelete(IOfferDocument doc)
        {
            if (MessageBox.Show("Подтвердите удаление " + doc.GetTitleString(), "Требуется подтверждение", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                return true;
            return false;
        }

        /// <summary>
        /// Closes every visible tab showing a document with the same ID, not only the first match.
        /// object.Equals compares boxed IDs by value, so two boxed integers with equal values
        /// match.
        /// </summary>
        public void CloseOfferDocument(IOfferDocument doc)
        {

            var objs = Service.AppManager.VisualComponentsManager.GetVisibleObjects(typeof(OfferViewControl), new GingerContext());
            for (int i = 0; i < objs.Length; i++)
            {
                // Only exact OfferViewControl instances are considered; derived view types are not
                // closed here.
                if (objs[i].GetType().Equals(typeof(OfferViewControl)) &&
                    object.Equals(((OfferViewControl)objs[i]).DocumentOffer.DocumentID, doc.DocumentID))
                {
                    Service.AppManager.VisualComponentsManager.Close((OfferViewControl)objs[i]);
                }

            }
        }

        /// <summary>
        /// Runs the rule editor with auto-complete lexemes and categories from the service.
        /// newWordInfo receives the edited copy on OK and null otherwise; the original info object
        /// is only handed to the form as InfoOriginal.
        /// </summary>
        public bool EditWordInfo(WordInfo info, out WordInfo newWordInfo)
        {
            FormEditRuleDialog frm = new FormEditRuleDialog();
            frm.Text = "Редактор правил";
            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.SetAutoCompleteLexems(Service.GetAllLexems());
            frm.SetCategories(Service.Engine.GetCategories());
            frm.InfoOriginal = info;

            bool res = false;

            // Topmost state of the parent manager's forms is suspended while the modal dialog is
            // shown and restored right after it closes; this needs the WinForms manager, since the
            // cast result is used directly.
            GetParentVisualManager().FormsTopMostDisable();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                newWordInfo = frm.InfoModified;
                res = true;
            }
            else
            {
                newWordInfo = null;
            }
            frm.Dispose();
            GetParentVisualManager().FormsTopMostRestore();

            return res;
        }

        /// <summary>
        /// Adds toolbar buttons only when the visual manager is the WinForms implementation; with
        /// any other manager nothing is added. The mail button appears only when MailServiceID is
        /// non-zero.
        /// </summary>
        public void BuildQuickButtons()
        {
            IVisualElementManager visualManager = Service.AppManager.VisualComponentsManager;
            if(visualManager is VisualComponentManagerWinForms)
            {
                VisualComponentManagerWinForms visualManagerWF = visualManager as VisualComponentManagerWinForms;

                ToolStripButton btnPricesTable = visualManagerWF.AddQuickButton("Прайс-листы", PMLibWinForms.Properties.Resources.scroll, null);
                btnPricesTable.Click += BtnShowOffersTree_Click;

                ToolStripButton btnFindNames = visualManagerWF.AddQuickButton("Поиск названий", PMLibWinForms.Properties.Resources.find_text, null);
                btnFindNames.Click += BtnShowSearch_Click;

                ToolStripButton btnFindMatches = visualManagerWF.AddQuickButton("Поиск совпадений", PMLibWinForms.Properties.Resources.table_sql_run, null);
                btnFindMatches.Click += BtnSHowSearchArticul_Click;

                if (Service.MailServiceID != 0)
                {
                    ToolStripButton btnShowMail = visualManagerWF.AddQuickButton("Почта", PMLibWinForms.Properties.Resources.mail_server, null);
                    btnShowMail.Click += BtnShowMail_Click;
                }

                ToolStripButton btnExportCommonOffer = visualManagerWF.AddQuickButton("Сводный прайс-лист", PMLibWinForms.Properties.Resources.document_out, null);
                btnExportCommonOffer.Click += BtnExportCommonOffer_Click;


                ToolStripButton btnShowOnlineService = visualManagerWF.AddQuickButton("ZenlaTo.Online", PMLibWinForms.Properties.Resources.earth_network, null);
                btnShowOnlineService.Click += BtnZenlaToOnlineGo_Click;
            }
        }

        /// <summary>
        /// Opens the service's web page through the shell handler registered for the address.
        /// </summary>
        private void BtnZenlaToOnlineGo_Click(object sender, EventArgs e)
        {
            ShellUtils.OpenFile("https://service.example");
        }

        private void BtnSHowSearchArticul_Click(object sender, EventArgs e)
        {
            ShowOffersArticulSearch();
        }

        /// <summary>
        /// Takes the first registered file exporter, so at least one must exist. The exported file
        /// opens only when ExportOfferRows reports success.
        /// </summary>
        private void BtnExportCommonOffer_Click(object sender, EventArgs e)
        {
            IExporter exporter = Service.AppManager.GetFileExporters()[0];

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = exporter.ExportFilter;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // All active offers are exported in one file, with the fixed title "Предложение"
                // passed to the exporter.
                if (Service.ExportOfferRows(Service.GetAllActiveOffers(), exporter, "Предложение", dlg.FileName))
                {
                    ShellUtils.OpenFile(dlg.FileName);
                }
            }
            dlg.Dispose();
        }

        private void BtnShowMail_Click(object sender, EventArgs e)
        {
            ShowMailAccountsForDownload();
        }

        private void BtnShowSearch_Click(object sender, EventArgs e)
        {
            ShowOffersSearch();
        }

        private void BtnShowOffersTree_Click(object sender, EventArgs e)
        {
            ShowOffersTree();
        }

        public IGingerFormatter GetExRateMethodIDFormatter()
        {
            return new ExchangeRateMethodIDFormatter();
        }

        /// <summary>
        /// When the document has a source file, the dialog starts on that path with a filter
        /// limited to its extension; for example "price.xlsx" gives the filter "Файл .xlsx|*.xlsx".
        /// Returns false with fileName null on cancel.
        /// </summary>
        public bool ExportNativeOfferDialog(IOfferDocument doc, out string fileName)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            if (!string.IsNullOrEmpty(doc.SourceFileName))
            {
                string ext = Path.GetExtension(doc.SourceFileName);
                dlg.FileName = doc.SourceFileName;
                dlg.Filter = "Файл " + ext + "|*" + ext;
            }
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                fileName = dlg.FileName;
                return true;
            }
            fileName = null;
            return false;

        }

        /// <summary>
        /// Sends the document's order by mail. The attachment is written to a fixed file in the
        /// service data folder, replacing any earlier copy. Returns true only when SendMail did not
        /// throw.
        /// </summary>
        public bool SendOrder(IOfferDocument doc)
        {
            FormSendOrderDialog dlg = new FormSendOrderDialog();
            dlg.Document = doc;
            dlg.Subject = Service.OrderMailSubjectDefault;
            // The checkbox starts from the last saved copy-to-sender choice and defaults to false.
            dlg.CopyToSender = Service.AppManager.Settings.ReadBooleanProperty(Service.ConfigID, ORDERMAILCOPY, false);

            bool res = false;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string fileToSend = string.Empty;
                if (!dlg.AttachmentSkip)
                {
                    // A fixed name means each send overwrites the previous attachment file, and
                    // the deletion ensures a stale file is never mailed if the export does not
                    // create a new one.
                    fileToSend = System.IO.Path.Combine(Service.GetDataPath(), "Заказ.xlsx");
                    if (File.Exists(fileToSend))
                        File.Delete(fileToSend);

                    bool written = false;
                    // The native layout and the simple layout use the same xlsx exporter; only the
                    // row format differs.
                    if (dlg.AttachmentNative)
                        written = Service.ExportOrderNative(doc, Service.AppManager.GetFileExporter("xlsx"), fileToSend);
                    else
                        written = Service.ExportOrderSimple(doc, Service.AppManager.GetFileExporter("xlsx"), fileToSend);

                    // If the file cannot be written, the user may continue without an attachment;
                    // an empty fileToSend tells SendMail to attach nothing.
                    if (!written)
                    {
                        if (MessageBox.Show("Не удалось создать файл заказа. Продлжить без вложения?", "Ошибка", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                        {
                            dlg.Dispose();
                            return false;
                        }
                        fileToSend = string.Empty;
                    }
                }

                // The copy-to-sender choice is saved whether or not the mail then goes through.
                Service.AppManager.Settings.SaveBooleanProperety(Service.ConfigID, ORDERMAILCOPY, dlg.CopyToSender);
                try
                {
                    Service.MailService.SendMail(dlg.Account, dlg.Adress, dlg.Subject, dlg.Body, fileToSend, dlg.CopyToSender);
                    res = true;
                }
                catch (Exception e)
                {
                    Service.AppManager.SendMessage(e.Message, Service.GetDisplayName(), MessageLevel.Error, false, false);
                    res = false;
                }

                // After a successful send, if requested, the order is saved as a supplier request
                // marked delivered, and the order is cleared in the document so it is not sent
                // twice; the journal row is refreshed to match.
                if (res && dlg.ExportRequest)
                {
                    IRequestDocument req_doc;
                    if (doc.Service.CreateRequestDocumentFromOrder(doc, out req_doc))
                    {
                        req_doc.SetDelivered();
                        doc.ClearOrder();
                        UpdateOffersTree(doc);
                        doc.AppManager.SendPopupMessage("Текущий заказ записан в запрос поставщику", doc.Service.GetDisplayName(), MessageLevel.Info);
                    }
                }
            }
            dlg.Dispose();

            return res;
        }

        /// <summary>
        /// Variant for a given quantity collection: the request-export option is hidden, and an
        /// empty or whitespace subject or body falls back to the default subject and the dialog's
        /// own body.
        /// </summary>
        public bool SendOrder(IOfferDocument doc, IOfferOrderAloneCollection quantityCollection, string bodyText = null, string subjectText = null)
        {
            FormSendOrderDialog dlg = new FormSendOrderDialog();
            dlg.ExportRequestHide = true;

            dlg.Document = doc;

            if (!string.IsNullOrWhiteSpace(subjectText))
                dlg.Subject = subjectText;
            else
                dlg.Subject = Service.OrderMailSubjectDefault;

            if (!string.IsNullOrWhiteSpace(bodyText))
                dlg.Body = bodyText;

            dlg.CopyToSender = Service.AppManager.Settings.ReadBooleanProperty(Service.ConfigID, ORDERMAILCOPY, false);
            dlg.SetAttachmentEnabled();

            bool res = false;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string fileToSend = string.Empty;
                if (!dlg.AttachmentSkip)
                {
                    fileToSend = System.IO.Path.Combine(Service.GetDataPath(), "Заказ.xlsx");
                    if (File.Exists(fileToSend))
                        File.Delete(fileToSend);

                    bool written = false;
                    if (dlg.AttachmentNative)
                        written = Service.ExportOrderNative(doc, Service.AppManager.GetFileExporter("xlsx"), fileToSend, quantityCollection);
                    else
                        written = Service.ExportOrderSimple(doc, Service.AppManager.GetFileExporter("xlsx"), fileToSend, quantityCollection);

                    // Unlike the overload above, a failed attachment aborts the send with a
                    // warning message instead of offering to continue without it.
                    if (!written)
                    {
                        Service.AppManager.SendMessage("Не удалось создать файл заказа. Продлжить без вложения?", "Ошибка", MessageLevel.Warning, false, false);
                        dlg.Dispose();
                        return false;
                    }
                }

                Service.AppManager.Settings.SaveBooleanProperety(Service.ConfigID, ORDERMAILCOPY, dlg.CopyToSender);
                try
                {
                    Service.MailService.SendMail(dlg.Account, dlg.Adress, dlg.Subject, dlg.Body, fileToSend, dlg.CopyToSender);
                    res = true;
                }
                catch (Exception e)
                {
                    Service.AppManager.SendMessage(e.Message, Service.GetDisplayName(), MessageLevel.Error, false, false);
                    res = false;
                }
            }
            dlg.Dispose();

            return res;
        }
        /// <summary>
        /// Sends a single row as a tabulated text body with no attachment. The popup shown
        /// afterwards reports one of four outcomes: sent and saved as a request, sent but the
        /// request not saved, sent, or not sent.
        /// </summary>
        public bool SendOrderFromRow(IOfferRow row)
        {
            FormSendOrderDialog dlg = new FormSendOrderDialog();
            dlg.Document = row.Document;
            dlg.Body = Service.GetOrderFromOfferRowTabulatedString(row);
            dlg.Subject = Service.OrderMailSubjectDefault;

            dlg.CopyToSender = Service.AppManager.Settings.ReadBooleanProperty(Service.ConfigID, ORDERMAILCOPY, false);
            // Forces the no-attachment mode in the dialog, matching the empty attachment path
            // passed to SendMail below.
            dlg.SetAttachmentSkip();

            bool mailSended = false;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Service.AppManager.Settings.SaveBooleanProperety(Service.ConfigID, ORDERMAILCOPY, dlg.CopyToSender);
                try
                {
                    Service.MailService.SendMail(dlg.Account, dlg.Adress, dlg.Subject, dlg.Body, "", dlg.CopyToSender);
                    mailSended = true;
                }
                catch (Exception e)
                {
                    Service.AppManager.SendMessage(e.Message, Service.GetDisplayName(), MessageLevel.Error, false, false);
                    mailSended = false;
                }
            }
            if (mailSended)
            {
                // The request is created only after a successful send, so a failed mail never
                // leaves a delivered request behind.
                if (dlg.ExportRequest)
                {
                    IRequestDocument req_doc;
                    if (row.Document.Service.CreateRequestDocumentFromRow(row, out req_doc))
                    {
                        req_doc.SetDelivered();
                        row.Document.AppManager.SendPopupMessage("Текущий заказ был отправлен и записан в запрос поставщику", row.Document.Service.GetDisplayName(), MessageLevel.Info);
                    }
                    else
                        row.Document.AppManager.SendPopupMessage("Заказ был отправлен. НЕ удалось сохранить запрос поставщику", row.Document.Service.GetDisplayName(), MessageLevel.Warning);
                }
                else
                    row.Document.AppManager.SendPopupMessage("Заказ был отправлен", Service.GetDisplayName(), MessageLevel.Info);
            }
            else
                row.Document.AppManager.SendPopupMessage("Заказ НЕ БЫЛ отправлен", Service.GetDisplayName(), MessageLevel.Warning);

            dlg.Dispose();
            return mailSended;
        }

        /// <summary>
        /// Keywords are held as a single ';'-separated string: the editor splits it into a list and
        /// joins the edited list back with the same separator. Returns true only on OK.
        /// </summary>
        public bool EditOfferKeyWords()
        {
            bool res = false;
            using (var dlg = new StringListEditForm())
            {
                dlg.Text = "Ключевые слова предложений по товарам";
                dlg.SetValues(Service.PriceListKeyWords, ";");
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Service.PriceListKeyWords = dlg.GetValues(";");
                    res = true;
                }
            }
            return res;
        }

        // for updates of price-list
        public void CheckOffersForMailUpdates()
        {
            OfferMailDetectControl ctrl = new OfferMailDetectControl();
            Service.AppManager.VisualComponentsManager.CursorWait();
            try
            {
                ctrl.SetService(Service as IOfferService);
            }
            catch (Exception e)
            {
                Service.AppManager.SendMessage(e.Message, Service.GetDisplayName(), MessageLevel.Warning, false, false);
            }
            finally
            {
                Service.AppManager.VisualComponentsManager.CursorDefault();
            }
            Service.AppManager.ShowVisualElement(ctrl);
        }


        /// <summary>
        /// Same flow limited to one mail account; the finally block restores the cursor whichever
        /// way SetService ends.
        /// </summary>
        public void CheckOffersForMailUpdates(MailAccount account)
        {
            OfferMailDetectControl ctrl = new OfferMailDetectControl();
            Service.AppManager.VisualComponentsManager.CursorWait();
            try
            {
                ctrl.SetService(Service as IOfferService, account);
            }
            catch (Exception e)
            {
                Service.AppManager.SendMessage(e.Message, Service.GetDisplayName(), MessageLevel.Warning, false, false);
            }
            finally
            {
                Service.AppManager.VisualComponentsManager.CursorDefault();
            }
            Service.AppManager.ShowVisualElement(ctrl);
        }

        /// <summary>
        /// Copies the parser's four options into the form and writes them back only on OK, so a
        /// cancelled dialog leaves the parser untouched.
        /// </summary>
        public bool EditParserSettings(NameParser parser)
        {
            FormParserSettings frm = new FormParserSettings();
            frm.DelimeterString = parser.DelimetersInString;
            frm.SeparateLetterOrDigit = parser.SeparateLetterOrDigit;
            frm.SeparateLetterBeforeDigit = parser.SeparateLetterBefore;
            frm.SeparateLetterAfterDigit = parser.SeparatLetterAfter;

            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.ShowInTaskbar = false;


            bool res = false;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                parser.DelimetersInString = frm.DelimeterString;
                parser.SeparateLetterOrDigit = frm.SeparateLetterOrDigit;
                parser.SeparateLetterBefore = frm.SeparateLetterBeforeDigit;
                parser.SeparatLetterAfter = frm.SeparateLetterAfterDigit;
                res = true;
            }
            frm.Dispose();
            return res;
        }

        /// <summary>
        /// Returns an empty string, not null, when the user cancels.
        /// </summary>
        public string SelectOfferFileName()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "Файлы предложений|*.xls;*.xlsx;*.csv";
                if (dlg.ShowDialog() == DialogResult.OK)
                    return dlg.FileName;
            }
            return string.Empty;

        }

        /// <summary>
        /// The data set is written as XML whatever filter or extension the caller passes, and the
        /// containing folder is then opened in the shell.
        /// </summary>
        public void SaveDataSet(DataSet ds, string defaultName, string filter)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.DefaultExt = Path.GetExtension(defaultName);
                dlg.FileName = defaultName;
                dlg.Filter = filter;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _service.AppManager.WaitBegin("Запись данных...");
                    ds.WriteXml(dlg.FileName);
                    _service.AppManager.WaitEnd();

                    ShellUtils.OpenFile(Path.GetDirectoryName(dlg.FileName));
                }
            }
        }

        /// <summary>
        /// Form name for the product selection dialog, set before its stored form settings are
        /// restored.
        /// </summary>
        private static readonly string FORM_SELECTION_NAME = "OfferDefineProductSelectForm";

        /// <summary>
        /// Shows a resizable product picker for an offer row. productID is the value of the first
        /// primary-key column of the chosen row, so the selector's table must define a primary key.
        /// Returns false with a null ID when the user cancels or skips, or when nothing is
        /// selected.
        /// </summary>
        public bool SelectProductForDefine(IOfferRow row, out object productID)
        {
            DataRow selRow = null;
            bool result = false;
            productID = null;
            using (var frm = new Form())
            {
                frm.StartPosition = FormStartPosition.Manual;

                frm.Name = FORM_SELECTION_NAME;
                frm.Text = row.NativeName;
                frm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                
                OfferDefineSelectProductControl ctrlSelector = new OfferDefineSelectProductControl();

                ctrlSelector.Init(_service as OfferServiceDB);
                // The three selector events close the form with OK, Cancel or Ignore through the
                // handlers below; only OK leads to reading the selected row.
                ctrlSelector.Selected += CtrlDefineProductSelect_Selected;
                ctrlSelector.Canceled += CtrlDefineProductSelect_Canceled;
                ctrlSelector.Skipped += CtrlDefineProductSelect_Skipped;

                ctrlSelector.Dock = DockStyle.Fill;
                frm.Controls.Add(ctrlSelector);
                // Each activation puts keyboard focus on the selector's list.
                frm.Activated += FormProductSelection_Activated;

                ctrlSelector.SetOfferRow(row);

                // Layout restoration must run after the selector is added, because
                // RestoreSelectionForm reads it as Controls[0].
                RestoreSelectionForm(frm);
                ctrlSelector.ResetLayout();
                if (frm.ShowDialog() == DialogResult.OK)
                    selRow = ctrlSelector.GetSelectedRow();

                if (selRow != null)
                {
                    DataColumn pkColumn = selRow.Table.PrimaryKey[0];
                    productID = selRow[pkColumn];
                    result = true;
                }
            }
            return result;
        }

        public bool SelectCombination(string inputName, out string combination)
        {
            // The parser's split parts are rejoined with single spaces; for example parts ["ABC",
            // "12ml"] become "ABC 12ml", which the user then selects a combination from.
            var parts = Service.GetDefaultParser().SplitTest(inputName);

            StringBuilder buff = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                    buff.Append(" ");
                buff.Append(parts[i]);
            }

            bool res = false;
            GetParentVisualManager().FormsTopMostDisable();
            using (FormExtractCombination frm = new FormExtractCombination())
            {
                frm.InputName = buff.ToString();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    combination = frm.SelectedText;
                    res = true;
                }
                else
                    combination = null;
            }
            GetParentVisualManager().FormsTopMostRestore();

            return res;
        }

        /// <summary>
        /// Like SelectCombination, but the raw name is shown unsplit and a single lexeme may be
        /// selected; combination is null on cancel.
        /// </summary>
        public bool SelectTranslation(string inputName, out string combination)
        {
            bool res = false;
            GetParentVisualManager().FormsTopMostDisable();
            using (FormExtractCombination frm = new FormExtractCombination())
            {
                frm.AllowSelectSingleLexem = true;
                frm.InputName = inputName;
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    combination = frm.SelectedText;
                    res = true;
                }
                else
                    combination = null;
            }
            GetParentVisualManager().FormsTopMostRestore();
            return res ;
        }

        /// <summary>
        /// Relies on the selector being the form's first control. It saves the detail-view flag,
        /// the column widths and the form's own settings.
        /// </summary>
        private void SaveSelectionForm(Form f)
        {
            OfferDefineSelectProductControl sel = (OfferDefineSelectProductControl)f.Controls[0];
            sel.GetColumnsWidth();

            _service.AppManager.Settings.SaveBooleanProperety(_service.ConfigID, "WordInfoDetailView", sel.WordInfoDetailView);
            _service.AppManager.Settings.SaveIntegerArray(_service.ConfigID, "SelectorColumnsWidth", sel.GetColumnsWidth());
            AppUtils.FormSettingSave(f, _service.AppManager.Settings);
        }

        /// <summary>
        /// Restores form bounds against the primary screen, then the detail-view flag (default
        /// false) and the column widths, passing 100 as the default.
        /// </summary>
        private void RestoreSelectionForm(Form f)
        {
            AppUtils.FormSettingRestore(f, _service.AppManager.Settings, Screen.PrimaryScreen);
            OfferDefineSelectProductControl sel = (OfferDefineSelectProductControl)f.Controls[0];
            sel.WordInfoDetailView = _service.AppManager.Settings.ReadBooleanProperty(_service.ConfigID, "WordInfoDetailView", false);
            sel.SetColumnsWidth(_service.AppManager.Settings.ReadIntegerArray(_service.ConfigID, "SelectorColumnsWidth", 100));

        }

        private void FormProductSelection_Activated(object sender, EventArgs e)
        {
            OfferDefineSelectProductControl sel = (OfferDefineSelectProductControl)((Form)sender).Controls[0];
            sel.FocusToList();
        }

        /// <summary>
        /// Ignore marks a skip, which SelectProductForDefine treats the same as cancel since only
        /// OK reads a selection; settings are saved on every exit path.
        /// </summary>
        private void CtrlDefineProductSelect_Skipped(object sender, EventArgs e)
        {
            var frm = ((Control)sender).FindForm();
            SaveSelectionForm(frm);
            frm.Close();
            frm.DialogResult = DialogResult.Ignore;
        }

        private void CtrlDefineProductSelect_Canceled(object sender, EventArgs e)
        {
            var frm = ((Control)sender).FindForm();
            SaveSelectionForm(frm);
            frm.Close();
            frm.DialogResult = DialogResult.Cancel;
        }

        private void CtrlDefineProductSelect_Selected(object sender, EventArgs e)
        {
            var frm = ((Control)sender).FindForm();
            SaveSelectionForm(frm);
            frm.Close();
            frm.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Builds a picker form around a brand list filtered by the template, initially sized to
        /// the control before saved settings may override it. Returns the chosen item cast to
        /// BrandPM, or false with null on cancel.
        /// </summary>
        public bool SelectByTemplateBrandPM(ParfumService ps, string template, out RaltaTec.Models.BrandPM brand)
        {
            ParfumServiceItemSelectControl ctrl = new ParfumServiceItemSelectControl();
            ctrl.SetBrands(ps, template);
            // The form name keys its saved settings, so the brand and line pickers keep separate
            // sizes.
            Form form = new Form() { Name = "SelectorBrandPM", Width = ctrl.Width, Height = ctrl.Height };
            ctrl.Dock = DockStyle.Fill;
            form.Controls.Add(ctrl);
            AppUtils.FormSettingRestore(form, _service.AppManager.Settings, Screen.PrimaryScreen);
            ctrl.OnSelect += SelectControl_OnSelect;
            ctrl.OnCancel += SelectControl_OnCancel;
            if (form.ShowDialog() == DialogResult.OK)
            {
                brand = ctrl.SelectedItem as RaltaTec.Models.BrandPM;
                form.Dispose();
                return true;
            }

            form.Dispose();
            brand = null;
            return false;
        }


        /// <summary>
        /// Same flow as the brand picker, listing lines of the given brand filtered by the
        /// template.
        /// </summary>
        public bool SelectByTemplateLinePM(ParfumService ps, RaltaTec.Models.BrandPM brand, string template, out RaltaTec.Models.LinePM line)
        {
            ParfumServiceItemSelectControl ctrl = new ParfumServiceItemSelectControl();
            ctrl.SetLines(ps, brand, template);
            Form form = new Form() { Name = "SelectorLinePM", Width = ctrl.Width, Height = ctrl.Height };
            ctrl.Dock = DockStyle.Fill;
            form.Controls.Add(ctrl);
            AppUtils.FormSettingRestore(form, _service.AppManager.Settings, Screen.PrimaryScreen);
            ctrl.OnSelect += SelectControl_OnSelect;
            ctrl.OnCancel += SelectControl_OnCancel;
            if (form.ShowDialog() == DialogResult.OK)
            {
                line = ctrl.SelectedItem as RaltaTec.Models.LinePM;
                form.Dispose();
                return true;
            }

            form.Dispose();
            line = null;
            return false;
        }

        /// <summary>
        /// Shared by both pickers: closes the form with Cancel and then saves its settings under
        /// the form's name.
        /// </summary>
        private void SelectControl_OnCancel(object sender, EventArgs e)
        {
            Form frm = (sender as Control).FindForm();
            frm.Close();
            frm.DialogResult = DialogResult.Cancel;
            AppUtils.FormSettingSave(frm, _service.AppManager.Settings);
        }

        /// <summary>
        /// Counterpart handler that closes with OK, which makes the picker read SelectedItem.
        /// </summary>
        private void SelectControl_OnSelect(object sender, EventArgs e)
        {
            Form frm = (sender as Control).FindForm();
            frm.Close();
            frm.DialogResult = DialogResult.OK;
            AppUtils.FormSettingSave(frm, _service.AppManager.Settings);
        }
    }
}
