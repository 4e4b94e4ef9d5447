/*
 * Removes a document's register entries. It runs the unregister command and then, only if that
 * succeeds, the command that clears the document's registered mark. ExecuteResult is true only
 * when both commands succeed. The optional stock service is reloaded afterwards in every case,
 * including after a failed unregister.
 */
namespace GingerCore {
	[GingerCore.Config.ConfigDescription("Исполняемый компонент документа для очистки записей в регистре проведения")]
	public class UnregisterInComponent : GingerComponentBase, IGingerDocumentExecutableComponent {
		private GingerContext _execContext = new GingerContext();
		public IGingerDocument Document { get; private set; }
		public GingerContext ExecuteContext { get { return _execContext; } }
		public bool ExecuteResult { get; private set; }

		#region Settings
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда распроведения")]
		public int UnregisterCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда снятия отметки проведения")]
		public int SetUnregisterDocumentCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigService))]
		[GingerCore.Config.SelectType(typeof(GingerCore.IStorService))]
		[GingerCore.PropertyDisplayName("Сервис склада")]
		[GingerCore.PropertyDescription("Производит презагрузку данных склада после проведения")]
		[GingerCore.Config.ConfigOptional]
		[GingerCore.Config.ConfigDisposable(0)]
		public int StorServiceID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.select)]
		[GingerCore.PropertyDisplayName("Команда обновления склада")]
		[GingerCore.PropertyDescription("Рекомендуемая команада получения записей регистра для обновления данных сервиса склада только для товаров связанных с документом")]
		public int StorServiceReloadCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDefaultValue(false)]
		public bool LockOnRegistered {
			get;
			set;
		}
		#endregion

		public void Execute() {
			this.ExecuteResult = false;
			// Both commands use the document context and pass no connection, so they run outside
			// any transaction and are not undone together.
			if (AppManager.ExecuteCommand(this.UnregisterCommandID, this.Document.ValuesController.GetContext(),(System.Data.IDbConnection)null)) {
				if (AppManager.ExecuteCommand(this.SetUnregisterDocumentCommandID, this.Document.ValuesController.GetContext(),(System.Data.IDbConnection)null)) {
					this.ExecuteResult = true;
				}
			}
			// A StorServiceID that doesn't exist in the configuration skips the reload. An
			// existing service that isn't an IStorService is skipped too.
			if (AppManager.ConfigManager.Services.Exists(this.StorServiceID)) {
				IStorService storService = AppManager.GetService(this.StorServiceID) as IStorService;
				if (storService != null) {
					// The reload command is preferred when it exists, limiting the refresh to data
					// it selects; otherwise the whole service reloads.
					if (AppManager.ConfigManager.Commands.Exists(this.StorServiceReloadCommandID))
						storService.LoadByCommand(this.StorServiceReloadCommandID, this.Document.ValuesController.GetContext());
					else
						storService.Load();
				}
			}
		}
		public void SetDocument(IGingerDocument value) {
			this.Document = value;
		}
		protected override bool InitInstanceProperties() {
			return true;
		}
	}
}
