/*
 * Defines a text field whose jump opens document CardID, passing the context value of KeyFieldName
 * rather than the field's own value. Jumping is offered only when both KeyFieldName and CardID are
 * configured.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{

	/// <summary>
	/// <para>
	/// Текстовое поле для перехода в другой документ 
	/// по значению ключевого поля (ID).
	/// </para>
	/// </summary>
	[ConfigDisplayName("Ссылка на ключевое поле")]
	[ConfigDescription("Текстовое поле с ссылкой на ключевое поле в текущем контексте (DataFieldCompaund наоборот).")]
    public class DataFieldStringKeyLink : DataFieldString
	{
		[Configurable]
		public string KeyFieldName { get; set; }

		[Configurable(typeof(ConfigDocument)), ConfigDisposable(0)]
		public int CardID { get; set; }

		protected override bool GetCanJump() 
		{ 
			if (string.IsNullOrWhiteSpace(KeyFieldName ))
				return false;

			if(CardID == 0)
				return false;

			return true;
		}

		/// <summary>
		/// A null context, or one without the key field, returns false without opening anything.
		/// </summary>
		public override bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
		{
			if (context == null)
				return false;

			if (!context.Contains(KeyFieldName))
				return false;

			appManager.OpenDocument(CardID, context[KeyFieldName]);
			return true;
		}
    }
}
