/*
 * Lets the user pick any file, copies it over a fixed name in the application home folder, then
 * reloads the configured data table controller so that it reads the new data.
 * InitInstanceProperties must succeed first, because Execute uses the controller it resolves.
 */
using GingerCore.Config;
using System;
using System.IO;

namespace GingerCore
{
    [ConfigDescription("Копирует файл с данными для контроллера в домашнюю папку + TargetFielName. Затем перегружает контроллер")]
    public class FileSourceUpdaterComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private IDataTableController _controller;

        private GingerContext _context = new GingerContext();

        [Configurable(typeof(ConfigDataTableController))]
        public int DataTableControllerID { get; set; }

        [Configurable]
        public string TargetFileName { get; set; }

        public GingerContext ExecuteContext
        {
            get { return _context; }
        }

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            ExecuteResult = false;
            // File name generation
            string outFile = Path.Combine(AppManager.HomePath, TargetFileName);
            // When the user cancels the file dialog nothing is copied, yet ExecuteResult still
            // ends true; only a failed copy leaves it false.
            if (AppManager.SelectFile("All files|*.*", out string inFile))
            {
                try
                {
                    // The true argument overwrites an existing target file.
                    File.Copy(inFile, outFile, true);
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                    return;
                }
                _controller.LoadData();
                AppManager.SendMessage("Данные обновлены", GetDisplayName(), MessageLevel.info, false, false);
            }
            ExecuteResult = true;
        }

        protected override bool InitInstanceProperties()
        {
            // A missing id, or a controller that does not implement IDataTableController, is
            // reported as a configuration error.
            _controller = AppManager.GetDataController(DataTableControllerID, null) as IDataTableController;
            if (_controller == null)
            {
                AppManager.SendConfigurationError("Controller with ID #" + DataTableControllerID.ToString() + " not found!");
                return false;
            }
            return true;
        }
    }
}
