/*
 * Calculates a self-offer price list for a document and hands the result to a configured export
 * component. Execute first recalculates parent documents when a command for them is set. It then
 * builds a markup list from a service rule or a serialized context value, picks a primary and an
 * optional alternative price rule, and calculates a SelfOfferRowList for the selected partners.
 * Extra rows, partner exclusions, exchange rate, rounding and sorting are applied to the list in
 * that order. The list is then placed into the exporter's context together with the document's
 * values and exported, and the document is reloaded whatever the result.
 */
using System;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{    
    public class SelfOfferListCalculatorDBComponent : GingerComponentBase, IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Supplies the choice list for the context-field properties: the column names of the
        /// row-select command of the configured document type. A document type of zero yields an
        /// empty list, and the cast requires the found document config to be a
        /// ConfigDataSingleController.
        /// </summary>
        public string[] GetFrofileFields()
        {
            if (ConfigDocumentID == 0)
            {
                return new string[0];
            }

            NativeInfoColumn[] lstc = AppManager.GetNativeInfoColumns(((ConfigDataSingleController)AppManager.ConfigManager.Documents.Find(ConfigDocumentID)).CommandSelectRowID);
            string[] res = new string[lstc.Length];
            for (int i = 0; i < lstc.Length; i++)
            {
                res[i] = lstc[i].ColumnName;
            }
            return res;
        }
        #region Interfaces
        public IGingerDocument Document { get; private set; }

        GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        public bool ExecuteResult { get; private set; }
        #endregion Interfaces
        #region Configurable
        /// <summary>
        /// Document type whose select command provides the field names offered by GetFrofileFields.
        /// </summary>
        [Configurable(typeof(ConfigDocument)), PropertyDisplayName("Вид документа")]
        public int ConfigDocumentID { get; set; }

        /// <summary>
        /// Execute prefers ContextPriceMarkupRuleID over this field. At least one of the two must
        /// be set, otherwise Execute stops with a configuration error.
        /// </summary>
        [Configurable,PropertyDisplayName("Поле с содержимым правила наценок"),PropertyDescription("Если не задано поле с выбором правила"),ConfigOptional]
        public string ContextAverageList { get; set; }

        [Configurable,PropertyDisplayName("Поле выбора правил наценок"),PropertyDescription("Необходим подключенный сервис наценок в сервисе прайс-листов"),ConfigOptional]
        public string ContextPriceMarkupRuleID { get; set; }

        [Configurable]
        [ConfigGetListMethod("GetFrofileFields",true)]
        [PropertyDisplayName("Поле с правилами цен"), ConfigOptional]
        public string ContextPiceRules { get; set; }

        [Configurable]
        [ConfigGetListMethod("GetFrofileFields", true)]
        [PropertyDisplayName("Поле с альтернативными правилами цен"), ConfigOptional]
        public string ContextPriceRulesAlter { get; set; }


        [Configurable]
        [ConfigGetListMethod("GetFrofileFields", true)]
        [PropertyDisplayName("Поле с правилами округления"), ConfigOptional]
        public string ContextPriceRoundRules { get; set; }

        [Configurable]
        [ConfigGetListMethod("GetFrofileFields",true)]
        [PropertyDisplayName("Поле с курсом"),ConfigOptional]
        public string ContextExRate { get; set; }

        [Configurable]
        [ConfigGetListMethod("GetFrofileFields", true)]
        [PropertyDisplayName("Поле с округлением"), ConfigOptional]
        public string ContextRound { get; set; }

        /// <summary>
        /// Execute reads this field's value unconditionally and converts it through the field's
        /// DataFieldStringEntityIDCollection definition.
        /// </summary>
        [Configurable]
        [ConfigGetListMethod("GetFrofileFields", true)]
        [PropertyDisplayName("Поле c выбранными поставщиками"),ConfigImportant]
        public string ContextSelectedPartnersID { get; set; }

        [Configurable]
        [ConfigGetListMethod("GetFrofileFields", true)]
        [PropertyDisplayName("Поле c исключенными поставщиками"),ConfigOptional]
        public string ContextExceptedPartnersID { get; set; }

        [Configurable]
        [PropertyDisplayName("Группировка")]
        public string GroupFieldName { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ISelfOfferExporter))]
        [PropertyDisplayName("Компонент сохранения результата"),ConfigImportant]
        public int ExportComponentID { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(OfferServiceDB))]
        [PropertyDisplayName("Сервис предложений"),ConfigImportant]
        public int OfferService { get; set; }

        /// <summary>
        /// Default price-rule component ID, where zero selects the built-in SelfOfferFitTo rule.
        /// Execute may overwrite this property with the value read from ContextPriceRuleID, and the
        /// new value stays on the instance.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ISelfOfferPriceRule))]
        [PropertyDisplayName("Компонент выбора цены"),PropertyDescription("Компонент выбора цены по умолчанию")]
        public int PriceRuleComponent { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле выбранного компонента выбора цены"),PropertyDescription("Если не пустое то вначале пытается использовать компонент указанный здесь"),ConfigOptional]
        public string ContextPriceRuleID { get; set; }


        /// <summary>
        /// The alternative rule is created only when the primary rule comes from a component ID. It
        /// is not created when ID zero selects the built-in rule.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ISelfOfferPriceRule))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Компонент альтернативы выбора цены"), PropertyDescription("Если основной компонент не может выбрать предложение, то будет использован этот")]
        public int PriceRuleComponentAlter { get; set; }


        /// <summary>
        /// Extra rows are appended after calculation and before the exclusion, exchange rate,
        /// rounding and sorting steps are applied to the list.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectData)]
        [PropertyDisplayName("Команда получения доп записей"), PropertyDescription("Должна возращать ProductID, <GroupName> (необязательно но должно совпадать со значением группировки), ProductName, Price")]
        public int AppendRowsCommandID { get; set; }

        [Configurable]
        [PropertyDisplayName("Проверять актуальность перед расчетом"),PropertyDefaultValue(false)]
        public bool CheckOffersBeforeExecuting { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        /// <summary>
        /// Zero turns off parent recalculation. Otherwise the first column of each returned row
        /// supplies a parent document ID.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectData)]
        [ConfigDisposable(0)]
        public int SelectCalculateParentsCommand { get; set; }
        #endregion Configurable

        /// <summary>
        /// Runs this same component, identified by its ConfigID, on each parent document returned
        /// by the select command, using the current document's context as the query parameters.
        /// Every parent is attempted even after a failure. For example, 3 parents with 1 failure
        /// give errCount 1, a warning and false, which stops the current calculation.
        /// </summary>
        private bool CalculateParents()
        {
            if (SelectCalculateParentsCommand == 0)
            {
                return true;
            }
            if (!AppManager.ConfigManager.Commands.Exists(SelectCalculateParentsCommand))
            {
                AppManager.SendConfigurationError("Не найдена команда для получения списка родителей");
                return false;
            }
            // A null result means the query failed. An empty table simply means there are no
            // parents, and the method returns true.
            DataTable dt = AppManager.ExecuteSelectCommand(SelectCalculateParentsCommand, Document.ValuesController.GetContext());
            if (dt == null)
            {
                AppManager.SendMessage("Не удалось получить список родителей", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            
            int errCount = 0;
            foreach (DataRow dr in dt.Rows)
            {
                if (!AppManager.ExecuteComponentByDocument(Document.DocumentTypeID, dr[0],this.ConfigID, null))
                {
                    errCount++;
                }
            }

            if (errCount > 0)
            {
                AppManager.SendMessage("При расчете родителей произошли ошибки. Текущий прайс-лист не был расчитан.", GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return true;
        }
        public void Execute()
        {
            
            // ExecuteResult is reset first so that every early return below leaves it false.
            ExecuteResult = false;
            //проверяем расчет родителей
            if(!CalculateParents())
            {
                return;
            }

            SelfOfferAverageList av = new SelfOfferAverageList();
            // A markup rule ID read from the document is used first. It is resolved through the
            // markup service linked to the offer service. Otherwise a serialized markup list is
            // used, and with neither configured the calculation stops.
            if (!string.IsNullOrEmpty(ContextPriceMarkupRuleID))
            {
                OfferServiceDB os = AppManager.GetService(OfferService) as OfferServiceDB;
                if (os == null)
                {
                    AppManager.SendConfigurationError("Не найден сервис предложений", this);
                    return;
                }
                PriceMarkupService pms = AppManager.GetService(os.PriceMarkupServiceID) as PriceMarkupService;
                if (pms == null)
                {
                    AppManager.SendConfigurationError("Не найден сервис наценок", this);
                    return;
                }
                int pmid = Document.ValuesController[ContextPriceMarkupRuleID].ValueAsInteger();
                av.ReadFromService(pmid, pms);
            }
            else if (!string.IsNullOrWhiteSpace(ContextAverageList))
            {
                av.FromSerializeString(Document.ValuesController[ContextAverageList].ValueAsString());
            }
            else
            {
                AppManager.SendConfigurationError("Необходимо указать поле с правилом или профилем наценок", this);
                return;
            }
            // Calculate runs with ExRate 1. A rate from the document is applied only afterwards,
            // through SetExRate.
            SelfOfferRowList rl = new SelfOfferRowList();
            rl.OfferService = AppManager.GetService(OfferService) as OfferServiceDB;
            rl.AverageList = av;
            rl.ProductGroupFieldName = this.GroupFieldName;
            rl.ExRate = 1;
            //выбранные поставщики
            int[] partnersID = (Document.ValuesController[ContextSelectedPartnersID].Field as DataFieldStringEntityIDCollection).ConvertToIntArray(Document.ValuesController[ContextSelectedPartnersID].Value);
            int[] partExept = new int[0];
            // Exclusions are optional. Without the field the array stays empty and the Except step
            // below is skipped.
            if (!string.IsNullOrWhiteSpace(ContextExceptedPartnersID))
            {
                partExept = (Document.ValuesController[ContextSelectedPartnersID].Field as DataFieldStringEntityIDCollection).ConvertToIntArray(Document.ValuesController[ContextExceptedPartnersID].Value);
            }
            ISelfOfferPriceRule rule =  null;
            ISelfOfferPriceRule alterRule = null;
            
            if(!string.IsNullOrWhiteSpace(ContextPriceRuleID))
            {
                // A document value can replace the default rule component, with the configured ID
                // passed as the conversion's default.
                PriceRuleComponent = Document.ValuesController[ContextPriceRuleID].Value.ValueAsInteger(PriceRuleComponent);
            }
            // ID zero means the built-in SelfOfferFitTo rule, loaded from the serialized rule
            // field when that field is set.
            if (PriceRuleComponent == 0)
            {
                rule = new SelfOfferFitTo();
                if (!string.IsNullOrWhiteSpace(ContextPiceRules))
                {
                    rule.FromSerializeString(Document.ValuesController[ContextPiceRules].ValueAsString());
                }
            }
            else
            {
                // If the component cannot be created or does not implement ISelfOfferPriceRule, a
                // warning is shown and the built-in rule is used with the same serialized
                // settings.
                rule = AppManager.CreateComponent(PriceRuleComponent) as ISelfOfferPriceRule;
                if (rule == null)
                {
                    AppManager.SendMessage("Не удалось создать компонент правила цен. Будет использован стандартный.", this.GetDisplayName(), MessageLevel.Warning);
                    rule = new SelfOfferFitTo();
                    if (!string.IsNullOrWhiteSpace(ContextPiceRules))
                    {
                        rule.FromSerializeString(Document.ValuesController[ContextPiceRules].ValueAsString());
                    }
                }
                else if(!string.IsNullOrWhiteSpace(ContextPiceRules))
                {
                    rule.FromSerializeString(Document.ValuesController[ContextPiceRules].ValueAsString());
                }
                if (PriceRuleComponentAlter != 0)
                {
                    // When the alternative component cannot be created, alterRule stays null and
                    // is passed to Calculate as it is.
                    alterRule = AppManager.CreateComponent(PriceRuleComponentAlter) as ISelfOfferPriceRule;
                    if (alterRule != null && !string.IsNullOrWhiteSpace(ContextPriceRulesAlter))
                    {
                        alterRule.FromSerializeString(Document.ValuesController[ContextPriceRulesAlter].ValueAsString());
                    }
                }
            }

            rl.CheckDocumentsBeforeCalculating = CheckOffersBeforeExecuting;
            // Only the selected partners are used in the calculation. Excluded partners are
            // removed later through Except.
            rl.Calculate(partnersID, rule,alterRule);
            //include table
            if (AppendRowsCommandID != 0)
            {                
                // A null result from the extra-rows command is ignored and the work goes on
                // without those rows. Column names come from the offer service, so the appended
                // rows use the same field names as the calculated ones.
                DataTable dtp = AppManager.ExecuteSelectCommand(this.AppendRowsCommandID, Document.ValuesController.GetContext());
                if (dtp != null)
                {
                    rl.AppendTable(dtp, rl.OfferService.FieldNameProductID, rl.OfferService.FieldNameProductName, rl.OfferService.FieldNamePrice, GroupFieldName);                    
                }
            }
            if (partExept.Length > 0)
            {
                rl.Except(partExept, 0, false);
            }
            if(!string.IsNullOrWhiteSpace(ContextExRate))
            {
                // The exchange rate is converted with 1 as its default. Rounding uses 2 places as
                // its default and passes MidpointRounding.AwayFromZero, under which 10.125 rounded
                // to 2 places gives 10.13.
                rl.SetExRate(Document.ValuesController[ContextExRate].Value.ValueAsDecimal(1));
            }
            if(!string.IsNullOrWhiteSpace(ContextRound))
            {
                rl.SetRound(Document.ValuesController[ContextRound].Value.ValueAsInteger(2),System.MidpointRounding.AwayFromZero);
            }
            // Rows are sorted by name when there is no grouping field, and by group otherwise.
            if (string.IsNullOrWhiteSpace(GroupFieldName))
            {
                rl.SortByName();
            }
            else
            {
                rl.SortByGroup();
            }
            //пишем им отсортированный результат прайс-лист
            ISelfOfferExporter writer = AppManager.CreateComponent(ExportComponentID) as ISelfOfferExporter;
            if (writer == null)
            {
                AppManager.SendConfigurationError("Не удалось создать компонент записи");
                return;
            }
            // The list is stored under the key SelfOfferList and the document context is merged
            // in. SelfOfferDBWriter reads its profile field from this merged context.
            if (ReflectionUtils.InterfaceImplemented(writer.GetType(), typeof(IGingerExecutableComponent)))
            {
                (writer as IGingerExecutableComponent).ExecuteContext.Add("SelfOfferList", rl);
                (writer as IGingerExecutableComponent).ExecuteContext.Join(Document.ValuesController.GetContext(),true);
            }
            else
            {
                AppManager.SendConfigurationError("Компонент экспорта должен реализовать интерфейс 'IGingerExecutableComponent'");
                return;
            }
            // Export also receives the list directly. The document reload that follows runs
            // whether or not the export succeeded.
            ExecuteResult = writer.Export(rl);
            //обновимся по любому
            Document.LoadData();
        }
        /// <summary>
        /// Accepts any document without a type check. Execute then uses the ValuesController and
        /// DocumentTypeID of whatever document was set.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;            
        }
        /// <summary>
        /// No configuration check is done at initialisation. Missing services and components are
        /// reported during Execute.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;        
        }
    }
}
