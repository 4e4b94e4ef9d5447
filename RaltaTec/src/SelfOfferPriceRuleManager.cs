/*
 * Builds in-memory tables of price selection rules and markup (average) lists from two configured
 * select commands, keyed by integer ID. Key 0 is reserved in both tables: it holds the default
 * rule, or an empty average list, and rows with ID 0 are skipped. Rule objects are created by
 * reflection from type names stored in the rows and filled from each row's serialized text.
 * SetAppManager applies the component configuration, which supplies the command IDs and the column
 * names used to read the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Компонент , в котором загружаются настройки правил выбора и наценки прайс-листов
    /// </summary>
    public class SelfOfferPriceRuleManager : IGingerComponent
    {
        private ConfigGingerComponent _config;
        /// <summary>
        /// Rule ID to rule instance; entry 0 is the default rule.
        /// </summary>
        private Dictionary<Int32, ISelfOfferPriceRule> _rulesDict = new Dictionary<int, ISelfOfferPriceRule>();
        private Dictionary<Int32, SelfOfferAverageList> _averageDict = new Dictionary<int, SelfOfferAverageList>();

        private void LoadRules()
        {
            _rulesDict.Clear();

            //Правило по умолчанию
            if (string.IsNullOrWhiteSpace(DefaultRuleTypeName))
            {
                // With no default type configured, the minimum-offer rule is used; the same
                // fallback applies when the type is not found, throws, or does not implement
                // ISelfOfferPriceRule.
                _rulesDict.Add(0, new SelfOfferSelectMinOffer());
            }
            else
            {
                try
                {
                    ISelfOfferPriceRule rule = Type.GetType(DefaultRuleTypeName).GetConstructor(new Type[] { }).Invoke(null) as ISelfOfferPriceRule;
                    if (rule != null)
                    {
                        _rulesDict.Add(0, rule);
                    }
                    else
                    {
                        _rulesDict.Add(0, new SelfOfferSelectMinOffer());
                    }
                }
                catch
                {
                    _rulesDict.Add(0, new SelfOfferSelectMinOffer());
                }
            }



            // The default rule is already in place, so a null table still leaves a usable rule
            // table with only key 0.
            DataTable dt = AppManager.ExecuteSelectCommand(SelectRulesCommandID);
            if (dt == null) return;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string typeName = ValueUtils.ValueToString(dt.Rows[i][FieldRuleType]);
                string xmlStr = ValueUtils.ValueToString(dt.Rows[i][FieldRuleXML]);
                Int32 ruleID = ValueUtils.ValueAsInteger(dt.Rows[i][FieldRuleID], 0);

                // Rows whose ID reads as 0 are skipped, which also stops a row from replacing the
                // default rule.
                if (ruleID == 0 || string.IsNullOrWhiteSpace(typeName)) continue;
                Type t = Type.GetType(typeName);
                if (t == null)
                {
                    AppManager.SendMessage("Не найден тип " + typeName + ".",
                        this.GetDisplayName(), MessageLevel.Warning);
                    continue;
                }

                // A type without a public parameterless constructor gives null here instead of
                // throwing and is reported as a warning.
                ISelfOfferPriceRule rule = t.GetConstructor(new Type[] { })?.Invoke(null) as ISelfOfferPriceRule;
                if (rule == null)
                {
                    this.AppManager.SendMessage("Не удается создать правило типа " + 
                        typeName + ".",
                        this.GetDisplayName(), MessageLevel.Warning);
                    continue;
                }

                //Десериализация данных правила
                if (!string.IsNullOrWhiteSpace(xmlStr))
                    rule.FromSerializeString(xmlStr);

                // The duplicate check runs after deserialization, so a repeated ID is built and
                // then discarded; the first row loaded for an ID wins.
                if (_rulesDict.ContainsKey(ruleID))
                {
                    AppManager.SendMessage("Правило с кодом " + ruleID.ToString() + " уже загружено",
                        this.GetDisplayName(), MessageLevel.Warning);
                    continue;
                }

                _rulesDict.Add(ruleID, rule);
            }

            // The table is emptied and disposed only after a non-null result; the early return
            // above skips this.
            DataUtils.EmptyDataTable(dt);
            dt.Dispose();
        }

        private void LoadAverages()
        {
            _averageDict.Clear();

            // Entry 0 is an empty list, so ID 0 always resolves to a list even when no rows are
            // loaded.
            _averageDict.Add(0, new SelfOfferAverageList());

            DataTable dt = AppManager.ExecuteSelectCommand(SelectAveragesCommandID);
            if (dt == null) return;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Int32 averageID = ValueUtils.ValueAsInteger(dt.Rows[i][FieldAverageListID], 0);
                if (averageID == 0) continue;

                SelfOfferAverageList aver = new SelfOfferAverageList();
                aver.FromSerializeString(ValueUtils.ValueToString(dt.Rows[i][FieldAverageListXML]));
                _averageDict.Add(averageID, aver);
            }

            DataUtils.EmptyDataTable(dt);
            dt.Dispose();
        }

        private void LoadPricePostFix()
        {

        }



        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Select)]
        [PropertyDisplayName("Правила выбора цен")]
        public Int32 SelectRulesCommandID { get; set; }


        /// <summary>
        /// Column names read from the rules command's result: rule ID, rule type name and
        /// serialized rule data.
        /// </summary>
        [Configurable]
        public String FieldRuleID { get; set; }

        [Configurable]
        public String FieldRuleType { get; set; }

        [Configurable]
        public String FieldRuleXML { get; set; }


        [Configurable, SelectType(typeof(ISelfOfferPriceRule))]
        [PropertyDisplayName("Правило выбора по умолчанию")]
        [PropertyDescription("Если не указано - то 'SelfOfferSelectMinOffer'")]
        public String DefaultRuleTypeName { get; set; }

        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Select)]
        [PropertyDisplayName("Правила наценок")]
        public Int32 SelectAveragesCommandID { get; set; }

        /// <summary>
        /// Column names read from the averages command's result: list ID and serialized list data.
        /// </summary>
        [Configurable]
        public String FieldAverageListID { get; set; }

        [Configurable]
        public String FieldAverageListXML { get; set; }

        [Configurable(typeof(ConfigService)), SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public Int32 OfferService { get; set; }

        public int ConfigID { get { return _config.ID; }  }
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
            // Only the rule table is cleared; the average lists stay until the next load.
            _rulesDict.Clear();
            if (AppManager != null) AppManager = null;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Config properties are applied first and stored user properties restored afterwards.
            _config.GetExtendedConfigProperties().Apply(this);
            AppManager.Settings.RestoreGingerComponentUserProperties(this);
            return true;
        }
    }
}
