/*
 * Runs its configured scalar command on ExecuteContext and keeps the returned value; the invoice
 * export uses ResultValueDecimal as the balance.
 */
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    [ConfigDescription("Выполнение команды с получением результата")]
    public class CommandsResultExecComponent : GingerComponentBase, IResultGingerExecutableComponent
    {
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Команда получения результата")]
        public int ResultCommandID { get; set; }

        /// <summary>
        /// Created once with the component and exposed without a setter, so callers fill this
        /// context before Execute and its entries stay between runs.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext { get { return _executeContext; } }

        public bool ExecuteResult { get; private set; }

        public object ResultValue { get; private set; }

        /// <summary>
        /// Zero is the fallback given to ValueAsDecimal for the stored result.
        /// </summary>
        public decimal ResultValueDecimal { get { return ValueUtils.ValueAsDecimal(ResultValue, decimal.Zero); } }

        public void Execute()
        {
            object result;
            // The out value is stored even when ExecuteScalar reports failure, so ExecuteResult
            // should be checked before ResultValue is read.
            ExecuteResult = AppManager.ExecuteScalar(ResultCommandID, ExecuteContext, out result);
            ResultValue = result;
        }

        protected override bool InitInstanceProperties()
        {
            // Initialisation succeeds only when the configured result command is available.
            return AppManager.CheckCommandAvailable(ResultCommandID, true);
        }
    }
}
