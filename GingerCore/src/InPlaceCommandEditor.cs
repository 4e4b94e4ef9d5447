/*
 * Wraps a configured in-place edit command so that a grid or form can push one new value for one
 * record. SetAppManager must run first. It stores the manager, requires a ConfigInEditItem,
 * applies that item's extended properties to this object and only then looks up the command by
 * InEditCommandID. Execute takes the record key from the values context under FieldNameKey and
 * hands the key, the new value and the command to the manager. Every member that reads _config
 * needs a configuration already accepted by SetAppManager.
 */
using System;
using GingerCore.Config;

namespace  GingerCore
{
	/// <summary>
	///    Компонент, оборачивающий команду редактирования по месту.
	/// </summary>
	[ConfigDescription("Обертка для команды редактрования по месту в стиле RecID-RecVal")]
	public class InPlaceCommandEditor   
		:IGingerInEditComponent
	{
		/// <summary>
		/// Execution is offered only when a command was resolved and that command is not locked.
		/// </summary>
		private bool GetAvailable()
		{
			if (_cmd == null)
			{
				return false;
			}
			else
			{
				return !_cmd.Locked;
			}
		}

		/// <summary>
		///    Параметр. Поле на редактирование.
		/// </summary>
		public string FieldNameKey
		{
			// Reads _config, as do ConfigID, AllowInReadOnlyMode, GetDescription and
			// GetDisplayName, so all of them need a successful SetAppManager call first.
			get { return _config.FieldNameKey; }
		}

		Config.ConfigInEditItem _config = null;

		ConfigCommand _cmd = null;

		/// <summary>
		///    Параметр. Команда редактирования по месту.
		/// </summary>
		/// <remarks>
		///    <para>
		///        Команда <c cref="GingerCore.CommandMethod.inplaceEdit">inplaceEdit</c>.
		///    </para>
		/// </remarks>
		[Configurable(typeof(ConfigCommand))]
		[ConfigCommandMethod(CommandMethod.inplaceEdit)]
		public int InEditCommandID { get; set; }

		/// <summary>
		///    <c>IGingerInEditComponent</c> - Идентификатор конфигурации.
		/// </summary>
		public int ConfigID
		{
			get { return _config.ID; }
		}
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Диспетчер Ginger.
		/// </summary>
		public GingerAppManager AppManager { get; private set; }
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Доступность выполнения.
		/// </summary>
		public bool Available
		{
			get { return GetAvailable(); }
		}
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Разрешение работы в режиме только для чтения.
		/// </summary>
		public bool AllowInReadOnlyMode
		{
			get { return _config.AllowInReadOnlyMode; }
		}

		#region IDisposable Implementation

		/// <summary>
		///    <c>IGingerInEditComponent.IDisposable</c> - Освобождает ссылки на другие объекты.
		/// </summary>
		public void Dispose()
		{
			this.Release();
		}

		#endregion

		/// <summary>
		///    <c>IGingerInEditComponent</c> - Вызвает команду редактирования по месту.
		/// </summary>
		/// <param name="newValue">
		///    Новое значение.
		/// </param>
		/// <param name="context">
		///    Контекст.
		/// </param>
		/// <returns>
		///    Результат работы команды.
		/// </returns>
		/// <remarks>
		///    <para>
		///       Устанавливает полям значения из контекста.
		///    </para>
		/// </remarks>
		public bool Execute(object newValue, IGingerValuesContext context)
		{
			// With no resolved command, false is returned with no message, unlike the
			// missing-field case below.
			if (_cmd == null)
			{
				return false;
			}
			// The key field must be present in the caller's context; a missing field is reported
			// to the manager as a configuration error.
			if (!context.Contains(FieldNameKey))
			{
				AppManager.SendConfigurationError("Не найдено поле '" + FieldNameKey + "'");
				return false;
			}

			// The context value under FieldNameKey identifies the record and newValue is the value
			// to store, in the RecID-RecVal form named by the class description.
			return AppManager.ExecuteInplaceEdit(_cmd,context[FieldNameKey],newValue);
		}
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Возвращает описание.
		/// </summary>
		/// <returns>
		///    Описание.
		/// </returns>
		public string GetDescription()
		{
			return _config.Description;
		}
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Возвращает отображаемое имя.
		/// </summary>
		/// <returns>
		///    Отображаемое имя.
		/// </returns>
		public string GetDisplayName()
		{
			return _config.DisplayName;
		}
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Освобождает ссылку на диспетчер Ginger.
		/// </summary>
		public virtual void Release()
		{
			// Only the manager reference is dropped; _config and _cmd are kept.
			if (AppManager != null)
			{
				AppManager = null;
			}
		}
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Устанавливает ссылку на объект диспетчера Ginger, проверяет конфигурацию.
		/// </summary>
		/// <param name="value">
		///    Диспетчер Ginger.
		/// </param>
		/// <param name="config">
		///    Конфигурация.
		/// </param>
		/// <returns>
		///    Результат установки ссылки.
		/// </returns>
		/// <remarks>
		///    <para>
		///       Если конфигуарция не является конфигурацией команды редактирования по месту или переданный диспетчер не корректен установка ссылки считается не успешной.
		///    </para>
		/// </remarks>
		public bool SetAppManager(GingerAppManager value, ConfigItem config)
		{
			// The manager is stored before the configuration is checked, so it stays set even when
			// the configuration is rejected below.
			AppManager = value;
			if (AppManager == null)
			{
				return false;
			}
			if (config is Config.ConfigInEditItem)
			{
				_config = (Config.ConfigInEditItem)config;
			}
			else
			{
				// A configuration of any other type is reported through the manager, and _config
				// keeps its previous value.
				AppManager.SendConfigurationError(this, config);
				return false;
			}

			_config.GetExtendedConfigProperties().Apply(this);
			 // The lookup reads InEditCommandID after the extended properties are applied; a null
			 // result makes Available false and Execute return false.
			 _cmd = AppManager.ConfigManager.Commands.Find(this.InEditCommandID);

			return true;
		
		}
	}

	[ConfigDescription("Обертка для команды редактрования по месту и ключу IGingerItem в стиле RecID-RecVal")]
	public class InPlaceCommandEntityEditor   
		:InPlaceCommandEditor
		,IGingerItemValueInEditComponent
	{
		/// <summary>
		/// Adds only an Entity slot for IGingerItemValueInEditComponent; all editing behaviour is
		/// inherited unchanged.
		/// </summary>
		public IEntityManagerGingerItem Entity { get; set; }
	}
}
