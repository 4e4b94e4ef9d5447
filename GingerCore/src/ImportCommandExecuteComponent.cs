using System;
using System.Collections.Generic;
using System.Data;

// Класс ImportCommandExecuteComponent выполняет команду импорта согласно следующей последовательности действий:
//   1. Происходит открытие диалогового окна выбора файла (или чтение буфера обмена);
//   2. Файл открывается в таблице;
//   3. Открывается диалоговое окно сопоставления полей файла полям команды;
//   4. По сопоставлению строится таблица, которая отправляется на выполнение команде импорта.
namespace GingerCore
{
    /// <summary>
    /// Компонент, выполняющий импорт данных в систему.
    /// </summary>
    [Config.ConfigDisplayName("Импорт файла")]
    [Config.ConfigDescription("Импорт табличных данных из файла")]
    public class ImportCommandExecuteComponent : IGingerExecutableComponent
    {
        private Config.ConfigGingerComponent _config;

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        private GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext { get { return _executeContext; } }

        /// <summary>
        /// Идентификатор команды, выполняемой перед импортом.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigCommand))]
        [Config.ConfigDisposable(0)]
        public int BeforeImportCommandID { get; set; }

        /// <summary>
        /// Идентификатор команды скалярного типа, выполняемой в момент проверки загружаемой таблицы после загрузки файла.
        /// Команда выполняется для каждой строки. Входной контекст - загружаемая строка.
        /// <br/>Строки, для которых команда вернула ненулевое значение, исключаются из импорта.
        /// <br/><br/>Предназначено для проверки существующих данных при загрузке прайслиста.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigCommand))]
        [Config.ConfigCommandMethod(CommandMethod.scalar)]
        [Config.ConfigDisposable(0)]
        public int CheckExistanceCommandID { get; set; }

        /// <summary>
        /// Идентификатор команды импорта.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigCommand))]
        [Config.ConfigCommandMethod(CommandMethod.insert, CommandMethod.execute, CommandMethod.update)]
        public int ImportCommandID { get; set; }

        /// <summary>
        /// Идентификатор команды после импорта.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigCommand))]
        [Config.ConfigDisposable(0)]
        public int AfterImportCommandID { get; set; }

        /// <summary>
        /// Идентификатор скрипта, выполняемого до начала импорта.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigScript))]
        [Config.ConfigDisposable(0)]
        public int ScriptBeforeExecute { get; set; }

        /// <summary>
        /// Идентификатор скрипта, выполняемого после импорта.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigScript))]
        [Config.ConfigDisposable(0)]
        public int ScriptAfterExecute { get; set; }

        /// <summary>
        /// Управляет возможностью отображения прогресса.
        /// </summary>
        [Config.Configurable]
        [PropertyDescription("Показывать прогресс выполнения")]
        public bool ShowProgress { get; set; }

        /// <summary>
        /// Если была выполнена обработка данных, содержит true. В противном случае (отменен выбор файла, ошибка, 
        /// отменено сопоставление полей и т.д.) содержит false.
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Удаляет из таблицы строки, для которых команда проверки наличия вернула ненулевое значение.
        /// </summary>
        /// <param name="tbl">Загружаемая таблица</param>
        private bool CheckTable(DataTable tbl)
        {
            if (tbl == null) return true;
            if (!AppManager.ConfigManager.Commands.Exists(this.CheckExistanceCommandID)) return true; // Нет команды проверки - нет и требований
            IDataConnector cnn = AppManager.GetDataConnectorOfCommand(this.CheckExistanceCommandID);
            if (cnn == null)
            {
                AppManager.SendConfigurationError("Коннектор для команды проверки наличия не найден");
                return false;
            } 
            IDbConnection conn = cnn.GetConnection();
            try
            {
                conn.Open();
            } 
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, cnn.GetDisplayName(), MessageLevel.critical);
                conn.Dispose();
                return false;
            }
            List<DataRow> deleteRows = new List<DataRow>();
            try
            {
                for (int i = 0; i < tbl.Rows.Count; i++)
                {
                    object val;
                    bool executed = AppManager.ExecuteScalar(CheckExistanceCommandID, new GingerContext(tbl.Rows[i]), conn, out val);
                    if (executed)
                    {
                        if (ValueUtils.ValueAsInteger(val, 0) != 0) deleteRows.Add(tbl.Rows[i]);
                    }
                }
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            foreach (DataRow dr in deleteRows) dr.Delete();
            deleteRows.Clear();
            tbl.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Выполняет настраивание списка полей перед обработкой данных.
        /// </summary>
        /// <param name="dfs">Список полей</param>
        protected virtual void ModifyDataFields(DataFieldSet dfs)
        {
        }

        /// <summary>
        /// Выполняет обработку полученной таблицы.
        /// </summary>
        /// <param name="importTable">Полученная таблица</param>
        protected virtual void ModifyImportTable(DataTable importTable)
        {
        }

        /// <summary>
        /// Выполняет действия после окончания импорта.
        /// </summary>
        protected virtual void ExecuteAfterImport()
        {
        }

        /// <summary>
        /// Выполняет загрузку файла, преобразует его и сохраняет данные в системе.
        /// </summary>
        /// <param name="clipBoard">Если true - используется буфер обмена для загрузки. 
        /// В противном случае используетя диалог открытия файла.</param>
        public void ImportFrom(bool clipBoard = false)
        {
            ExecuteResult = false;
            Config.ConfigCommand command = AppManager.ConfigManager.Commands.Find(this.ImportCommandID);
            if (command == null)
            {
                AppManager.SendConfigurationError("Import command with ID #" + this.ImportCommandID.ToString() + " not found");
                return;
            }
            IDataConnector dataConnector = AppManager.GetDataConnector(command.DataConnectorID);
            DataFieldSet dataFieldSet = new DataFieldSet(this.AppManager);
            Config.ConfigParametersList parms = command.GetConfigParametersList();
            for (int i = 0; i < parms.Count; i++)
            {
                dataFieldSet.Add(AppManager.CreateDataField(parms[i]));
            }
            this.ModifyDataFields(dataFieldSet);
            if (dataFieldSet.Count == 0) return;
            if (this.ScriptBeforeExecute != 0) this.AppManager.ExecuteScript(this.ScriptBeforeExecute, null);
            // Загрузка таблицы данных. 
            DataSet ds = null;
            if (clipBoard)
            {
                DataSet loadedSet;
                bool rc = AppManager.LoadDatasetFromClipboard(out loadedSet);
                if (rc) ds = loadedSet;
            }
            else
            {
                DataSet loadedSet;
                bool rc = AppManager.LoadDatasetFromFile(out loadedSet);
                if (rc) ds = loadedSet;
            }
            if ((ds != null) && (AppManager.VisualComponentsManager.ExecuteMappingDialog(ds, dataFieldSet, null, GetDisplayName(), GetDescription())))
            {
                if (this.BeforeImportCommandID > 0)
                {
                    AppManager.WaitBegin("Execute before command...");
                    dataConnector.ExecuteCommand(this.AppManager.ConfigManager.Commands.Find(this.BeforeImportCommandID), this.ExecuteContext, false);                    
                    AppManager.WaitEnd();
                }
                AppManager.WaitBegin("Prepare data...");
                DataTable tbl = SourceMappersCollection.CreateTargetTable(ds, dataFieldSet, null, null);
                this.ModifyImportTable(tbl);
                if (CheckExistanceCommandID != 0)
                {
                    AppManager.WaitUpdate("Check existance...");
                    if (!this.CheckTable(tbl))
                    {
                        if (!AppManager.Confirm("При проверке существующих данных произошла ошибка.", MessageLevel.warning))
                        {
                            DataUtils.EmptyDataTable(tbl);
                            tbl.Dispose();
                            AppManager.WaitEnd();
                            return;
                        }
                    }
                }
                AppManager.WaitUpdate("Execute...");
                if (command.Method == CommandMethod.builkPost) dataConnector.ExecuteBulkPost(tbl, command.CommandText);
                else dataConnector.ExecuteCommand(command, tbl, this.ShowProgress);
                AppManager.WaitUpdate("Clear temporary data...");
                DataUtils.EmptyDataTable(tbl);
                tbl.Dispose();
                if (this.AfterImportCommandID > 0)
                {
                    AppManager.WaitUpdate("Execute command after ...");
                    dataConnector.ExecuteCommand(this.AppManager.ConfigManager.Commands.Find(this.AfterImportCommandID), this.ExecuteContext, false);
                }
                AppManager.WaitEnd();
                if (this.ScriptAfterExecute != 0) this.AppManager.ExecuteScript(this.ScriptAfterExecute, null);
                ExecuteAfterImport();
                ExecuteResult = true;
            }
        }

        /// <summary>
        /// Выполняет загрузку из файла.
        /// </summary>
        [MethodDisplayName("Импорт из файла")]
        [MethodDescription("Открывает диалоговое окно выбора файла и выполняет загрузку")]
        public void Execute()
        {
            ImportFrom();
        }

        /// <summary>
        /// Выполняет загрузку из буфера обмена.
        /// </summary>
        [MethodDisplayName("Импорт из буфера обмена")]
        [MethodDescription("Преобразует текст в буфере в таблицу и выполняет загрузку")]
        public void ExecuteClipboard()
        {
            ImportFrom(true);
        }

        /// <summary>
        /// Освобождает все ресурсы.
        /// </summary>
        public void Dispose()
        {
            /* DO NOTHING */
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void Release()
        {
            /* DO NOTHING */
        }

        public virtual bool SetAppManager(GingerAppManager value, Config.ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            if (config is Config.ConfigGingerComponent)
            {
                _config = (Config.ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            this._config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
    }
}
