/*
 * Declares two configuration contracts. The first is a read-only descriptor of a controller: its
 * ID, select command, load model, category and texts. The second is an adapter that turns a
 * configuration DataSet into scripts, runs a script and saves the DataSet's changes, each step
 * reporting success as a bool.
 */
using System.Data;

namespace GingerCore.Config
{
    public interface IConfigController
    {
        int ID { get; }
        int CommandSelectID { get; }
        DataLoadModel LoadModel { get; }
        ControllerType Category { get; }
        string DisplayName { get; }
        string Description { get; }
    }

    public interface IConfigDataAdapter
    {
        GingerAppManager AppManager { get; set; }
        string[] GetConfigScripts(DataSet configDataSet);
        bool ExecuteScript(string script);
        bool SaveChanges(DataSet configDataSet);
    }
}
