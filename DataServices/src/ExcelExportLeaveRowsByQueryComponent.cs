/*
 * Keeps only the Excel rows whose control value appears in a list read from the database. Values
 * from the check command's first column are collected into a set. The user then picks a workbook,
 * and ExcelExportUtils.DeleteRowsInFile writes the result to a new file with a CHECKED_ prefix in
 * the same folder; the inherited ExcelExportModifyRemoveRules settings are passed along as this.
 * SetAppManager must run first to bind AppManager and apply configuration. Release and Dispose
 * drop the AppManager reference, so Execute needs a new SetAppManager call after them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Удаление строчек из листа Excel значения которых в определенной колонке отстуствуют в списке запроса к БД
    /// 
    /// ВАЖНО
    /// Результат записывается в новый файл
    /// </summary>
    [ConfigDescription("Удаление строчек из листа Excel значения которых в определенной колонке отстуствуют в списке запроса к БД")]
    public class ExcelExportLeaveRowsByQueryComponent : ExcelExportModifyRemoveRules, IGingerExecutableComponent
    {
        private GingerContext _executeContext = new GingerContext();
        private ConfigGingerComponent _config;

        /// <summary>
        /// Контекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }
        /// <summary>
        /// Результат последнего выполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// ID конфигурации
        /// </summary>
        public int ConfigID
        {
            get
            {
                return _config?.ID ?? 0;
            }
        }

        /// <summary>
        /// УС
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Команда результата удаления
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        [PropertyDisplayName("Получить значения")]
        [PropertyDescription("Команда получения значений, которые должны остаться. Остальные строки будут удалены. Контрольное значение в столбце 0.")]
        public int SelectCheckValuesCommandID { get; set; }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        public void Execute()
        {
            ExecuteResult = false;
            // Duplicates collapse, and the default comparer is case-sensitive, so "A1" and "a1"
            // count as different control values.
            HashSet<string> containsValues = new HashSet<string>();
            IDataReader reader;
            string fileName;
            if (AppManager.ExecuteReader(out reader, SelectCheckValuesCommandID, ExecuteContext))
            {
                while (reader.Read())
                {
                    // Only column 0 of each result row is read; blank or whitespace-only values
                    // are not added to the set.
                    string val = ValueUtils.ValueToString(reader[0]);
                    if (!String.IsNullOrWhiteSpace(val))
                    {
                        containsValues.Add(val);
                    }
                }
                // Closed and disposed before the file dialog opens, so the reader is not held
                // while the user chooses a file.
                reader.Close();
                reader.Dispose();
            }
            else
            {
                // A failed query ends the run with a warning before any file is chosen, and
                // ExecuteResult stays false.
                AppManager.SendMessage("Не удалось полчить список контрольных значений", GetDisplayName(), MessageLevel.Warning);
                return;
            }
            if (AppManager.SelectFile("Excel|*.xlsx", out fileName))
            {
                // Example: C:\Data\price.xlsx gives C:\Data\CHECKED_price.xlsx, which is then
                // passed as the target file.
                string newFileName = Path.Combine(Path.GetDirectoryName(fileName), "CHECKED_" + Path.GetFileName(fileName));
                ExcelExportUtils.DeleteRowsInFile(containsValues, this, fileName, newFileName);
                AppManager.OpenLink(newFileName);
                // Set only after the new file is written and opened; cancelling the dialog leaves
                // it false.
                ExecuteResult = true;
            }
        }

        /// <summary>
        /// описание
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return _config?.Description ?? String.Empty;
        }

        /// <summary>
        /// наименование
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? String.Empty;
        }

        /// <summary>
        /// уборка ресурсов
        /// </summary>
        public void Release()
        {
            // Only the manager reference is dropped; the config, the context and the configured
            // IDs are kept.
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// УС
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // AppManager is assigned before validation, so it stays set even when the config is
            // rejected below.
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
    }
}
