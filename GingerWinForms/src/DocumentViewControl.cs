/*
 * The whole view is built in the constructor: a header tab bound to the document's values, a
 * toolbar with save, refresh, the document's menu items and its executable components, and a tab
 * for each other child component that is a Control. Toolbar actions call a shared reload that asks
 * the app manager to refresh the document and redraws only when that returns true. Child
 * components are kept in each TabPage's Tag, which is how RefreshView and Release reach them. A
 * change of document content refreshes only the header grid.
 */
using System;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;

namespace GingerWinForms
{
    /// <summary>
    /// The document window: the document's header values on the first tab, each visual child
    /// component of its ConfigDocument on a tab of its own, and each executable child component and
    /// each of the document's menu items as a toolbar action.
    /// </summary>
    internal class DocumentViewControl : UserControl, IVisualDocumentElement, IVisualGingerTabElement
    {
        private readonly GingerAppManager _appManager;
        private readonly ValuesGrid _header = new ValuesGrid { Dock = DockStyle.Fill };
        private readonly ToolStrip _toolStrip = new ToolStrip();

        public DocumentViewControl(GingerAppManager appManager, IGingerDocument document)
        {
            _appManager = appManager;
            Document = document;
            Tabs = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(Tabs);
            Controls.Add(_toolStrip);
            // The view is redrawn after saving whatever SaveData returns.
            _toolStrip.Items.Add("Сохранить", null, (s, e) => { document.SaveData(); RefreshView(); });
            Action reload = () => { if (appManager.RefreshDocument(document)) RefreshView(); };
            _toolStrip.Items.Add("Обновить", null, (s, e) => reload());
            TabPage headerPage = new TabPage("Документ");
            headerPage.Controls.Add(_header);
            Tabs.TabPages.Add(headerPage);
            // The header grid is read-only when the document is.
            _header.ReadOnly = document.IsReadOnly();
            _header.Values = document.ValuesController;
            foreach (ConfigMenuItem item in appManager.ConfigManager.GetMenuItems(GingerObjectCategory.document, document.ConfigID, true, appManager.DevelopeMode))
            {
                _toolStrip.Items.Add(item.DisplayName, null, (s, e) => { appManager.ConfigMenuExec(item, document); reload(); });
            }
            foreach (ConfigGingerComponent cfg in document.Configuration.GetChildComponentsConfig())
            {
                int id = cfg.ID;
                // Executable components become toolbar buttons, run by document and component IDs
                // rather than created here.
                if (typeof(IGingerDocumentExecutableComponent).IsAssignableFrom(cfg.GetComponentType()))
                {
                    _toolStrip.Items.Add(cfg.DisplayName, null, (s, e) => { appManager.ExecuteComponentByDocument(document.ConfigID, document.DocumentID, id); reload(); });
                    continue;
                }
                IGingerDocumentComponent child = appManager.CreateComponent(id) as IGingerDocumentComponent;
                // A created component that is not a Control gets no tab and is dropped.
                if (!(child is Control control))
                {
                    continue;
                }
                // The document is given to the child before its tab is added.
                child.SetDocument(document);
                TabPage page = new TabPage(cfg.DisplayName) { Tag = child };
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                Tabs.TabPages.Add(page);
            }
            document.DocumentContentChanged += Document_DocumentContentChanged;
        }

        public TabControl Tabs { get; }

        public IGingerDocument Document { get; }

        public bool Closeable => true;

        public string Caption => Document.GetTitleString();

        public bool AllowCloseNow()
        {
            if (!Document.NotSaved)
            {
                return true;
            }
            YesNoCancel answer = _appManager.VisualComponentsManager.ConfirmActionDialog("Сохранить изменения в документе '" + Caption + "'?", MessageLevel.warning);
            // No closes without saving; yes closes only if saving succeeds; cancel keeps the
            // window open.
            return answer == YesNoCancel.no || (answer == YesNoCancel.yes && Document.SaveData());
        }

        public void RefreshView()
        {
            _header.RefreshValues();
            // The header tab has no Tag, so only child component tabs are refreshed here.
            foreach (TabPage page in Tabs.TabPages)
            {
                (page.Tag as IGingerDocumentVisualComponent)?.Refresh();
            }
        }

        public void Release()
        {
            Document.DocumentContentChanged -= Document_DocumentContentChanged;
            foreach (TabPage page in Tabs.TabPages)
            {
                (page.Tag as IGingerElement)?.Release();
            }
            // The document's close script runs after the child components are released.
            _appManager.ScriptCloseDocumentExecute(Document);
        }

        private void Document_DocumentContentChanged(object sender, EventArgs e)
        {
            _header.RefreshValues();
        }
    }
}
