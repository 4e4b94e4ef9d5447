/*
 * A variant that takes its parameters from a hosting document instead of asking the user. The
 * setContextAndLoadDocuments override skips the initial load in SetAppManager. Loading happens in
 * SetDocument instead, which copies the document's values into the shared execution context, then
 * loads the documents and recalculates the totals.
 */
using GingerCore.Config;
using GingerCore.Config.Extension;
using System;
using System.Linq;

namespace GingerCore
{
    [ConfigDisplayName("Баланс и сверка в контексте")]
    [ConfigDescription("Баланс и сверка по контрагенту из контекста документа в отдельной вкладке")]
    public class DocumentCheckCompareExecutableInContextComponent: DocumentCheckCompareExecutableComponent, IGingerDocumentExecutableComponent
    {
        public bool LockOnRegistered
        {
            get
            {
                return false;
            }
        }

        public IGingerDocument Document
        {
            get;
            private set;
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            if (Document == null)
            {
                return;
            }
            if (Document.ValuesController.Contains(SelectParamName))
            {
                _currentCaption = string.Format("{0} - баланс", AppManager.GetEntityDisplayText(SelectParamEntityID, Document.ValuesController[SelectParamName].Value, false));
            }
            else
            {
                _currentCaption = string.Empty;
            }
            // A missing or zero counterparty only triggers a warning; loading still runs.
            if (!Document.ValuesController.Contains(SelectParamName) || Document.ValuesController[SelectParamName].ValueAsInteger() == 0)
            {
                AppManager.SendMessage("Для получения баланса должен быть указан контрагент", GetDisplayName(), MessageLevel.warning, false, false);
            }
            setQueryContext();
            loadDocuments();
            TotalCalculator.Calculate();
        }

        protected override bool setQueryContext()
        {
            if (Document == null)
            {
                return false;
            }
            // ExecuteContext is the same object that getQueryContext returns, so the copied
            // document values become the query parameters.
            ExecuteContext.Clear();
            ExecuteContext.Join(Document.ValuesController.GetContext(), true);
            return true;
        }

        /// <summary>
        /// Returns true without loading, because no document is attached yet when SetAppManager
        /// calls it.
        /// </summary>
        protected override bool setContextAndLoadDocuments()
        {
            return true;
        }
    }
}
