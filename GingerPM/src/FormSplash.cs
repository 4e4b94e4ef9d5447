/*
 * The start dialog. It offers the stored configuration sources (User.txt in the home folder; the
 * configuration shipped beside the executable when none is stored yet), loads the chosen one with
 * the loader that fits its source type, reads the settings and then loads assemblies, data
 * connectors, entity managers, services, reference books and data controllers. It closes with OK
 * only once the configuration is loaded.
 */
using GingerCore;
using RaltaTec;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GingerPM
{
    /// <summary>
    /// Before showing this dialog the caller sets AppManager and calls ReadStoredAccount, because
    /// both the store path and the default source read AppManager's paths. StartOptions is
    /// optional.
    /// </summary>
    public class FormSplash : Form
    {
        /// <summary>
        /// The file name of the shipped configuration, looked up in AppManager.BinPath when no
        /// stored source exists.
        /// </summary>
        public const string FILE_CONFIGURATION = "Configuration.xml";

        private readonly ComboBox cmbSources = new ComboBox();
        private readonly Label lblStatus = new Label();
        /// <summary>
        /// Sources in most-recently-used order. This list, not the combo, is written back to the
        /// store, so sources hidden from the combo are kept.
        /// </summary>
        private readonly List<ConfigSourceItem> _sources = new List<ConfigSourceItem>();

        public GingerStartupOptions StartOptions { get; set; }

        public GingerAppManager AppManager { get; set; }

        public FormSplash()
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 130);
            cmbSources.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSources.DisplayMember = "DisplayName";
            cmbSources.SetBounds(12, 12, 396, 24);
            lblStatus.SetBounds(12, 44, 396, 40);
            Button btnOK = new Button { Text = "Войти", Bounds = new Rectangle(252, 94, 75, 26) };
            Button btnCancel = new Button { Text = "Отмена", Bounds = new Rectangle(333, 94, 75, 26), DialogResult = DialogResult.Cancel };
            // The dialog closes with OK only when loading succeeds. On failure it stays open, so
            // the user can retry or pick another source.
            btnOK.Click += (s, e) => { if (LoadConfiguration()) DialogResult = DialogResult.OK; };
            Controls.AddRange(new Control[] { cmbSources, lblStatus, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private string StoreFileName
        {
            // Holds one serialized source per line and is rewritten after each successful load.
            get { return Path.Combine(AppManager.HomePath, GingerAppManager.FILE_USER); }
        }

        /// <summary>
        /// Reads the stored configuration sources; without one the shipped configuration is offered.
        /// Only the first source is offered unless the options allow various accounts.
        /// </summary>
        public void ReadStoredAccount()
        {
            _sources.Clear();
            if (File.Exists(StoreFileName))
            {
                // Blank lines are skipped, and lines whose parse sets Error are dropped without
                // notice.
                _sources.AddRange(File.ReadAllLines(StoreFileName).Where(l => l.Trim().Length > 0).Select(l => new ConfigSourceItem(l)).Where(i => i.Error == null));
            }
            if (_sources.Count == 0)
            {
                // The fallback when the store is missing or yields no valid lines: the project
                // file shipped beside the executable.
                _sources.Add(new ConfigSourceItem { DisplayName = Application.ProductName, SourceType = ConfigSourceType.fileProject, Adress = Path.Combine(AppManager.BinPath, FILE_CONFIGURATION), HomePath = AppManager.HomePath });
            }
            cmbSources.Items.Clear();
            // With StartOptions null, every stored source is offered. Otherwise, only the most
            // recently used one is offered unless various accounts are allowed.
            cmbSources.Items.AddRange(StartOptions != null && !StartOptions.UseVariouseAccounts ? _sources.Take(1).ToArray() : _sources.ToArray());
            // The list always holds at least one item here, so index 0 is valid.
            cmbSources.SelectedIndex = 0;
        }

        private void AppManager_LoadingEvent(object sender, StringEventArgs e)
        {
            lblStatus.Text = e.Value;
            // Loading runs on the UI thread; DoEvents lets the label repaint between loading
            // steps.
            Application.DoEvents();
        }

        private void AppManager_MessageOccured(object sender, MessageEventArgs e)
        {
            lblStatus.Text = e.Message;
        }

        /// <summary>
        /// Reads a parent configuration. Project files are XML read into the empty configuration
        /// DataSet; any other type is read as a binary DataSet.
        /// </summary>
        private DataSet ReadDataSet(ConfigSourceType sourceType, string adress)
        {
            byte[] bytes = File.ReadAllBytes(adress);
            if (sourceType != ConfigSourceType.fileProject)
            {
                return DataUtils.ReadDataSetFromBinary(bytes);
            }
            DataSet ds = AppManager.ConfigManager.ProduceConfigDataSet();
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                // IgnoreSchema skips any inline schema, so the data fills the tables the DataSet
                // already defines, and elements that do not match them are dropped.
                ds.ReadXml(ms, XmlReadMode.IgnoreSchema);
            }
            return ds;
        }

        private bool LoadSource(ConfigSourceItem source)
        {
            // An online source is loaded from an account rather than a file, so no configuration
            // loader is used on this path.
            if (source.SourceType == ConfigSourceType.zenlatoOnline)
            {
                // The address goes into the application variables first because the account is
                // built from those variables.
                AppManager.ApplicationVariables.AddNotEmpty(GingerAppManager.PM_ACCOUNT_ADRESS, source.Adress);
                MobilePMAccount account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
                if (account == null)
                {
                    // A failed login leaves its message in the status label and keeps the dialog
                    // open.
                    lblStatus.Text = MobilePMAccount.LOGIN_FAILED_MESSAGE;
                    return false;
                }
                AppManager.SetDevelopeMode(ConfigSourceType.file);
                DataSet ds = AppManager.ConfigManager.ProduceConfigDataSet();
                string error;
                if (!account.FillConfigDataSet(ds, out error))
                {
                    AppManager.SendMessage(error, MobilePMAccount.LOGIN_FAILED_MESSAGE, MessageLevel.critical);
                    return false;
                }
                // The account fills a fresh configuration DataSet, which is then read as runtime
                // data.
                AppManager.ConfigManager.ReadRuntimeDataSet(ds);
                return true;
            }
            IConfigurationLoader loader;
            // File sources choose their loader by type: fileProject uses the project loader and
            // also gets the development address, and every other type uses the runtime loader.
            if (source.SourceType == ConfigSourceType.fileProject)
            {
                loader = new ConfigurationLoaderFileProject();
            }
            else
            {
                loader = new ConfigurationLoaderFileRuntime();
            }
            loader.SetAppManager(AppManager, source);
            if (source.SourceType == ConfigSourceType.fileProject)
            {
                loader.SetDevelopmentAdress(source.Adress);
            }
            // The whole file is read into memory. A missing file throws, and LoadConfiguration
            // catches and reports the exception.
            return loader.Load(File.ReadAllBytes(source.Adress));
        }

        /// <summary>
        /// Loads the configuration of the chosen source and everything it names; stores the source on success.
        /// </summary>
        public bool LoadConfiguration()
        {
            // Null when the combo is empty, as it is before ReadStoredAccount runs.
            ConfigSourceItem source = cmbSources.SelectedItem as ConfigSourceItem;
            if (source == null)
            {
                return false;
            }
            // The handlers are attached only for this load and detached in finally, so the manager
            // stops updating this form even when loading fails.
            AppManager.LoadingEvent += AppManager_LoadingEvent;
            AppManager.MessageOccured += AppManager_MessageOccured;
            try
            {
                AppManager.ConfigManager.ConfigSourceItem = source;
                if (!LoadSource(source))
                {
                    return false;
                }
                // A configuration may name a parent, whose settings string gives its source type
                // and address. The parent is read after the child has loaded.
                if (!string.IsNullOrEmpty(AppManager.ConfigManager.ParentConfigurationSourceItemSettings))
                {
                    SourceExtendedConfig parent = new SourceExtendedConfig(AppManager.ConfigManager.ParentConfigurationSourceItemSettings);
                    AppManager.ConfigManager.ReadParentConfigDataSet(ReadDataSet(parent.SourceType, parent.Adress));
                }
                string settingsFile = Path.Combine(AppManager.HomePath, GingerAppManager.FILE_SETTINGS);
                // User settings are optional; without the file the settings keep their current
                // values.
                if (File.Exists(settingsFile))
                {
                    AppManager.Settings.DataSet.ReadXml(settingsFile);
                }
                AppManager.LoadUserMenuSettings();
                AppManager.LoadAssemblies();
                // A failed connector check ends the load before any manager, service or reference
                // book is loaded.
                if (!AppManager.CheckDataConnectors())
                {
                    return false;
                }
                // the services look up their entity managers while they load
                AppManager.LoadEntityManagers();
                AppManager.LoadServices();
                AppManager.LoadReferenceBooks();
                AppManager.LoadDataControllers();
                AppManager.AddDataSetReader(new DataServices.XMLDataSetReader());
                AppManager.AddDataSetReader(new DataServices.PlainTextReader());
                AppManager.AddExporter(new DataServices.ExcelConvertWriter());
                // The login shown comes from the application variables and is empty if none was
                // set.
                AppManager.SetDisplayUserAdress(source.Adress, AppManager.ApplicationVariables.GetStringOrEmpty(GingerAppManager.PM_ACCOUNT_LOGIN));
            }
            catch (Exception err)
            {
                // Any exception aborts the load, and the steps that already ran are not undone
                // here. The error is reported under the source's display name.
                AppManager.SendMessage(err, source.DisplayName, MessageLevel.critical);
                return false;
            }
            finally
            {
                AppManager.LoadingEvent -= AppManager_LoadingEvent;
                AppManager.MessageOccured -= AppManager_MessageOccured;
            }
            // Move to front: Remove followed by Insert(0) keeps a single entry for the source. The
            // shipped default is not found by Remove, so it is simply added and stored for the
            // next start.
            _sources.Remove(source);
            _sources.Insert(0, source);
            // Each line is the source's SerializeString, the format that ReadStoredAccount parses
            // back through ConfigSourceItem(string).
            File.WriteAllLines(StoreFileName, _sources.Select(s => s.SerializeString).ToArray());
            return true;
        }
    }
}
