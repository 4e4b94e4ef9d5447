/*
 * Starts the application and prepares a shared GingerAppManager before any window is shown. A
 * portable.txt file beside the executable selects the home folder. That folder holds the ini
 * options and the persistent workstation ID. The splash dialog must return OK before the main form
 * is created, bound to the manager and run. An optional start script runs in between, and the
 * error log opens if loading logged errors.
 */
using GingerCore;
using GingerWinForms;
using System;
using System.Windows.Forms;
using RaltaTec;
using System.IO;
using GingerPM.Properties;

namespace GingerPM
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            GingerAppManager appManager = new GingerAppManager();

            appManager.SetBinPath(Application.StartupPath);

            appManager.ApplicationVariables.Add("AppVersion", Application.ProductVersion);
            appManager.ApplicationVariables.Add("AppProductName", Application.ProductName);
            String homePath;

            // Check if the PortableGinger file exists
            if (System.IO.File.Exists(Path.Combine(Application.StartupPath, "portable.txt")))
            {
                homePath = Path.Combine(Application.StartupPath, "Home");
                MobilePMUtils.SetMobilePMGingerAppType(appManager, MobilePMGingerAppType.USB);
            }
            else
            {
                homePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName);
                MobilePMUtils.SetMobilePMGingerAppType(appManager, MobilePMGingerAppType.PC_INSTALLATION);
            }

            if (!Directory.Exists(homePath))
            {
                try
                {
                    Directory.CreateDirectory(homePath);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Resources.strErrorCreateHomePath, ex.Message), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Without a home folder nothing else can be stored, so startup ends after the
                    // message.
                    return;
                }
            }

            appManager.SetHomePath(homePath);

            // Get ini settings
            GingerStartupOptions startupOptions = new GingerStartupOptions();
            // The ini is read from the chosen home folder, so the portable and per-user setups
            // each keep their own options.
            string startupFileName = Path.Combine(appManager.HomePath, GingerStartupOptions.FILE_NAME);
            startupOptions.LoadOptions(startupFileName);

            // Windows Forms requires these rendering settings before any window is created, so
            // they come before the splash.
            if (startupOptions.UseApplicationVisualStyles)
            {
                Application.EnableVisualStyles();
            }
            Application.SetCompatibleTextRenderingDefault(false);

            //while splash is shown we show loading images
            appManager.SetLoadingStatus(true);

            appManager.SetWorkstationName(Environment.MachineName);

            string workstationIdFile = "WorkstationID.txt";
            workstationIdFile = Path.Combine(homePath, workstationIdFile);
            // The ID is created once with NewID and then reused from the file on every later
            // start. The file text is passed on exactly as stored, and a write failure here is not
            // caught.
            if (File.Exists(workstationIdFile))
            {
                appManager.SetWorkstationID(File.ReadAllText(workstationIdFile));
            }
            else
            {
                string newValue = appManager.NewID().ToString();
                File.WriteAllText(workstationIdFile, newValue);
                appManager.SetWorkstationID(newValue);
            }

            using (FormSplash f = new FormSplash())
            {
                f.StartOptions = startupOptions;
                f.AppManager = appManager;
                // The stored account is read before the dialog opens. Any result other than OK
                // ends the program without a main window.
                f.ReadStoredAccount();
                if (f.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            IVisualMainObject mainForm = null;

            // Needed when starting PM standalone
            if (!string.IsNullOrEmpty(appManager.ConfigManager.VisualMainObjectType))
            {
                // The as cast gives null if the created object isn't an IVisualMainObject, which
                // falls through to the default GingerMainForm.
                mainForm = appManager.Factory.CreateObject(appManager.ConfigManager.VisualMainObjectType) as IVisualMainObject;
            }
            if (mainForm == null)
            {
                mainForm = new GingerMainForm();
            }


            mainForm.AppManager = appManager;

            // A StartScriptID of 0 means no start script.
            if (appManager.ConfigManager.StartScriptID != 0)
            {
                appManager.ExecuteScript(appManager.ConfigManager.StartScriptID, null);
            }


            //solution is loaded - we can hide loading and continue
            appManager.SetLoadingStatus(false);

            //if there were any errors during loading we show the log
            if (appManager.GetLogErrorsCount() > 0)
            {
                appManager.ShowLog(true, VisualElementLocation.CenterScreen);
            }

            // Pending messages are processed first, then the message loop runs until the main form
            // closes.
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.Run(mainForm as Form);
        }
    }
}
