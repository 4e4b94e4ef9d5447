/*
 * Opens a document whose ID is found in the execution context, with the document type taken from
 * configuration or from the context. A positive configured DocumentTypeID wins; otherwise the
 * context value named by ContextDocumentTypeID is parsed as an integer. InitInstanceProperties
 * rejects a configuration that supplies neither.
 */
using GingerCore.Config;

namespace	GingerCore
{
	/// <summary>
	///    Компонент, открывающий документ по данным из контекста.
	/// </summary>
	[ConfigDescription("Открывание документа по данным из контекста")]
	public class OpenDocumentFromContextComponent
		:GingerComponentBase
		,IGingerExecutableComponent
	{
		private GingerContext _execContext = new GingerContext();
		/// <summary>
		///    <c>IGingerExecutableComponent</c> - Контекст выполнения.
		/// </summary>
		public GingerContext ExecuteContext
		{
			get { return _execContext; }
		}
		/// <summary>
		///    Параметр. Идентификатор конфигурации документа.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigDocument))]
		[PropertyDescription("Тип документа (если не задано поле в контексте)")]
		public int DocumentTypeID { get; set; }
		/// <summary>
		///    Параметр. Имя поля контекса содержащее идентификатор документа.
		/// </summary>
		[GingerCore.Config.Configurable]
		[PropertyDescription("Имя поля с кодом документа в контексте")]
		public string ContextDocumentID { get; set; }
		/// <summary>
		///    Параметр. Имя поля контекста содержащее идентификатор конфигурации документа.
		/// </summary>
		[GingerCore.Config.Configurable]
		[PropertyDescription("Имя поля с кодом типа документа в контексте (если не задан жестко)")]
		public string ContextDocumentTypeID { get; set; }
		/// <summary>
		///    <c>IGingerExecutableComponent</c> - Результат выполнения.
		/// </summary>
		public bool ExecuteResult { get; private set; }
		/// <summary>
		///    <c>IGingerExecutableComponent</c> - Исполняет компонент.
		/// </summary>
		public void Execute()
		{
			ExecuteResult = false;
			if (DocumentTypeID > 0)
			{
				// The document ID is read from the context field named by ContextDocumentID and
				// passed as an object.
				AppManager.OpenDocument(DocumentTypeID, ExecuteContext.GetValueOrDBNull(this.ContextDocumentID));
				// ExecuteResult becomes true once OpenDocument has been called; no outcome is read
				// back from it.
				ExecuteResult = true;
				return;
			}
			int dt;
			// Context text "12" opens type 12; text that is not an integer opens nothing and
			// leaves ExecuteResult false.
			if (int.TryParse(ExecuteContext.GetStringOrEmpty(this.ContextDocumentTypeID), out dt))
			{
				AppManager.OpenDocument(dt, ExecuteContext.GetValueOrDBNull(this.ContextDocumentID));
				ExecuteResult = true;
				return;
			}
		}

		protected override bool InitInstanceProperties()
		{
			// Only a type ID of exactly 0 makes the context field name mandatory.
			if (DocumentTypeID == 0)
			{
				if (string.IsNullOrWhiteSpace(ContextDocumentTypeID))
				{
					AppManager.SendConfigurationError("Не задан тип документа или имя поля в контексте");
					return false;
				}
			}
			return true;
		}
	}
}
