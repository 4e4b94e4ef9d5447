/*
 * Specializes a tabular import component for a single document, which is given through SetDocument
 * and must be of the configured document type. The document id field is removed from the fields
 * the user can map, then added to every imported row filled with this document's id, and the
 * document is reloaded once the import finishes. SetAppManager rejects a configuration whose
 * document type is unknown or whose id parameter name is empty.
 */
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    [ConfigDescription("Импорт табличных данных из файла в документ")]
    public class DocumentImportCommandExecuteComponnent : ImportCommandExecuteComponent, IGingerDocumentExecutableComponent
    {
        public IGingerDocument Document { get; private set; }

        [Configurable(typeof(ConfigDocument))]
        public int ConfigDocumentID { get; set; }

        [Configurable]
        [PropertyDescription("Имя контекста параметра с id документа в команде импорта (без @).")]
        public string ContextNameParameterDocumentID { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        /// <summary>
        /// Throws when the document's configuration id differs from ConfigDocumentID, leaving any
        /// earlier document in place. It must be called before the import runs, because the import
        /// hooks read Document.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            // Checks if different types
            if (value.ConfigID != ConfigDocumentID)
            {
                throw new System.Exception("Different document types");
            }
            Document = value;
        }

        public override bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (!base.SetAppManager(value, config))
            {
                return false;
            }
            if (!AppManager.ConfigManager.Documents.Exists(ConfigDocumentID))
            {
                AppManager.SendConfigurationError("Configuration for document #" + ConfigDocumentID.ToString() + " not found");
                return false;
            }
            if (string.IsNullOrWhiteSpace(ContextNameParameterDocumentID))
            {
                AppManager.SendConfigurationError("Parameter name of document id requied!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the id field out of the mapping, so the user cannot map a file column onto it.
        /// </summary>
        protected override void ModifyDataFields(DataFieldSet dfs)
        {
            // Remove document id field 
            if (dfs.Contains(ContextNameParameterDocumentID))
            {
                DataField df = dfs.Find(ContextNameParameterDocumentID);
                dfs.Remove(df);
            }
        }


        /// <summary>
        /// Adds the column if it is absent, then overwrites it in every row; with DocumentID 15,
        /// for example, each row gets 15 there.
        /// </summary>
        protected override void ModifyImportTable(DataTable importTable)
        {
            // Add document id field filled with selected document id
            if (importTable.Columns.IndexOf(ContextNameParameterDocumentID) < 0)
            {
                importTable.Columns.Add(ContextNameParameterDocumentID);
            }
            foreach (DataRow row in importTable.Rows)
            {
                row[ContextNameParameterDocumentID] = Document.DocumentID;
            }
        }

        protected override void ExecuteAfterImport()
        {
            // At finish reload document
            AppManager.ReloadDocument(Document.DocumentTypeID.ToString(), Document.DocumentID.ToString());
        }
    }
}
