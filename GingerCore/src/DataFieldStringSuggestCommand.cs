using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Текстовое поле с подсказкой значений, выбираемых командой конфигурации.
	/// </para>
	/// </summary>
	[ConfigDisplayName("Текст с подсказкой")]
	[ConfigDescription("Текстовое поле с подсказкой значений по команде")]
	public class DataFieldStringSuggestCommand : DataFieldString
	{
		/// <summary>
		/// Команда, возвращающая набор строк для подсказки
		/// </summary>
		[Configurable(typeof(ConfigCommand)), ConfigDisposable(0)]
		[PropertyDisplayName("Команда подсказки"), PropertyDescription("Команда, возвращающая значения для подсказки")]
		public int ValuesCommandID { get; set; }
	}
}
