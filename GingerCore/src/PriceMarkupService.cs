/*
 * Keeps price markup rule sets keyed by set id, loads them from the database through configured
 * select commands, and computes marked-up prices from them. SetAppManager must run first: it
 * stores the app manager, applies the configured command ids and column names to this object, then
 * calls ReadAll. ReadAll clears and rebuilds every set from one result set, while ReadRule reloads
 * a single set by id. GetPrice looks up a set and delegates to its Calculate, which uses that
 * set's Order.
 */
#region using

using System.Collections.Generic;
using GingerCore.Config;
using System.Data;

#endregion

namespace GingerCore
{
    /// <summary> Сервис нацено от входной цены</summary>
    [ConfigDescription("Сервис наценки от входной цены")]
    public class PriceMarkupService : Dictionary<int, PriceMarkupCollection>, IGingerService, IPriceMarkupCalculator
    {
        #region Конфигурация

        /// <summary> Конфигурационный объект</summary>
        ConfigService _config;
        /// <summary> Команда которая вычитывет все правила</summary> 
        [Configurable(typeof (ConfigCommand)), ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Команда - загрузить все")]
        public int SelectAllCommandID { get; set; }

        /// <summary> Команда которая вычитывет одно отдельное правило</summary> 
        [Configurable(typeof (ConfigCommand)), ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Команда - загрузить один набор")]
        public int SelectSetCommandID { get; set; }

        /// <summary> Имя поля id набора</summary> 
        [Configurable]
        public string ContextRuleID { get; set; }
        /// <summary> Имя поля имени набора</summary> 
        [Configurable]
        public string ContextRuleName { get; set; }
        /// <summary> Имя поля минимальной цены</summary> 
        [Configurable]
        public string ContextMinPrice { get; set; }

        /// <summary> Имя поля множителя</summary> 
        [Configurable]
        public string ContextKoef { get; set; }
        /// <summary> Имя поля дополнения</summary> 
        [Configurable]
        public string ContextExtra { get; set; }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the column position, or -1 when the column is missing. A missing column is also
        /// reported as a configuration error, but the caller still gets -1 and must handle it.
        /// </summary>
        private int GetFieldIndexWithAlarm(DataTable table, string filedName)
        {
            int index = table.Columns.IndexOf(filedName);
            if (index < 0)
                AppManager.SendConfigurationError("Поле " + filedName + " отсутствует в таблице");
            return index;
        }

        private void ReadRow(IDataReader reader,
            int indexSetID, int idexSetName,
            int indexMinPrice, int indexKoef, int indexExtra)
        {
            // Rows are grouped by set id. The set name is taken only from the first row of each
            // set, so later rows with a different name do not rename it.
            int idx = reader.GetInt32(indexSetID);
            if (ContainsKey(idx))
            {
                // PriceMarkupCollection.Add replaces a rule with the same integer minimum price,
                // so among duplicate rows the last one is kept. A row with minimum 0 replaces the
                // default rule every collection starts with. Example: rows (5, 0, 1.2, 0) and (5,
                // 1000, 1.1, 0) give set 5 two rules, starting at 0.00 and at 10.00.
                this[idx].Add(reader.GetInt32(indexMinPrice),
                               reader.GetDecimal(indexKoef),
                               reader.GetDecimal(indexExtra));
            }
            else
            {
                PriceMarkupCollection markup = new PriceMarkupCollection();
                markup.RulesName = reader.GetString(idexSetName);
                markup.Add(reader.GetInt32(indexMinPrice),
                           reader.GetDecimal(indexKoef),
                           reader.GetDecimal(indexExtra));
                Add(idx, markup);
            }
        }

        /// <summary>
        /// Uses the same grouping as the reader-indexed overload, but the id and name come from the
        /// caller, so every row goes into one set.
        /// </summary>
        private void ReadRow(IDataReader reader, int ruleID, string ruleName, int indexMinPrice, int indexKoef, int indexExtra)
        {
            if (ContainsKey(ruleID))
            {
                this[ruleID].Add(reader.GetInt32(indexMinPrice), reader.GetDecimal(indexKoef), reader.GetDecimal(indexExtra));
            }
            else
            {
                PriceMarkupCollection markup = new PriceMarkupCollection();
                markup.RulesName = ruleName;
                markup.Add(reader.GetInt32(indexMinPrice), reader.GetDecimal(indexKoef), reader.GetDecimal(indexExtra));
                Add(ruleID, markup);
            }
        }

        private void ReadTableRow(DataRow row, int indexRuleID, int indexRuleName, int indexRuleContent)
        {
            // A missing or unreadable id becomes -1, and the row is skipped.
            int idx = ValueUtils.ValueAsInteger(row[indexRuleID], -1);
            if (idx == -1)
                return;
            string ruleName = ValueUtils.ValueAsString(row[indexRuleName], "Rule" + idx.ToString());
        }

        /// <summary>
        /// Удаляет набор разделов с зазаным идентификатором, если оновй существует
        /// и создает новый набор с заданным идентификатором и именем
        /// </summary>
        /// <param name="ruleID">Идентификатор</param>
        /// <param name="ruleName">Имя набора</param>
        /// <returns>созданный набор</returns>
        private PriceMarkupCollection Create(int ruleID, string ruleName)
        {
            // Any existing set with this id is discarded rather than merged, so the returned
            // collection holds only its default rule.
            if (ContainsKey(ruleID))
                Remove(ruleID);
            PriceMarkupCollection result = new PriceMarkupCollection();
            result.RulesName = ruleName;
            Add(ruleID, result);
            return result;
        }

        private bool CheckField(IDataReader reader, string fieldName, out int fieldIndex)
        {
            fieldIndex = -1;
            try
            {
                // GetOrdinal throws IndexOutOfRangeException for an unknown column name. That case
                // is reported as critical under this service's display name and turned into false,
                // leaving fieldIndex at -1. Other exceptions propagate.
                fieldIndex = reader.GetOrdinal(fieldName);
            }
            catch (System.IndexOutOfRangeException exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.critical);
                return false;
            }
            return true;
        }

        #endregion

        #region Реализация IGingerService

        /// <summary>
        /// _config is assigned only in SetAppManager, so ConfigID, GetDescription and
        /// GetDisplayName need that call to have succeeded first.
        /// </summary>
        public int ConfigID { get { return _config.ID; } }
        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            Release();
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
            // Only drops the app manager reference; the loaded rule sets stay in the dictionary.
            if (AppManager != null)
                AppManager = null;
        }

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // The manager is stored before any validation, so a call that fails later still leaves
            // AppManager set.
            AppManager = value;
            if (AppManager == null)
                return false;
            #region Привеление к конфигурационному объекту
            _config = config as ConfigService;
            if (_config == null)
            {
                // A config that is not a ConfigService is reported, and the service is left
                // without loading any sets.
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            #endregion

            #region Установка значениц свойств тега применительно к конфигурации
            // Must come before ReadAll, which reads the command ids and column names that this
            // step fills in.
            _config.GetExtendedConfigProperties().Apply(this);
            #endregion

            #region загрузка
            try
            {
                // A load failure is reported as critical but does not fail setup. The method still
                // returns true with whatever sets were read before the failure.
                ReadAll();
            }
            catch (System.Exception ex)
            {
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
            }
            #endregion
            return true;
        }

        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            return new ConfigTestingResult[] { };
        }

        #endregion

        #region Методы

        /// <summary> Вычитывает все наборы с настройками по умолчанию из БД. 
        /// Предварительно очищает коллекцию.
        /// </summary>
        public bool ReadAll()
        {
            // Uses the configured select-all command and the configured column names.
            return ReadAll(SelectAllCommandID,
                ContextRuleID, ContextRuleName,
                ContextMinPrice,
                ContextKoef, ContextExtra);
        }

        public bool ReadRule(int ruleID, string ruleName)
        {
            // A blank name is replaced by a default built from the id. The name is used only if
            // the set gets created during the read.
            if (string.IsNullOrWhiteSpace(ruleName))
                ruleName = "Правило " + ruleID.ToString();
            return ReadRule(SelectSetCommandID, ruleID, ruleName,
                ContextMinPrice,
                ContextKoef, ContextExtra);
        }

        /// <summary> Вычитывет все наборы с настройками заданными в конфигурационном файле. 
        /// Предварительно очищает коллекцию.
        /// </summary>
        public bool ReadAll(int configCommandID,
                            string ruleSetIDField, string ruleSetNameField,
                            string intMinPriceField,
                            string decKoefField, string decExtraField)
        {
            // The dictionary is emptied before the command runs, so a failed execute or a missing
            // column leaves no sets at all.
            Clear();
            #region Вычитка
            IDataReader reader;
            // Runs with a GingerContext built without arguments; if ExecuteReader returns false,
            // the method returns false at once.
            if (!AppManager.ExecuteReader(out reader, configCommandID, new GingerContext()))
                return false;
            int indexSetID;
            // Each required column is resolved before any row is read. The first missing column
            // closes and disposes the reader and returns false.
            if (!CheckField(reader, ruleSetIDField, out indexSetID))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            int indexSetName;
            if (!CheckField(reader, ruleSetNameField, out indexSetName))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            int indexMinPrice;
            if (!CheckField(reader, intMinPriceField, out indexMinPrice))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            int indexKoef;
            if (!CheckField(reader, decKoefField, out indexKoef))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            int indexExtra;
            if (!CheckField(reader, decExtraField, out indexExtra))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            try
            {
                // The finally block closes and disposes the reader even if a row conversion
                // throws; the exception still reaches the caller.
                while (reader.Read())
                    ReadRow(reader, indexSetID, indexSetName, indexMinPrice, indexKoef, indexExtra);
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }
            #endregion
            return true;
        }

        /// <summary> Обновляет наценку для заданного набора в конфигурации указанной команды.
        /// Из коллекции удаляется набор с таким именем. Не очищает коллекцию
        /// </summary>
        public bool ReadRule(int configCommandID,
                             int ruleID, string ruleName,
                             string intMinPriceField,
                             string decKoefField, string decExtraField)
        {
            #region Вычитка
            IDataReader reader;
            // The set id is passed to the command under the name held in ContextRuleID.
            if (!AppManager.ExecuteReader(out reader, configCommandID, new GingerContext(ContextRuleID, ruleID)))
                return false;
            int indexMinPrice;
            if (!CheckField(reader, intMinPriceField, out indexMinPrice))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            int indexKoef;
            if (!CheckField(reader, decKoefField, out indexKoef))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            int indexExtra;
            if (!CheckField(reader, decExtraField, out indexExtra))
            {
                reader.Close();
                reader.Dispose();
                return false;
            }
            // The old set is removed only after all columns are found, so a failed execute or a
            // missing column leaves it in place. If the command returns no rows, the set
            // disappears entirely.
            Remove(ruleID);
            try
            {
                while (reader.Read())
                    ReadRow(reader, ruleID, ruleName, indexMinPrice, indexKoef, indexExtra);
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }
            #endregion
            return true;
        }

        #endregion

        #region IPriceMarkupCalculator

        /// <summary> Новая цена по цене производителя и id правила</summary> 
        public decimal GetPrice(int ruleID, decimal price, bool returnPriceIfNotExists = false)
        {
            // A known set computes with its own Order. Negative prices are computed on their
            // absolute value and then given the minus sign back.
            if (ContainsKey(ruleID))
                return this[ruleID].Calculate(price);
            // An unknown set id yields the price unchanged when the caller asks for that, and 0
            // otherwise.
            if (returnPriceIfNotExists)
                return price;
            return 0.0m;
        }

        public bool ContainsRule(int ruleID)
        {
            return this.ContainsKey(ruleID);
        }

        #endregion
    }
}
