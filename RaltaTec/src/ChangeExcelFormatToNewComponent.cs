/*
 * Asks the user to pick an .xls file and converts it with PMUtils.ChangeExcelFormatNew, showing
 * the returned error text if the conversion fails.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    public class ChangeExcelFormatToNewComponent : GingerComponentBase, IGingerExecutableComponent
    {
        GingerContext _context = new GingerContext();
        
        public GingerContext ExecuteContext => _context;

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            // Reset first, so a cancelled file dialog leaves the result false; it becomes true
            // only after a successful conversion.
            ExecuteResult = false;
            if(AppManager.SelectFile("Excel file|*.xls", out string fileName))
            {
                if(!PMUtils.ChangeExcelFormatNew(fileName, out string error)) {
                    AppManager.SendMessage(error,GetDisplayName(), GingerCore.MessageLevel.MsgErr);
                    ExecuteResult = false;
                    return;
                }
                ExecuteResult = true;
            }
        }


        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
