/*
 * Configures a controller that works on one record at a time. It holds the IDataController type
 * and its properties, the connector, the primary key name, the field and in-edit sets, and the IDs
 * of the single-row select, insert, update and delete commands. Commands are looked up by ID
 * through ConfigManager on each call, and the field and in-edit sets are rebuilt from their ID
 * strings on every access. IsEditable decides per column from in-edit editors, field-level edit
 * commands and update command parameters.
 */
using System;
using System.Collections.Generic;
using GingerCore;

namespace GingerCore.Config
{
    public class ConfigDataSingleController : ConfigItem, IConfigController
    {

        /// <summary>
        /// Builds a new set on each call, so changes made to the result are not written back to
        /// DataFieldsID.
        /// </summary>
        protected ConfigDataFieldSet GetDataFieldSet()
        {
            return new ConfigDataFieldSet(DataFieldsID, "DataFieldsID", this);
        }
        private ConfigInEditItemSet GetInEditItemSet()
        {
            return new ConfigInEditItemSet(InEditsID, "InEditsID", this);
        }

        /// <summary>
        /// The assembly name is derived from the controller type on each read; an empty or
        /// unresolved type name gives an empty string.
        /// </summary>
        private string GetAssemblyName()
        {
            Type controllerType = string.IsNullOrEmpty(ControllerTypeName) ? null : Type.GetType(ControllerTypeName);
            if (controllerType == null)
            {
                return String.Empty;
            }
            return controllerType.Assembly.FullName;
        }
        private void SetAssemblyName(string value)
        {

        }

        [Configurable]
        [ConfigOrder(100)]
        [ConfigDisposable("")]
        public string AssemblyName { 
            get { 
                return GetAssemblyName(); 
            }
            set { 
                SetAssemblyName(value);
            }
        }

        /// <summary>
        /// Editing this property runs ResetAssemblyName, as named in InvokeMethodOnEdit.
        /// </summary>
        [Configurable]
        [SelectType(typeof(IDataController))]
        [ConfigOrder(101)]
        [ConfigCreateNewRequied]
        [PropertyDisplayName("Тип")]
        [PropertyDescription("Название класса с интерфейсом IDataController")]
        [InvokeMethodOnEdit("ResetAssemblyName")]
        public string ControllerTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[ControllerTypeName]")]
        [ConfigDisposable("")]
        [ConfigNotEditable]
        public string ControllerProperties { get; set; }

        [Configurable(typeof(ConfigDataConnector))]
        [ConfigImportant]
        [ConfigOrder(102)]
        [PropertyDisplayName("Коннектор")]
        [PropertyDescription("Соединение с источником данных")]
        public int DataConnectorID { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigOrder(103)]
        [PropertyDisplayName("Первичный ключ")]
        [PropertyDescription("Имя поля с первичным ключом")]
        public string PrimaryKey { get; set; }


        /// <summary>
        /// The candidate commands come from GetSelectRowCommandsList, so only selectRow commands of
        /// this controller's connector are offered.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigOptional]
        [ConfigOrder(202)]
        [PropertyDisplayName("Команда - получение строки")]
        [PropertyDescription("Команда получения данных одной строки")]
        [ConfigGetListMethod("GetSelectRowCommandsList", false)]
        [ConfigDisposable(0)]
        public int CommandSelectRowID { get; set; }

        [Configurable(typeof(ConfigDataField))]
        [ConfigOptional]
        [ConfigOrder(115)]
        [PropertyDisplayName("Поля")]
        public string DataFieldsID { get; set; }

        [Configurable(typeof(ConfigInEditItem))]
        [ConfigOptional]
        [ConfigOrder(116)]
        [PropertyDisplayName("Редакторы полей")]
        public string InEditsID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [ConfigOrder(203)]
        [PropertyDisplayName("Команда - добавление строки")]
        [PropertyDescription("Команда добавления данных одной строки")]
        [ConfigGetListMethod("GetInsertCommandsList", false)]
        public int CommandInsertID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [ConfigOrder(204)]
        [PropertyDisplayName("Команда - изменение строки")]
        [PropertyDescription("Команда изменение данных одной строки")]
        [ConfigGetListMethod("GetUpdateCommandsList", false)]
        public int CommandUpdateID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [ConfigOrder(205)]
        [PropertyDisplayName("Команда - удаление строки")]
        [PropertyDescription("Команда удаления данных одной строки")]
        [ConfigGetListMethod("GetDeleteCommandsList", false)]
        public int CommandDeleteID { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        [ConfigOrder(301)]
        [PropertyDisplayName("Метод 'InsertDataRetirnID'")]
        [PropertyDescription("Метод команды добавления 'InsertDataReturnID' method вместо выходного параметра")]
        public bool UseInsertCommandWithReturnID { get; set; }

        #region Interface Implementation



        public ConfigDataFieldSet ConfigFieldSet
        {
            get
            {
                return GetDataFieldSet();
            }
        }

        public ConfigInEditItemSet ConfigInEditSet
        {
            get
            {
                return GetInEditItemSet();
            }
        }

        /// <summary>
        /// For this controller the general select command is the single-row select command, so both
        /// IDs are the same.
        /// </summary>
        public int CommandSelectID
        {
            get
            {
                return CommandSelectRowID;
            }
        }

        /// <summary>
        /// Data is always loaded on request, and the controller always reports the single category.
        /// </summary>
        public DataLoadModel LoadModel
        {
            get
            {
                return DataLoadModel.onRequest;
            }
        }

        public ControllerType Category
        {
            get
            {
                return ControllerType.single;
            }
        }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            ConfigComponentPropertiesSet cpc = new ConfigComponentPropertiesSet(this, "ControllerProperties");
            cpc.SerializeString = ControllerProperties;
            return cpc;
        }

        public override Type GetExtendedConfigurableType()
        {
            if (string.IsNullOrEmpty(ControllerTypeName))
            {
                return null;
            }
            else
            {
                return Type.GetType(ControllerTypeName);
            }
        }

        /// <summary>
        /// Names the property that holds the extended type.
        /// </summary>
        public override string GetExtendedConfigurableTypePropertyName()
        {
            return "ControllerTypeName";
        }

        /// <summary>
        /// Returns whatever Commands.Find gives for the ID, including for an unset ID of zero; the
        /// Allow methods check the ID before relying on the result.
        /// </summary>
        public ConfigCommand GetSelectRowCommand()
        {
            return ConfigManager.Commands.Find(CommandSelectRowID);
        }

        public ConfigCommand GetInsertCommand()
        {
            return ConfigManager.Commands.Find(CommandInsertID);
        }

        public ConfigCommand GetUpdateCommand()
        {
            return ConfigManager.Commands.Find(CommandUpdateID);
        }

        public ConfigCommand GetDeleteCommand()
        {
            return ConfigManager.Commands.Find(CommandDeleteID);
        }

        /// <summary>
        /// Indicates if select commad is correctly configured and accessible
        /// </summary>
        /// <returns>Is select availible</returns>
        public virtual bool AllowSelect()
        {
            // Zero means no command is set. Unlike AllowAdd, AllowUpdate and AllowDelete, this
            // method does not check the Locked flag.
            if (CommandSelectRowID == 0) { return false; }
            if (!ConfigManager.Commands.Exists(CommandSelectRowID)) { return false; }
            return true;
        }

        /// <summary>
        /// Indicates if insert commad is correctly configured and accessible
        /// </summary>
        /// <returns>Is insert availible</returns>
        public bool AllowAdd()
        {
            // The existence check guards GetInsertCommand, so Locked is read only on a command
            // that was found.
            if (CommandInsertID == 0) { return false; }
            if (!ConfigManager.Commands.Exists(CommandInsertID)) { return false; }
            return !(GetInsertCommand().Locked);
        }

        /// <summary>
        /// Indicates if update commad is correctly configured and accessible
        /// </summary>
        /// <returns>Is update availible</returns>
        public bool AllowUpdate()
        {
            if (CommandUpdateID == 0) { return false; }
            if (!ConfigManager.Commands.Exists(CommandUpdateID)) { return false; }
            return !GetUpdateCommand().Locked;
        }

        /// <summary>
        /// Indicates if delete commad is correctly configured and accessible
        /// </summary>
        /// <returns>Is delete availible</returns>
        public bool AllowDelete()
        {
            if (CommandDeleteID == 0) { return false; }
            if (!ConfigManager.Commands.Exists(CommandDeleteID)) { return false; }
            return !GetDeleteCommand().Locked;
        }


        /// <summary>
        /// Validates entity config
        /// </summary>
        /// <returns></returns>
        public override bool Validate()
        {
            // A controller is valid once its single-row select command is set and exists; the
            // other commands are optional.
            return AllowSelect();
        }

        /// <summary>
        /// Runs after ControllerTypeName is edited. When the type resolves, the item is saved; an
        /// unresolved type skips the save.
        /// </summary>
        public void ResetAssemblyName()
        {
            Type controllerType = Type.GetType(ControllerTypeName);
            if (controllerType != null) { 
                AssemblyName = controllerType.Assembly.FullName;
                Save();
            }
        }
        /// <summary>
        /// Returns a list of commands for specified method and allowed data connectors
        /// </summary>
        /// <returns>List of getSelectRow commands</returns>
        public ConfigItem[] GetSelectRowCommandsList()
        {           
            // Offers only commands of this controller's connector with the selectRow method; the
            // other list methods differ only in the method filter.
            return ConfigManager.GetCommands(DataConnectorID, CommandMethod.selectRow);            
        }

        /// <summary>
        /// Returns a list of commands for insert method and allowed data connectors
        /// </summary>
        /// <returns>List of insert commands</returns>
        public ConfigItem[] GetInsertCommandsList()
        {            
            return ConfigManager.GetCommands(DataConnectorID, CommandMethod.insert);
        }

        /// <summary>
        /// Returns a list of commands for update method and allowed data connectors
        /// </summary>
        /// <returns>List of update commands</returns>
        public ConfigItem[] GetUpdateCommandsList()
        {            
            return ConfigManager.GetCommands(DataConnectorID, CommandMethod.update);
        }

        /// <summary>
        /// Returns a list of commands for delete method and allowed data connectors
        /// </summary>
        /// <returns>List of delete commands</returns>
        public ConfigItem[] GetDeleteCommandsList()
        {
            return ConfigManager.GetCommands(DataConnectorID, CommandMethod.delete);
        }

        /// <summary>
        /// A column is editable if any of three sources covers it: an in-edit editor named for it,
        /// a field whose own in-edit command ID is positive and exists, or an update command with a
        /// parameter whose context name matches. Example: a column that appears only as an update
        /// parameter's context name is editable even without a field entry.
        /// </summary>
        public bool IsEditable(string dataPropertyName)
        {
            if (ConfigInEditSet.Contains(dataPropertyName)) { return true; }
            if (ConfigFieldSet.Contains(dataPropertyName))
            {
                // Contains was checked just above, so GetConfig finds the field.
                ConfigDataField cdf = ConfigFieldSet.GetConfig(dataPropertyName);
                if(cdf.ConfigInEditCommandID> 0 && ConfigManager.Commands.Exists(cdf.ConfigInEditCommandID))
                {
                    return true;
                }
                
            }
            // A missing update command is allowed; only the parameter check is skipped.
            ConfigCommand updateCommand = GetUpdateCommand();
            if (updateCommand != null && updateCommand.GetConfigParametersList().ContextNameExists(dataPropertyName)) { return true; }
            return false;
        }


        /// <summary>
        /// True only when the field belongs to this controller's field set and an in-edit editor
        /// exists for its column name.
        /// </summary>
        internal bool IsConfigFieldInEdit(ConfigDataField cdf)
        {
            if (ConfigFieldSet.Contains(cdf) && ConfigInEditSet.Contains(cdf.ColumnName))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
