/*
 * Binds a price-markup editor to a document. The rule code comes from the document ID, or from a
 * configured document field when one is set, and then the editor reloads. When the base class
 * refreshes its service, the context rule name is read from the document's values and passed with
 * the rule code to the service.
 */
using GingerCore;
using GingerCore.Config;

namespace PMLibWinForms
{
    [ConfigDescription("Редактирование PriceMarkup через AverageList в документе")]
    public class AverageListInPriceMarkupDocVisualComponent : PriceMarkupByAverageListEditComponent, IGingerDocumentVisualComponent
    {
        /// <summary>
        /// Имя поля документа с кодом правила
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле с кодом правила")]
        [ConfigOptional]
        public string FieldNameRuleID { get; set; }

        public new IGingerDocument Document { get; private set; }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            if (string.IsNullOrWhiteSpace(FieldNameRuleID))
            {
                // With no field configured, the document ID is converted to an integer, with 0
                // passed as the fallback.
                RuleID = ValueUtils.ValueAsInteger(Document.DocumentID, 0);
            }
            else
            {
                RuleID = ((IDataSingleController)Document).ValuesController[FieldNameRuleID].ValueAsInteger();
            }

            Reload();
        }

        protected override bool UpdateService(int ruleID)
        {
            // With no service there is nothing to read, and the refresh is treated as successful.
            if (srv == null)
            {
                return true;
            }
            var contExtName = ((IDataSingleController)Document).ValuesController[srv.ContextRuleName].ToString();
            return srv.ReadRule(ruleID, contExtName);
        }
    }
}
