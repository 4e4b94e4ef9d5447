/*
 * Hosts the program's visual elements either as tab pages in one of the main form's four tab
 * controls or as separate windows owned by the main form, and finds them again by type, property
 * values, configuration ID or document identity. The element is always kept in the Tag of its
 * TabPage or Form, so every lookup rebuilds its list from those Tags rather than from a registry
 * of its own. An element must be a Control to be shown. Closing a tab releases the element at
 * once, while closing a separate window releases it in the window's FormClosed handler. The rest
 * wraps modal dialogs owned by the main form: selection browsers, value editors, message boxes,
 * file and folder pickers, and a mail form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;

namespace GingerWinForms
{
    /// <summary>
    /// The WinForms side of GingerAppManager.VisualComponentsManager. Elements are placed as tabs of
    /// the main window (main), of its side panes (left, right, bottom) or in windows of their own
    /// (separate), and found again by type, configuration and property values.
    /// </summary>
    public class VisualComponentManagerWinForms : IVisualElementManager
    {
        /// <summary>
        /// Search order for AllElements and FindLocation: the four tab controls first, then the
        /// separate windows, so an element found in a tab always wins over a separate window.
        /// </summary>
        private static readonly VisualElementLocation[] Locations =
        {
            VisualElementLocation.main, VisualElementLocation.left, VisualElementLocation.right, VisualElementLocation.bottom, VisualElementLocation.separate
        };
        /// <summary>
        /// Indexed by (int)item.Level in ViewMessages, so the level's integer value must be 0, 1 or
        /// 2, or the lookup throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] LevelNames = { "Информация", "Предупреждение", "Ошибка" };

        /// <summary>
        /// Owner of every dialog and separate window opened here, and holder of the four tab
        /// controls.
        /// </summary>
        private readonly GingerMainForm _form;
        /// <summary>
        /// Separate windows that are open now, each with its hosted element in Tag; a window is
        /// added in ShowSeparate and removed in its FormClosed handler.
        /// </summary>
        private readonly List<Form> _forms = new List<Form>();
        /// <summary>
        /// Windows whose TopMost flag FormsTopMostDisable cleared; FormsTopMostRestore sets the
        /// flag again and empties the list.
        /// </summary>
        private readonly List<Form> _topMostDisabled = new List<Form>();
        private readonly VisualStyler _styler = new VisualStyler();
        /// <summary>
        /// The messages panel, created on first use and reused until it is disposed, for example
        /// after its tab was closed and the page disposed.
        /// </summary>
        private ElementPanel _messages;

        /// <summary>
        /// Each tab control gets a context menu with one close command and a mouse handler for
        /// middle-click close and click-to-select.
        /// </summary>
        public VisualComponentManagerWinForms(GingerAppManager appManager, GingerMainForm mainForm)
        {
            AppManager = appManager;
            _form = mainForm;
            // The foreach variable is fresh on each pass, so each lambda below captures its own
            // tab control.
            foreach (TabControl tabs in new[] { mainForm.TabsMain, mainForm.TabsLeft, mainForm.TabsRight, mainForm.TabsBottom })
            {
                ContextMenuStrip menu = new ContextMenuStrip();
                // Acts on the selected tab, not on the tab under the pointer, and goes through
                // UserClose so the element's close checks still apply; with no selected tab the
                // Tag is null and nothing happens.
                menu.Items.Add("Закрыть", null, (s, e) => UserClose(tabs.SelectedTab?.Tag as IVisualGingerElement));
                tabs.ContextMenuStrip = menu;
                tabs.MouseUp += Tabs_MouseUp;
            }
        }

        public GingerAppManager AppManager { get; }

        #region placement

        /// <summary>
        /// Returns null for separate, which callers read as "own window"; main and any value not
        /// listed fall to TabsMain.
        /// </summary>
        private TabControl TabsOf(VisualElementLocation location)
        {
            switch (location)
            {
                case VisualElementLocation.left: return _form.TabsLeft;
                case VisualElementLocation.right: return _form.TabsRight;
                case VisualElementLocation.bottom: return _form.TabsBottom;
                case VisualElementLocation.separate: return null;
                default: return _form.TabsMain;
            }
        }

        /// <summary>
        /// Rebuilt from the Tags on each call, so it always reflects the current pages and windows;
        /// a Tag that is not an IVisualGingerElement would throw on the cast.
        /// </summary>
        private List<IVisualGingerElement> ElementsAt(VisualElementLocation location)
        {
            TabControl tabs = TabsOf(location);
            if (tabs == null)
            {
                return _forms.Select(f => (IVisualGingerElement)f.Tag).ToList();
            }
            return tabs.TabPages.Cast<TabPage>().Select(p => (IVisualGingerElement)p.Tag).ToList();
        }

        private List<IVisualGingerElement> AllElements()
        {
            return Locations.SelectMany(ElementsAt).ToList();
        }

        /// <summary>
        /// The type check comes first; then each context key must name a public property of the
        /// element whose value, compared as text, equals the context value. Example: context {
        /// ConfigID: 5 } matches an element whose ConfigID is the string "5" or the int 5. Two
        /// nulls compare equal, and a null or empty context leaves only the type check.
        /// </summary>
        private static bool Matches(IVisualGingerElement element, Type type, IGingerValuesContext context)
        {
            if (!type.IsInstanceOfType(element))
            {
                return false;
            }
            foreach (string key in context?.Keys ?? new string[0])
            {
                PropertyInfo pi = element.GetType().GetProperty(key);
                if (pi == null || !Equals(pi.GetValue(element, null)?.ToString(), context[key]?.ToString()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matches either a component's own ConfigID or the ID of a data browser's configuration; a
        /// browser with no configuration never matches.
        /// </summary>
        private static bool HasConfigID(IVisualGingerElement element, int configID)
        {
            return (element is IGingerComponent c && c.ConfigID == configID) || (element is DataBrowserControl b && b.Configuration?.ID == configID);
        }

        /// <summary>
        /// Returns false only for null, which lets the Activate overloads report "not found". A
        /// tab-hosted element has its page selected. Otherwise the window containing the control is
        /// activated, and the result is true even when no window is found.
        /// </summary>
        private static bool ActivateElement(IVisualGingerElement element)
        {
            if (element == null)
            {
                return false;
            }
            Control c = (Control)element;
            if (c.Parent is TabPage page)
            {
                ((TabControl)page.Parent).SelectedTab = page;
            }
            else
            {
                c.FindForm()?.Activate();
            }
            return true;
        }

        /// <summary>
        /// Hit-tests the pointer against every tab header: the middle button closes that tab
        /// through UserClose, and any other button selects it, so a right click also selects the
        /// tab under the pointer.
        /// </summary>
        private void Tabs_MouseUp(object sender, MouseEventArgs e)
        {
            TabControl tabs = (TabControl)sender;
            for (int i = 0; i < tabs.TabCount; i++)
            {
                if (!tabs.GetTabRect(i).Contains(e.Location))
                {
                    continue;
                }
                if (e.Button == MouseButtons.Middle)
                {
                    UserClose(tabs.TabPages[i].Tag as IVisualGingerElement);
                }
                else
                {
                    tabs.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// AllowCloseNow is called only when Closeable is true, and only for tab elements; every
        /// other closeable element may be closed.
        /// </summary>
        private static bool CanUserClose(IVisualGingerElement element)
        {
            return element.Closeable && (!(element is IVisualGingerTabElement tab) || tab.AllowCloseNow());
        }

        /// <summary>
        /// Used for closes the user starts; Close itself skips these checks.
        /// </summary>
        private void UserClose(IVisualGingerElement element)
        {
            if (element != null && CanUserClose(element))
            {
                Close(element);
            }
        }

        /// <summary>
        /// The tool window's location is saved before Release, and a helper is removed from the
        /// manager's Helpers under its ConfigID so it is no longer registered there.
        /// </summary>
        private void ReleaseElement(IVisualGingerElement element)
        {
            (element as IVisualToolWindow)?.SaveLocation();
            if (element is IHelper helper && AppManager.Helpers.ContainsKey(helper.ConfigID))
            {
                AppManager.Helpers.Remove(helper.ConfigID);
            }
            element.Release();
        }

        /// <summary>
        /// The window is owned by the main form and centered on screen. A user close is cancelled
        /// when CanUserClose refuses, and FormClosed both forgets the window and releases the
        /// element, which is the only release point for separate windows.
        /// </summary>
        private Form ShowSeparate(IVisualGingerElement element, bool topMost)
        {
            Control c = (Control)element;
            // ClientSize is taken from the control before it is docked, so the window opens at the
            // control's own size; ViewContent's 700×500 panel gives a 700×500 client area.
            Form f = new Form { Text = element.Caption, Tag = element, TopMost = topMost, StartPosition = FormStartPosition.CenterScreen, ClientSize = c.Size };
            c.Dock = DockStyle.Fill;
            f.Controls.Add(c);
            f.FormClosing += (s, e) => e.Cancel = e.CloseReason == CloseReason.UserClosing && !CanUserClose(element);
            f.FormClosed += (s, e) => { _forms.Remove(f); ReleaseElement(element); };
            _forms.Add(f);
            f.Show(_form);
            return f;
        }

        public IVisualGingerElement FindVisualElement(Type componentType, VisualElementLocation location, GingerContext context = null)
        {
            return ElementsAt(location).FirstOrDefault(e => Matches(e, componentType, context));
        }

        /// <summary>
        /// Searches every location in Locations order and returns the first component with that
        /// configuration ID, or null.
        /// </summary>
        public IVisualGingerComponent FindVisualComponent(int componentID)
        {
            return AllElements().OfType<IVisualGingerComponent>().FirstOrDefault(c => c.ConfigID == componentID);
        }

        /// <summary>
        /// The out value is the first location holding the object; when none holds it,
        /// FirstOrDefault leaves the enum's default value and the method returns false.
        /// </summary>
        public bool FindLocation(object toolWin, out VisualElementLocation location)
        {
            location = Locations.FirstOrDefault(l => ElementsAt(l).Contains(toolWin));
            return AllElements().Contains(toolWin);
        }

        /// <summary>
        /// Needs both the type and an exact, case-sensitive caption match.
        /// </summary>
        public bool Activate(Type componentType, string caption, VisualElementLocation location)
        {
            return ActivateElement(ElementsAt(location).FirstOrDefault(e => componentType.IsInstanceOfType(e) && e.Caption == caption));
        }

        public bool Activate(Type componentType, VisualElementLocation location)
        {
            return ActivateElement(FindVisualElement(componentType, location, null));
        }

        public bool Activate(int configID, VisualElementLocation location)
        {
            return ActivateElement(ElementsAt(location).FirstOrDefault(e => HasConfigID(e, configID)));
        }

        /// <summary>
        /// Null when the main tab control has no selected page.
        /// </summary>
        public object GetActiveTabObject()
        {
            return _form.TabsMain.SelectedTab?.Tag;
        }

        /// <summary>
        /// Does not look for an existing copy; ShowOrActivate does that. A non-Control gets a
        /// critical message and false. A separate location always succeeds. Otherwise a new page
        /// takes the element's caption, becomes the selected tab, and the main form then updates
        /// its panes.
        /// </summary>
        public bool Show(IVisualGingerElement component, VisualElementLocation location)
        {
            if (!(component is Control c))
            {
                AppManager.SendMessage(component.GetType().Name + " не является элементом управления", "Интерфейс", MessageLevel.critical);
                return false;
            }
            TabControl tabs = TabsOf(location);
            if (tabs == null)
            {
                ShowSeparate(component, false);
                return true;
            }
            TabPage page = new TabPage(component.Caption) { Tag = component };
            c.Dock = DockStyle.Fill;
            page.Controls.Add(c);
            tabs.TabPages.Add(page);
            tabs.SelectedTab = page;
            _form.UpdatePanes();
            return true;
        }

        /// <summary>
        /// An existing element counts only if its runtime type is exactly the same, not a subclass;
        /// for components the configuration ID must also match. Example: browsers for
        /// configurations 3 and 7 live side by side, but asking again for configuration 3 activates
        /// the existing tab and the new instance is not shown.
        /// </summary>
        public bool ShowOrActivate(IVisualGingerElement component, VisualElementLocation location)
        {
            IVisualGingerElement shown = ElementsAt(location).FirstOrDefault(e => e.GetType() == component.GetType() &&
                (!(component is IGingerComponent g) || HasConfigID(e, g.ConfigID)));
            return shown == null ? Show(component, location) : ActivateElement(shown);
        }

        /// <summary>
        /// Activates an element already open with that configuration ID; only when none is found
        /// does the app manager build and show one.
        /// </summary>
        public bool ShowOrActivate(int configID, VisualElementLocation location)
        {
            return Activate(configID, location) || AppManager.ShowVisualComponent(configID, location);
        }

        public object[] GetElementsOnLocation(VisualElementLocation location)
        {
            return ElementsAt(location).ToArray<object>();
        }

        /// <summary>
        /// Searches every location, with the same type and property-value rules as Matches.
        /// </summary>
        public object[] GetVisibleObjects(Type type, GingerContext propertiesContext)
        {
            return AllElements().Where(e => Matches(e, type, propertiesContext)).ToArray<object>();
        }

        /// <summary>
        /// For a tab the element is released and the page disposed after removal, so the element's
        /// control is disposed with it. For a window the release happens later in FormClosed, and
        /// the result only says whether a window was found, not whether its closing was cancelled.
        /// </summary>
        public bool Close(IVisualGingerElement component)
        {
            Control c = component as Control;
            if (c?.Parent is TabPage page)
            {
                // Mono moves the focus out of a removed page through the tab control's stale selection: move it first
                page.Parent.Focus();
                ((TabControl)page.Parent).TabPages.Remove(page);
                ReleaseElement(component);
                page.Dispose();
                _form.UpdatePanes();
                return true;
            }
            // Found by Tag reference, so only the exact instance that was shown can be closed.
            Form f = _forms.FirstOrDefault(x => x.Tag == component);
            f?.Close();
            return f != null;
        }

        /// <summary>
        /// Looks only at windows that are TopMost now, so between FormsTopMostDisable and
        /// FormsTopMostRestore none of them is found.
        /// </summary>
        public IVisualGingerComponent FindAllwaysTopComponent(int componentID)
        {
            return _forms.Where(f => f.TopMost).Select(f => f.Tag).OfType<IVisualGingerComponent>().FirstOrDefault(c => c.ConfigID == componentID);
        }

        public void ShowAllwaysTopComponent(IVisualGingerComponent component)
        {
            ShowSeparate(component, true);
        }

        /// <summary>
        /// Only windows that are still top-most are collected, so a second call before a restore
        /// adds none again.
        /// </summary>
        public void FormsTopMostDisable()
        {
            _topMostDisabled.AddRange(_forms.Where(f => f.TopMost));
            _topMostDisabled.ForEach(f => f.TopMost = false);
        }

        public void FormsTopMostRestore()
        {
            // Skips windows closed in the meantime, since they are disposed, then forgets the
            // list.
            _topMostDisabled.Where(f => !f.IsDisposed).ToList().ForEach(f => f.TopMost = true);
            _topMostDisabled.Clear();
        }

        /// <summary>
        /// The quick toolbar becomes visible with its first button; the caller keeps the returned
        /// button.
        /// </summary>
        public ToolStripButton AddQuickButton(string text, Image image, EventHandler onClick)
        {
            ToolStripButton button = new ToolStripButton(text, image, onClick) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
            _form.QuickButtons.Items.Add(button);
            _form.QuickButtons.Visible = true;
            return button;
        }

        public VisualStyler GetVisualStyler()
        {
            return _styler;
        }

        #endregion placement

        #region images

        /// <summary>
        /// Returns null when the image ID is unknown. A file source reads KeyName as a path; any
        /// other source loads the named assembly and reads KeyName from the resource set named
        /// ResourceName. Errors from loading propagate to the caller.
        /// </summary>
        internal static Image GetImage(ConfigurationManager configManager, int imageID)
        {
            ConfigImageResource resource = configManager.ImageResources.Find(imageID);
            if (resource == null)
            {
                return null;
            }
            if (resource.Source == ImageSource.file)
            {
                return Image.FromFile(resource.KeyName);
            }
            return new ResourceManager(resource.ResourceName, Assembly.Load(resource.AssemblyName)).GetObject(resource.KeyName) as Image;
        }

        /// <summary>
        /// The image of the menu item that runs the given configuration item, 16×16.
        /// </summary>
        public static Image GetImageSmall(ConfigItem item)
        {
            if (item == null)
            {
                return null;
            }
            // A menu item is used as is; for other items the first menu item whose ComponentID is
            // the item's ID and whose component type accepts the item supplies the image. It uses
            // the big image ID, scaled to 16×16 below.
            ConfigMenuItem menuItem = item as ConfigMenuItem ?? item.ConfigManager.MenuItems.GetItems().FirstOrDefault(m => m.ComponentID == item.ID && m.ConfigComponentType.IsInstanceOfType(item));
            Image image = menuItem == null ? null : GetImage(item.ConfigManager, menuItem.ConfigBigImageID);
            return image == null ? null : new Bitmap(image, 16, 16);
        }

        #endregion images

        #region documents

        /// <summary>
        /// Lazy: filters a fresh list of all elements on each enumeration, skipping views without a
        /// document, and compares the document ID through EqualDocumentID.
        /// </summary>
        private IEnumerable<IVisualDocumentElement> Documents(int documentTypeID, object docID)
        {
            return AllElements().OfType<IVisualDocumentElement>().Where(d => d.Document != null && d.Document.ConfigID == documentTypeID && d.Document.EqualDocumentID(docID));
        }

        public bool ShowDocument(IGingerDocument document)
        {
            return Show(new DocumentViewControl(AppManager, document), VisualElementLocation.main);
        }

        public bool ActivateDocument(int DocTypeID, object DocID)
        {
            return ActivateElement(Documents(DocTypeID, DocID).FirstOrDefault());
        }

        public void CloseDocument(int documentTypeID, object docID)
        {
            // All matches are collected before any of them is closed.
            foreach (IVisualDocumentElement d in Documents(documentTypeID, docID).ToList())
            {
                Close(d);
            }
        }

        public IGingerDocument[] FindVisibleDocument(int documentTypeID, object docID)
        {
            return Documents(documentTypeID, docID).Select(d => d.Document).ToArray();
        }

        public IGingerDocument GetActiveDocument()
        {
            return (GetActiveTabObject() as IVisualDocumentElement)?.Document;
        }

        /// <summary>
        /// Each matching document reloads its data; tab elements also redraw.
        /// </summary>
        public void ReloadOpenedDocument(int documentTypeID, int docID)
        {
            foreach (IVisualDocumentElement d in Documents(documentTypeID, docID))
            {
                d.Document.Reload();
                (d as IVisualGingerTabElement)?.RefreshView();
            }
        }

        /// <summary>
        /// Inside each matching document view, the child tab whose component has childConfigID is
        /// selected, and the component is asked to move to the row with childKeyValue if it listens
        /// for data.
        /// </summary>
        public void LocateRowInDocument(int documentConfigID, object documentID, int childConfigID, object childKeyValue)
        {
            foreach (DocumentViewControl d in Documents(documentConfigID, documentID).OfType<DocumentViewControl>())
            {
                TabPage page = d.Tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag is IGingerComponent c && c.ConfigID == childConfigID);
                if (page != null)
                {
                    d.Tabs.SelectedTab = page;
                    (page.Tag as IDataControllerListener)?.LocateData(childKeyValue, null);
                }
            }
        }

        /// <summary>
        /// True only when the user presses OK.
        /// </summary>
        public bool ConfirmDeleteDialog(int itemsCount, string containerName)
        {
            return ConfirmToContinueDialog(string.Format("Удалить записи ({0}) из '{1}'?", itemsCount, containerName), MessageLevel.warning);
        }

        public bool ConfirmDeleteDialog(IGingerDocument doc)
        {
            return ConfirmToContinueDialog(string.Format("Удалить документ '{0}'?", doc.GetTitleString()), MessageLevel.warning);
        }

        #endregion documents

        #region data browsers

        /// <summary>
        /// Built but not shown; the caller decides where it goes.
        /// </summary>
        public IVisualGingerDataBrowser CreateDataBrowser(IGingerDataObjectsCollection collection, ConfigItem config, DataBrowserSelectionMode selectionMode = DataBrowserSelectionMode.none)
        {
            DataBrowserControl browser = new DataBrowserControl(AppManager);
            browser.SetDataCollection(collection, config, selectionMode);
            return browser;
        }

        /// <summary>
        /// The caption is set before the collection so the browser is configured before Show places
        /// it.
        /// </summary>
        private IVisualGingerDataBrowser ViewBrowser(IGingerDataObjectsCollection collection, ConfigItem config, DataBrowserSelectionMode selectionMode, string caption, VisualElementLocation location)
        {
            DataBrowserControl browser = new DataBrowserControl(AppManager);
            browser.SetCaption(caption);
            browser.SetDataCollection(collection, config, selectionMode);
            Show(browser, location);
            return browser;
        }

        public IVisualGingerDataBrowser ViewDataCollection(IGingerDataObjectsCollection collection, ConfigItem config, DataBrowserSelectionMode selectionMode = DataBrowserSelectionMode.none, string caption = null)
        {
            return ViewBrowser(collection, config, selectionMode, caption, VisualElementLocation.main);
        }

        /// <summary>
        /// Always opens in the main tab control, with the controller's configuration.
        /// </summary>
        public void ViewDataTableController(IDataTableController controller)
        {
            ViewDataCollection(new GingerDataView(controller), controller.Configuration);
        }

        /// <summary>
        /// A read-only grid with one column per data field, named by field name and headed by
        /// caption; each row holds the field display values in the same order. The panel caption is
        /// the item type's name, and the default location is a separate window.
        /// </summary>
        public void ViewGingerDataList(IGingerDataList lst, VisualElementLocation location = VisualElementLocation.separate)
        {
            DataGridView grid = new DataGridView { ReadOnly = true, AllowUserToAddRows = false };
            foreach (DataField df in lst.DataFields)
            {
                grid.Columns.Add(df.FieldName, df.Caption);
            }
            foreach (IGingerData item in lst)
            {
                grid.Rows.Add(lst.DataFields.Select(df => (object)df.GetDisplayValue(item.GetValue(df))).ToArray());
            }
            Show(new ElementPanel(lst.GetItemsType().Name, grid), location);
        }

        /// <summary>
        /// Nothing is shown when the app manager has no reference book under that ID.
        /// </summary>
        private void ShowReferenceBrowser(int referenceID, VisualElementLocation location)
        {
            IReferenceBook book = AppManager.GetReferenceBook(referenceID);
            if (book != null)
            {
                ViewBrowser(AppManager.CreateViewListFromReference(book), AppManager.ConfigManager.ReferenceBooks.Find(referenceID), DataBrowserSelectionMode.none, null, location);
            }
        }

        public void ShowBottomReferenceBrowser(int referenceID)
        {
            ShowReferenceBrowser(referenceID, VisualElementLocation.bottom);
        }

        public void ShowMainPageReferenceBrowser(int referenceID)
        {
            ShowReferenceBrowser(referenceID, VisualElementLocation.main);
        }

        /// <summary>
        /// Every open browser whose configuration ID matches reloads its rows, wherever it is
        /// placed.
        /// </summary>
        public void ResetControllerView(int controllerConfigID, object keyValue = null)
        {
            foreach (DataBrowserControl browser in AllElements().OfType<DataBrowserControl>().Where(b => b.Configuration?.ID == controllerConfigID))
            {
                browser.ResetRows();
            }
        }

        /// <summary>
        /// Shows the collection in a modal browser; true when the user selected a row.
        /// </summary>
        private bool SelectInBrowser(IGingerDataObjectsCollection collection, ConfigItem config, DataFieldSet fields, string caption, int initialRowIndex, DataBrowserSelectionMode mode, out GingerContext selectedContext, out int rowIndex)
        {
            // Fields chooses which fields the browser shows; it is set before the collection is
            // bound.
            DataBrowserControl browser = new DataBrowserControl(AppManager) { Dock = DockStyle.Fill, Fields = fields };
            browser.SetCaption(caption);
            // Mode none is raised to single so the user can always pick a row.
            browser.SetDataCollection(collection, config, mode == DataBrowserSelectionMode.none ? DataBrowserSelectionMode.single : mode);
            GingerContext selected = null;
            using (Form f = new Form { Text = browser.Caption, Width = 700, Height = 500, StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false, KeyPreview = true })
            {
                f.Controls.Add(browser);
                // Setting DialogResult on a modal form closes it, so picking a row both records
                // the context and ends ShowDialog with OK.
                browser.SelectContext += (s, e) => { selected = e.Context; f.DialogResult = DialogResult.OK; };
                // The initial position is applied once the window is shown; callers pass -1 when
                // there is no initial row.
                f.Shown += (s, e) => browser.SetPosition(initialRowIndex);
                // KeyPreview lets the form see Escape before the browser; closing this way leaves
                // DialogResult at Cancel.
                f.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) f.Close(); };
                bool ok = f.ShowDialog(_form) == DialogResult.OK;
                // Read whether or not the user confirmed, and before the browser is released;
                // callers use it only when the result is true.
                rowIndex = browser.CurrentPosition;
                browser.Release();
                selectedContext = selected;
                return ok;
            }
        }

        /// <summary>
        /// The initial index is -1 without a key. The row is looked up in the view at the position
        /// the browser ended on, and is null when the user cancelled.
        /// </summary>
        public bool SelectDataRow(DataTable table, DataFieldSet fieldSet, string searchDataPropertyName, string caption, out DataRow row, object initialKeyValue = null)
        {
            GingerDataView view = new GingerDataView(table);
            int initial = initialKeyValue == null ? -1 : view.IndexOf(initialKeyValue);
            bool ok = SelectInBrowser(view, null, fieldSet, caption, initial, DataBrowserSelectionMode.single, out _, out int index);
            row = ok ? view.GetRow(index) : null;
            return ok;
        }

        /// <summary>
        /// The whole selection is handed to the app manager.
        /// </summary>
        public bool SelectDataRow(IDataTableController controller, string searchDataPropertyName, out DataRow row, object initialKeyValue = null)
        {
            return AppManager.SelectDataRow(controller, out row, initialKeyValue);
        }

        public bool SelectDataRow(GingerReferenceBook book, out DataRow row, object initialKeyValue = null)
        {
            // The book's configuration supplies fields and caption, and the chosen index is mapped
            // back to a row of the book.
            bool ok = SelectInBrowser(book, AppManager.ConfigManager.ReferenceBooks.Find(book.ConfigID), null, book.GetDisplayName(), book.IndexOf(initialKeyValue), DataBrowserSelectionMode.single, out _, out int index);
            row = ok ? ((IGingerDataRowsCollection)book).GetRow(index) : null;
            return ok;
        }

        public bool SelectReferenceItem(IReferenceBook book, out IReferenceItem selectedItem, object initialKeyValue = null)
        {
            bool ok = SelectInBrowser(book, AppManager.ConfigManager.ReferenceBooks.Find(book.ConfigID), null, book.GetDisplayName(), book.IndexOf(initialKeyValue), DataBrowserSelectionMode.single, out _, out int index);
            // The selected index is read straight from the book, so it must refer to the same
            // order the browser showed.
            selectedItem = ok ? book[index] : null;
            return ok;
        }

        /// <summary>
        /// Every item of the book is offered, and those whose key, as text, appears in
        /// initialValues are pre-checked; key 2 matches "2". On cancel the out value is
        /// initialValues itself, which may be null.
        /// </summary>
        public bool SelectReferenceItemKeysCollection(IReferenceBook book, out string[] selectedItems, string[] initialValues = null)
        {
            IReferenceItem[] items = Enumerable.Range(0, book.Count).Select(i => book[i]).ToArray();
            object[] initial = items.Where(i => initialValues != null && initialValues.Contains(i.KeyValue?.ToString())).ToArray<object>();
            bool ok = InputUtils.SelectItems(items, book.GetDisplayName(), string.Empty, out List<object> selected, initial, "DisplayValue");
            selectedItems = ok ? selected.Select(i => ((IReferenceItem)i).KeyValue?.ToString()).ToArray() : initialValues;
            return ok;
        }

        public bool SelectFromDataCollection(IGingerDataObjectsCollection collection, ConfigItem config, out GingerContext selectedContext, int initialRowIndex = -1, DataBrowserSelectionMode mode = DataBrowserSelectionMode.single)
        {
            // The caption comes from the configuration's display name and is null when config is
            // null.
            return SelectInBrowser(collection, config, null, config?.DisplayName, initialRowIndex, mode, out selectedContext, out _);
        }

        /// <summary>
        /// No books gives false. A single book is used without asking; with several the user picks
        /// one first, and cancelling that pick gives false.
        /// </summary>
        public bool SelectEntity(int entityID, out GingerContext selectedContext)
        {
            selectedContext = null;
            ConfigReferenceBook[] books = AppManager.ConfigManager.GetReferenceBooksOfEntity(entityID);
            object config = books.Length == 1 ? books[0] : null;
            if (books.Length == 0 || (config == null && !SelectItem(books, "Справочник", string.Empty, out config, "DisplayName")))
            {
                return false;
            }
            ConfigReferenceBook cfg = (ConfigReferenceBook)config;
            return SelectFromDataCollection(AppManager.GetReferenceBook(cfg.ID), cfg, out selectedContext);
        }

        /// <summary>
        /// Only the active element that says it accepts reference items receives one. Its response
        /// text, if any, is sent as a message at the level it returned, whether or not the item was
        /// accepted.
        /// </summary>
        public bool MainElementAcceptReferenceItem(IReferenceItem item)
        {
            IHelperSuggestAcceptable acceptable = GetActiveHelperSuggestAcceptableObject(GingerAppManager.REFERENCE_ITEM_NAME);
            if (acceptable == null)
            {
                return false;
            }
            bool accepted = acceptable.AcceptSuggest(GingerAppManager.REFERENCE_ITEM_NAME, new CompaundItem(item.KeyValue, item.DisplayValue), out string response, out MessageLevel level);
            if (!string.IsNullOrEmpty(response))
            {
                AppManager.SendMessage(response, item.DisplayValue, level);
            }
            return accepted;
        }

        #endregion data browsers

        #region dialogs

        /// <summary>
        /// True only when the values form closes with OK; the form is disposed either way.
        /// </summary>
        public bool ExecuteValuesDialog(ValueControllerSet valueControllers, string caption, string description, InputDialogType inputType)
        {
            using (FormValues f = new FormValues(valueControllers, caption, description))
            {
                return f.ShowDialog(_form) == DialogResult.OK;
            }
        }

        public bool ExecuteMappingDialog(DataSet mappingDataSet, DataFieldSet targetDataFields, string initialMappingSettings = null, string mappingDisplayName = null, string mappingDescription = null)
        {
            using (MappingForm f = new MappingForm(mappingDataSet, targetDataFields, initialMappingSettings, mappingDisplayName, mappingDescription))
            {
                return f.ShowDialog(_form) == DialogResult.OK;
            }
        }

        /// <summary>
        /// The initial value is set before the dialog opens. The component's Apply and Cancel
        /// events close the modal form. On cancel or a window close the input value is returned
        /// unchanged, and the component is released before the form is disposed.
        /// </summary>
        public bool EditWithComponent(IDataFieldEditorComponent comp, object inValue, out object outValue, GingerContext context = null)
        {
            comp.SetInitialValue(inValue, context);
            using (Form f = new Form { Text = comp.GetDisplayName(), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false })
            {
                Control c = (Control)comp;
                f.ClientSize = c.Size;
                c.Dock = DockStyle.Fill;
                f.Controls.Add(c);
                comp.Apply += (s, e) => f.DialogResult = DialogResult.OK;
                comp.Cancel += (s, e) => f.DialogResult = DialogResult.Cancel;
                bool ok = f.ShowDialog(_form) == DialogResult.OK;
                outValue = ok ? comp.GetOutputValue() : inValue;
                comp.Release();
                return ok;
            }
        }

        public bool EditByEditorType(DataFieldWithCustomEditor field, string initString, out string result, GingerContext context)
        {
            // Without an editor type, or when the created object is not an IGingerStringEditor
            // that is also a Form, editing falls back to a plain short string input.
            IGingerStringEditor editor = field.EditorType == null ? null : Activator.CreateInstance(field.EditorType) as IGingerStringEditor;
            if (!(editor is Form f))
            {
                return EditStringShort(initString, field.Caption, field.Description, out result);
            }
            editor.Caption = field.Caption;
            editor.Description = field.Description;
            editor.SetValue(initString);
            using (f)
            {
                bool ok = f.ShowDialog(_form) == DialogResult.OK;
                // On cancel the initial string is returned.
                result = ok ? editor.GetValue() : initString;
                return ok;
            }
        }

        public bool EditUserProperties(IGingerComponent c)
        {
            return AppManager.EditUserProperties(c);
        }

        /// <summary>
        /// The property is edited as its text form in a short string input, titled with the item's
        /// display name and the property name.
        /// </summary>
        public bool EditConfigIDCollection(ConfigItem item, string property, out string newPropertyValue)
        {
            return EditStringShort(InputUtils.GetPropertyText(item, property), item.DisplayName, property, out newPropertyValue);
        }

        public bool EditConfigDictionary(ConfigItem item, string property, out string newPropertyValue)
        {
            return EditStringShort(InputUtils.GetPropertyText(item, property), item.DisplayName, property, out newPropertyValue);
        }

        public bool EditBool(bool value, string caption, string description, out bool result)
        {
            return InputUtils.EditBool(value, caption, description, out result);
        }

        public bool EditDateTime(DateTime value, string caption, string description, out DateTime result)
        {
            return InputUtils.EditDateTime(value, caption, description, out result);
        }

        /// <summary>
        /// Differs from EditDateTime only by the extra true argument passed to the input helper.
        /// </summary>
        public bool EditDate(DateTime value, string caption, string description, out DateTime result)
        {
            return InputUtils.EditDateTime(value, caption, description, out result, true);
        }

        public bool EditDecimal(decimal value, string caption, string description, out decimal result)
        {
            return InputUtils.EditDecimal(value, caption, description, out result, _form);
        }

        public bool EditInteger(int value, string caption, string description, out int result)
        {
            return InputUtils.EditInteger(value, caption, description, out result);
        }

        public bool EditStringShort(string value, string caption, string description, out string result, string[] suggestValues = null)
        {
            return InputUtils.EditStringShort(value, caption, description, out result, suggestValues, _form);
        }

        /// <summary>
        /// Critical gives the error icon and warning the warning icon; any other level, info
        /// included, gets the question icon.
        /// </summary>
        private static MessageBoxIcon IconOf(MessageLevel level)
        {
            return level == MessageLevel.critical ? MessageBoxIcon.Error : level == MessageLevel.warning ? MessageBoxIcon.Warning : MessageBoxIcon.Question;
        }

        /// <summary>
        /// Titled with the configuration's name; Cancel or closing the box gives false.
        /// </summary>
        public bool ConfirmToContinueDialog(string msg, MessageLevel level)
        {
            return MessageBox.Show(_form, msg, AppManager.ConfigManager.ConfigurationName, MessageBoxButtons.OKCancel, IconOf(level)) == DialogResult.OK;
        }

        public YesNoCancel ConfirmActionDialog(string msg, MessageLevel level)
        {
            DialogResult r = MessageBox.Show(_form, msg, AppManager.ConfigManager.ConfigurationName, MessageBoxButtons.YesNoCancel, IconOf(level));
            // Anything other than Yes or No, including closing the box, counts as cancel.
            return r == DialogResult.Yes ? YesNoCancel.yes : r == DialogResult.No ? YesNoCancel.no : YesNoCancel.cancel;
        }

        public bool SelectFile(string filter, out string fileName, string initialFileName = null)
        {
            using (OpenFileDialog d = new OpenFileDialog { Filter = filter, FileName = initialFileName })
            {
                // On cancel the out name is null.
                bool ok = d.ShowDialog(_form) == DialogResult.OK;
                fileName = ok ? d.FileName : null;
                return ok;
            }
        }

        public bool SelectFileNameToSave(string filter, out string fileName, string defaultExtension = null, string defaultFileName = null)
        {
            using (SaveFileDialog d = new SaveFileDialog { Filter = filter, DefaultExt = defaultExtension, FileName = defaultFileName })
            {
                bool ok = d.ShowDialog(_form) == DialogResult.OK;
                fileName = ok ? d.FileName : null;
                return ok;
            }
        }

        public bool SelectFolder(out string result, string initialPath = null)
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog { SelectedPath = initialPath })
            {
                bool ok = d.ShowDialog(_form) == DialogResult.OK;
                result = ok ? d.SelectedPath : null;
                return ok;
            }
        }

        public string GetClipboardText()
        {
            return Clipboard.GetText();
        }

        public bool SelectItem(object[] items, string caption, string description, out object selectedItem, string displayPropertyName, bool inList = false, string[] additionalProperties = null, object initialValue = null)
        {
            return InputUtils.SelectItemInList(items, caption, description, out selectedItem, displayPropertyName, additionalProperties, initialValue);
        }

        public bool SelectItems(object[] items, string caption, string description, out object[] selectedItems, string displayDataPropertyName, object[] initialValues = null)
        {
            bool ok = InputUtils.SelectItems(items, caption, description, out List<object> selected, initialValues, displayDataPropertyName);
            // Copied out even when the selection was cancelled.
            selectedItems = selected.ToArray();
            return ok;
        }

        public bool SelectItems(object[] items, SelectingViewModel selectingModel, out object[] selectedItems, object[] initialValues = null)
        {
            // A model with no display property passes a null property name.
            return SelectItems(items, selectingModel.Title, selectingModel.Description, out selectedItems, selectingModel.DisplayProperty?.Name, initialValues);
        }

        public bool SelectString(string[] items, out string result)
        {
            return InputUtils.SelectString(items, string.Empty, string.Empty, out result);
        }

        /// <summary>
        /// Returns null when there are no accounts or the user cancels either dialog. The account
        /// picker starts on the first account. The values dialog shows the attachment list as its
        /// description, and its four fields are read back to build the sender.
        /// </summary>
        public SimpleMailSender CreateSimpleMailSender(MailService service, string[] adresses, string subject, string body, string[] attachments)
        {
            MailAccount[] accounts = Enumerable.Range(0, service.AccountManager.Count).Select(i => service.AccountManager.Get(i)).ToArray();
            if (accounts.Length == 0 || !SelectItem(accounts, "Отправить письмо", "Учетная запись отправителя", out object account, "Email", true, null, accounts[0]))
            {
                return null;
            }
            DataTable t = new DataTable();
            t.Columns.Add("Adresses", typeof(string)).Caption = "Кому";
            t.Columns.Add("Subject", typeof(string)).Caption = "Тема";
            t.Columns.Add("Body", typeof(string)).Caption = "Текст";
            t.Columns.Add("CopyToSender", typeof(bool)).Caption = "Копию себе";
            DataFieldSet fields = new DataFieldSet(t);
            fields.ParseTable(t);
            ValueControllerSet values = new ValueControllerSet(fields);
            values.SetValue("Adresses", string.Join("; ", adresses));
            values.SetValue("Subject", subject);
            values.SetValue("Body", body);
            values.SetValue("CopyToSender", false);
            if (!ExecuteValuesDialog(values, "Отправить письмо", string.Join("; ", attachments ?? new string[0]), InputDialogType.none))
            {
                return null;
            }
            SimpleMailSender sender = new SimpleMailSender
            {
                Service = service,
                Account = (MailAccount)account,
                CopyToSender = ValueUtils.ValueAsBool(values.GetValue("CopyToSender"), false),
                MessageTitle = ValueUtils.ValueToString(values.GetValue("Subject")),
                MessageBody = ValueUtils.ValueToString(values.GetValue("Body"))
            };
            // Addresses may be separated by semicolons, commas or spaces, and empty pieces are
            // dropped: "a;b, c" gives three recipients a, b and c.
            sender.FillRecipients(ValueUtils.ValueToString(values.GetValue("Adresses")).Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            sender.Attachments.AddRange(attachments ?? new string[0]);
            return sender;
        }

        public SimpleMailSender CreateSimpleMailSender(MailService service, MailAdressItem[] adresses, string subject, string body, string[] attachments)
        {
            // Only the address text of each item is passed on.
            return CreateSimpleMailSender(service, adresses.Select(a => a.Adress).ToArray(), subject, body, attachments);
        }

        #endregion dialogs

        #region helpers

        public bool ShowHelper(IHelper helper, VisualElementLocation location)
        {
            // Through ShowOrActivate, a helper of the same type and configuration already open at
            // that location is activated, not shown twice.
            return ShowOrActivate(helper, location);
        }

        /// <summary>
        /// Looks at the selected main tab; for a document view it looks one level deeper, at the
        /// document's selected child tab. The result is null unless that object accepts suggestions
        /// for the key.
        /// </summary>
        public IHelperSuggestAcceptable GetActiveHelperSuggestAcceptableObject(string key)
        {
            object active = GetActiveTabObject();
            if (active is DocumentViewControl document)
            {
                active = document.Tabs.SelectedTab?.Tag;
            }
            return active is IHelperSuggestAcceptable acceptable && acceptable.CanAcceptHelperSuggest(key) ? acceptable : null;
        }

        public bool ShowHelperWindow(ConfigItem config)
        {
            IHelper helper = AppManager.Helpers.GetHelper(config.ID);
            // False when no helper is registered for the ID; otherwise it opens or activates in a
            // separate window.
            return helper != null && ShowOrActivate(helper, VisualElementLocation.separate);
        }

        #endregion helpers

        #region messages, texts, wait

        /// <summary>
        /// The panel and its four columns are built on first use only, so location counts only then
        /// and later calls reuse the panel wherever it sits. Each call replaces every row, and the
        /// time uses the culture's general date and long time format.
        /// </summary>
        public void ViewMessages(ErrorInfoItem[] items, VisualElementLocation location)
        {
            if (_messages == null || _messages.IsDisposed)
            {
                ListView view = new ListView { View = View.Details, FullRowSelect = true };
                view.Columns.Add("Время", 130);
                view.Columns.Add("Тип", 110);
                view.Columns.Add("Источник", 160);
                view.Columns.Add("Сообщение", 600);
                _messages = new ElementPanel("Сообщения", view);
                Show(_messages, location);
            }
            ListView list = (ListView)_messages.Content;
            list.Items.Clear();
            foreach (ErrorInfoItem item in items)
            {
                list.Items.Add(new ListViewItem(new[] { item.OccuredAt.ToString("G"), LevelNames[(int)item.Level], item.Caption, item.Message }));
            }
            ActivateElement(_messages);
        }

        public void ViewMessageHTML(ErrorInfoItem errorItem)
        {
            // The message text is shown as HTML in a browser window.
            ViewContent(errorItem.Message, errorItem.Caption);
        }

        public void ViewContent(string content, string caption = null)
        {
            // The 700×500 size becomes the separate window's client size through ShowSeparate.
            Show(new ElementPanel(caption ?? string.Empty, new WebBrowser { DocumentText = content }) { Size = new Size(700, 500) }, VisualElementLocation.separate);
        }

        public void ShowText(string content, string caption, VisualElementLocation location = VisualElementLocation.main)
        {
            // Monospace, read-only, with both scroll bars and no wrapping, so long lines keep
            // their layout.
            TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Text = content, Font = new Font(FontFamily.GenericMonospace, 9) };
            // The preset size matters only when the location is separate; in a tab the panel fills
            // the page.
            Show(new ElementPanel(caption, text) { Size = new Size(700, 500) }, location);
        }

        public void ShowWait(string description)
        {
            _form.SetWait(description);
        }

        /// <summary>
        /// Same call as ShowWait: the main form's wait text is replaced.
        /// </summary>
        public void ShowWaitDuring(string newDescription)
        {
            _form.SetWait(newDescription);
        }

        public void ShowWaitEnd()
        {
            _form.EndWait();
        }

        public void CursorWait()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void CursorDefault()
        {
            Cursor.Current = Cursors.Default;
        }

        #endregion messages, texts, wait

        #region configurator and developer tools

        public void ShowConfigurator()
        {
            // The configurator opens only when a developer session exists; otherwise a warning is
            // sent and nothing opens.
            if (AppManager.ConfigDeveloper == null)
            {
                AppManager.SendMessage("Конфигурация открыта не в режиме разработки", "Конфигурация", MessageLevel.warning);
                return;
            }
            ShowOrActivate(new ConfiguratorControl(AppManager), VisualElementLocation.main);
        }

        /// <summary>
        /// The grid edits the item directly. After the dialog, without a developer session nothing
        /// is saved or rejected; cancel rejects the item's changes, and OK saves them, sending a
        /// critical message with the error text if saving fails.
        /// </summary>
        public void ShowConfigItemProperties(ConfigItem item)
        {
            PropertyGrid grid = new PropertyGrid { SelectedObject = item };
            using (Form f = InputUtils.CreateDialog(item.DisplayName, item.Description, grid, true))
            {
                bool ok = f.ShowDialog(_form) == DialogResult.OK;
                if (AppManager.ConfigDeveloper == null)
                {
                    return;
                }
                if (!ok)
                {
                    AppManager.ConfigDeveloper.RejectItemChanges(item);
                }
                else if (!AppManager.ConfigDeveloper.SaveItemChanges(item, out string error))
                {
                    AppManager.SendMessage(error, item.DisplayName, MessageLevel.critical);
                }
            }
        }

        public void ShowConfigItemsCollectionEditor(ConfigItem item, string propertyName)
        {
            ShowConfigItemProperties(item);
        }

        public void ShowCommandEditor(ConfigCommand cmdInfo)
        {
            ShowConfigItemProperties(cmdInfo);
        }

        public void ShowEditorSQL(IDataConnector connector, string sql)
        {
            ShowText(sql, connector.GetDisplayName());
        }

        public void ShowEditorProcedure(IDataConnector connector, string procedureName)
        {
            ShowText(connector.GetProcedureDefinition(procedureName), procedureName);
        }

        public void ShowScriptEditor(string script)
        {
            ShowText(script, "Скрипт");
        }

        /// <summary>
        /// The table is filled under the connector's SQL name and edited in a grid. Save first ends
        /// the grid edit so a pending cell value reaches the table before it is posted back under
        /// the same name.
        /// </summary>
        public void ShowEditorTableDB(IDataConnector connector, NativeInfoTable infoTable)
        {
            string tableName = connector.GetSQLName(infoTable);
            DataTable table = new DataTable(tableName);
            connector.FillTable(tableName, table);
            DataGridView grid = new DataGridView { DataSource = table };
            ElementPanel panel = new ElementPanel(infoTable.TableName, grid);
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("Сохранить", null, (s, e) => { grid.EndEdit(); connector.PostTable(tableName, table); });
            panel.Controls.Add(toolStrip);
            Show(panel, VisualElementLocation.main);
        }

        /// <summary>
        /// Two steps, table then column; cancelling either gives null.
        /// </summary>
        public NativeInfo SelectNativeInfoDB(IDataConnector connector)
        {
            if (!SelectItem(connector.GetNativeInfoTables(), connector.GetDisplayName(), "Таблица", out object table, "TableName"))
            {
                return null;
            }
            NativeInfoColumn[] columns = connector.GetNativeInfoColumns((NativeInfoTable)table);
            return SelectItem(columns, ((NativeInfoTable)table).TableName, "Колонка", out object column, "ColumnName") ? (NativeInfo)column : null;
        }

        public void ViewUpdateWin()
        {
            IUpdatesAdapter adapter = AppManager.CreateUpdatesAdapter();
            if (adapter == null)
            {
                return;
            }
            // Each repository item refreshes its existing-file information before the list is
            // shown, and items flagged for download start out checked.
            GinModUpdateInfo[] infos = adapter.GetRepositoryItems();
            foreach (GinModUpdateInfo info in infos)
            {
                info.UpdateExistInfo();
            }
            if (!InputUtils.SelectItems(infos, "Обновление", "Отметьте файлы для загрузки", out List<object> selected, infos.Where(i => i.SelectedForDownload).ToArray<object>(), "TargetFileName"))
            {
                return;
            }
            bool written = false;
            foreach (GinModUpdateInfo info in selected)
            {
                // The compound assignment always evaluates its right side, so every selected file
                // is downloaded and written, and written becomes true if at least one succeeds.
                written |= adapter.FillSource(info) && info.WriteSource();
            }
            // The restart question is asked only when at least one file was written.
            if (written && ConfirmToContinueDialog("Обновления загружены. Перезапустить программу?", MessageLevel.info))
            {
                AppManager.Restart();
            }
        }

        public void ViewHomePath()
        {
            // The home path is opened through the shell.
            ShellUtils.OpenFile(AppManager.HomePath);
        }

        #endregion configurator and developer tools

        #region lifetime

        public void Restart()
        {
            Application.Restart();
        }

        public void Exit()
        {
            // Exits by closing the main form, so the form's own closing handling runs.
            _form.Close();
        }

        #endregion lifetime
    }
}
