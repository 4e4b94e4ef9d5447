/*
 * Drives the main form's data browser end to end. Each test builds a Env environment and
 * configures a list or table with a single menu item. It then opens that object's view as the
 * active tab and clicks the item on the tab's tool strip. The HTTP stub records every request, and
 * the assertions check the request bodies the click produced, plus any value written back to the
 * database.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataServices.Extra.Altetec;
using DataServices.Extra.Cysavia;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataServices.Tests
{
    // The menu items of a browsed object, clicked in the shell's data browser.
    public class BrowserMenuTests
    {
        /// <summary>
        /// Finds the active tab's only ToolStrip and its only item with the given text. Single
        /// throws if either is missing or duplicated.
        /// </summary>
        static ToolStripItem MenuItem(GingerAppManager app, string text)
        {
            Control browser = (Control)app.VisualComponentsManager.GetActiveTabObject();
            return browser.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// Every menu item gets ID 900, so each test adds just one.
        /// </summary>
        static void Menu(Env env, GingerObjectCategory owner, int ownerID, MenuActionType action, int componentID, string method, string text)
        {
            env.AM.ConfigManager.MenuItems.Add(new ConfigMenuItem { ID = 900, DisplayName = text, OwnerCategory = owner, OwnerObjectID = ownerID, Action = action,
                ComponentID = componentID, MethodName = method, ConfigManager = env.AM.ConfigManager });
        }

        // The Yandex reconciliation list's own item shows on the list's view and runs on it: the orders ticked in the
        // view's selection column are marked on the site.
        [Fact]
        public void YandexListViewShowsAndRunsTheListsMenuItem()
        {
            // GET requests get three orders back; every other request gets "ok".
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => r.HttpMethod == "GET" ? "[{\"id_yan\":111,\"id_zak\":5,\"summa\":100,\"date\":\"2024-03-01\"},{\"id_yan\":112,\"id_zak\":6,\"summa\":50,\"date\":\"2024-03-01\"},{\"id_yan\":113,\"id_zak\":7,\"summa\":70,\"date\":\"2024-03-02\"}]" : "ok"))
            using (var form = new GingerMainForm { AppManager = env.AM })
            {
                int id = env.ListController<YandexOrderInfoList>(null, new { SiteUrl = http.Url + "orders", HeaderKeyValue = "secret" });
                // With invokeOwnerMethod and component ID 0, the named method runs on the list
                // itself.
                Menu(env, GingerObjectCategory.list, id, MenuActionType.invokeOwnerMethod, 0, "MarkSelectedChecked", "Отметить");
                form.Show();
                env.AM.ViewDataList(id);
                DataGridView grid = ((Control)env.AM.VisualComponentsManager.GetActiveTabObject()).Controls.OfType<DataGridView>().Single();
                int selected = grid.Columns["selected"].Index;
                // Rows 0 and 2 are the orders whose id_zak values are 5 and 7.
                foreach (int row in new[] { 0, 2 })
                {
                    grid.CurrentCell = grid[selected, row];
                    // OnCellContentClick is protected, so it is called through reflection to tick
                    // the selection cell. Setting CurrentCell alone raises no content click.
                    typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(selected, row) });
                }
                MenuItem(env.AM, "Отметить").PerformClick();
                // Only the ticked orders are posted, in row order, each as "id=" followed by its
                // id_zak.
                Assert.Equal(new[] { "id=5", "id=7" }, http.Requests.Where(r => r.Method == "POST").Select(r => r.Body));
            }
        }

        // The Altetec post as a component method on the products' view posts the current product.
        [Fact]
        public void AltetecPostFromTheProductsViewSendsTheCurrentProduct()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "321"))
            using (var form = new GingerMainForm { AppManager = env.AM })
            using (var closer = new Timer { Interval = 100 })
            {
                // Products 4 and 9 start with no SiteID.
                int db = env.Sqlite("CREATE TABLE P (GingerID INTEGER PRIMARY KEY, BrandName TEXT, SiteID INTEGER); INSERT INTO P VALUES (4, 'Chanel', NULL), (9, 'Dior', NULL);");
                int products = env.TableController<GingerCore.Data.TableControllerCommands>(db, env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM P"), env.Fields("GingerID", "BrandName", "SiteID"), null, "GingerID");
                // The component gets the products' controller, the post address, a command that
                // exports one product by its GingerID, and an update command that stores the
                // site's ID for a product.
                int altetec = env.ComponentConfig<PrestoHelper>(new
                {
                    ProductTableControllerID = products, PostAdressUrl = http.Url + "v1/api/",
                    GetParfumModelExportCommand = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT CAST(GingerID AS TEXT) AS GingerID, BrandName FROM P WHERE GingerID = @GingerID", "@GingerID"),
                    UpdateSiteIDCommand = env.Command(db, CommandMethod.inplaceEdit, CommandSyntaxType.text, "UPDATE P SET SiteID = @RecVal WHERE GingerID = @RecID", "@RecID", "@RecVal")
                });
                Menu(env, GingerObjectCategory.table, products, MenuActionType.executeComponentMethod, altetec, "ExecutePost", "На сайт");
                form.Show();
                env.AM.ViewDataTableController(products);
                DataGridView grid = ((Control)env.AM.VisualComponentsManager.GetActiveTabObject()).Controls.OfType<DataGridView>().Single();
                // Column 0 of row 1 makes the second product, GingerID 9, current.
                grid.CurrentCell = grid[0, 1];
                closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible)?.Close();
                closer.Start();
                MenuItem(env.AM, "На сайт").PerformClick();
                // Exactly one request is expected, with a JSON body whose BrandName belongs to the
                // current row.
                Assert.Equal("Dior", (string)JObject.Parse(http.Requests.Single().Body)["BrandName"]);
                // The stub's reply "321" must end up stored as product 9's SiteID, and it reads
                // back as a long.
                Assert.Equal(321L, env.AM.ExecuteScalar(env.Command(db, CommandMethod.scalar, CommandSyntaxType.text, "SELECT SiteID FROM P WHERE GingerID = 9"), new GingerContext()));
            }
        }
    }
}
