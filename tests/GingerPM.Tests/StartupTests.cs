/*
 * Start-up tests through FormSplash with a manager that gets a home folder but no stored-account
 * line from the test. The first test loads the shipped configuration into an empty home and checks
 * that data.db appears and the main menu shows "Справочники". It then checks that a second manager
 * on the same home loads a configuration of the same name. The second test stores a record
 * pointing at a missing file and checks that the load fails and the file keeps its single line.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using Xunit;

namespace GingerPM.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Unlike SplashAndConfiguratorTests.NewApp, this writes no stored-account file, so the
        /// splash starts from whatever the home folder holds.
        /// </summary>
        static GingerAppManager NewApp(string home)
        {
            GingerAppManager app = new GingerAppManager();
            app.SetBinPath(System.AppDomain.CurrentDomain.BaseDirectory);
            app.SetHomePath(home);
            return app;
        }

        [Fact]
        public void Splash_loads_shipped_configuration_then_main_form_shows_its_menu()
        {
            string home = Path.Combine(Path.GetTempPath(), "gpm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            GingerAppManager app = NewApp(home);
            using (FormSplash splash = new FormSplash { AppManager = app, StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            Assert.True(File.Exists(Path.Combine(home, "data.db")));

            using (GingerMainForm main = new GingerMainForm())
            {
                // The menu is read right after this assignment, so assigning AppManager must be
                // what builds it.
                main.AppManager = app;
                Assert.Contains(main.MainMenuStrip.Items.Cast<ToolStripItem>(), i => i.Text == "Справочники");
            }

            // a second start offers the stored source first
            GingerAppManager again = NewApp(home);
            using (FormSplash splash = new FormSplash { AppManager = again, StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            // Matching configuration names show the second start loaded the source the first one
            // stored.
            Assert.Equal(app.ConfigManager.ConfigurationName, again.ConfigManager.ConfigurationName);
        }

        [Fact]
        public void Splash_fails_on_a_missing_configuration_file_and_stores_nothing()
        {
            string home = Path.Combine(Path.GetTempPath(), "gpm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            // One record without a trailing line break, pointing at a file that does not exist.
            File.WriteAllText(Path.Combine(home, GingerAppManager.FILE_USER), "Нет|||x|||fileProject|||" + Path.Combine(home, "none.xml") + "|||" + home + "|||True");
            using (FormSplash splash = new FormSplash { AppManager = NewApp(home), StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.False(splash.LoadConfiguration());
            }
            // The failed load must add no record: the file still has exactly one line.
            Assert.Single(File.ReadAllLines(Path.Combine(home, GingerAppManager.FILE_USER)));
        }
    }
}
