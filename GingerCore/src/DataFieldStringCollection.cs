using System;
using System.Text;
using System.Linq;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore {
	/// <summary>
	/// Поле для хранения и редактирования коллекций строковых значений с разделителем, по умолчанию - точка с запятой.
	/// </summary>
	[ConfigDisplayName("Набор значений")]
	[ConfigDescription("Текстовое поле для массива значений с уазанным разделителем")]
	public class DataFieldStringCollection: DataFieldString {
		/// <summary>
		/// Значение по умолчанию
		/// </summary>
		private string _delimeter = ";";

		/// <summary>
		/// Форматировщик массива в строку
		/// </summary>
		protected StringCollectionFormatter _formatter;
		/// <summary>
		/// Показывать значения вместо индексов
		/// </summary>
		private bool _showValues;

		private string _formatTemplate = string.Empty;

		/// <summary>
		/// Установить разделитель
		/// </summary>
		/// <param name="value">Новое значение разделителя</param>
		private void SetDelimeter(string value) {
			if (string.IsNullOrWhiteSpace(value)) {
				_delimeter = ";";
			} else {
				_delimeter = value;
			}
			_formatter.Delimeter = _delimeter;
		}

		public DataFieldStringCollection()
			: base() {
			_formatter = new StringCollectionFormatter();
		}
		/// <summary>
		/// Строка разделителя. 
		/// Если не указана используется точка с запятой ';'
		/// </summary>
		[Configurable]
		[PropertyDisplayName("Разделитель значений")]
		[PropertyDescription("Если не указан то ';'")]
		[PropertyDefaultValue(";")]
		[ConfigOptional]
		public string Delimeter {
			get { return _delimeter; }
			set { SetDelimeter(value); }
		}
		/// <summary>
		/// Флаг, показывать значения вместо индексов
		/// </summary>
		[Configurable()]
		[PropertyDisplayName("Показывать значения")]
		public bool ShowValues {
			get { return _showValues; }
			set {
				_showValues = value;
				_formatter.ShowValues = value;
			}
		}

		[Configurable]
		public string FormatCollectionTemplate {
			get { return _formatTemplate; }
			set {
				_formatTemplate = value;
				_formatter.FormatTemplate = value;
			}
		}

		/// <summary>
		/// Получение кода из системы по симоволическому коду выбранного значения
		/// </summary>
		/// <param name="val">Значение для преобразования</param>
		/// <returns>Возвращает строковое представление значения для вывода в текстовых полях</returns>
		public override string GetDisplayValue(object val) {
			return _formatter.GetDisplayValue(val);
		}

		/// <summary>
		/// Значение по умолчанию подставляемое в колонке строк при удалении
		/// </summary>
		/// <returns>Пустая строка</returns>
		protected override object GetDismissValue() {
			return string.Empty;
		}
		/// <summary>
		/// Запрет изменения индивидуального форматирования строк
		/// </summary>
		/// <returns>Всегда - true</returns>
		protected override bool GetLockColorFormattingCondition() {
			return true;
		}
		/// <summary>
		/// Запрет фильтрации
		/// </summary>
		/// <returns>Всегда - true</returns>
		protected override bool GetLockFiltering() {
			return true;
		}
		/// <summary>
		/// Запрет сортировки
		/// </summary>
		/// <returns>Всегда - true</returns>
		protected override bool GetLockSorting() {
			return true;
		}
		/// <summary>
		/// Поле поддерживает форматирование
		/// </summary>
		/// <returns>Всегда - true</returns>
		protected override bool GetIsFormatable() {
			return true;
		}
		/// <summary>
		/// Поле является массивом
		/// </summary>
		/// <returns>Всегда - true</returns>
		protected override bool GetIsArray() {
			return true;
		}
		protected override IGingerFormatter GetFormatter() {
			return _formatter;
		}

		/// <summary>
		/// Вычисление идентификаторов из значений
		/// </summary>
		/// <param name="value">Значения</param>
		/// <returns>Массив идентификаторов</returns>
		public string[] GetItems(object value) {
			if (ValueUtils.IsNullOrDBNull(value)) {
				return new string[0];
			}
			return value.ToString().Split(new string[] { Delimeter }, StringSplitOptions.RemoveEmptyEntries);
		}

		public override string[] ToStringArray(object val) {
			return GetItems(val);
		}

		protected virtual string GetItemsInString(string[] ids) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < ids.Length; ++i) {
				if (i > 0) {
					sb.Append(", ");
				}
				sb.Append("\"");
				sb.Append(ids[i]);
				sb.Append("\"");
			}
			return sb.ToString();
		}
	}
}
