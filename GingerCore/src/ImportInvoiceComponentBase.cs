/*
 * Creates one document and posts the rows of RowsTable into it. InitInstanceProperties must
 * succeed first: it creates an empty document of DocumentTypeID, resolves the posting command and
 * gets the header value controller. Execute creates the document from the header values and stamps
 * its DocumentID into every row. It then runs the posting command per row on one connection and
 * optionally a notice command for each posted row. Posted rows are removed, and failed rows keep
 * their message in RowError, so ExecuteResult is true only when every row was posted.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;

namespace GingerCore
{
    public class ImportInvoiceComponentBase : GingerComponentBase
    {
        ValueControllerSet _headValuesController;
        IGingerDocument _document;
        ConfigCommand _commandPostRows;

        public GingerContext ExecuteContext { get { return _executeContext; } }
        [Configurable]
        [PropertyDisplayName("Тип документа")]
        public int DocumentTypeID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.insert, CommandMethod.execute)]
        [PropertyDisplayName("Команда - добавить запись")]
        public int PostRowsCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда - отметка добавления записи")]
        public int NoticeCommandID { get; set; }

        /// <summary>
        /// Column that receives the document ID; it is added when RowsTable lacks it.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр записей - DocumentID")]
        [PropertyDefaultValue("DocID")]
        [PropertyDescription("Имя параметра в команде добавления записей без @")]
        public string FieldNameDocumentID { get; set; }

        public DataTable RowsTable { get; set; }
        GingerContext _executeContext = new GingerContext();
        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            ExecuteResult = false;
            // An empty table leaves ExecuteResult false and creates no document.
            if (RowsTable.Rows.Count==0)
            {
                return;
            }
            // If the document cannot be created, the run ends before any row is touched.
            if (!_document.New(_headValuesController.GetContext()))
            {
                return;
            }
            int docIndex = RowsTable.Columns.IndexOf(FieldNameDocumentID); 
            if (docIndex < 0)
            {
                DataColumn dc = RowsTable.Columns.Add(FieldNameDocumentID);
                docIndex = RowsTable.Columns.IndexOf(dc);
            }
            for (int i = 0; i < RowsTable.Rows.Count; i++)
            {
                RowsTable.Rows[i][docIndex] = _document.DocumentID;
            }
            RowsTable.AcceptChanges();

            List<DataRow> goodRows = new List<DataRow>();
            // One connection serves every posting command. A failed Open is reported as critical
            // and ends the run after the document was created and the rows stamped.
            using(IDbConnection cn = this.AppManager.GetDataConnector(_commandPostRows).GetConnection())
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                    return;
                }
                for (int i = 0; i < RowsTable.Rows.Count; i++)
                {
                    try
                    {
                        // Each row is the command context. A failing row records the message in
                        // RowError and is skipped, so one bad row does not stop the rest.
                        AppManager.ExecuteCommand(_commandPostRows.ID, new GingerContext(RowsTable.Rows[i]), cn);
                    }
                    catch (Exception ex)
                    {
                        RowsTable.Rows[i].RowError = ex.Message;
                        continue;
                    }
                    goodRows.Add(RowsTable.Rows[i]);
                }
            }
            // The notice step is optional and runs only for posted rows; its failures are warnings
            // and do not change ExecuteResult.
            if (this.AppManager.ConfigManager.Commands.Exists(NoticeCommandID))
            {
                using (IDbConnection cn = this.AppManager.GetDataConnector(this.AppManager.ConfigManager.Commands.Find(NoticeCommandID)).GetConnection())
                {
                    bool connectionSuccessfull = true;
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.warning);
                        connectionSuccessfull = false;
                    }

                    if (connectionSuccessfull)
                    {
                        foreach (DataRow dr in goodRows)
                        {
                            try
                            {
                                AppManager.ExecuteCommand(NoticeCommandID, new GingerContext(dr), cn);
                            }
                            catch (Exception ex)
                            {
                                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.warning);
                            }
                        }
                    }
                }
            }

            foreach (DataRow dr in goodRows)
            {
                dr.Delete();
            }
            goodRows.Clear();
            // Deleted rows stay marked until AcceptChanges removes them, so the count below
            // includes only failed rows.
            RowsTable.AcceptChanges();
            if (RowsTable.Rows.Count == 0)
            {
                ExecuteResult = true;
            }
        }

        /// <summary>
        /// False when the document type or the posting command cannot be resolved; Execute uses
        /// both fields without checking them.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            _document = AppManager.DocumentCreateEmpty(DocumentTypeID);
            if (_document == null)
                return false;
            _commandPostRows = AppManager.ConfigManager.Commands.Find(PostRowsCommandID);
            if (_commandPostRows == null)
                return false;
            _headValuesController = _document.GetNewTitleValuesController();

            return true;
        }
    }
}
