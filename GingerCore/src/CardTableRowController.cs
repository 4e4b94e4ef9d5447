using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

using GingerCore.Config;

namespace GingerCore {
	/// <summary>
	/// Учетная карточка на основе DataRow в DataTableController
	/// </summary>
	[ConfigDescription("Учетная карточка на основе DataRow в DataTableController")]
	public class CardTableRowController : IGingerDocument, IDataSingleController {
		/// <summary>
		/// Контроллер таблицы
		/// </summary>
		private IDataTableController _tableController;
		/// <summary>
		/// Конфигурация учетной карточки
		/// </summary>
		private ConfigDocument _configCard;
		/// <summary>
		/// Конфигурация контроллера таблицы
		/// </summary>
		private ConfigDataTableController _configTable;
		/// <summary>
		/// Текущая строка данных
		/// </summary>
		private DataRow _currentRow;

		/// <summary>
		/// Набор полей таблицы
		/// </summary>
		private DataFieldSet _dataFields;

		/// <summary>
		/// Проверяет и корректирует доступность колонок для редактирования по доступности соответствующих команд обновления данных по ним
		/// </summary>
		protected void CheckEditableFields() {
			var ups = new Dictionary<string, ConfigParameter>(StringComparer.CurrentCultureIgnoreCase);
			ConfigCommand update = _configTable.GetUpdateCommand();
			if (update != null) {
				ConfigParameter[] ps = update.GetConfigParameters();
				foreach (ConfigParameter p in ps) {
					if (!ups.ContainsKey(p.ColumnSourceName) && p.Direction == ParameterDirectionConfig.input) {
						ups.Add(p.ColumnSourceName, p);
					}
				}
			}

			for (int i = 0; i < DataFields.Count; i++) {
				if (DataFields[i].Locked) {
					DataFields[i].Editable = false;
				} else if (DataFields[i].IsKey) {
					DataFields[i].Editable = false;
				} else {
					if (_configTable.ConfigInEditSet.Contains(DataFields[i].FieldName)) {
						ConfigInEditItem cie = _configTable.ConfigInEditSet.GetConfig(DataFields[i].FieldName);
						DataFields[i].Editor = AppManager.GetInplaceEditor(cie.ID);
					}
					if (DataFields[i].IsInEdit) {
						DataFields[i].Editable = true;
					} else {
						DataFields[i].Editable = ups.ContainsKey(DataFields[i].FieldName);
					}
				}
			}
		}

		
		/// <summary>
		/// Выполняет записанное в контролере поля действие
		/// </summary>
		/// <param name="vc">Контроллер поля со значением</param>
		protected virtual bool ExecuteInplaceEdit(ValueController vc) {
			if (vc.Field.IsInEdit) {
				return vc.Field.ExecuteInEdit(vc.Value, ValuesController.GetContext());
			} else {
				vc.RejectChanges();
				return false;
			}
		}

		/// <summary>
		/// Значение первичного ключа
		/// </summary>
		/// <returns>Значение типа <see cref="System.Object"/></returns>
		private object GetPrimaryKeyValue() {
			if (_currentRow == null) {
				return null;
			} else {
				return _currentRow[_configTable.PrimaryKey];
			}
 
		}

		
		/// <summary>
		/// Получает набор команд для выполнения действия над записью
		/// </summary>
		/// <returns>Объект <see cref="GingerCore.Config.ConfigCommandSet"/></returns>
		private ConfigCommandSet GetCommandSet() {
			if (_configTable == null) {
				return null;
			} else {
				return new ConfigCommandSet(_tableController);
			}
		}

		#region IGingerDocument
		/// <summary>
		/// Идентификатор конфигурации учетной карточки
		/// </summary>
		public int DocumentTypeID {
			get { return _configCard.ID; }
		}

		/// <summary>
		/// Идентификатор карточки по ведущей записи
		/// </summary>
		public object DocumentID {
			get { return PrimaryKeyValue; }
		}
		/// <summary>
		/// Дата документа. Для учетной карточки не поддерживается.
		/// </summary>
		public DateTime DocumentDate {
			get { throw new NotSupportedException(); }
			set { }
		}

		/// <summary>
		/// Сравнивает значение с идентификатором документа
		/// </summary>
		/// <param name="value">Значение типа <see cref="System.Object"/></param>
		public bool EqualDocumentID(object value) {
			if (_currentRow == null) {
				return false;
			}
			if (value == null) {
				return false;
			}
			return PrimaryKeyValue.ToString().Equals(value.ToString());
		}

		public object PrimaryKeyValue {
			get { return GetPrimaryKeyValue(); }
		}

		/// <summary>
		/// Контроллер набора значений.
		/// Т.к. InplaceEdit не операция сервера, то метод выполняется тут.
		/// </summary>
		public ValueControllerSet ValuesController {
			get; 
			private set;
		}

		/// <summary>
		/// Свойство меняется при смене значения одого из контроллеров
		/// </summary>		
		public bool NotSaved {
			get;
			private set;
		}

		#endregion

		#region IDataSingleController
		/// <summary>
		/// Имя ключевого поля
		/// </summary>
		public string KeyFieldName {
			get { return _configTable.PrimaryKey; }
		}

		/// <summary>
		/// Режим подгрузки данных
		/// </summary>
		public DataLoadModel LoadModel {
			get { return _configTable.LoadModel; }
		}
	
		/// <summary>
		/// Контекст, по которому фильтруется результат
		/// </summary>
		public GingerContext SelectContext {
			get { return _tableController.SelectContext; }
		}

		/// <summary>
		/// Возвращает набор команд для выполнения действий с записью
		/// </summary>
		public ConfigCommandSet CommandsSet {
			get { return GetCommandSet(); }
		}

		/// <summary>
		/// Данные загружены
		/// </summary>
		public bool DataLoaded {
			get { return _currentRow != null; }
		}

		/// <summary>
		/// Доступно добавление записей.
		/// Для учетных карточек - запрет.
		/// </summary>
		public bool AllowAdd {
			get { return false; }
		}

		/// <summary>
		/// Доступно редактирование записей
		/// </summary>
		public bool AllowUpdate {
			get { return _tableController.AllowUpdate; }
		}

		/// <summary>
		/// Доступно удаление записей
		/// </summary>
		public bool AllowDelete {
			get { return _tableController.AllowDelete; }
		}
		/// <summary>
		/// Поля таблицы.
		/// Вместо использования корневых свойств объекта рекомендуется использовать собственные наборы <see cref="GingerCore.ValueControllerSet"/> и/или DataField
		/// </summary>
		public DataFieldSet DataFields {
			get { return _dataFields; }
		}

		/// <summary>
		/// Позволяет приобрести слушателя изменения по карте
		/// </summary>
		/// <returns>Возвращает <see cref="System.Boolean"/></returns>
		public bool ListenMapped {
			get;
			private set;
		}
		#endregion

		#region IGingerComponent
		public int ConfigID {
			get { return _configCard.ID; }
		}
		/// <summary>
		/// Ссылка на управлящий AppManager
		/// </summary>
		public GingerAppManager AppManager {
			get { return _tableController.AppManager; }
		}

		/// <summary>
		/// Идентификатор контроллера таблицы
		/// </summary>
		[Configurable(typeof(ConfigDataTableController))]
		public int TableControllerID {
			get;
			set;
		}
		/// <summary>
		/// Конфигурация
		/// </summary>
		public ConfigDocument Configuration {
			get { return _configCard; }
		}

		#endregion


		#region IGingerDocument
		/// <summary>
		/// Получение дочерних объектов типа <see cref="GingerCore.IDataController"/>
		/// </summary>
		public GingerCore.IChildDataController[] GetChildDataControllers() {
			return new IChildDataController[0];
		}
		/// <summary>
		/// Получение конфигураций отображения для дочерних объектов контролера
		/// </summary>
		public ConfigDataPresentation[] GetChildTablePresentations() {
			return _configCard.GetChildPresentationsConfig();
		}
		#endregion

		public CardTableRowController( ):base() {

		}

		/// <summary>
		/// Возникает при изменении содержимого карточки, делегируется контроллерам.
		/// </summary>
		public event EventHandler DocumentContentChanged;

		/// <summary>
		/// Возникает при изменении поля и/или записи в контроллере
		/// </summary>
		public event EventHandler<DataControllerEventArgs> DataSourceChanged;

		#region IGingerComponent
		/// <summary>
		/// Установка контролера приложения
		/// </summary>
		/// <param name="value">Значение типа <see cref="GingerCore.GingerAppManager"/></param>
		/// <param name="config">Конфигурация типа <see cref="GingerCore.Config.ConfigItem"/></param>
		/// <returns>Возвращает <see cref="System.Boolean"/></returns>
		public bool SetAppManager(GingerAppManager value, ConfigItem config) {
			if (value == null) {
				return false;
			}
			if (config is ConfigDocument) {
				_configCard = (ConfigDocument)config;
			} else {
				value.SendConfigurationError(this, config);
				return false;
			}
			_configCard.GetExtendedConfigProperties().Apply(this);
			_configTable = value.ConfigManager.DataTableControllers.Find(TableControllerID);
			if (_configTable == null) {
				value.SendConfigurationError("Unable to find configuration for table controller with ID # " + TableControllerID.ToString());
				return false;
			}

			_tableController = value.GetDataController(TableControllerID, null) as IDataTableController;
			if (_tableController == null) {
				return false;
			}
			//Копия, чтобы пометить ключевое поле и исключить редактирование
			_dataFields = _tableController.DataFields.Clone();
			if (_dataFields.Contains(_tableController.KeyFieldName)) {
				_dataFields.Find(_tableController.KeyFieldName).IsKey = true;
			}
			CheckEditableFields();
			ValuesController = new ValueControllerSet(_dataFields);
			ValuesController.ControllerValueChanged += new EventHandler<ValueControllerEventArgs>(ValuesController_ControllerValueChanged);
			return true;
		}

		void ValuesController_ControllerValueChanged(object sender, ValueControllerEventArgs e) {
			NotSaved = true;

			if (DataLoaded) {
				if (e.Controller.Field.IsInEdit) {
					if (ExecuteInplaceEdit(e.Controller)) {
						LoadData();
						DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
					}
				} else {
					if (SaveData()) {
						LoadData();
						DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
					}
				}
			}
		}

		/// <summary>
		/// Получить слушателя от контроллера для обработки событий списка и карточки
		/// </summary>
		/// <param name="value">Подменяемое значение</param>
		public void SetListenMapped(bool value) {
			ListenMapped = value;
		}
		#endregion

		#region IGingerDocument
		/// <summary>
		/// Проверка доступности объекта только для чтения
		/// </summary>
		public bool IsReadOnly() {
			return false;
		}
		#endregion

		#region IGingerSingleController
		/// <summary>
		/// Установка идентификтора документа
		/// Все поля связанные с контроллером получают результат выборки по ведущей записи для своих ключей по идентификатору
		/// </summary>
		/// <param name="value">Идентификатор документа</param>
		public bool SetDocumentID(object value) {
			_currentRow = _tableController.Table.Rows.Find(value);
			if (_currentRow == null) {
				return false;
			}
			ValuesController.SetRowValues(_currentRow);
			return true;
		}
		/// <summary>
		/// Сохранение изменений (команда вставки/обновления)
		/// </summary>
		/// <returns>True - OK, False - ошибка</returns>
		public bool SaveData() {
			return _tableController.Update(ValuesController.GetContext());
		}
		/// <summary>
		/// Загрузка данных для учетной карточки
		/// Результат выборки просходит по ранее установленному идентификатору документа.
		/// </summary>
		/// <returns>True - выборка успешна, False - запись / связь не найдена</returns>
		public bool LoadData() {
			if (_tableController.RefreshRow(_currentRow)) {
				NotSaved = false;
				DocumentContentChanged?.Invoke(this, new EventArgs());
				return true;
			}
			return false;
		}
		/// <summary>
		/// Метод не поддерживается, команда создания для карточек задаются отдельно
		/// </summary>
		/// <param name="inputContext"></param>
		public bool New(GingerContext inputContext) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Освобождение используемых ресурсов объектом
		/// - сброс ссылок на контроллер таблицы и текущую строку
		/// </summary>
		public void Release() {
			if (_tableController != null) {
				_tableController = null;
			}
			if (_currentRow != null) {
				_currentRow = null;
			}
		}

		public void Reload() {
			if (_tableController.RefreshRow(_currentRow)) {
				NotSaved = false;
				DocumentContentChanged?.Invoke(this, new EventArgs());
			}
		}

		public void Refresh() {
			if (_tableController.RefreshRow(_currentRow)) {
				NotSaved = false;
			}
		}
		#endregion

		#region IDisposable
		public void Dispose() {
		}
		#endregion

		#region IGingerDocument
		/// <summary>
		/// Получение текущего контроллера значений для объектов списка
		/// </summary>
		/// <returns>Всегда null</returns>
		public ValueControllerSet GetNewTitleValuesController() {
			return null;
		}

		public string GetTitleString() {
			if (string.IsNullOrWhiteSpace(_configCard.DocumentTitleTemplate)) {
				return _configCard.DisplayName;
			}
			return _configCard.DisplayName + " - " + ValuesController.GetContext().ReplaceContextByValues(_configCard.DocumentTitleTemplate);
		}
		#endregion


		#region IGingerDocument и DataController
		/// <summary>
		/// Удаление ведущей записи документа.
		/// </summary>
		public bool Delete() {
			return _tableController.Delete(new GingerContext(_currentRow));
		}

		public bool CheckBeforeDelete() {
			return true;
		}

		public string GetDisplayName() {
			return _configCard.DisplayName;
		}

		public string GetDescription() {
			return _configCard.Description;
		}
		#endregion

		#region IGingerDocument
		public bool HasDocumentID() {
			return PrimaryKeyValue != null;
		}
		#endregion

	}
}
