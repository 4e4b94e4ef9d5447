/*
 * Defines an integer field whose jump opens a specific row of a document. A scalar command
 * resolves the document ID from the current context, then the DocumentLink document opens with a
 * child presentation or component and the field value.
 */
using System;

using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле перехода для позиции документа
	/// </para>
	/// </summary>
	[ConfigDisplayName("Номер строки документа")]
	[ConfigDescription("Числовое поле для перехода в документа по ссылке на определенную строку. Требуется команда для получения кода документа по номеру строки.")]
    public class DataFieldIntegerDocumentRowJump : DataFieldInteger
	{
		/// <summary>
		/// Jumping needs a non-zero DocumentLink plus either a child presentation ID or a component
		/// ID.
		/// </summary>
		protected override bool GetCanJump()
		{
			if (DocumentChildPresentationID == 0 && DocumentChildComponentID == 0)
				return false;
			return DocumentLink != 0;
		}

		/// <summary>
		/// Указывает нужный вид представления для перехода по значениям в поле
		/// Если не указано, то переход не выполняется по нужному документу
		/// </summary>
		[Configurable(typeof(ConfigDataPresentation)), ConfigOptional, ConfigDisposable(0)]
		public int DocumentChildPresentationID { get; set; }

		[Configurable(typeof(ConfigGingerComponent)), ConfigOptional, ConfigDisposable(0)]
		public int DocumentChildComponentID { get; set; }

		[Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.scalar)]
		public int GetDocumentIDCommandID
		{ get; set; }


		public override bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
		{
			// The presentation ID wins, and the component ID is used only when it is 0. If both
			// are 0 the method returns false without running the command.
			int chPresentationId = DocumentChildPresentationID;
			if (chPresentationId == 0)
				chPresentationId = DocumentChildComponentID;
			if (chPresentationId == 0)
				return false;
			// Any failure of the command or of the document opening shows a warning popup titled
			// with the field caption and returns false.
			try
			{
				object id = appManager.ExecuteScalar(GetDocumentIDCommandID, new GingerContext(context));
				appManager.OpenDocument(DocumentLink, id, chPresentationId, val);
				return true;
			}
			catch (Exception ex)
			{
				appManager.SendPopupMessage(ex, Caption, MessageLevel.warning);
				return false;
			}
		}
    }
}
