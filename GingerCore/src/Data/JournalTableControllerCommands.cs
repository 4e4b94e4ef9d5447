/*
 * Configuration-driven table controller for document journals. Attributes expose the
 * document-number field, the document-type field and type ID, and three permission flags to the
 * configuration system. UseCommands reports whether the command set allows any write at all.
 * CreateView returns a journal-specific row view and registers it with the controller, so that
 * view receives change notifications.
 */
namespace GingerCore.Data
{
    [Config.ConfigDisplayName("Таблица - журнал")]
    public class JournalTableControllerCommands : TableControllerCommands, IJournal
    {
        [Config.Configurable]
        [Config.ConfigImportant]
        [PropertyDisplayName("Поле - номер документа")]
        public string FieldDocumentID { get; set; }

        [Config.Configurable]
        [Config.ConfigOptional]
        [PropertyDisplayName("Поле - код типа документа")]
        public string FieldDocumentTypeID { get; set; }

        [Config.Configurable(typeof(Config.ConfigDocument))]
        [PropertyDisplayName("Тип документа")]        
        public int DocumentTypeID { get; set; }

        [Config.Configurable]
        [PropertyDisplayName("Разрешить создание")]
        [PropertyDescription("Разрешить создание документа в интерфейсе таблицы")]
        public bool AllowCreateDocument { get; set; }

        [Config.Configurable]
        [PropertyDisplayName("Разрешить удаление")]
        [PropertyDescription("Разрешить удаление документа в интерфейсе таблицы")]
        public bool AllowDeleteDocument { get; set; }

        [Config.Configurable]
        [PropertyDisplayName("Разрешить проведение")]
        [PropertyDescription("Разрешить проведение документа в интерфейсе таблицы")]
        public bool AllowRegisterDocument { get; set; }

        /// <summary>
        /// Returns false only when insert, update and delete are all disallowed. Any single allowed
        /// operation makes it true.
        /// </summary>
        private bool getUseCommands()
        {
            if (CommandsSet.AllowInsert == false && 
                CommandsSet.AllowUpdate == false &&
                CommandsSet.AllowDelete == false) return false;
                else return true;
        }

        public bool UseCommands
        {
            get { return getUseCommands(); }
        }

        /// <summary>
        /// The view is registered through AddListenCollection before being returned, so it stays
        /// linked to this controller.
        /// </summary>
        public override IGingerDataObjectsCollection CreateView()
        {
            IGingerDataRowsCollection c = new JournalGingerDataRowsView(this);
            AddListenCollection(c);
            return c;
        }
    }
}
