/*
 * Runs the bulk sync with each command's context taken from the document's values controller.
 * SetDocument must therefore be called before Execute, because a null document makes the context
 * lookup throw.
 */
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDescription("Синхронизация данных документа через пакетную загрузку и команды")]
    public class SyncBulkDocumentRowsComponent : SyncBulkComponent, IGingerDocumentExecutableComponent
    {
        [Configurable, PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        public IGingerDocument Document { get; private set; }

        protected override GingerContext GetCommandsContext()
        {
            return Document.ValuesController.GetContext();
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }
    }
}
