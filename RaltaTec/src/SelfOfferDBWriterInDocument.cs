/*
 * Runs the database export for a self-offer document. The document's own row list is passed to the
 * inherited Export inside a wait indicator, and the document is reloaded afterwards. SetDocument
 * keeps the document only when it is a SelfOfferDocument, so Execute stops with an error when none
 * was set or the type did not match.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDisplayName("Запись своего прайса из документа в БД")]
    [ConfigDescription("Исполняемый компонент для записи сводного предложения в базу данных из документа")]
    public class SelfOfferDBWriterInDocument : SelfOfferDBWriter,IGingerDocumentExecutableComponent
    {
        [Configurable]
        [PropertyDefaultValue(false)]
         public bool LockOnRegistered { get; set; }

        #region Interfaces
        public IGingerDocument Document { get; private set; }
        public void SetDocument(IGingerDocument value)
        {
            // A document of another type leaves Document null, which Execute later treats as a
            // missing document. The error shown here does not stop anything by itself.
            Document = value as SelfOfferDocument;
            if (Document == null)
            {
                AppManager.SendMessage("Документ не является своим предложением", GetDisplayName(), MessageLevel.Error);

            }
        }

        public override void Execute()
        {
            ExecuteResult = false;
            SelfOfferDocument doc = Document as SelfOfferDocument;
            if (doc == null)
            {
                AppManager.SendMessage("Документ не задан или не является своим предложением", GetDisplayName(), MessageLevel.Error);
                return;
            }
            AppManager.WaitBegin("Подождите. Идет запись новых данных");
            // WaitEnd runs in finally, so the wait indicator closes even if Export throws. The
            // reload below runs after both success and failure.
            try
            {
                ExecuteResult = Export(doc.Rows);
            }
            finally
            {
                AppManager.WaitEnd();
            }
            doc.Reload();
        }
        #endregion Interfaces
    }
}
