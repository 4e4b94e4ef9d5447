/*
 * Wraps a plain value as an entity without keys or an item list, so its only real work is turning
 * a value into display text. SetAppManager stores the manager and a ConfigEntityInfo, applies the
 * configured FormatTemplate, and creates a SimpleEntityFormatter. The formatter calls back into
 * GetEntityDisplayName on every use, so the template is read at formatting time. Lookups, item
 * lists and the selection dialog return null, empty arrays or false.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Простая сущность, не являющаяся спарвочником и оборачивающая простые типы данных без всяких ключей
    /// Можно задавать формат ВЫВОДА значений
    /// </summary>
    [ConfigDisplayName("Простая сущность")]
    [ConfigDescription("Обертка для значения с возможностью форматирования выводной строки")]
    public class SimpleEntity : IEntityManager
    {
        /// <summary>
        /// Set only by SetAppManager; ConfigID, GetDescription, GetDisplayName and
        /// ProduceCompaundItem dereference it and throw before that call has succeeded.
        /// </summary>
        private ConfigEntityInfo _config;

        /// <summary>
        /// Интерфейс форматирования для данного типа данных (не должен меняться в течение жизни объекта)
        /// </summary>
        public IGingerFormatter Formatter 
        {
            get;
            private set;
        }

        /// <summary>
        /// Конфигурация
        /// </summary>
        public ConfigEntityInfo Config
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// Простой ли список
        /// </summary>
        public bool IsSimpleList
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Внешний номер конфигурации
        /// </summary>
        public int ConfigID
        {
            get { return _config.ID; }
        }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Формат отображаемого заголовка
        /// </summary>
        [Configurable]
        // описание полей для поля редакторе:
        [PropertyDisplayName("Отображаемый формат")]
        [PropertyDescription("Опционально. Строка вида 'тест {0} еще текст' с единственным параметром значением")]
        public string FormatTemplate
        {
            get;
            set;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose only drops the app manager reference through Release.
            Release();
        }
        #endregion

        #region IEntityManager Members

        /// <summary>
        /// Попробоать получить ключ по отображаемому значению (если это возможно)
        /// </summary>
        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
            // No reverse lookup from display text to a value exists, whatever the case setting.
            return null;
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            return null;
        }
        #endregion

        #region IGingerEntityManager Members

        /// <summary>
        /// Получить отображаемую строку элемента сущности
        /// </summary>
        public string GetEntityDisplayName(object keyValue)
        {
            // Null and DBNull both display as an empty string, before the template is considered.
            if (ValueUtils.IsNullOrDBNull(keyValue))
            {
                return string.Empty;
            }
            // A missing or whitespace-only template leaves ValueToString to produce the text.
            if (string.IsNullOrWhiteSpace(FormatTemplate))
            {
                return ValueUtils.ValueToString(keyValue);
            }
            // The value is the only format argument: template "{0} pcs" with value 5 gives "5
            // pcs", and a template referring to {1} or higher makes string.Format throw
            // FormatException.
            return string.Format(FormatTemplate, keyValue);
        }

        /// <summary>
        /// Получить массив простых пар ключей-значений - констант для DataField
        /// </summary>
        public CompaundItem[] GetItems()
        {
            return new CompaundItem[0];
        }

        /// <summary>
        /// Получить массив простых пар ключей-значений - констант для свойства по заданному имени и значению
        /// </summary>
        public CompaundItem[] GetItems(string propertyName, object propertyValue)
        {
            return new CompaundItem[0];
        }


        /// <summary>
        /// Создать новый итем из значения ключевого свойства контекста
        /// </summary>
        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            // Uses the configured key property name; a context without it gives an empty item.
            if (context.Contains(_config.KeyDataPropertyName))
            {
                return new CompaundItem(context[_config.KeyDataPropertyName]);
            }
            return new CompaundItem();
        }

        /// <summary>
        /// Высвободить ресурсы
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Выбрать сущность - для простой сущности диалог выбора не предусмотрен
        /// </summary>
        public bool Select(out CompaundItem result, object initialValue = null)
        {
            result = new CompaundItem();
            // No selection dialog exists: the result is always an empty item and false.
            return false;
        }
        #endregion

        #region IGingerService Members

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigEntityInfo;
            if (_config == null)
            {
                // A configuration of the wrong type is reported and rejected, and no formatter is
                // created.
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Configured values, including FormatTemplate, are applied before the formatter is
            // created; Formatter stays null on every failed path.
            _config.GetExtendedConfigProperties().Apply(this);

            // добавление форматера для дальнейшего использования BindingUtils
            Formatter = new SimpleEntityFormatter(this);

            return true;
        }
        #endregion
    } // class SimpleEntity

    // класс форматирования
    public class SimpleEntityFormatter : IGingerFormatter
    {
        /// <summary>
        /// Holds the entity only through IEntityManager and forwards every value to its
        /// GetEntityDisplayName.
        /// </summary>
        private IEntityManager _entity;

        public SimpleEntityFormatter(SimpleEntity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// Проверка создания новых элементов справочника, если элемент не найден
        /// </summary>
        public bool AllowCreate
        {
            get
            {
                // Never offers to create or dismiss items, since a simple entity has no item list.
                return false;
            }
        }

        /// <summary>
        /// Можно ли отменить ввод нового элемента справочника
        /// </summary>
        public bool AllowDismiss
        {
            get
            {
                return false;
            }
        }

        #region ICustomFormatter Members

        /// <summary>
        /// Форматирование
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // format and formatProvider are ignored; the text comes entirely from the entity.
            return _entity.GetEntityDisplayName(arg);
        }
        #endregion ICustomFormatter Members
        #region IGingerFormatter Members

        /// <summary>
        /// Отобразиаемое представление для источника данных
        /// </summary>
        public string GetDisplayValue(object value)
        {
            return _entity.GetEntityDisplayName(value);
        }
        #endregion IGingerFormatter Members
        #region IFormatProvider Members

        /// <summary>
        /// Возвратить форматер
        /// </summary>
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                // Returning itself for ICustomFormatter lets string.Format with this provider
                // route each argument through Format above; other formatter types get null, so
                // standard formatting applies.
                return this;
            }
            return null;
        }
        #endregion IFormatProvider Members
    } // class SimpleEntityFormatter
}
