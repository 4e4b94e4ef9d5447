/*
 * Defines an integer field that first tries to open the document whose ID sits in the context
 * field named by DocTypeG7FieldName. If that fails, it falls back to the G4 lookup and
 * DocumentLink in DataFieldInteger.ExecuteJump. A configured G7 field name alone is enough to
 * count as a document link.
 */
using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Числовое поле перехода для перехода в документ по ссылке из контекстного меню
	/// </para>
	/// </summary>
	[ConfigDisplayName("Номер документа")]
	[ConfigDescription("Числовое поле для перехода в документ по ссылке в контекстном меню. В контексте выполнения должно быть поле - к кодом типа документа")]
    public class DataFieldIntegerDocumentJump : DataFieldInteger
	{
		protected override bool GetIsDocumentLink()
		{
			if (!string.IsNullOrWhiteSpace(DocTypeG7FieldName) && DocumentLink == 0)
				return true;
			return DocumentLink != 0;
		}

		[Configurable, ConfigOptional, ConfigDisposable(""), PropertyDisplayName("Поле с кодом G7"), PropertyDescription("Поле с типом документа G7 в текущем контексте")]
		public string DocTypeG7FieldName { get; set; }

		/// <summary>
		/// The context value is used directly as a document ID, not mapped from a type code as on
		/// the G4 path. A non-positive or unconvertible value falls through to the base behaviour.
		/// </summary>
		public override bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
		{
			if (!string.IsNullOrWhiteSpace(DocTypeG7FieldName))
			{
				int linkDocId = ValueUtils.ValueAsInteger(context[DocTypeG7FieldName], 0);
				if (linkDocId > 0)
				{
					appManager.OpenDocument(linkDocId, val);
					return true;
				}
			}
			return base.ExecuteJump(appManager, val, context);
		}
    }
}
