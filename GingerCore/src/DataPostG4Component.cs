/*
 * Copies data in one pass: a select command fetches a table, an optional command runs before
 * posting, a bulk command writes the table, an optional command runs afterwards, and the table is
 * then emptied. Execute uses the select and bulk commands resolved in InitInstanceProperties. Any
 * failing step ends the run with ExecuteResult false; ExecuteResult becomes true only after every
 * step succeeds. When SingleMode is set, the same steps also drive the wait indicator and user
 * messages, and every exit path closes the wait with WaitEnd.
 */
using System.Data;
using GingerCore.Config;

namespace GingerCore {
	[ConfigDescription("Компонент для переброски данных")]
	public class DataPostG4Component:GingerComponentBase, IGingerExecutableComponent {
		/// <summary>
		/// Context passed to the select command and to the before and after commands. Callers reach
		/// it through ExecuteContext.
		/// </summary>
		private GingerContext _executeContext = new GingerContext();

		private ConfigCommand _getDataCommand;
		[Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.select)]
		public int GetDataCommandID {
			get;
			set;
		}

		/// <summary>
		/// Holds the bulk command resolved from BuilkPostCommandID, not the one from
		/// BeforePostCommandID.
		/// </summary>
		private ConfigCommand _postCommand;
		[Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.execute)]
		public int BeforePostCommandID {
			get;
			set;
		}

		[Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.builkPost)]
		public int BuilkPostCommandID {
			get;
			set;
		}

		[Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.execute)]
		public int AfterPostCommandID {
			get;
			set;
		}

		[Configurable]
		[PropertyDescription("Запускается как отдельный компонент через меню.")]
		public bool SingleMode {
			get;
			set;
		}

		/// <summary>
		/// Only the select and bulk commands are checked here. The before and after commands are
		/// run later by id, and are skipped when their id is 0 or less.
		/// </summary>
		protected override bool InitInstanceProperties() {
			_getDataCommand = this.AppManager.ConfigManager.Commands.Find(GetDataCommandID);
			_postCommand = this.AppManager.ConfigManager.Commands.Find(BuilkPostCommandID);
			if (_getDataCommand == null) {
				this.AppManager.SendConfigurationError("Get data command not set");
				return false;
			}
			if (_postCommand == null ) {
				this.AppManager.SendConfigurationError("Post data command not set");
				return false;
			}
			return true;
		}

		public void Execute() {
			if (SingleMode) {
				AppManager.WaitBegin(GetDisplayName());
				AppManager.SendPopupMessage("Получение данных", this.GetDisplayName(), MessageLevel.info);
			}
			DataTable table = this.AppManager.ExecuteSelectCommand(_getDataCommand, ExecuteContext);
			if (table == null) {
				if (SingleMode) {
					AppManager.WaitEnd();
					AppManager.SendMessage("Не удалось получить данные", this.GetDisplayName(), MessageLevel.critical, false, false);
				}
				ExecuteResult = false;
				return;
			}
			if (BeforePostCommandID > 0) {
				if (SingleMode) {
					AppManager.SendPopupMessage("Предварительная обработка", this.GetDisplayName(), MessageLevel.info);
				}
				// Casting null to IDbConnection selects the ExecuteCommand overload that takes a
				// connection.
				if (!AppManager.ExecuteCommand(BeforePostCommandID, ExecuteContext, (IDbConnection)null)) {
					if (SingleMode) {
						AppManager.WaitEnd();
						AppManager.SendMessage("Не удалось выполнить команду предварительной обработки", this.GetDisplayName(), MessageLevel.critical, false, false);
					}
					ExecuteResult = false;
					return;
				}
			}
			if (SingleMode) {
				AppManager.SendPopupMessage("Запись данных", this.GetDisplayName(), MessageLevel.info);
			}
			// The whole fetched table is handed to the bulk command. If this fails, the after
			// command and the cleanup are skipped, and the table stays filled.
			if (!AppManager.ExecuteInsertCommand(_postCommand, table)) {
				if (SingleMode) {
					AppManager.WaitEnd();
					AppManager.SendMessage("Не удалось выполнить команду " + _postCommand.DisplayName, this.GetDisplayName(), MessageLevel.critical, false, false);
				} 
				ExecuteResult = false;
				return;
			}
			if (AfterPostCommandID > 0) {
				if (SingleMode) {
					AppManager.SendPopupMessage("Окончательная обработка", this.GetDisplayName(), MessageLevel.info);
				}
				if (!AppManager.ExecuteCommand(AfterPostCommandID, ExecuteContext, (IDbConnection)null)) {
					if (SingleMode) {
						AppManager.WaitEnd();
						AppManager.SendMessage("Не удалось выполнить команду окончательной обработки", this.GetDisplayName(), MessageLevel.critical, false, false);
					} 
					ExecuteResult = false;
					return;
				}
			}
			if (SingleMode) {
				AppManager.SendPopupMessage("Очистка данных", this.GetDisplayName(), MessageLevel.info);
			}
			// The table is emptied only after every earlier step has succeeded.
			DataUtils.EmptyDataTable(table);
			if (SingleMode) {
				AppManager.WaitEnd();
				AppManager.SendMessage("Операция выполнена", this.GetDisplayName(), MessageLevel.info, false, false);
			}
			ExecuteResult = true;
		}
		public GingerContext ExecuteContext {
			get {
				return _executeContext;
			}
		}

		public bool ExecuteResult {
			get;
			private set;
		}
	}
}
