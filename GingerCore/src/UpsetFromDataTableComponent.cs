/*
 * Inserts or updates database records from a DataTable placed in the component's execution
 * context. Execute finds the table under SourceTableName and runs the optional before-import
 * command. It then hands the insert, update and existence-check commands, KeyValueField and the
 * table to the manager's ExecuteUpset, and finally runs the optional after-import command. Each
 * step must succeed for the next to run, and ExecuteResult becomes true only after all of them.
 * InitInstanceProperties requires the insert and check commands to exist and the key field to be
 * set; the update command is not checked there.
 */
using System;
using System.Data;
using GingerCore.Config;

namespace   GingerCore
{
	/// <summary>
	///    Компонент, добавляющий или обновляющий данные в БД из виртуальной <c>DataTable</c>.
	/// </summary>
	[ConfigDescription("Компонент добавления / изменения данных в БД из виртуальной DataTable")]
	public class UpsetFromDataTableComponent
		:GingerComponentBase
		,IGingerExecutableComponent
	{
		
		/// <summary>
		/// Callers place the source table here, and the same context is passed to the before-import
		/// and after-import commands.
		/// </summary>
		private GingerContext _context = new GingerContext();
		/// <summary>
		///    Параметр. Команда для вставки.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(ConfigCommand))]
		[PropertyDescription("Команда добавления записи")]
		[ConfigCommandMethod(CommandMethod.insert, CommandMethod.execute)]
		public int InsertCommandID { get; set; }
		/// <summary>
		///    Параметр. Команда для обновления значений.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(ConfigCommand))]
		[PropertyDescription("Команда обновления записи")]
		[ConfigCommandMethod(CommandMethod.update, CommandMethod.execute)]
		public int UpdateCommandID { get; set; }
		/// <summary>
		///    Параметр. Команда для проверки существования записи.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(ConfigCommand))]
		[PropertyDescription("Команда проверки наличия записи. Должна возвращать 0 если запись не найдена или значение в поле пределенном в KeyValueField.")]
		[ConfigCommandMethod(CommandMethod.scalar)]
		public int CheckExistanceCommandID { get; set; }
		/// <summary>
		///    Параметр. Поля связки вставки и проверки записи.
		/// </summary>
		[GingerCore.Config.Configurable]
		[PropertyDescription("Поле кода синхронизации")]
		public string KeyValueField { get; set; }
		/// <summary>
		///    Параметр. Необязательное имя виртуальной таблицы в контексте параметров выполнения компонента.
		/// </summary>
		[GingerCore.Config.Configurable]
		[PropertyDescription("Необязательное название параметра с таблицей в контексте выполнения")]
		[PropertyDefaultValue("ImportTable")]
		public string SourceTableName { get; set; }
		/// <summary>
		///    Параметр. Необязательная команда перед запуском.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(ConfigCommand))]
		[GingerCore.Config.ConfigDisposable(0)]
		[PropertyDescription("Необязательная команда выполняемая перед импортом")]
		[ConfigCommandMethod(CommandMethod.execute)]
		public int BeforeImportCommandID { get; set; }
		/// <summary>
		///    Параметр. Необязательная команда после выполнения.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(ConfigCommand))]
		[GingerCore.Config.ConfigDisposable(0)]
		[PropertyDescription("Необязательная команда выполняемая после импорта")]
		[ConfigCommandMethod(CommandMethod.execute)]
		public int AfterImportCommandID { get; set; }
		/// <summary>
		///    <c>IGingerExecutableComponent</c> - Контекст выполнения.
		/// </summary>
		public GingerContext ExecuteContext
		{
			get { return _context; }
		}
		/// <summary>
		///    <c>IGingerExecutableComponent</c> - Результат выполнения.
		/// </summary>
		public bool ExecuteResult { get; protected set; }
		/// <summary>
		///    <c>IGingerExecutableComponent</c> - Исполняет компонент.
		/// </summary>
		/// <remarks>
		///    <para>
		///       Проверяет наличие таблицы в контексте выполнения и ее формат.
		///    </para>
		///    <para>
		///        Выполняет команду перед импортом, добавление / обновление записей и команду после импорта.
		///    </para>
		/// </remarks>
		public virtual void Execute()
		{
			// Reset first, so every early return below leaves the result false.
			ExecuteResult = false;
			// A missing table is reported as a configuration error, and no command runs.
			if (!ExecuteContext.Contains(SourceTableName))
			{
				AppManager.SendConfigurationError("Отсутствует таблица '" + SourceTableName + "' в контексте выполнения");
				return;
			}
			// A value of any other type under that key becomes null through as and is reported as
			// a critical message instead.
			DataTable tbl = ExecuteContext[SourceTableName] as DataTable;
			if (tbl == null)
			{
				AppManager.SendMessage("Неверный формат данных источника в контексте выполнения",GetDisplayName(),MessageLevel.critical);
				return;
			}

			// An ID of 0 or less means the optional command is not configured; a false result from
			// it stops the import before any row is written.
			if (BeforeImportCommandID > 0)
			{
				if (!AppManager.ExecuteCommand(BeforeImportCommandID, ExecuteContext))
				{
					return;
				}
			}
			// The commands are resolved by ID on every run. Per its description, the existence
			// check returns 0 for a missing record, or the value of the field named in
			// KeyValueField.
			if (!AppManager.ExecuteUpset(
				AppManager.ConfigManager.Commands.Find(InsertCommandID),
				AppManager.ConfigManager.Commands.Find(UpdateCommandID),
				AppManager.ConfigManager.Commands.Find(CheckExistanceCommandID), 
			  KeyValueField,
				tbl))
			{
				return;
			}
			// The after-import command runs only after a successful upsert; its failure leaves
			// ExecuteResult false even though the rows have already been written.
			if (AfterImportCommandID > 0)
			{
				if (!AppManager.ExecuteCommand(AfterImportCommandID, ExecuteContext))
				{
					return;
				}
			}
			ExecuteResult = true;
		}


		protected virtual void ModifyDataFields(DataFieldSet dfs)
		{

		}

		protected virtual void ModifyImportTable(DataTable importTable)
		{

		}
		protected virtual void ExecuteAfterImport()
		{

		}

		/// <summary>
		/// The checks run in order, and the first failure sends a configuration error and returns
		/// false.
		/// </summary>
		protected override bool InitInstanceProperties()
		{
			if (AppManager.ConfigManager.Commands.Exists(InsertCommandID) == false)
			{
				AppManager.SendConfigurationError("Insert command not defined!");
				return false;
			}
			if (AppManager.ConfigManager.Commands.Exists(CheckExistanceCommandID) == false)
			{
				AppManager.SendConfigurationError("Check existance command not defined");
				return false;
			}
			if (string.IsNullOrWhiteSpace (KeyValueField))
			{
				AppManager.SendConfigurationError("Key value field not defined");
				return false;
			}

			return true;
		}
	}
}
