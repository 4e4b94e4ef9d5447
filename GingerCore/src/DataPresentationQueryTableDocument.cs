/*
 * Extends the table query with an owning document. SetDocument reloads the query with the
 * document's value context and switches editing off for a read-only document. Every appended row
 * receives the document's key, and GetSelectContext falls back to an empty context while no
 * document is set.
 */
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Запрос к таблице БД для заданного документа
    /// </summary>
    [ConfigDisplayName("Запрос к БД из документа")]
    public class DataPresentationQueryTableDocument : DataPresentationQueryTable, IGingerDocumentComponent
    {
        #region IGingerDocumentChild Members

        /// <summary>
        /// Владелец документ
        /// </summary>
        public IGingerDocument Document
        {
            get;
            private set;
        }

        /// <summary>
        /// Установить документ-владельца
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            // документ, владелец контроллера
            Document = value;
            // A null document stops here, so no reload happens and Document stays null.
            if (Document == null)
            {
                return;
            }
            if (Document.IsReadOnly())
            {
                // Editing is turned off and the inplace editors are relinked before the reload, so
                // the reloaded data is shown read-only.
                _allowEdit = false;
                LinkInplaceEditors();
            }
            // выборка для представления в дополнение к созданному запросу
            ReloadSource(GetSelectContext());
        }
        #endregion IGingerDocumentChild Members

        #region IGingerCollectionHelper Members

        /// <summary>
        /// Возвратить контекст выборки селектора (дочерние классы переопределяют метод)
        /// </summary>
        protected override GingerContext GetSelectContext()
        {
            if (Document == null)
            {
                return new GingerContext();
            }
            // Selection parameters come from the document's current values, so the query sees the
            // document's key and fields.
            return Document.ValuesController.GetContext();
        }

        /// <summary>
        /// Получить контекст для вставки, дополненный ключом документа
        /// </summary>
        protected override GingerContext GetAppendContext(IGingerValuesContext context)
        {
            GingerContext result = base.GetAppendContext(context);
            // Requires a document to be set; its key field name and ID are added on top of the
            // base append context, so a new row belongs to this document.
            result.Add(Document.KeyFieldName, Document.DocumentID);
            return result;
        }
        #endregion IGingerCollectionHelper Members

        /// <summary>
        /// Разделение параметров выборки не производится
        /// </summary>
        protected override bool GetInputSelectParameters()
        {
            return false;
        }
    } // class DataPresentationQueryTableDocument


} // namespace GingerCore
