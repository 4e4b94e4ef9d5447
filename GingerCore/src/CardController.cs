/*
 * Exposes an accounting card as a document controller whose date and title come from the document
 * configuration combined with the current field values in ValuesController. The date getter and
 * setter both resolve the configured date field name first and fall back quietly when it is empty
 * or absent: the getter returns the current time, and the setter does nothing.
 */
using System;
using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore {
	/// <summary>
	/// Контроллер учетной карточки
	/// </summary>
	[ConfigDescription("Контроллер учетной карточки")]
	public class CardController:DocumentController {

		/// <summary>
		/// Сущность учетной карточки
		/// </summary>
		[Configurable(typeof(ConfigEntityInfo)), PropertyDisplayName("Сущность"), PropertyDescription("Сущность учетной единицы")]
		[ConfigImportant]
		public int EntityID {
			get;
			set;
		}

		[Configurable(typeof(ConfigReferenceBook)), PropertyDisplayName("Справочник"), PropertyDescription("Справочник для выбора. Если не указан используется сущность")]
		[ConfigOptional]
		public int ReferenceBookID {
			get;
			set;
		}

		protected override string GetDocumentDateFieldName() {
			return GetDocumentConfig().DocumentDateFieldName;
		}

		/// <summary>
		/// Реализация для карточек (контроллер хранит документ - значения)
		/// </summary>
		protected override DateTime GetDocumentDate() {
			// If no date field is configured, or the values do not contain it, the current local
			// time is returned instead of failing, so callers always get a date.
			string keyField = GetDocumentDateFieldName();
			if (string.IsNullOrEmpty(keyField)) {
				return DateTime.Now;
			}
			if (ValuesController.Contains(keyField)) {
				return ValuesController[keyField].ValueAsDateTime();
			}
			return DateTime.Now;
		}

		/// <summary>
		/// Реализация для карточек (контроллер хранит документ - значения)
		/// </summary>
		protected override void SetDocumentDate(DateTime value) {
			string keyField = GetDocumentDateFieldName();
			if (string.IsNullOrEmpty(keyField)) {
				return;
			}
			// Writes are dropped silently in three cases: no configured field name, the field
			// missing from the values, or a field that is not editable. No error is reported in
			// any of them.
			if (!ValuesController.Contains(keyField)) {
				return;
			}
			ValueController vc = ValuesController[keyField];
			if (vc.Field.Editable) {
				vc.Value = value;
			}
		}
		
		#region IGingerDocument
		public override string GetTitleString() {

			ConfigDocument conf = GetDocumentConfig();
			// Example: with DisplayName "Card" and a template whose context values resolve to
			// "42", the title is "Card - 42". An empty or whitespace-only template gives just
			// "Card".
			if (string.IsNullOrWhiteSpace(conf.DocumentTitleTemplate)) {
				return conf.DisplayName;
			}
			return conf.DisplayName + " - " + ValuesController.GetContext().ReplaceContextByValues(conf.DocumentTitleTemplate);
		}
		#endregion
	}
}
