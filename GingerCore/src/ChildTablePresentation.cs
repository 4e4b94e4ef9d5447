/*
 * Presents the rows of a document's child table controller as a view tied to that document.
 * Binding happens in two steps. SetAppManager from the base class applies the configuration, but
 * the overridden SetSourceController binds nothing. SetDocument later picks the document's child
 * controller whose ConfigID matches ChildTableControllerID, records the document as parent, and
 * builds fields and editors from it. The parent's key field and primary key value then feed the
 * add-command context, required add values, default-value contexts and every row of an import, so
 * SetDocument has to run before adding, editing or importing.
 */
using GingerCore.Config;
using System;
using System.Data;
using System.Linq;

namespace GingerCore
{
    /// <summary>
    /// Представление дочернего контроллера
    /// </summary>
    [ConfigDisplayName("Представление дочернего контроллера")]
    public class ChildTablePresentation : DataTableControllerPresentation, IDataTablePresentation, IDataArrayPresentation, IDataPresentation, IGingerComponent, IDisposable, IGingerElement, IGingerDataObjectsCollection, IGingerObjectList, IGingerDocumentComponent, IChildData
    {
        /// <summary>
        /// Set through SetParentController; the Document property reads it back cast to
        /// IGingerDocument.
        /// </summary>
        private IDataSingleController _parentController;

        /// <summary>
        /// Дочерний контроллер
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        [SelectType(typeof(IChildTableController))]
        [ConfigImportant]
        [PropertyDisplayName("Контроллер таблицы")]
        [PropertyDescription("Контроллер дочерней таблицы документа")]
        public int ChildTableControllerID { get; set; }

        /// <summary>
        /// Устанавлиает контрллер - родитель
        /// </summary>
        private void SetParentController(IDataSingleController value)
        {
            // Null is ignored and the first non-null value is kept. Passing the same controller
            // again is accepted, but an unequal controller throws, so one presentation can never
            // be moved to another parent.
            if (value == null) return;
            if (_parentController == null) _parentController = value;
            else
            {
                if (!_parentController.Equals(value))
                {
                    throw new Exception("Контроллер - родитель уже установлен");
                }
            }
        }

        /// <summary>
        /// Checks ChildTableControllerID instead of the ConfigDataControllerID that the base check
        /// uses.
        /// </summary>
        protected override bool CheckControllerID()
        {
            return this.AppManager.ConfigManager.DataTableControllers.Exists(ChildTableControllerID);
        }

        /// <summary>
        /// Always false: the select context comes from the parent document rather than from the
        /// caller.
        /// </summary>
        protected override bool GetContextRequied()
        {
            return false;
        }

        /// <summary>
        /// Выполняет команду
        /// </summary>
        protected override void ImportCustomCommandID(int customCommandID, DataTable table)
        {
            if (TableController is IChildTableController)
            {
                // Name of the column through which the custom add command receives the parent's
                // key. If it is empty, the import is abandoned with a configuration error and
                // nothing is executed.
                string field = ((IChildTableController)TableController).GetParentParameterForInsert();
                if(string.IsNullOrWhiteSpace(field))
                {
                    AppManager.SendConfigurationError("Не указан параметр - родитель");
                    return;
                }
                // The column is added when the imported table lacks it, so the command always sees
                // the parameter.
                if (table.Columns.IndexOf(field)<0)
                {
                    table.Columns.Add(field);
                }
                DataColumn parameterColumn = table.Columns[field];
                // Value of the parent field, read from the parent's current values. For example,
                // with a parent value of 42 every imported row gets 42 in the parameter column. A
                // null or DBNull value stops the import before any row is written.
                object id = ParentController.ValuesController.GetValue(((IChildTableController)TableController).GetParentField());
                if (ValueUtils.IsNullOrDBNull(id))
                {
                    AppManager.SendConfigurationError("Пустое значение параметра - родителя");
                    return;
                }
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    table.Rows[i][parameterColumn] = id;
                }
                // The base runs the command and reloads only after every row carries the parent
                // value.
                base.ImportCustomCommandID(customCommandID, table);
            }
            else
            { 
                AppManager.SendConfigurationError("Контроллер таблицы не реализует интерфейс IChildTableController");
            }
        }

        protected override GingerContext GetCustomAddCommandContext(IGingerValuesContext context)
        {
            GingerContext outputContext = base.GetCustomAddCommandContext(context);
            // Adds the document's key field and primary key to the context built by the base, so
            // the custom scalar or insert command in ExecuteAppend receives the parent's key.
            outputContext.Join(new GingerContext(Document.KeyFieldName,Document.PrimaryKeyValue),true);
            return outputContext;
        }

        public IDataSingleController ParentController
        {
            get { return _parentController; }
            set { SetParentController(value); }
        }

        /// <summary>
        /// Документ - родитель
        /// </summary>
        public IGingerDocument Document
        {
            get
            {
                return _parentController as IGingerDocument;
            }
        }

        public bool Visible
        {
            get { return true; }
        }

        public ValueControllerSet GetValuesControllerForSelect(IGingerValuesContext defaultValuesContext)
        {
            return null;
        }

        public bool IsEdited(int rowIndex)
        {
            return false;
        }

        public void RejectChanges(int rowIndex)
        {
           //nothing to do
        }

        /// <summary>
        /// Left empty, so the base join into the controller's select context and the reload do not
        /// happen for child views.
        /// </summary>
        public override void SetSelectContext(IGingerValuesContext context)
        {
            //nothing to do
        }

        /// <summary>
        /// Same lookup as the base, but by ChildTableControllerID; returns 0 when that controller
        /// configuration is not found.
        /// </summary>
        public override int GetSelectCommandID()
        {
            ConfigDataTableController cfg = AppManager.ConfigManager.DataTableControllers.Find(ChildTableControllerID);
            if (cfg == null) return 0;
            return cfg.CommandSelectID;
        }

        /// <summary>
        /// Scans the document's child data controllers for the one configured as
        /// ChildTableControllerID. The first match must implement IChildTableController or an
        /// exception is thrown, and finding no match throws as well. On success the parent is set
        /// before the controller, and then fields and editors are built from that controller.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            foreach (var item in value.GetChildDataControllers())
            {
                if (item.ConfigID == ChildTableControllerID)
                {
                    if (ReflectionUtils.InterfaceImplemented(item.GetType(), typeof(IChildTableController)))
                    {
                        SetParentController(value);
                        SetController(item as IChildTableController);
                        SetDataFields();
                        SetInplaceEditors();
                        return;
                    }
                    else throw new Exception("Контроллер не реализует интерфейс IChildTableController!");
                }
            }
            throw new Exception("Не найден контроллер данных в документе");
        }

        /// <summary>
        /// Returns true without binding anything, so SetAppManager succeeds before a document is
        /// known; the controller arrives later through SetDocument.
        /// </summary>
        protected override bool SetSourceController()
        {
            return true;
        }

        /// <summary>
        /// Used by the base GetValuesControllerAdd as required values, or passed to the base as its
        /// required context, keyed by the document's key field name.
        /// </summary>
        protected override IGingerValuesContext GetRequiedValuesContext()
        {
            return new GingerContext(Document.KeyFieldName, Document.PrimaryKeyValue);
        }

        public override ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            ValueControllerSet outputValuesController = base.GetValuesControllerAdd(context);
            // Subscribes on each call, so every values controller returned for adding also gets
            // the parent document's context when it asks for a default-value context.
            outputValuesController.ContextForDefaultValuesNeed += AddController_ContextForDefaultValuesNeed;
            return outputValuesController;
        }

        /// <summary>
        /// Joins the parent document's current values context into the requested context, so
        /// defaults can draw on the parent's fields.
        /// </summary>
        private void AddController_ContextForDefaultValuesNeed(object sender, GingerContextEventArgs e)
        {
            //добавляем контекст родительского контроллера
            e.Context.Join(Document.ValuesController.GetContext(), true);
        }

        public override ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            ValueControllerSet outputValuesController = base.GetValuesControllerUpdate(rowIndex);
            // Same subscription for values controllers that edit existing rows.
            outputValuesController.ContextForDefaultValuesNeed += AddController_ContextForDefaultValuesNeed;
            return outputValuesController;
        }
    }
}
