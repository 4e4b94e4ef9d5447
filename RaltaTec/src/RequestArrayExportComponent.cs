/*
 * Gathers supplier-order documents from a configured select command, lets AppManager.SelectObjects
 * pick among them, and runs a configured export component once for each picked document. Execute
 * turns each row of the returned DataTable into a RequestDocItem through ParseDataRow.
 * ParseDataRow splits off the key column as DocID and joins the other columns into DocName for
 * display. Each picked item goes to AppManager.ExecuteComponentByDocument together with
 * RequestDocumentTypeID, RequestExportComponentID and RequestExportMethod. Progress is reported
 * per item, each outcome is written to the log, and the log is shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDisplayName ("Экспорт заказов поставщику по списку")]
    [ConfigDescription("Компонент отправки по почте массива 'Заказ поставщику'")]
    public class RequestArrayExportComponent : GingerComponentBase, IGingerExecutableComponent
    {

        #region Вспомогательные классы
        /// <summary>
        /// Display item for one document row: DocID carries the value of the key column, and
        /// DocName is a readable label built from all the other columns.
        /// </summary>
        public class RequestDocItem
        {
            /// <summary>
            /// Returns false and leaves the item unset when keyField is not a column of the row's
            /// table, and Execute drops such items. Example: with columns DocID, Number and
            /// Supplier, key DocID and row (5, "N12", "S1"), DocID becomes 5 and DocName becomes
            /// "N12 S1".
            /// </summary>
            public bool ParseDataRow(DataRow row, string keyField)
            {
                int index = row.Table.Columns.IndexOf(keyField);
                if (index < 0) return false;

                DocID = row[index];

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < row.Table.Columns.Count; i++)
                {
                    if (i == index) continue;
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(row[i]);
                }

                DocName = sb.ToString();
                // DBNull cells append nothing, so a row whose other cells are all empty yields
                // only spaces and falls back to the key value as its name.
                if (string.IsNullOrWhiteSpace(DocName)) DocName = DocID.ValueToString();

                return true;
            }
            public object DocID { get; set; }
            public string DocName { get; set; }
        }
        #endregion

        private OfferServiceBase _offerService;

        #region Конфигурирование
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(RequestExportComponent))]
        public int RequestExportComponentID { get; set; }

        /// <summary>
        /// The default value matches the name of RequestExportComponent.ExecuteSilent.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue ("ExecuteSilent")]
        public string RequestExportMethod { get; set; }


        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        public int SelectRequestDocsCommandID { get; set; }

        /// <summary>
        /// Names the column of the select result that holds the document key; when the result has
        /// no such column, every row is skipped.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue ("DocID")]
        public string FieldRequestDocID { get; set; }

        [Configurable(typeof(ConfigDocument))]
        public int RequestDocumentTypeID { get; set; }

        #endregion

        #region Реализация IGingerComponent
        protected override bool InitInstanceProperties()
        {
            // Initialisation fails when the configured service does not resolve to an
            // OfferServiceBase.
            _offerService = AppManager.GetService(OfferServiceID) as OfferServiceBase;
            if (_offerService == null) return false;
            return true;
        }
        #endregion

        #region Реализация IGingerExecutableComponent

        /// <summary>
        /// Контекст выполнения документа (устанавливается ли команда выполняется)
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }
        private GingerContext _execContext = new GingerContext();


        /// <summary>
        /// Результат выполнения документа
        /// </summary>
        public bool ExecuteResult
        {
            get;
            private set;
        }
                

        /// <summary>
        /// Выполнение компонента
        /// </summary>
        public void Execute ()
        {
            // Reset first, so every early return below leaves the component reporting failure.
            ExecuteResult = false;

            DataTable lst = AppManager.ExecuteSelectCommand(this.SelectRequestDocsCommandID, this.ExecuteContext);
            if (lst == null)
            {
                AppManager.SendMessage("Не удалось полчить список для отправки", GetDisplayName(), MessageLevel.warning);
                return;
            }
            if (lst.Rows.Count == 0)
            {
                // An empty result is reported as a plain message rather than a warning, and the
                // table is released before returning.
                AppManager.SendMessage("Нет документов для отправки", GetDisplayName());
                lst.Dispose();
                return;
            }

            List<RequestDocItem> itemList = new List<RequestDocItem>();
            
            for (int i = 0; i < lst.Rows.Count;i++)
            {
                RequestDocItem item = new RequestDocItem();
                if (item.ParseDataRow(lst.Rows[i], FieldRequestDocID))
                {
                    itemList.Add(item);
                }
            }
            // After parsing, only itemList is used, so the table is emptied and disposed before
            // the selection step.
            DataUtils.EmptyDataTable(lst);
            lst.Dispose();

            

            object[] sel;
            // When SelectObjects returns false, nothing is sent and ExecuteResult stays false.
            if (!AppManager.SelectObjects(itemList.ToArray(), new SelectingViewModel(typeof(RequestDocItem), "DocName"), out sel, itemList.ToArray ()))
            {
                return;
            }

            // The total is one more than the item count and the steps start at 1. With 3 picked
            // items the total is 4, and steps 1, 2 and 3 are each reported before their item is
            // sent.
            AppManager.SendProgressStart("Рассылка заказов", sel.Length + 1, false);
            int progress = 1;

            foreach (object o in sel)
            {
                AppManager.SendProgressStep(progress);
                RequestDocItem item = o as RequestDocItem;

                // A failed send is logged as an error and the loop moves on, so one failure does
                // not stop the remaining orders.
                if (AppManager.ExecuteComponentByDocument(RequestDocumentTypeID, item.DocID, this.RequestExportComponentID, RequestExportMethod))
                {
                    AppManager.SendMessageToLog("Заказ отправлен", item.DocName);
                }
                else
                {
                    AppManager.SendMessageToLog("Заказ НЕ отправлен", item.DocName, MessageLevel.error);
                }
                progress++;
            }

            AppManager.SendProgressEnd();
            AppManager.ShowLog(false, VisualElementLocation.SizeToContent);
            // True means the loop finished, not that every order went out; the outcome for each
            // item is only in the log.
            ExecuteResult = true;            

        }
        #endregion
    }
}
