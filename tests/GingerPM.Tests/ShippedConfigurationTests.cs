using System.IO;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using Xunit;

namespace GingerPM.Tests
{
    public class ShippedConfigurationTests
    {
        static GingerAppManager Load()
        {
            string home = Path.Combine(Path.GetTempPath(), "gpm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            GingerAppManager app = new GingerAppManager();
            app.SetBinPath(System.AppDomain.CurrentDomain.BaseDirectory);
            app.SetHomePath(home);
            using (FormSplash splash = new FormSplash { AppManager = app, StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            return app;
        }

        [Fact]
        public void Every_shipped_component_and_menu_item_is_created_with_its_settings()
        {
            GingerAppManager app = Load();
            foreach (ConfigGingerComponent c in app.ConfigManager.Components.GetItems())
            {
                Assert.True(app.CreateComponent(c.ID) != null, c.DisplayName);
            }
            foreach (ConfigMenuItem m in app.ConfigManager.MenuItems.GetItems().Where(m => m.ComponentID != 0))
            {
                if (m.Action == MenuActionType.executeComponentMethod)
                {
                    IGingerComponent c = app.CreateComponent(m.ComponentID);
                    Assert.True(c != null && (m.MethodName == null || c.GetType().GetMethod(m.MethodName) != null), m.DisplayName);
                }
                else if (m.Action == MenuActionType.viewController)
                {
                    Assert.True(app.GetDataController(m.ComponentID, new GingerContext()) != null, m.DisplayName);
                }
                else
                {
                    Assert.Equal(MenuActionType.createNewDocument, m.Action);
                    Assert.True(app.DocumentCreateEmpty(m.ComponentID).SetAppManager(app, app.ConfigManager.Documents.Find(m.ComponentID)), m.DisplayName);
                }
            }
        }

        [Fact]
        public void Csv_export_menu_item_writes_the_goods_into_the_home_folder()
        {
            GingerAppManager app = Load();
            GingerContext goods = new GingerContext("Name", "Мыло");
            goods.Add("Price", 10m);
            goods.Add("Quant", 3);
            Assert.True(app.ExecuteCommand(12, goods));
            app.ConfigMenuExec(app.ConfigManager.MenuItems.GetItems().Single(m => m.DisplayName == "Товары в CSV"));
            Assert.Equal("ID;Name;Price;Quant\r\n1;Мыло;10;3", File.ReadAllText(Path.Combine(app.HomePath, "Goods.csv")));
        }
    }
}
