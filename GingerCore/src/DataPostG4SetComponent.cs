/*
 * A component that runs a configured chain of executable components. InitInstanceProperties parses
 * ComponentSteps into config IDs, creates each component through AppManager, requires it to
 * implement IGingerExecutableComponent and stores it in order. Execute relies on that list being
 * built first. Before each step runs, the shared context is joined into the step's context, and
 * afterwards the step's context is joined back. This makes values produced by one step available
 * to the steps after it. The first exception or failed step stops the chain with a critical
 * message.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GingerCore
{
    /// <summary>
    /// Executes child executable components one after another, passing the execution context between them.
    /// </summary>
    [ConfigDescription("Компонент для пакетной обработке и переброски данных через дочерние компоненты")]
    public class DataPostG4SetComponent : GingerComponentBase, IGingerExecutableComponent
    {

        #region fields

        /// <summary>
        /// One context instance lasts for the component's lifetime and is not reset between Execute
        /// calls, so values from an earlier run remain in it.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        #endregion

        #region executable member
        
        #region properties

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IGingerExecutableComponent))]
        [PropertyDisplayName("Выполняемые компоненты")]
        [PropertyDescription("Компоненты с интрефейсом IGingerExecutableComponent")]
        public string ComponentSteps { get; set; }
        #endregion
        
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            // Reset at the start so that any early return leaves the result false.
            ExecuteResult = false;
            AppManager.WaitBegin(GetDisplayName());
            for(int i = 0; i < _stepList.Count; i++)
            {
                int pos = i + 1;
                // Progress text shows the step name, its 1-based position and the total. For
                // example, the second of three steps shows "Name: 2 (3)".
                string str = _stepList[i].GetDisplayName() + ": " + pos.ToString() + " (" + _stepList.Count.ToString() + ")";
                AppManager.WaitUpdate(str);
                _stepList[i].ExecuteContext.Join(ExecuteContext, true);
                try
                {
                    _stepList[i].Execute();
                }
                catch(Exception ex)
                {
                    // Both failure paths close the wait indicator before sending the message, and
                    // neither path runs the steps that remain.
                    AppManager.WaitEnd();
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                    return;
                }
                if (!_stepList[i].ExecuteResult)
                {
                    AppManager.WaitEnd();
                    AppManager.SendMessage(_stepList[i].GetDisplayName() + " - неудача!", GetDisplayName(), MessageLevel.critical);
                    return;
                }
                ExecuteContext.Join(_stepList[i].ExecuteContext, true);
            }
            // Reached only when every step ran without an exception and reported success. An empty
            // step list also ends here with success.
            ExecuteResult = true;
            AppManager.WaitEnd();
            AppManager.SendMessage("Операция выполнена", GetDisplayName(), MessageLevel.info);
        }

        #endregion

        #region other members

        private List<IGingerExecutableComponent> _stepList = new List<IGingerExecutableComponent>();

        protected override bool InitInstanceProperties()
        {
            // Clearing first prevents a repeated initialization from adding the steps twice. On
            // failure the list keeps the steps added before the failing one.
            _stepList.Clear();
            if (String.IsNullOrEmpty(ComponentSteps))
            {
                AppManager.SendConfigurationError("No steps defined");
                return false;
            }
            int[] ids = ConfigIDCollection.ParseSerializeString(ComponentSteps);
            for (int i = 0; i < ids.Length; i++)
            {
                IGingerComponent component = AppManager.CreateComponent(ids[i]);
                // When a component cannot be created, initialization fails without a message of
                // its own here.
                if (component == null)
                {
                    return false;
                }
                // Every step must implement IGingerExecutableComponent. The first one that does
                // not is reported by its display name, and initialization stops there.
                IGingerExecutableComponent execComponent = component as IGingerExecutableComponent;
                if (execComponent == null)
                {
                    AppManager.SendConfigurationError(component.GetDisplayName() + " IS NOT executable component");
                    return false;
                }
                _stepList.Add(execComponent);
            }
            return true;
        }

        #endregion
    }
}
