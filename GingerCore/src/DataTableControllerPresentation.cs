/*
 * Presents the rows of a configured data table controller as a view whose fields, inline editors,
 * commands and permissions can be overridden by configuration. SetAppManager stores the manager
 * and configuration, applies the configured properties to this object, and then calls
 * SetSourceController. That method checks the controller ID, obtains and binds the controller, and
 * builds the field set and then the editors, in that order. When custom add or update command IDs
 * are set, they replace the controller's own commands for building value editors, appending,
 * updating and importing; otherwise the work goes to the base view or the controller. Permissions
 * combine UseCommands, the controller's read-only state and command availability.
 */
using GingerCore.Config;
using System;
using System.Data;
using System.Linq;

namespace GingerCore
{
    /// <summary>
    /// Представление данных контроллера 
    /// </summary>
    [ConfigDisplayName("Представление - таблица контроллера")]
    [ConfigDescription("Представление данных таблицы контроллера")]
    public class DataTableControllerPresentation : GingerDataRowsView, IDataPresentation, IGingerComponent, IDisposable, IGingerElement, IGingerDataObjectsCollection, IGingerObjectList, ISourceTableImportable
    {
        /// <summary>
        /// Field set returned by GetDataFieldSet: either a clone of the controller's fields or a
        /// set loaded from DataFieldsID.
        /// </summary>
        protected DataFieldSet _dataFields;

        /// <summary>
        /// Установить набор полей данных
        /// </summary>
        protected virtual void SetDataFields()
        {
            // With no custom fields, the controller's fields are cloned. This reads
            // TableController, so the controller must be bound first.
            if (string.IsNullOrWhiteSpace(DataFieldsID))
            {
                _dataFields = this.TableController.DataFields.Clone();
            }
            else
            {
                _dataFields = new DataFieldSet(AppManager);
                _dataFields.RetrieveConfig(DataFieldsID, "DataFieldsID", Configuration);
            }
        }

        /// <summary>
        /// Установить редакторы
        /// </summary>
        protected virtual void SetInplaceEditors()
        {
            // Editors are set up only for custom field sets; with cloned controller fields this
            // returns and their settings stay as cloned.
            if (string.IsNullOrWhiteSpace(DataFieldsID)) return;
            ConfigInEditItemSet inEdits;
            // With no custom editor set, falls back to the in-edit set of the controller's
            // configuration.
            if (string.IsNullOrWhiteSpace(InEditsID))
            {
                inEdits = this.TableController.Configuration.ConfigInEditSet;
            }
            else
            {
                inEdits = new ConfigInEditItemSet(InEditsID, "InEditsID", Configuration);
            }
            // Every field is first made read-only. It is reopened only when UseInEdits is on, the
            // editor set has an entry for its field name and the application manager returns an
            // editor for that entry. With UseInEdits off, all custom fields stay read-only.
            for (int i = 0; i < DataFields.Count; i++)
            {
                DataFields[i].Editable = false;
                DataFields[i].EditableInList = false;
                if (UseInEdits && inEdits.Contains(DataFields[i].FieldName))
                {
                    ConfigInEditItem cItem=inEdits.GetConfig(DataFields[i].FieldName);
                    DataFields[i].Editor = AppManager.GetInplaceEditor(cItem.ID);
                    if (DataFields[i].Editor != null)
                    {
                        DataFields[i].Editable = true;
                        DataFields[i].EditableInList = true;
                    }
                }
            }
        }

        /// <summary>
        /// Проверка существования контроллера данных
        /// </summary>
        protected virtual bool CheckControllerID()
        {
            return  this.AppManager.ConfigManager.DataTableControllers.Exists(this.Configuration.ConfigDataControllerID);
        }

        /// <summary>
        /// Callers must supply a context when the controller's select command has parameters.
        /// </summary>
        protected virtual bool GetContextRequied()
        {
            return TableController.CommandsSet.SelectCommand.ParametersExists();
        }

        protected override bool GetAllowAdd()
        {
            // Adding needs UseCommands and a writable controller. A custom add command that exists
            // in configuration then decides through its availability check; otherwise the base
            // rule applies.
            if (!UseCommands) return false;
            if (this.TableController.IsReadOnly()) return false;
            if (AppManager.ConfigManager.Commands.Exists(CustomAddCommandID))
            {
                return AppManager.CheckCommandAvailable(CustomAddCommandID, false);
            }
            else return base.GetAllowAdd();
        }

        protected override bool GetAllowUpdate()
        {
            // Same rule as adding, using the custom update command.
            if (!UseCommands) return false;
            if (this.TableController.IsReadOnly()) return false;
            if (AppManager.ConfigManager.Commands.Exists(CustomUpdateCommandID))
            {
                return AppManager.CheckCommandAvailable(CustomUpdateCommandID, false);
            }
            else return base.GetAllowUpdate();
        }

        protected override bool GetAllowDelete()
        {
            // There is no custom delete command, so deleting only adds the UseCommands and
            // read-only checks to the base rule.
            if (!UseCommands) return false;
            if (this.TableController.IsReadOnly()) return false;
            return base.GetAllowDelete();
        }

        protected override bool GetDisallowSort()
        {
            return this.NotSortable;
        }

        protected override bool GetAllowFilter()
        {
            return !this.NotFilterable;
        }

        protected override DataFieldSet GetDataFieldSet()
        {
            return _dataFields;
        }

        /// <summary>
        /// Copies the caller's context for the custom add command; subclasses override this to add
        /// their own fields.
        /// </summary>
        protected virtual GingerContext GetCustomAddCommandContext(IGingerValuesContext context)
        {
            return new GingerContext(context);
        }

        protected virtual bool GetAllowImport()
        {
            // Import is done through adding, so it is allowed only when adding is.
            return !NotImportable && GetAllowAdd();
        }

        /// <summary>
        /// Конфигурация
        /// </summary>
        public ConfigDataPresentation Configuration { get; protected set; }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager { get; protected set; }

        /// <summary>
        /// Разрешить команды (добавления, изменения, удаления) для таблицы (если не указаны - то будут использованы команды контроллера)
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Разрешить команды")]
        [PropertyDescription("Разрешить команды изменения. Если не указаны специализированные, будут использованы из контроллера таблицы.")]
        public bool UseCommands { get; set; }

        /// <summary>
        /// Разрешить редакторы полей (если не указаны - то будут использованы редакторы из контроллера таблицы)
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Разрешить редакторы")]
        [PropertyDescription("Разрешить редакторы полей. Если не указаны специализированные, будут использованы из контроллера таблицы.")]
        public bool UseInEdits { get; set; }

        /// <summary>
        /// Поля данных (если не указаны, будут использованы из контроллера)
        /// </summary>
        [Configurable(typeof(ConfigDataField))]
        [ConfigOptional]
        [PropertyDisplayName("Поля")]
        [PropertyDescription("Если не указаны будут использованы поля контроллера таблицы")]
        public string DataFieldsID { get; set; }

        /// <summary>
        /// Редакторы полей (если не указаны, будут использованы из контроллера)
        /// </summary>
        [Configurable(typeof(ConfigInEditItem))]
        [ConfigOptional]
        [PropertyDisplayName("Редакторы полей")]
        [PropertyDescription("Только если указаны кастомные поля, иначе будут использованы поля контроллера таблицы")]
        public string InEditsID { get; set; }

        /// <summary>
        /// Команда добавления. Если не указана - будет использована из контроллера
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.insert, CommandMethod.scalar)]
        [PropertyDisplayName("Команда добавления")]
        public int CustomAddCommandID { get; set; }

        /// <summary>
        /// Команда изменения данных. Если не указана - будет использована из контроллера.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.update)]
        [PropertyDisplayName("Команда изменения")]
        public int CustomUpdateCommandID { get; set; }

        /// <summary>
        /// Признак запрета сортировки
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Запрет сортировки")]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Запретить сортировку данных по полям")]
        public bool NotSortable { get; set; }

        /// <summary>
        /// Признак запрета фильтрации
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Запрет фильтрации")]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Запретить фильтр данных")]
        public bool NotFilterable { get; set; }

        /// <summary>
        /// Признак запрета импорта
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Запрет импорта")]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Запретить импорт из таблиц (в случае если разрешено добавление)")]
        public bool NotImportable { get; set; }

        /// <summary>
        /// Справочники допустимые для подбора (если определена команда добавления - здесь или в контроллере)
        /// </summary>
        [Configurable(typeof(ConfigReferenceBook))]
        [PropertyDisplayName("Справочники для подбора")]
        [PropertyDescription("Если определена команда добавления (здесь или в контроллере). По умолчанию - справочники контроллера")]
        public string AcceptableReferenceBooksID { get; set; }

        /// <summary>
        /// Компоненты на панели с таблицей
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IVisualGingerDataBrowserHelper))]
        [PropertyDisplayName("Компоненты таблицы")]
        [PropertyDescription("Визуальные компоненты вызываемые из панели инструментов таблицы в программе")]
        public string TableHelpers { get; set; }

        /// <summary>
        /// Перегружать источник данных при нажатии F5
        /// </summary>
        [Configurable]
        [PropertyDisplayName("НЕ перегружать")]
        [PropertyDescription("Не прегружать источник данных при вызове общего обновления (только фильтрация, сортировка и итоги)")]
        public bool NotReloadOnRefresh { get; set; }

        /// <summary>
        /// Конфигурационный ID
        /// </summary>
        public int ConfigID
        {
            get { return this.Configuration.ID; }
        }

        /// <summary>
        /// Необходимо задавать контекст перед вызовом
        /// </summary>
        public bool ContextRequied
        {
            get { return GetContextRequied(); }
        }

        /// <summary>
        /// Разрешено импортировать
        /// </summary>
        public bool AllowImport
        {
            get { return GetAllowImport(); }
        }

        /// <summary>
        /// Забрать контроллер данных
        /// </summary>
        protected virtual IDataTableController GetDataTableController()
        {
            return AppManager.GetDataController(this.Configuration.ConfigDataControllerID, null) as IDataTableController;
        }

        protected virtual bool SetSourceController()
        {
            // Reports a configuration error when the controller configuration is missing, and
            // returns false without a report when the manager gives no table controller.
            if (!CheckControllerID())
            {
                AppManager.SendConfigurationError("Не найдена конфигурация контроллера таблицы", GetDisplayName());
                return false;
            }
            IDataTableController tableController = GetDataTableController();
            if (tableController == null) return false;
            // The controller is bound before SetDataFields and SetInplaceEditors because both read
            // TableController.
            SetController(tableController);
            SetDataFields();
            SetInplaceEditors();
            return true;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // Stored before the null check, so a null manager is kept and false is returned.
            this.AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            // A configuration that is not a ConfigDataPresentation is reported and rejected.
            this.Configuration = config as ConfigDataPresentation;
            if (Configuration == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Configured property values are applied before SetSourceController, because
            // DataFieldsID, InEditsID and UseInEdits decide how fields and editors are built.
            Configuration.GetExtendedConfigProperties().Apply(this);
            if (!SetSourceController()) return false;
            return true;
        }

        public string GetDisplayName()
        {
            return Configuration.DisplayName;
        }

        public string GetDescription()
        {
            return Configuration.Description;
        }

        public void Dispose()
        {
            Release();
        }

        public virtual void SetSelectContext(IGingerValuesContext context)
        {
            // Merges the given context into the controller's select context and then reloads the
            // data.
            TableController.SelectContext.Join(new GingerContext(context),true);
            TableController.LoadData();
        }

        /// <summary>
        /// Получить контекст который необходимо задать перед добавлением
        /// </summary>
        protected virtual IGingerValuesContext GetRequiedValuesContext()
        {
            return null;
        }

        public override ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            // With a custom add command, the values controller is built from that command's
            // parameters. Required values from GetRequiedValuesContext are added first, then
            // defaults are reset, and only afterwards is the caller's context written, so context
            // values override defaults.
            if (CustomAddCommandID != 0)
            {
                ValueControllerSet outputValuesController = new ValueControllerSet(AppManager);
                DataUtils.RetriveValuesController(outputValuesController, CustomAddCommandID);
                //Добавляем необходимый контекст
                IGingerValuesContext requied = this.GetRequiedValuesContext();
                if (requied != null)
                {
                    foreach (string item in requied.Keys)
                    {
                        outputValuesController.AddRequiedValue(item, requied[item]);
                    }
                }
                outputValuesController.ResetToDefaultValues();
                if (context != null)
                {
                    outputValuesController.SetContextValues(context);
                }
                return outputValuesController;
            }
            else
            {
                // Without a custom command, the base builds the values controller and receives the
                // required context directly.
                return base.GetValuesControllerAdd(context, GetRequiedValuesContext());
            }
        }

        public override ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            // For a custom update command the row is looked up first. If no row is found the
            // result is null; otherwise the command's values are filled from that row.
            if (CustomUpdateCommandID != 0)
            {
                DataRow row = GetRow(rowIndex);
                if (row == null) return null;
                ValueControllerSet outputValuesController = new ValueControllerSet(AppManager);
                DataUtils.RetriveValuesController(outputValuesController, CustomUpdateCommandID);
                outputValuesController.SetRowValues(row);
                return outputValuesController;
            }
            else
            {
                return base.GetValuesControllerUpdate(rowIndex);
            }
        }

        public override int ExecuteAppend(IGingerValuesContext context)
        {
            if (CustomAddCommandID != 0)
            {
                ConfigCommand cfg = this.AppManager.ConfigManager.Commands.Find(CustomAddCommandID);
                // A scalar command returns the new key directly. The key is accepted only if the
                // controller can ensure a row with it, and the result is that row's index.
                if (cfg.Method == CommandMethod.scalar)
                {
                    object key;
                    if (this.AppManager.ExecuteScalar(cfg.ID, GetCustomAddCommandContext(context), out key))
                    {
                        if (TableController.InsureKey(key))
                        {
                            return IndexOf(key);
                        }
                    }
                }
                else if (cfg.Method == CommandMethod.insert)
                {
                    // An insert command is given the controller's key field name and
                    // PrimaryKeyAuto, and the new key is read back from the same context under
                    // that field name.
                    GingerContext cmContext = GetCustomAddCommandContext(context);
                    if (this.AppManager.ExecuteInsertCommand(cfg, cmContext, TableController.KeyFieldName, TableController.PrimaryKeyAuto))
                    {
                        if (cmContext.Contains(TableController.KeyFieldName))
                        {
                            object key = cmContext[TableController.KeyFieldName];
                            if (TableController.InsureKey(key))
                            {
                                return IndexOf(key);
                            }
                        }
                    }
                }
                // A failed execution, a key the controller cannot ensure, a key missing from the
                // context, or any other command method all return -1.
                return -1;
            }
            else return base.ExecuteAppend(context);
        }

        public override bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            if (CustomUpdateCommandID != 0)
            {
                // The row is refreshed only after the update command succeeds, because && stops at
                // the first false.
                return (AppManager.ExecuteCommand(CustomUpdateCommandID, new GingerContext(context), (System.Data.IDbConnection)null) && ExecuteRefresh(rowIndex));
            }
            else return base.ExecuteUpdate(rowIndex, context);
        }

        public override bool ExecuteRefresh( int rowIndex = -1)
        {
            // A full refresh (negative index, default -1) with NotReloadOnRefresh set only
            // reapplies the selection and recalculates totals, without reloading the source. A
            // single-row refresh always goes to the base.
            if (rowIndex < 0 && NotReloadOnRefresh)
            {
                PerfomSelection();
                RecalcTotal();
                return true;
            }
            else return base.ExecuteRefresh( rowIndex);
        }

        public virtual int GetSelectCommandID()
        {
            ConfigDataTableController cfg = AppManager.ConfigManager.DataTableControllers.Find(Configuration.ConfigDataControllerID);
            // Zero when the controller configuration cannot be found.
            if (cfg == null) return 0;
            return cfg.CommandSelectID;
        }

        public override int[] GetAcceptableReferenceBooksID()
        {
            // When neither the controller nor this view allows adding, no reference books are
            // offered.
            if (!TableController.AllowAdd&&!this.AllowAdd)
            {
                return new int[0];
            }
            // An empty setting keeps the base list; otherwise the configured IDs are parsed.
            if (string.IsNullOrEmpty(AcceptableReferenceBooksID)) return base.GetAcceptableReferenceBooksID();
            return ConfigIDCollection.ParseSerializeString(AcceptableReferenceBooksID);
        }

        public DataFieldSet GetDataFieldsForImport()
        {
            // With a custom add command, the import fields come from that command's parameters; if
            // the command is not available, the empty set is returned.
            if (this.AppManager.ConfigManager.Commands.Exists(CustomAddCommandID))
            {
                DataFieldSet outputSet = new DataFieldSet(AppManager);
                ConfigCommand comData = AppManager.ConfigManager.Commands.Find(CustomAddCommandID);
                if(this.AppManager.CheckCommandAvailable(comData, false))
                DataUtils.RetrieveDataFieldSet(outputSet, comData.GetConfigParametersList());
                return outputSet;
            }
            else
            {
                return this.TableController.GetDataFieldsForImport();
            }
        }

        protected virtual void ImportCustomCommandID(int customCommandID, DataTable table)
        {
            // The whole table goes to the command in one call, and the controller is reloaded
            // afterwards so the imported rows appear.
            this.AppManager.ExecuteCommand(customCommandID, table);
            TableController.LoadData();
        }

        public void Import(DataTable table)
        {
            // Uses the custom add command when it exists in configuration, otherwise the
            // controller's own import.
            if (this.AppManager.ConfigManager.Commands.Exists(CustomAddCommandID))
            {
                ImportCustomCommandID(CustomAddCommandID, table);
            }
            else
            {
                TableController.Import(table);
            }
        }

        public ConfigItem GetControllerConfig()
        {
            // Looks up by the presentation's ConfigDataControllerID, whatever ID a subclass binds
            // its controller by.
            return AppManager.ConfigManager.DataTableControllers.Find(Configuration.ConfigDataControllerID);
        }
    }
}
