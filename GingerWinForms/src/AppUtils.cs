using System.Drawing;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Stores and restores a form's bounds in the settings under the form's name.
    /// </summary>
    public static class AppUtils
    {
        public static void FormSettingSave(Form f, SettingsManager settings)
        {
            Rectangle r = f.WindowState == FormWindowState.Normal ? f.Bounds : f.RestoreBounds;
            settings.SettingFormStore(new SettingForm { FormName = f.Name, Left = r.Left, Top = r.Top, Width = r.Width, Height = r.Height });
        }

        public static void FormSettingRestore(Form f, SettingsManager settings, Screen screen)
        {
            SettingForm sf = new SettingForm { FormName = f.Name, Left = f.Left, Top = f.Top, Width = f.Width, Height = f.Height };
            settings.SettingFormRestore(sf);
            Rectangle r = new Rectangle(sf.Left, sf.Top, sf.Width, sf.Height);
            // a form stored on another screen keeps its default place
            if (!screen.WorkingArea.Contains(r.Location))
            {
                f.Size = r.Size;
                return;
            }
            f.StartPosition = FormStartPosition.Manual;
            f.Bounds = r;
        }
    }
}
