/*
 * Tests the splash start and the shell that share one GingerAppManager. NewApp writes the
 * stored-account file into the home folder before the manager exists; each line is one source
 * record whose fields are joined by "|||". Home gives a fresh temp path, and Shipped points at the
 * configuration file beside the test binaries. The tests check three things: a login leaves the
 * other stored sources untouched, the configurator saves into the project file it loaded, and a
 * rejected password against an OnlineServer fixture is shown on the splash.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using RaltaTec.Tests;
using Xunit;

namespace GingerPM.Tests
{
    // The start (splash) and the shell as the program joins them.
    public class SplashAndConfiguratorTests
    {
        /// <summary>
        /// The lines are written as given, so the splash later reads exactly these records. The
        /// folder is created here because Home only builds a path.
        /// </summary>
        internal static GingerAppManager NewApp(string home, params string[] userLines)
        {
            Directory.CreateDirectory(home);
            File.WriteAllLines(Path.Combine(home, GingerAppManager.FILE_USER), userLines);
            GingerAppManager app = new GingerAppManager();
            app.SetBinPath(AppDomain.CurrentDomain.BaseDirectory);
            app.SetHomePath(home);
            return app;
        }

        /// <summary>
        /// Returns a fresh path but does not create the folder; NewApp does that.
        /// </summary>
        internal static string Home()
        {
            return Path.Combine(Path.GetTempPath(), "gpm-" + Path.GetRandomFileName());
        }

        static string Shipped()
        {
            // FILE_CONFIGURATION resolved against the test binaries' folder, where the shipped
            // configuration lies.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FormSplash.FILE_CONFIGURATION);
        }

        [Fact]
        public void Login_keeps_the_other_stored_sources()
        {
            string home = Home();
            // Two records that differ only in their first two fields; both point at the shipped
            // configuration and the same home.
            string[] lines = { "Первая|||x|||fileProject|||" + Shipped() + "|||" + home + "|||True", "Вторая|||y|||fileProject|||" + Shipped() + "|||" + home + "|||True" };
            using (FormSplash splash = new FormSplash { AppManager = NewApp(home, lines), StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            // After a successful login the file must be unchanged line for line: both records are
            // still there and still in order.
            Assert.Equal(lines, File.ReadAllLines(Path.Combine(home, GingerAppManager.FILE_USER)));
        }

        [Fact]
        public void Configurator_saves_into_the_loaded_project_file()
        {
            string home = Home();
            string project = Path.Combine(home, "project.xml");
            // The record's path field is the project file, which is filled from the shipped
            // configuration before loading.
            GingerAppManager app = NewApp(home, "Проект|||x|||fileProject|||" + project + "|||" + home + "|||True");
            File.Copy(Shipped(), project);
            using (FormSplash splash = new FormSplash { AppManager = app, StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            // The project file is deleted after loading, so the final assertion can pass only if
            // saving writes it again.
            File.Delete(project);
            using (GingerWinForms.GingerMainForm main = new GingerWinForms.GingerMainForm { AppManager = app })
            using (Timer timer = new Timer { Interval = 100 })
            {
                // a save dialog, if one asks for a file name, is cancelled
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible)?.Close();
                timer.Start();
                // The menu item is built in code to call the manager's ShowConfigurator method,
                // the same route a configured menu item takes.
                app.ConfigMenuExec(new GingerCore.Config.ConfigMenuItem { Action = MenuActionType.executeAppMethod, MethodName = "ShowConfigurator" });
                // The configurator is found by its type name among the main-location elements;
                // Single fails unless there is exactly one.
                Control configurator = (Control)app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).Single(e => e.GetType().Name == "ConfiguratorControl");
                // Clicking the toolbar's "Сохранить" button runs the save; the timer above closes
                // any modal dialog it opens.
                configurator.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Сохранить").PerformClick();
            }
            Assert.True(File.Exists(project));
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one OnlineServer for the whole class and pass it to the
    /// constructor.
    /// </summary>
    public class SplashOnlineLoginTests : IClassFixture<OnlineServer>
    {
        readonly OnlineServer _server;

        public SplashOnlineLoginTests(OnlineServer server)
        {
            _server = server;
        }

        [Fact]
        public void Online_login_with_a_wrong_password_is_reported_on_the_splash()
        {
            string home = SplashAndConfiguratorTests.Home();
            // The record names the online source type, the fixture's address as its path, and
            // False in its last field.
            GingerAppManager app = SplashAndConfiguratorTests.NewApp(home, "ZenlaTo Online|||Стенд|||zenlatoOnline|||" + _server.Adress + "|||" + home + "|||False");
            using (FormSplash splash = new FormSplash { AppManager = app, StartOptions = new GingerStartupOptions() })
            using (Timer timer = new Timer { Interval = 100 })
            {
                splash.ReadStoredAccount();
                timer.Tick += (s, e) =>
                {
                    // The login window is found by its caption "Авторизация"; until it is visible
                    // each tick returns at once.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == "Авторизация" && x.Visible);
                    if (f == null)
                        return;
                    timer.Stop();
                    // Grid rows 1 and 2 carry the value controllers for the login and the
                    // password, which are filled through their Tag.
                    DataGridView grid = f.Controls.OfType<DataGridView>().Single();
                    ((ValueController)grid.Rows[1].Tag).Value = "demo";
                    ((ValueController)grid.Rows[2].Tag).Value = "wrong";
                    // The accept button submits the entered login and password.
                    f.AcceptButton.PerformClick();
                };
                timer.Start();
                // A rejected login makes LoadConfiguration return false, and the splash's only
                // label must show LOGIN_FAILED_MESSAGE.
                Assert.False(splash.LoadConfiguration());
                Assert.Equal(MobilePMAccount.LOGIN_FAILED_MESSAGE, splash.Controls.OfType<Label>().Single().Text);
            }
        }
    }
}
