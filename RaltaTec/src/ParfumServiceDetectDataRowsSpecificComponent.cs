/*
 * Walks the selected data rows of a collection, finds the offer row matching each row's primary
 * key, gets or builds its local identity, fills it from the row, posts it back and refreshes that
 * row. SetAppManager must succeed first, because it stores the app manager, applies the
 * configuration and finds the running parfum service that Execute uses without a null check.
 * Release, and Dispose through it, drop both references. ExecuteResult stays false when Collection
 * or Rows is missing and becomes true once the loop ends.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using GingerCore;
using GingerCore.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace RaltaTec
{
	/// <summary>
	/// Обнаружить строки
	/// </summary>
	public class ParfumServiceDetectDataRowsSpecificComponent : IGingerExecutableDataRowsFromCollectionComponent
	{
		/// <summary>
		/// Null until SetAppManager casts the config, so ConfigID, GetDescription and
		/// GetDisplayName fall back to 0 or an empty string.
		/// </summary>
		private GingerCore.Config.ConfigGingerComponent _config = null;

		/// <summary>
		/// Looked up through AppManager in SetAppManager and cleared by Release; Execute
		/// dereferences it directly.
		/// </summary>
		private ParfumService _parfumService = null;

		/// <summary>
		/// НАзвание команды в примечаниях для использования технологии
		/// </summary>
        [ConfigCommandMethod(CommandMethod.DataRow)]
        [Configurable(typeof(ConfigCommand))]
        public int EditCommandProductType { get; set; }

        /// <summary>
        /// НАзвание команды в примечаниях для использования технологии
        /// </summary>
        [ConfigCommandMethod(CommandMethod.DataRow)]
        [Configurable(typeof(ConfigCommand))]
        public int EditCommandPack { get; set; }

        /// <summary>
        /// НАзвание команды в примечаниях для использования технологии
        /// </summary>
        [ConfigCommandMethod(CommandMethod.DataRow)]
        [Configurable(typeof(ConfigCommand))]
        public int EditCommandVolume { get; set; }

        /// <summary>
        /// Название колонки с наименованием товара
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("NativeName")]
        public string ParfumSourceNameField { get; set; }

        /// <summary>
        /// Название колонки с наименованием товара для словаря
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("AromatID")]
        public string AromatNameField { get; set; }


        #region IGingerDataRowsCollection
        /// <summary>
        /// Коллекция объектов для выполнения
        /// </summary>
        public IGingerDataRowsCollection Collection { get; set; }

        /// <summary>
        /// Выборка строк в работу
        /// </summary>
        public DataRow[] Rows { get; set; }
        #endregion

        #region IGingerExecutableComponent
        /// <summary>
		/// Контекст выполнения
		/// </summary>
		public GingerContext ExecuteContext 
		{ 
			get{ return _executeContext; }
		}

		/// <summary>
		/// Результат выполнения
		/// </summary>
		public bool ExecuteResult { get; private set; }
			
		/// <summary>
		/// Конфигурационный ID
		/// </summary>
		public int ConfigID 
		{ 
			get{ return _config?.ID ?? 0;} 
		}

		/// <summary>
		/// Менеджер приложения
		/// </summary>
		public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            this.Release();
        }

        /// <summary>
        /// Выполнить промежуточную обработку
        /// </summary>
        public void Execute()
        {
            // Очищаем результат
            ExecuteResult = false;

            // A missing collection is reported as an error and a missing selection only as a
            // warning; both return with ExecuteResult still false.
            if (Collection == null)
            {
                AppManager.SendMessage("Не указана коллекция строк для обработки", MessageLevel.Error);
                return;
            }
            if (Rows == null)
            {
                AppManager.SendMessage("Не указаны строки для обработки", MessageLevel.Warning);
                return;
            }

            foreach (DataRow row in Rows)
            {
                // The context wraps the row so the aromat column can be tested by name before it
                // is read.
                GingerContext context = new GingerContext(row);

                // A primary key that can't be read as an integer becomes -1 for the lookup; rows
                // without a matching offer are skipped.
                IOfferRow symbol = _parfumService.OfferService.FindOfferRow(ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(row), -1));
                if (symbol != null)
                {
                    // The identity comes from FindOfferIdent first, then GetOfferIdent, and only
                    // as a last resort a new empty one, so the steps below never get null.
                    ParfumServiceLocalIdent ident = _parfumService.FindOfferIdent(symbol);
					if (ident == null)
					{
						ident = _parfumService.GetOfferIdent(symbol);
					}
					if (ident == null)
					{
						ident = new ParfumServiceLocalIdent();
					}

					// If the column is absent the aromat ID keeps its earlier value; if present
					// but not an integer it becomes 0.
					if (context.Contains(AromatNameField))
					{
						ident.AromatID = ValueUtils.ValueAsInteger(context[this.AromatNameField], 0);
					}

					// Posting and refreshing happen only when the service returns true for the
					// row's name column; a false result leaves the row untouched.
					if (_parfumService.UpdateLocalIdentWithTypePackAndVolume(row[ParfumSourceNameField].ToString(), ident))
                    {
                        if (_parfumService.PostOfferIdent(symbol, ident))
                        {
                            // Only this row is refreshed, found by its index in the collection.
                            Collection.ExecuteRefresh(Collection.IndexOf(row));
                        }
                    }
                }
            }

            // Set even when some rows had no offer or failed to post.
            ExecuteResult = true;
        }

        /// <summary>
        /// Описание
        /// </summary>
        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        /// <summary>
        /// Отображаемое имя в секции
        /// </summary>
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public void Release()
        {
            // Only references are dropped; nothing is disposed here.
            if (_parfumService != null)
            {
                _parfumService = null;
            }
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Установить менеджер приложения и конфигурацию
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // The manager is stored before the checks so later failures can report through it; a
            // null manager returns false without a message.
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as GingerCore.Config.ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // Applies the extended configuration to this component's properties before the service
            // lookup.
            _config.GetExtendedConfigProperties().Apply(this);

            // If no parfum service is running, a configuration error is sent and false returned,
            // and Execute would then fail on the missing service.
            _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (_parfumService == null)
            {
                AppManager.SendConfigurationError("Не найден запущенный сервис парфюмерии");
                return false;
            }
            return true;
        }
        #endregion

        #region Private members
        //контекст выполнения
        private GingerContext _executeContext = new GingerContext();

        #endregion
    }
}
