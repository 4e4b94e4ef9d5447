/*
 * Holds a document type's configuration on top of ConfigDataSingleController: which field
 * identifies a document, the title and date fields, child table, list, record, presentation and
 * component references, close and delete scripts, and service and balance command IDs. The
 * identifying field is chosen by name from the document's own field set. When the name is empty,
 * it is chosen by numeric ID from the manager's shared DataFields instead. GetDocumentIDField,
 * GetKeyFieldName and Validate all follow this rule. The child component, table, list and
 * presentation references are kept as strings and resolved through ConfigManager collections each
 * time they are requested. KeyParameterInsertIsRandomValue joins the key field name to the insert
 * command's parameters.
 */
using System;
using System.Collections.Generic;

namespace GingerCore.Config
{
    public class ConfigDocument : ConfigDataSingleController
    {
        /// <summary>
        /// Resolves the identifying field in one of two ways. With DocumentIDFieldName empty, it
        /// looks up DocumentIDFieldID in the manager's shared DataFields. Otherwise it searches
        /// this document's own field set by name, and the numeric ID is ignored. A name that is set
        /// but absent from the field set yields null, which makes Validate fail.
        /// </summary>
        private ConfigDataField GetDocumentIDField()
        {
            if (String.IsNullOrEmpty(DocumentIDFieldName))
                return ConfigManager.DataFields.Find(DocumentIDFieldID);
            ConfigDataFieldSet dataFields = GetDataFieldSet();
            if (dataFields.Contains(DocumentIDFieldName))
                return dataFields.GetConfig(DocumentIDFieldName);
            return null;
        }
        /// <summary>
        /// Used only while DocumentIDFieldName is empty; see GetDocumentIDField and
        /// GetKeyFieldName.
        /// </summary>
        [Configurable(typeof(ConfigDataField))]
        public int DocumentIDFieldID { get; set; }

        /// <summary>
        /// When set, this takes precedence over DocumentIDFieldID and must name a field in this
        /// document's own field set.
        /// </summary>
        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Поле идентификатора")]
        [PropertyDescription("Название поля с идентификатором документа")]
        public string DocumentIDFieldName { get; set; }

        [Configurable]
        [PropertyDisplayName("Шаблон заголовка")]
        [PropertyDescription("Шаблон получения строки заголовка документа. Имена полей взять в [...]")]
        public string DocumentTitleTemplate { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле даты")]
        [PropertyDescription("Название поля с датой документа")]
        public string DocumentDateFieldName { get; set; }
        

        [Configurable(typeof(ConfigDataTableController))]
        [SelectType(typeof(IChildTableController))]
        [PropertyDisplayName("Дочерние таблицы")]
        [PropertyDescription("Контроллеры таблиц с интерфейсом IChildTableController. Загружаются и обновляются вместе с документом.")]
        public string ChildTableControllers { get; set; }

        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(IChildTableController))]
        [PropertyDisplayName("Дочерние списки")]
        [PropertyDescription("Контроллеры списков с интерфейсом IChildDataListController. Загружаются и обновляются вместе с документом.")]
        public string ChildListControllers { get; set; }

        [Configurable(typeof(ConfigDataTableController))]
        [SelectType(typeof(IChildTableController))]
        [PropertyDisplayName("Дочерние записи")]
        [PropertyDescription("Контроллеры запесей с интерфейсом IChildDataSingleController. Загружаются и обновляются вместе с документом.")]
        public string ChildDataSingleControllers { get; set; }

        [Configurable(typeof(ConfigDataPresentation))]
        [PropertyDisplayName("Дочерние рпедставления")]
        [PropertyDescription("Предсавления независимые или связанные с контроллерами дочерних таблиц таблиц или списков")]
        public string ChildTablePresentations { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IGingerDocumentComponent))]
        [PropertyDisplayName("Дочерние компоненты")]
        [PropertyDescription("Компоненты с интрефейсом IGingerDocumentComponent. Загружаются при вызове в интерфейсе")]
        public string ChildComponents { get; set; }

        [Configurable]
        [PropertyDisplayName("Компоненты в приоритете")]
        [PropertyDescription("Если да - то порядок дочерних элементов: компонет, контроллер, предствалепние иначе - контроллер, представление, комипонент")]
        [PropertyDefaultValue(false)]
        public bool ChildComponentPriority { get; set; }

        [Configurable(typeof(ConfigScript))]
        [PropertyDisplayName("Скрипт закрытия")]
        [PropertyDescription("Скрипт выполняющийся при закрытии документа")]
        [ConfigDisposable(0)]
        public int DocumentCloseScriptID { get; set; }

        [Configurable(typeof(ConfigScript))]
        [PropertyDisplayName("Скрипт удаления")]
        [PropertyDescription("Скрипт выполняющийся при удалении документа")]
        [ConfigDisposable(0)]
        public int DocumentDeleteScriptID { get; set; }

        [Configurable]
        [PropertyDisplayName("Идентификатор G4")]
        [PropertyDescription("Код типа документа в системе Ginger4 (необязательный)")]
        [ConfigDisposable(0)]
        public int DocTypeG4 { get; set; }


        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IDocumentsManager))]
        [PropertyDisplayName("Сервис документов")]
        [PropertyDescription("Сервис отвечающий за загруженные документы.")]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int DocumentServiceID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Запрос баланса")]
        [PropertyDescription("Получение записей для баланса в модуле сверки. Цена (или сумма) должна быть со знаком!")]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int BalanceSelectCommandID { get; set; }

        /// <summary>
        /// Computed on every read rather than stored, so it follows later changes to the name, the
        /// ID or the field set.
        /// </summary>
        public ConfigDataField ConfigFieldDocumentID
        {
            get { return GetDocumentIDField(); }
        }

        public ConfigGingerComponent[] GetChildComponentsConfig()
        {
            return ConfigManager.Components.GetItems(ChildComponents);
        }

        /// <summary>
        /// Table controllers come first and list controllers after them, in one ConfigItem array;
        /// callers that index into the result depend on that order.
        /// </summary>
        public ConfigItem[] GetChildTablesConfig()
        {
            List<ConfigItem> tables = new List<ConfigItem>();
            ConfigDataTableController[] childstabls = ConfigManager.DataTableControllers.GetItems(ChildTableControllers);
            ConfigDataListController[] ccontrl = ConfigManager.DataListControllers.GetItems(ChildListControllers);
            tables.AddRange(childstabls);
            tables.AddRange(ccontrl);
            return tables.ToArray();
        }

        public ConfigDataPresentation[] GetChildPresentationsConfig()
        {
            return ConfigManager.DataPresentations.GetItems(ChildTablePresentations);
        }

        /// <summary>
        /// Uses the same precedence as GetDocumentIDField but returns a name: the found field's
        /// ColumnName when resolving by ID, or the configured name as it stands otherwise. For
        /// example, with the name empty and an ID that matches no field, it returns an empty
        /// string, not null.
        /// </summary>
        public string GetKeyFieldName()
        {
            if (String.IsNullOrEmpty(DocumentIDFieldName))
            {
                ConfigDataField fldcnf = ConfigManager.DataFields.Find(DocumentIDFieldID);
                if (fldcnf != null)
                    return fldcnf.ColumnName;
                else
                    return String.Empty;
            }
            else
                return DocumentIDFieldName;
        }

        /// <summary>
        /// A document needs a passing base check, at least one field in its field set, and a
        /// resolvable ID field; the checks run in that order and stop at the first failure.
        /// </summary>
        public override bool Validate()
        {
            if (!base.Validate())
                return false;
            if (this.ConfigFieldSet.Count == 0)
                return false;
            if (this.ConfigFieldDocumentID == null)
                return false;
            return true;
        }

        /// <summary>
        /// Takes the insert command's parameter whose context name equals GetKeyFieldName and
        /// returns true only when that parameter's extended configurable type is exactly
        /// DataFieldRandomIdent; Equals on Type does not match derived types. With no insert
        /// command the answer is false.
        /// </summary>
        public bool KeyParameterInsertIsRandomValue()
        {
            ConfigCommand cmdin = GetInsertCommand();
            if (cmdin == null)
                return false;
            if (cmdin.GetConfigParametersList().GetParameterByContextName(this.GetKeyFieldName()).GetExtendedConfigurableType().Equals(typeof(DataFieldRandomIdent)))
                return true;
            return false;
        }
    }
}
