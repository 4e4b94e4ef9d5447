/*
 * Defines a read-only integer identifier field whose default is a new ID from the configuration
 * manager. It cannot be edited in forms or lists, never uses a formatter, and stores int even if
 * IsLong is set.
 */
using System;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле-генератор уникальных ключей. Данные автоматически генерируются в интерфейсе, поле 
	/// доступно в только для чтения.
	/// </para>
	/// </summary>
	[ConfigDisplayName("Генератор ID")]
	[ConfigDescription("Целое число. В качестве значения по умолчанию генерирует псевдоуникальный идентификатор")]
    public class DataFieldRandomIdent : DataFieldInteger
	{
		protected override Type GetDataType() 
		{ 
			return typeof(int); 
		}

		protected override bool GetEditable() { return false; }

		protected override bool GetEditableInList() { return false; }

		protected override bool GetIsFormatable() { return false; }

		protected override DataFieldEditRule GetEditRule() { return DataFieldEditRule.isIdent; }

		protected override GingerValueType GetValueType() { return GingerValueType.gInt; }

		/// <summary>
		/// Each call requests a new ID from NewID instead of reading a configured default.
		/// </summary>
		public override object GetDefaultValue(GingerAppManager appManager)
		{
			return appManager.ConfigManager.NewID();
		}
	}
}
