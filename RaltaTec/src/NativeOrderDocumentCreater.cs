/*
 * Turns the ordered rows of an offer document into rows of a newly produced order document.
 * SetDocument stores the source offer. Execute then has the application manager produce an order
 * document through a dialog. It fills a DataTable with one row per ordered offer row, using column
 * names taken from configuration, and passes that table to a configured command. An optional
 * script runs afterwards, and the order document is shown when the command succeeded and
 * OpenOrderDocumentAfter is set.
 */
using GingerCore;
using System.Data;
using Config = GingerCore.Config;

namespace RaltaTec
{
    public class NativeOrderDocumentCreater : GingerComponentBase, IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Source document set by SetDocument; it stays null until an OfferDocumentDB is supplied,
        /// and Execute does nothing while it is null.
        /// </summary>
        private IGingerDocument _document = null;
        /// <summary>
        /// Order document produced by the latest Execute; it is the one shown at the end when
        /// requested.
        /// </summary>
        private IGingerDocument _orderDocument;
        private readonly GingerContext _executeContext = new GingerContext();

        [Config.Configurable(typeof(Config.ConfigCommand))] public int AddOrderRowCommandID { get; set; }

        [Config.Configurable]
        public string ImportNativeNameFieldName { get; set; }
        [Config.Configurable]
        public string ImportQuantatyFieldName { get; set; }
        [Config.Configurable]
        public string ImportPriceFieldName { get; set; }
        [Config.Configurable]
        public string ImportDocumentFieldName { get; set; }

        [Config.Configurable(typeof(Config.ConfigService))] public int OfferServiceID { get; set; }

        [Config.Configurable(typeof(Config.ConfigDocument))] public int NativeOrderDocumentTypeID { get; set; }
        [Config.Configurable] public bool OpenOrderDocumentAfter { get; set; }
        [Config.Configurable(typeof(Config.ConfigScript))] public int ScriptAfterExecute { get; set; }
        [Config.Configurable, PropertyDefaultValue(false)] public bool LockOnRegistered { get; set; }
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        public bool ExecuteResult { get; private set; }

        public IGingerDocument Document
        {
            get { return _document; }
        }

        public void Execute()
        {
            // Reset first so that a missing source or an unproduced order document leaves the
            // result false.
            ExecuteResult = false;
            if (Document == null) return;
            // The order document is produced with the source document's values context; when none
            // is produced the import is skipped but the script below still runs.
            _orderDocument = AppManager.DocumentProduceWithDialog(NativeOrderDocumentTypeID, ((IDataSingleController)Document).ValuesController.GetContext());
            if (_orderDocument != null)
            {
                DataTable importTable = new DataTable();
                importTable.Columns.Add(ImportNativeNameFieldName, typeof(string));
                importTable.Columns.Add(ImportQuantatyFieldName, typeof(int));
                importTable.Columns.Add(ImportPriceFieldName, typeof(decimal));
                // Every row carries the new order document's ID in the column named by
                // ImportDocumentFieldName.
                importTable.Columns.Add(ImportDocumentFieldName, typeof(int));
                var rows = ((OfferDocumentDB)Document).GetOrderedRows();
                for (int i = 0; i < rows.Count; i++)
                {
                    DataRow newRow = importTable.NewRow();
                    newRow[ImportNativeNameFieldName] = rows[i].NativeName;
                    // The quantity comes from GetOrdered on the offer document, not from the row
                    // itself.
                    newRow[ImportQuantatyFieldName] = ((OfferDocumentDB)Document).GetOrdered(rows[i]);
                    newRow[ImportPriceFieldName] = rows[i].NativePrice;
                    newRow[ImportDocumentFieldName] = _orderDocument.DocumentID;
                    importTable.Rows.Add(newRow);
                }
                // Marks the added rows as unchanged before the table is passed to the command.
                importTable.AcceptChanges();
                ExecuteResult = AppManager.ExecuteCommand(AddOrderRowCommandID, importTable);
                DataUtils.EmptyDataTable(importTable);
            }
            // Runs whenever a script is configured, even if no order document was produced or the
            // command failed; zero means no script.
            if (ScriptAfterExecute != 0)
                AppManager.ExecuteScript(ScriptAfterExecute, null);

            if (ExecuteResult == true && OpenOrderDocumentAfter == true)
                this.AppManager.ShowDocument(_orderDocument);
        }
        /// <summary>
        /// Anything other than an OfferDocumentDB clears the source, which Execute later casts to
        /// OfferDocumentDB.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            if (!(value is OfferDocumentDB))
                _document = null;
            else
                _document = (OfferDocumentDB)value;
        }
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
