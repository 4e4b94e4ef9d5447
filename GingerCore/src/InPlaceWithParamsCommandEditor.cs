/*
 * Works like the plain in-place editor but runs a general execute command instead of an in-place
 * edit. SetAppManager requires a ConfigInEditItem, applies its extended properties and then finds
 * the command by InEditCommandID. Execute builds a GingerContext from the incoming values context,
 * adds the key under FieldNameKey and the new value under the configured FieldNameEdit, and passes
 * it to the command. The command can therefore read every other context value as a parameter. A
 * configuration must be accepted by SetAppManager before any member that reads _config is used.
 */
using System;
using GingerCore.Config;

namespace  GingerCore
{
	/// <summary>
	///    Компонент, оборачивающий команду редактирования по месту и передающий дополнительные данные.
	/// </summary>
	public class InPlaceWithParamsCommandEditor   
		:IGingerInEditComponent
	{
		/// <summary>
		/// Available only when a command was resolved and it is not locked.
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
			get { return _config.FieldNameKey; }
		}

		Config.ConfigInEditItem _config = null;

		ConfigCommand _cmd = null;
		/// <summary>
		///    Параметр. Команда для выполнения.
		/// </summary>
		[GingerCore.Config.Configurable(typeof(ConfigCommand))]
		[ConfigCommandMethod(CommandMethod.execute)]
		public int InEditCommandID { get; set; }
		/// <summary>
		///    <c>IGingerInEditComponent</c> - Доступность выполнения.
		/// </summary>
		public bool Available
		{
			get { return GetAvailable(); }
		}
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
			if (_cmd == null)
			{
				return false;
			}
			// A missing key field returns false without reporting a configuration error, unlike
			// InPlaceCommandEditor.
			if (!context.Contains(FieldNameKey))
			{
				return false;
			}

			// The command receives a GingerContext built from the caller's context plus two
			// entries. For example, FieldNameKey "ID" and FieldNameEdit "Price" with newValue 10
			// add ID = the context's ID value and Price = 10.
			GingerContext c = new GingerContext(context);
			c.Add(FieldNameKey, context[FieldNameKey]);
			c.Add(_config.FieldNameEdit,newValue);
			return AppManager.ExecuteCommand(_cmd,c);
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
		public void Release()
		{
			// Drops only the manager reference; unlike InPlaceCommandEditor.Release, this method
			// is not virtual.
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
			// The manager is stored before validation, so it stays set when the configuration is
			// rejected.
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
				AppManager.SendConfigurationError(this, config);
				return false;
			}
			_config.GetExtendedConfigProperties().Apply(this);
			// The lookup uses InEditCommandID as it stands after the extended properties have been
			// applied.
			_cmd = AppManager.ConfigManager.Commands.Find(this.InEditCommandID);

			return true;
		}
	}
}
