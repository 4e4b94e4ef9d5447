/*
 * Opens the balance and check list for a counterparty the user picks, in its own browser view, and
 * opens the source document when a row is chosen. setQueryContext asks for the entity and stores
 * its key in _execContext, which getQueryContext then hands to every select and write command of
 * the base class.
 */
using GingerCore.Config;
using GingerCore.Config.Extension;
using System;
using System.Linq;

namespace GingerCore
{
    [ConfigDisplayName("Баланс и сверка")]
    [ConfigDescription("Баланс и сверка по выбранному контрагенту в отдельной вкладке")]
    public class DocumentCheckCompareExecutableComponent : DocumentCheckCompareComponent, IGingerExecutableComponent
    {
        private GingerContext _execContext = new GingerContext();

        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Параметр - сущность")]
        public int SelectParamEntityID { get; set; }

        [Configurable]
        [PropertyDisplayName("Параметр - имя")]
        [PropertyDescription("Имя параметра для выборок без @")]
        public string SelectParamName { get; set; }

        public GingerContext ExecuteContext
        {
            get
            {
                return _execContext;
            }
        }

        public bool ExecuteResult
        {
            get;
            protected set;
        }

        public virtual void Execute()
        {
            ExecuteResult = false;
            // ExecuteResult stays false if opening the browser throws. The selection handler is
            // attached to the browser returned by this call.
            AppManager.VisualComponentsManager.ViewDataCollection(this, GetOwnerConfiguration(), DataBrowserSelectionMode.single, getCaption()).SelectContext += Browser_SelectContext;
            ExecuteResult = true;
        }

        private void Browser_SelectContext(object sender, GingerContextEventArgs e)
        {
            // Rows without a document type, or whose type reads as 0, are ignored.
            int typeID = ValueUtils.ValueAsInteger(e.Context.GetValueOrDBNull("DocumentTypeID"), 0);
            if (typeID == 0)
            {
                return;
            }
            string idKey = "DocumentID";
            if (e.Context.Contains(idKey))
            {
                AppManager.OpenDocument(typeID, e.Context[idKey]);
            }
        }

        protected override bool setQueryContext()
        {
            CompaundItem ci;
            // Cancelling the selection returns false, so the base skips the initial load. After a
            // selection, the context is rebuilt with the single parameter SelectParamName, and the
            // caption shows the entity's display text.
            if (AppManager.SelectEntity(SelectParamEntityID, out ci, null))
            {
                _execContext.Clear();
                _execContext.Add(SelectParamName, ci.Key);
                _currentCaption = string.Format("{0} - баланс", ci.Display);

                return true;
            }
            return false;
        }

        protected override GingerContext getQueryContext()
        {
            return _execContext;
        }
    }
}
