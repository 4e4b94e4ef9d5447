/*
 * Writes computed prices from a SelfOfferRowList to the database through a buffer table, then
 * optionally runs another component. Export runs the configured steps in a fixed order: clear the
 * buffer, insert one row per list entry with the product ID as a string and the price as a
 * decimal, and update prices from the buffer. Then, if ExportComponentID names a defined
 * component, it creates and executes that component. The first failing step returns false and
 * skips the rest. Saving to a file is not supported.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System.Windows.Forms;
using System.Data;

namespace PMLibWinForms
{
    [ConfigDescription("Записывает расчетные цены в БД через буферную таблицу")]
    public class SelfOfferPriceWriterComponent : GingerComponentBase, ISelfOfferExporterFile
    {
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteNonQuery)]
        public int UpdatePricesFromBufferCommand
        { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteInsert)]
        public int PostRowsToBufferCommand
        { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteNonQuery)]
        public int ClearBufferCommand
        { get; set; }

        [Configurable]
        public string FieldNameBufferProductID
        { get; set; }

        [Configurable]
        public string FieldNameBufferPrice
        { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        public int ExportComponentID
        { get; set; }

        public bool Export(SelfOfferRowList lst)
        {
            // Runs with an empty GingerContext, so the clear command gets no parameters from the
            // document.
            if (!AppManager.ExecuteCommand(ClearBufferCommand, new GingerContext()))
                return false;

            // подготовка списка для записи в буферную таблицу

            DataTable dt = new DataTable();
            // The column names come from config, but rows are filled by position, so product ID
            // must stay column 0 and price column 1.
            dt.Columns.Add(FieldNameBufferProductID, typeof(string));
            dt.Columns.Add(FieldNameBufferPrice, typeof(decimal));
            for (int i = 0; i < lst.Count; i++)
            {
                DataRow row = dt.NewRow();
                row[0] = lst[i].ProductID;
                row[1] = lst[i].Price;
                dt.Rows.Add(row);
            }
            // Marks every row Unchanged before the table goes to the insert command.
            dt.AcceptChanges();
            
            if (!AppManager.ExecuteInsertCommand(this.PostRowsToBufferCommand, dt))
                return false;
            if (!AppManager.ExecuteCommand(UpdatePricesFromBufferCommand, new GingerContext()))
                return false;
            // Without a defined export component, the prices update alone counts as success. With
            // one, the result is that component's ExecuteResult, and the wait indicator closes in
            // finally even if Execute throws.
            if (AppManager.ConfigManager.IsDefinedComponent(ExportComponentID))
            {
                IGingerExecutableComponent component = this.AppManager.CreateComponent(ExportComponentID) as IGingerExecutableComponent;
                if (component == null)
                    return false;
                AppManager.WaitBegin("Выполняется " + component.GetDisplayName());
                try
                {
                    component.Execute();
                }
                finally
                {
                    AppManager.WaitEnd();
                }
                return component.ExecuteResult;
            }
            return true;
        }

        public bool SaveFile(SelfOfferRowList lst, string fielName)
        {
            AppManager.SendMessage("Not supported", GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        /// <summary>
        /// Instance setup fails only when the post-to-buffer command is undefined; the clear and
        /// update commands are not checked here.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ConfigManager.IsDefinedCommand(PostRowsToBufferCommand))
                return false;
            return true;
        }
    }
}
