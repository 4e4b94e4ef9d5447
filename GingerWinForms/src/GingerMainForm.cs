/*
 * Does nothing with the engine until AppManager is assigned: the setter creates the WinForms
 * visual manager, ties engine events to the status text, progress bar, wait cursor and message
 * boxes, restores the saved font and builds the menu. The left, right and bottom panes each come
 * with a splitter and are hidden with it while they hold no tabs. OnShown starts the services, the
 * welcome component and the start-up items once the window is up. OnFormClosing confirms, runs the
 * end script and the engine's end, then saves the menu settings and the settings data set to the
 * home folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;

namespace GingerWinForms
{
    /// <summary>
    /// The application shell. Given the app manager it installs the WinForms visual manager, shows
    /// the engine's messages, progress, wait state and context in its status bar, builds the menu
    /// and quick buttons from the configuration, and once shown starts the services, the welcome
    /// component and the start-up items. Closing asks for confirmation, ends the services and
    /// saves the settings.
    /// </summary>
    public class GingerMainForm : Form, IVisualMainObject
    {
        /// <summary>
        /// Settings key for the font, stored as an invariant font string under setting ID 0.
        /// </summary>
        private const string FONT_SETTING = "MainFormFont";

        private GingerAppManager _appManager;
        private VisualComponentManagerWinForms _manager;

        internal readonly MenuStrip MainMenu = new MenuStrip();
        internal readonly ToolStrip QuickButtons = new ToolStrip { Visible = false };
        internal readonly ToolStripStatusLabel StatusText = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        internal readonly ToolStripStatusLabel ContextText = new ToolStripStatusLabel();
        internal readonly ToolStripProgressBar Progress = new ToolStripProgressBar { Visible = false };
        internal readonly TabControl TabsMain = new TabControl { Dock = DockStyle.Fill };
        internal readonly TabControl TabsLeft = new TabControl { Dock = DockStyle.Left, Width = 300 };
        internal readonly TabControl TabsRight = new TabControl { Dock = DockStyle.Right, Width = 300 };
        internal readonly TabControl TabsBottom = new TabControl { Dock = DockStyle.Bottom, Height = 200 };

        public GingerMainForm()
        {
            Text = Application.ProductName;
            Size = new Size(1100, 750);
            StartPosition = FormStartPosition.CenterScreen;
            StatusStrip status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { StatusText, Progress, ContextText });
            // Later controls dock first: status bar, menu and quick buttons take the outer edges,
            // the bottom pane spans the full width beneath the side panes, and the main tabs,
            // added first, fill the centre.
            Controls.Add(TabsMain);
            AddPane(TabsRight);
            AddPane(TabsLeft);
            AddPane(TabsBottom);
            Controls.Add(QuickButtons);
            Controls.Add(MainMenu);
            Controls.Add(status);
            MainMenuStrip = MainMenu;
            UpdatePanes();
        }

        private void AddPane(TabControl pane)
        {
            // The splitter is added before its pane, so the pane docks on the outer edge and the
            // splitter sits between it and the main tabs.
            Splitter splitter = new Splitter { Dock = pane.Dock };
            // Kept in Tag so UpdatePanes can show and hide the splitter with its pane.
            pane.Tag = splitter;
            Controls.Add(splitter);
            Controls.Add(pane);
        }

        internal void UpdatePanes()
        {
            foreach (TabControl pane in new[] { TabsLeft, TabsRight, TabsBottom })
            {
                // A pane without tabs is hidden together with its splitter.
                pane.Visible = pane.TabCount > 0;
                ((Splitter)pane.Tag).Visible = pane.Visible;
            }
        }

        public GingerAppManager AppManager
        {
            get { return _appManager; }
            set { SetAppManager(value); }
        }

        private void SetAppManager(GingerAppManager value)
        {
            _appManager = value;
            // The visual manager is created and given to the app manager before the events are
            // wired, so engine UI requests go through this form.
            _manager = new VisualComponentManagerWinForms(value, this);
            value.VisualComponentsManager = _manager;
            value.MessageOccured += AppManager_MessageOccured;
            value.MessagePopupOccured += (s, e) => MessageBox.Show(this, e.Message, e.Caption, MessageBoxButtons.OK, IconOf(e.Level));
            value.LoadingEvent += (s, e) => StatusText.Text = e.Value;
            value.LoadingProgressStart += ProgressStart;
            value.RuntimeProgressStart += ProgressStart;
            value.LoadingProgress += ProgressStep;
            value.RuntimeProgress += ProgressStep;
            value.LoadingProgressEnd += ProgressEnd;
            value.RuntimeProgressEnd += ProgressEnd;
            value.WaitStart += (s, e) => SetWait(e.Value);
            value.WaitStop += (s, e) => EndWait();
            // The status bar shows the global context as CSV.
            value.GlobalContextChanged += (s, e) => ContextText.Text = value.GlobalContextExport().GetCsvString();
            value.ExchangeContextChanged += (s, e) => ContextText.ToolTipText = "Буфер обмена: " + value.ExchangeContextCount;
            Text = value.ConfigManager.ConfigurationName;
            // Parsed with the invariant converter, matching the string ChangeFont saves.
            string font = value.Settings.ReadStringProperty(0, FONT_SETTING);
            if (!string.IsNullOrEmpty(font))
            {
                SetUserFont((Font)new FontConverter().ConvertFromInvariantString(font));
            }
            BuildMenu();
        }

        private static MessageBoxIcon IconOf(MessageLevel level)
        {
            return level == MessageLevel.critical ? MessageBoxIcon.Error : level == MessageLevel.warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
        }

        private void AppManager_MessageOccured(object sender, MessageEventArgs e)
        {
            StatusText.Text = e.Caption + ": " + e.Message;
            StatusText.ForeColor = e.Level == MessageLevel.critical ? Color.DarkRed : e.Level == MessageLevel.warning ? Color.DarkOrange : SystemColors.ControlText;
            if (e.MessageInBox)
            {
                MessageBox.Show(this, e.Message, e.Caption, MessageBoxButtons.OK, IconOf(e.Level));
            }
        }

        private void ProgressStart(object sender, StringIntegerEventArgs e)
        {
            StatusText.Text = e.ValueString;
            // At least 1, so a zero or negative count still gives a valid bar: 0 becomes 1.
            Progress.Maximum = Math.Max(e.ValueInteger, 1);
            Progress.Value = 0;
            Progress.Visible = true;
            // DoEvents lets the status bar repaint before the caller goes on.
            Application.DoEvents();
        }

        private void ProgressStep(object sender, IntegerEventArgs e)
        {
            // Clamped to the bar's range, since ProgressBar throws on an out-of-range Value: with
            // maximum 50, 70 becomes 50 and -3 becomes 0.
            Progress.Value = Math.Min(Math.Max(e.Value, 0), Progress.Maximum);
            Application.DoEvents();
        }

        private void ProgressEnd(object sender, EventArgs e)
        {
            Progress.Visible = false;
        }

        internal void SetWait(string description)
        {
            StatusText.Text = description;
            // UseWaitCursor covers the form's controls; Cursor.Current changes the cursor at once.
            UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
        }

        internal void EndWait()
        {
            UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
        }

        private void SetUserFont(Font font)
        {
            Font = font;
            // The styler gets the same font, so visual elements it styles match the form.
            _manager.GetVisualStyler().Font = font;
        }

        #region menu

        private void BuildMenu()
        {
            ConfigurationManager cm = AppManager.ConfigManager;
            // Application-level menu items, built recursively; quick buttons are added along the
            // way.
            foreach (ConfigMenuItem item in cm.GetMenuItems(GingerObjectCategory.application, 0, true, AppManager.DevelopeMode))
            {
                MainMenu.Items.Add(CreateMenuItem(item));
            }
            if (cm.AllowChangeFont)
            {
                MainMenu.Items.Add("Шрифт...", null, (s, e) => ChangeFont());
            }
            if (cm.BuildDefaultHelpMenu)
            {
                ToolStripMenuItem help = new ToolStripMenuItem("Справка");
                help.DropDownItems.Add("Журнал сообщений", null, (s, e) => AppManager.ShowLog(false));
                help.DropDownItems.Add("Папка данных", null, (s, e) => AppManager.ShowHomePath());
                help.DropDownItems.Add("О программе", null, (s, e) => MessageBox.Show(this, cm.ConfigurationName + "\r\n" + Application.ProductName + " " + Application.ProductVersion, Text));
                MainMenu.Items.Add(help);
            }
        }

        private ToolStripMenuItem CreateMenuItem(ConfigMenuItem item)
        {
            Image image = VisualComponentManagerWinForms.GetImage(AppManager.ConfigManager, item.ConfigBigImageID);
            ToolStripMenuItem menuItem = new ToolStripMenuItem(item.DisplayName, image) { ToolTipText = item.Description, Tag = item };
            ConfigMenuItem[] children = AppManager.ConfigManager.GetChildMenuItems(item, AppManager.DevelopeMode);
            foreach (ConfigMenuItem child in children)
            {
                menuItem.DropDownItems.Add(CreateMenuItem(child));
                // A child with user properties gets an extra settings entry right after it;
                // data-list items open the data-list editor, others the component's property
                // editor.
                if (child.HaveUserProperties())
                {
                    menuItem.DropDownItems.Add("Настройки: " + child.DisplayName + "...", null, (s, e) => { if (child.Action == MenuActionType.viewDataList) AppManager.EditUserPropertiesOfDataList(child.ComponentID); else AppManager.EditUserProperties(child.ComponentID); });
                }
            }
            // Only leaf items run; items with children open their submenu.
            if (children.Length == 0)
            {
                menuItem.Click += (s, e) => AppManager.ConfigMenuExec(item);
            }
            // Any item at any depth can add a quick button; the strip is shown once the first
            // button is added.
            if (item.QuickButton != QuickButtonStyle.none)
            {
                ToolStripButton button = new ToolStripButton(item.DisplayName, image, (s, e) => AppManager.ConfigMenuExec(item)) { ToolTipText = item.Description, Tag = item };
                // Image-only is used only when an image exists, otherwise image and text.
                button.DisplayStyle = item.QuickButton == QuickButtonStyle.imageOnly && image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                QuickButtons.Items.Add(button);
                QuickButtons.Visible = true;
            }
            return menuItem;
        }

        private void ChangeFont()
        {
            using (FontDialog d = new FontDialog { Font = Font })
            {
                if (d.ShowDialog(this) == DialogResult.OK)
                {
                    SetUserFont(d.Font);
                    // Saved in the invariant form that SetAppManager reads back.
                    AppManager.Settings.SaveStringProperty(0, FONT_SETTING, new FontConverter().ConvertToInvariantString(d.Font));
                }
            }
        }

        #endregion menu

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Runs after the window is visible: services first, then the welcome component, then
            // start-up items in order.
            AppManager.ExecuteServicesStartMethods();
            if (AppManager.UseWelcome)
            {
                AppManager.ShowWelcome();
            }
            foreach (StartupItem item in AppManager.GetStartupItems())
            {
                // Message items only send their message; other items ask for confirmation and on
                // yes run the configured menu item.
                if (item.Method == StartupItemMethod.showMessage)
                {
                    AppManager.SendMessage(item.Message, item.Title, item.Level);
                }
                else if (_manager.ConfirmToContinueDialog(item.Message, item.Level))
                {
                    AppManager.ConfigMenuExec(AppManager.ConfigManager.MenuItems.Find(item.ConfigID));
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Nothing to do if a base handler already cancelled or no app manager was ever set.
            if (e.Cancel || AppManager == null)
            {
                return;
            }
            // SilenceExit skips the confirmation, the end script and the engine's end, but the
            // settings below are still saved.
            if (!AppManager.SilenceExit)
            {
                if (!_manager.ConfirmToContinueDialog("Завершить работу?", MessageLevel.info))
                {
                    e.Cancel = true;
                    return;
                }
                // An ID of 0 means no end script is configured.
                if (AppManager.ConfigManager.EndScriptID != 0)
                {
                    AppManager.ExecuteScript(AppManager.ConfigManager.EndScriptID);
                }
                AppManager.ExecuteEnd();
            }
            AppManager.SaveUserMenuSettings();
            // The settings data set is written without its schema.
            AppManager.Settings.DataSet.WriteXml(Path.Combine(AppManager.HomePath, GingerAppManager.FILE_SETTINGS), System.Data.XmlWriteMode.IgnoreSchema);
        }
    }
}
