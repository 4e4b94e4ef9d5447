/*
 * Exercises the WinForms shell end to end on a real, shown main form. Each test loads the same XML
 * configuration into a fresh GingerAppManager with its own temporary home folder and shows a
 * GingerMainForm bound to it. It then drives menus, grids, tool strips and dialogs directly and
 * checks the resulting controls and manager state. Helpers find controls by walking the whole
 * control tree and type into grid cells through the editing control. Modal dialogs are answered
 * from a timer, because the call that shows them blocks until they close. Parallel test runs are
 * disabled for the assembly, so no two tests share Application.OpenForms, which the dialog helper
 * searches, at the same time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GingerWinForms.Tests
{
    /// <summary>
    /// Keeps no state between tests; every test builds its own manager and form through Load and
    /// Shell.
    /// </summary>
    public class ShellTests
    {
        // A project configuration as the developer saves it: a welcome component, a menu with a quick
        // button that opens a component, a document type with a visual and an executable child.
        const string ConfigXml = @"<Configuration>
  <ConfigurationProperties><PropertyName>ConfigurationName</PropertyName><PropertyValue>Прайс-тест</PropertyValue></ConfigurationProperties>
  <ConfigurationProperties><PropertyName>WelcomeComponentID</PropertyName><PropertyValue>20</PropertyValue></ConfigurationProperties>
  <ConfigGingerComponent><ID>20</ID><DisplayName>Приветствие</DisplayName><ComponentTypeName>GingerWinForms.Tests.TestComponent, GingerWinForms.Tests</ComponentTypeName></ConfigGingerComponent>
  <ConfigGingerComponent><ID>21</ID><DisplayName>Строки</DisplayName><ComponentTypeName>GingerWinForms.Tests.TestDocumentRows, GingerWinForms.Tests</ComponentTypeName></ConfigGingerComponent>
  <ConfigGingerComponent><ID>22</ID><DisplayName>Пересчитать</DisplayName><ComponentTypeName>GingerWinForms.Tests.TestDocumentAction, GingerWinForms.Tests</ComponentTypeName></ConfigGingerComponent>
  <ConfigDocument><ID>40</ID><DisplayName>Заказ</DisplayName><ControllerTypeName>GingerWinForms.Tests.TestDocument, GingerWinForms.Tests</ControllerTypeName><ChildComponents>21,22</ChildComponents></ConfigDocument>
  <ConfigMenuItem><ID>100</ID><DisplayName>Файл</DisplayName><OwnerCategory>0</OwnerCategory><Action>0</Action><DisplayOrder>1</DisplayOrder></ConfigMenuItem>
  <ConfigMenuItem><ID>101</ID><DisplayName>Открыть</DisplayName><ParentMenuItemID>100</ParentMenuItemID><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>20</ComponentID><QuickButton>2</QuickButton></ConfigMenuItem>
</Configuration>";

        /// <summary>
        /// Gives the manager a home path in a new, uniquely named folder under the system temp
        /// directory, so settings files written on close by one test never meet another's.
        /// </summary>
        static GingerAppManager Load()
        {
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gwf-" + Guid.NewGuid().ToString("N"))).FullName);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            // The loader must be given the manager before Load; the assertion fails the test if
            // Load rejects the configuration text.
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(ConfigXml)));
            return app;
        }

        /// <summary>
        /// Shows the form and pumps pending window messages once, so work queued while the form is
        /// shown has run before the test inspects its controls.
        /// </summary>
        static GingerMainForm Shell(GingerAppManager app)
        {
            GingerMainForm form = new GingerMainForm { AppManager = app };
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Yields the root first and then every descendant depth first, recursing into each child's
        /// Controls; a control with no children yields only itself. The sequence is lazy, so it
        /// reflects the tree at the time it is enumerated.
        /// </summary>
        static IEnumerable<Control> All(Control root)
        {
            return new[] { root }.Concat(root.Controls.Cast<Control>().SelectMany(All));
        }

        /// <summary>
        /// Two of the three names contain "Молоко" with a capital letter, so a lower-case "молоко"
        /// filter that ignores case leaves 2 rows. Row index 1 is "Сыр" before filtering and
        /// "Молоко топлёное" after it.
        /// </summary>
        static DataTable Goods()
        {
            DataTable t = new DataTable("Goods");
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Qty", typeof(int));
            t.Rows.Add("Молоко белое", 5);
            t.Rows.Add("Сыр", 2);
            t.Rows.Add("Молоко топлёное", 7);
            return t;
        }

        /// <summary>
        /// Types into the second column (index 1) of the given row as a user would: it makes the
        /// cell current, opens its editor with the text selected, replaces the editor's text and
        /// commits. The value therefore goes through the grid's own parsing into the bound data
        /// instead of being set on the cell.
        /// </summary>
        static void TypeValue(DataGridView grid, int row, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[1];
            grid.BeginEdit(true);
            // EditingControl exists only while BeginEdit has put the cell in edit mode, so the
            // order of these calls matters.
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        // Runs show (a modal dialog) and acts on the dialog with the given caption once it is up.
        static T WithDialog<T>(string caption, Action<Form> act, Func<T> show)
        {
            Exception error = null;
            // A WinForms Timer ticks on the UI thread, so its handler keeps running inside the
            // modal message loop that show starts; at 100 ms the dialog is polled about ten times
            // a second.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Matches on exact caption and visibility only, so any visible open form with
                    // this text is taken. If none is up yet, the tick returns and the next tick
                    // tries again.
                    Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption && f.Visible);
                    if (dlg == null)
                    {
                        return;
                    }
                    // Stopped before acting, so act runs once even if it takes longer than one
                    // interval or the dialog stays open afterwards.
                    timer.Stop();
                    // An exception from act is stored and the dialog closed, so show can return;
                    // the exception is then rethrown on the caller's side.
                    try { act(dlg); }
                    catch (Exception ex) { error = ex; dlg.Close(); }
                };
                timer.Start();
                // Blocks until the dialog closes, while the timer acts on it.
                T result = show();
                if (error != null)
                {
                    // Rethrown after show has returned, so an assertion that fails inside act
                    // fails the test.
                    throw error;
                }
                return result;
            }
        }

        [Fact]
        public void MainForm_builds_menu_and_quick_buttons_and_runs_a_menu_item()
        {
            GingerAppManager app = Load();
            using (GingerMainForm form = Shell(app))
            {
                // Showing the form is expected to install the WinForms visual manager and to open
                // the welcome component (ID 20) as the active tab; the caption comes from the
                // ConfigurationName property.
                Assert.IsType<VisualComponentManagerWinForms>(app.VisualComponentsManager);
                Assert.Equal("Прайс-тест", form.Text);
                Assert.IsType<TestComponent>(app.VisualComponentsManager.GetActiveTabObject());

                ToolStripMenuItem file = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
                Assert.Equal("Файл", file.Text);
                ToolStripItem open = Assert.Single(file.DropDownItems.Cast<ToolStripItem>());
                Assert.Equal("Открыть", open.Text);
                // Matched by exact type, so MenuStrip and StatusStrip, which derive from
                // ToolStrip, are skipped; Single requires exactly one plain ToolStrip in the form.
                ToolStrip quick = All(form).OfType<ToolStrip>().Single(s => s.GetType() == typeof(ToolStrip));
                Assert.Equal("Открыть", Assert.Single(quick.Items.Cast<ToolStripItem>()).Text);

                // One open from the menu and one from the quick button, plus the welcome
                // component, make three elements in the main area, so each open of component 20 is
                // expected to add a new element.
                open.PerformClick();
                quick.Items[0].PerformClick();
                Assert.Equal(3, app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).Length);

                // Set before Close; closing is then expected to have written the settings file
                // into the temporary home folder.
                app.SilenceExit = true;
                form.Close();
                Assert.True(File.Exists(Path.Combine(app.HomePath, GingerAppManager.FILE_SETTINGS)));
            }
        }

        [Fact]
        public void DataBrowser_shows_rows_filters_and_reports_the_selected_row()
        {
            GingerAppManager app = Load();
            using (GingerMainForm form = Shell(app))
            {
                // A single-selection browser over the three goods rows; the caption "Товары" is
                // expected on the browser's parent control, not on the browser itself.
                IVisualGingerDataBrowser browser = app.VisualComponentsManager.ViewDataCollection(new GingerDataView(Goods()), null, DataBrowserSelectionMode.single, "Товары");
                Assert.Equal("Товары", ((Control)browser).Parent.Text);
                DataGridView grid = All((Control)browser).OfType<DataGridView>().Single();
                Assert.Equal(3, grid.RowCount);
                Assert.Equal("Сыр", grid.Rows[1].Cells[0].FormattedValue);

                ToolStrip bar = All((Control)browser).OfType<ToolStrip>().Single();
                // Setting the filter box's text is enough to filter, with no key or button press;
                // 3 rows become 2.
                All((Control)browser).OfType<TextBox>().Single().Text = "молоко";
                Assert.Equal(2, grid.RowCount);

                GingerContext selected = null;
                // Subscribed before the button is clicked, so the handler sees the raised context.
                browser.SelectContext += (s, e) => selected = e.Context;
                // After filtering, grid row 1 is "Молоко топлёное", which is row 2 of the table;
                // CurrentPosition is expected to follow the grid index, 1.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Assert.Equal(1, browser.CurrentPosition);
                // "Выбрать" raises SelectContext with the current row's values, read back here by
                // column name.
                bar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Выбрать").PerformClick();
                Assert.Equal("Молоко топлёное", selected["Name"]);
            }
        }

        [Fact]
        public void ValuesDialog_edits_and_returns_values()
        {
            GingerAppManager app = Load();
            using (GingerMainForm form = Shell(app))
            {
                DataTable t = Goods();
                DataFieldSet fields = new DataFieldSet(t);
                fields.RetrieveDataTable(t, true);
                // The value set is built from the table's columns, so it holds Name and Qty in
                // that order.
                ValueControllerSet values = new ValueControllerSet(fields);

                // The dialog is found by its caption, the same text passed as the second argument
                // of ExecuteValuesDialog.
                bool ok = WithDialog("Количество", dlg =>
                {
                    DataGridView grid = All(dlg).OfType<DataGridView>().Single();
                    // Grid row 0 is Name and row 1 is Qty; the text "12" typed into Qty comes back
                    // as the int 12, the column's type.
                    TypeValue(grid, 0, "Сыр");
                    TypeValue(grid, 1, "12");
                    // Accepting makes ExecuteValuesDialog return true.
                    dlg.AcceptButton.PerformClick();
                }, () => app.VisualComponentsManager.ExecuteValuesDialog(values, "Количество", "Укажите количество", InputDialogType.update));

                Assert.True(ok);
                Assert.Equal(12, values.GetValue("Qty"));
                Assert.Equal("Сыр", values.GetValue("Name"));
            }
        }

        [Fact]
        public void ValuesDialog_is_reached_by_reflection_without_a_visual_manager()
        {
            // No configuration is loaded and no form is shown, so the manager has no visual
            // manager; only the bin path is set, to the folder of the assembly holding InputUtils.
            GingerAppManager app = new GingerAppManager();
            app.SetBinPath(Path.GetDirectoryName(typeof(InputUtils).Assembly.Location));
            ValueControllerSet values = new ValueControllerSet(app);
            // Only Qty is added, so the dialog's grid has a single row, index 0.
            values.Add(Goods().Columns["Qty"]);

            bool ok = WithDialog("Количество", dlg =>
            {
                TypeValue(All(dlg).OfType<DataGridView>().Single(), 0, "7");
                dlg.AcceptButton.PerformClick();
            }, () => app.ExecuteValueControllersDialog(values, "Количество", null));

            Assert.True(ok);
            Assert.Equal(7, values.GetValue("Qty"));
        }

        [Fact]
        public void DocumentWindow_opens_a_document_with_its_child_tabs_and_actions()
        {
            GingerAppManager app = Load();
            using (GingerMainForm form = Shell(app))
            {
                // Opens document type 40 with ID 7; TestDocument stores the ID as its Number
                // value, so the checks compare text.
                app.OpenDocument(40, 7);
                IGingerDocument doc = app.VisualComponentsManager.GetActiveDocument();
                Assert.Equal("7", doc.DocumentID.ToString());
                Control window = (Control)app.VisualComponentsManager.GetActiveTabObject();
                Assert.Equal("Документ №7", window.Parent.Text);

                // The first tab holds the document's own values and the others its visual
                // children. Component 22 is executable and is expected as a tool-strip button, not
                // a tab.
                TabControl tabs = All(window).OfType<TabControl>().First();
                Assert.Equal(new[] { "Документ", "Строки" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
                Assert.Same(doc, ((TestDocumentRows)tabs.TabPages[1].Tag).Document);
                // Cell 1 of the header grid's first row is the value column, holding the number.
                Assert.Equal("7", All(tabs.TabPages[0]).OfType<DataGridView>().Single().Rows[0].Cells[1].Value);

                // The click runs TestDocumentAction.Execute, which records its document in the
                // static field checked next.
                All(window).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Single(i => i.Text == "Пересчитать").PerformClick();
                Assert.Equal("7", TestDocumentAction.Executed.DocumentID.ToString());

                // Opening the same type and ID again is expected to reuse the window: the main
                // area still holds two elements, the welcome component and this document window.
                app.OpenDocument(40, 7);
                Assert.Equal(2, app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).Length);
            }
        }

        [Fact]
        public void Messages_reach_the_status_bar_and_the_log()
        {
            GingerAppManager app = Load();
            using (GingerMainForm form = Shell(app))
            {
                app.SendMessage("Прайс загружен", "Почта", MessageLevel.warning);
                // The status bar's first item shows the source and the text joined by ": ".
                Assert.Equal("Почта: Прайс загружен", All(form).OfType<StatusStrip>().Single().Items[0].Text);

                // The log list is expected in the bottom area as its only element; sub-items 2 and
                // 3 hold the source and the text.
                app.ShowLog(false);
                ListView log = All(form).OfType<ListView>().Single();
                Assert.Contains(log.Items.Cast<ListViewItem>(), i => i.SubItems[2].Text == "Почта" && i.SubItems[3].Text == "Прайс загружен");
                Assert.Single(app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.bottom));
            }
        }
    }
}
