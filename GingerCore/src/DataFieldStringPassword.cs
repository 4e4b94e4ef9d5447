/*
 * Defines a text field whose display always goes through a PasswordFormatter. It is also excluded
 * from the list finder, from condition fields and from quick filtering.
 */
using GingerCore.Config;

namespace GingerCore
{
	[ConfigDisplayName("Пароль")]
	[ConfigDescription("Текстовое поле с отображаемыми значениями в виде звездочек")]
    public class DataFieldStringPassword : DataFieldString
    {
        private PasswordFormatter _formatter = new PasswordFormatter();

		protected override IGingerFormatter GetFormatter() { return _formatter; }

		protected override bool GetIsFormatable() { return true; }

		protected override bool GetIsFinderInList() { return false; }

		protected override bool GetIsConditionField() { return false; }

		protected override bool GetIsQuickFiltering() { return false; }
	}
}
