/*
 * Offer service variant that can hand row writing and source-file storage to separately configured
 * components. With PostRowsComponentID at 0, it uses the base row writing. Otherwise it copies the
 * document rows into a DataTable, passes it to an upsert component through that component's
 * execute context, then reloads the rows from the database and rebuilds the index. Source files
 * are saved and read through an IOfferSourceManager component when one is configured.
 */
using GingerCore;
using GingerCore.Config;
using System.Data;
using System.Data.SqlClient;

namespace RaltaTec
{
    /// <summary>
    /// Сервис предложений с вызовом доп команд для записи и исполнения
    /// </summary>
    public class OfferServiceDBLight : OfferServiceDB
    {  
        #region Конфигурируемые свойства

        /// <summary>
        /// A value of 0 means no component is configured, and the base behaviour applies.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        public int PostRowsComponentID { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IOfferSourceManager))]
        public int SourceManagerComponentID { get; set; }

        #endregion

        protected override bool PostDocummentRowsToDB(IOfferDocument document)
        {
            if (PostRowsComponentID == 0)
                return base.PostDocummentRowsToDB(document);
            UpsetFromDataTableComponent postComp = AppManager.CreateComponent(PostRowsComponentID) as UpsetFromDataTableComponent;
            // An id that yields no component of the expected type returns false before any data is
            // built or the wait display starts.
            if (postComp == null)
                return false;
            bool result = false;
            // Tells the upsert which field is the key and which context entry holds the table. The
            // table is added below under that same name.
            postComp.KeyValueField = this.FieldNameRowID;
            postComp.SourceTableName = "OfferRows";
            AppManager.WaitBegin("Создание таблицы импорта '" + document.PartnerName + "'");
            using (DataTable importTable = new DataTable(postComp.SourceTableName))
            {
                importTable.Columns.Add(FieldNameNativeID); // key
                importTable.Columns.Add(FieldNameNativeName);
                importTable.Columns.Add(FieldNameNativePrice, typeof(decimal));
                importTable.Columns.Add(FieldNamePrice, typeof(decimal));
                importTable.Columns.Add(FieldNameBarCode);
                importTable.Columns.Add(FieldNameComment);
                importTable.Columns.Add(FieldNameSourceTableName);
                importTable.Columns.Add(FieldNameSourceTableIndex);
                importTable.Columns.Add(FieldNameSourceRowIndex);
                importTable.Columns.Add(FieldNameSourceOrderColumnIndex);
                importTable.Columns.Add(FieldNameDocID);
                // Copies every document row into one table row, with a constant source table name
                // and order column index and the document id repeated on each row.
                for (int i = 0; i < document.Rows.Count; i++)
                {
                    DataRow row = importTable.NewRow();
                    row[FieldNameNativeID] = document.Rows[i].NativeID;
                    row[FieldNameNativeName] = document.Rows[i].NativeName;
                    row[FieldNameNativePrice] = document.Rows[i].NativePrice;
                    row[FieldNamePrice] = document.Rows[i].Price;
                    row[FieldNameBarCode] = document.Rows[i].BarCode;
                    row[FieldNameComment] = document.Rows[i].Comment;
                    row[FieldNameSourceTableName] = "";
                    row[FieldNameSourceTableIndex] = document.Rows[i].SourceTableIndex;
                    row[FieldNameSourceRowIndex] = document.Rows[i].SourceRowIndex;
                    row[FieldNameSourceOrderColumnIndex] = -1;
                    row[FieldNameDocID] = document.DocumentID;
                    importTable.Rows.Add(row);
                }
                // Marks all rows unchanged before the table is handed over.
                importTable.AcceptChanges();
                AppManager.WaitUpdate("Запись данных '" + document.PartnerName + "'");
                postComp.ExecuteContext.Add(postComp.SourceTableName, importTable);
                // The document id also goes into the context separately, so the component can
                // scope its work to this document.
                postComp.ExecuteContext.Add(FieldNameDocID, document.DocumentID);
                postComp.Execute();
                result = postComp.ExecuteResult;
                // The rows are emptied after the component has run, and the using block then
                // disposes the table.
                DataUtils.EmptyDataTable(importTable);
            }
            AppManager.WaitUpdate("Загрузка новых данных");
            // The rows are reloaded even when the upsert failed, so the document reflects the
            // database contents. The index is rebuilt after the reload so it matches the new rows.
            LoadDocumentRowsFromDB(document);
            AppManager.WaitUpdate("Перестроение индексов");      
            document.ResetIndex();
            AppManager.WaitEnd();
            return result;
        }

        /// <summary>
        /// Unlike GetDocumentSource, this method has no base fallback: without a usable source
        /// manager it returns false.
        /// </summary>
        public override bool SaveDocumentSource(IOfferDocument doc, string sourceFileName)
        {
            if (SourceManagerComponentID == 0)
                return false;
            IOfferSourceManager sourceManager = AppManager.CreateComponent(SourceManagerComponentID) as IOfferSourceManager;
            if (sourceManager == null)
                return false;
            return sourceManager.SaveSource(sourceFileName, doc);
        }

        /// <summary>
        /// Falls back to the base source when no manager is configured or the id does not yield an
        /// IOfferSourceManager.
        /// </summary>
        public override byte[] GetDocumentSource(IOfferDocument doc)
        {
            if (SourceManagerComponentID == 0)
                return base.GetDocumentSource(doc);
            IOfferSourceManager sourceManager = AppManager.CreateComponent(SourceManagerComponentID) as IOfferSourceManager;
            if (sourceManager == null)
                return base.GetDocumentSource(doc);
            return sourceManager.GetSourceBytes(doc);
        }
    }
}
