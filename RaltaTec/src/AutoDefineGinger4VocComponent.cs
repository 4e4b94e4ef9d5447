/*
 * Configures a scalar auto-define component whose command context is one named parameter holding
 * the formatted form of an offer row's native name. InitInstanceProperties rejects a blank
 * parameter name before the base checks run. GetCommandContext builds the per-row context handed
 * back to the base class.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Автоиндетификация по словарю Ginger4  
    /// </summary>
    [ConfigDisplayName("Определитель Ginger4")]
    [ConfigDescription("Выполняет запрос FormattedNativeName к словарю. Успех в случае любого непустого результата")]
    public class AutoDefineGinger4VocComponent : AutoDefineScalarComponent
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        [Configurable]
        [PropertyDescription("Имя параметра с формальным названием для команды")]
        [PropertyDefaultValue("ExtName")]
        public string ParameterFormattedName { get; set; }
        /// <summary>
        /// Проверка заполнения параметра
        /// </summary>
        /// <returns></returns>
        protected override bool InitInstanceProperties()
        {
            // A null, empty or whitespace-only name fails here: a configuration error is sent and
            // the base initialization is never called.
            if (string.IsNullOrWhiteSpace(ParameterFormattedName))
            {
                AppManager.SendConfigurationError("Требуется название параметра с форматированным названием товара");
                return false;
            }
            // Reached only with a usable parameter name, so the base class's own checks decide the
            // final result.
            return base.InitInstanceProperties();
        }
        /// <summary>
        /// Формирование контекста для составления компоненты
        /// </summary>
        /// <param name="row">Запись оферы</param>
        /// <returns></returns>
        protected override GingerContext GetCommandContext(IOfferRow row)
        {
            // The context holds exactly one entry: the configured name (default ExtName) mapped to
            // the formatted version of the row's native name rather than the raw text.
            return
                new GingerContext(ParameterFormattedName, Ginger4.FormattedNameValueFactory.GetFormattedName(row.NativeName));
        }
    }
}
