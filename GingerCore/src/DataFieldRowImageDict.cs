/*
 * Maps integer field values to image resources through a dictionary read from ImageDictionary,
 * with NotFoundImage as the fallback. By default the field acts as the row's status image. The
 * dictionary is built on first use and cached in _resDict. That cache is shared by the lookup
 * methods and by AddImageResource and RemoveImageResource, which change only the cached copy and
 * not the ImageDictionary string.
 */
using GingerCore.Config;
using System.Collections.Generic;

namespace GingerCore
{
    /// <summary>
    /// Значок строки по словарю
    /// </summary>
    [ConfigDisplayName("Значок строки с словарем")]
    [ConfigDescription("Привязанное к значению изображение из словаря")]
    public class DataFieldRowImageDict : DataField, IDataFieldRowImageConfigurated, IDataFieldRowImage
    {
        private ConfigItemsDictionary<ConfigImageResource> _resDict;

        protected override bool GetAllowCreate()
        {
            return false;
        }

        protected override bool GetAllowDismiss()
        {
            return false;
        }

        /// <summary>
        /// Reports a row image resource unless NotRowImage is set.
        /// </summary>
        protected override bool GetIsRowImageResource()
        {
            return !NotRowImage;
        }

        protected override DataFieldGetValueOutput GetValueOutputFormat()
        {
            return DataFieldGetValueOutput.imageResource; 
        }

        /// <summary>
        /// Словарь образов
        /// </summary>
        [Configurable(typeof(ConfigItemsDictionary<ConfigImageResource>))]
        [PropertyDisplayName("Словарь изображений")]
        [ConfigOptional]
        [ConfigDisposable("")]
        [PropertyDescription("Словарь изображений по ключу")]
        public string ImageDictionary { get; set; }

        /// <summary>
        /// Значок, когда значения нет в словаре
        /// </summary>
        [Configurable(typeof(ConfigImageResource))]
        public int NotFoundImage { get; set; }

        /// <summary>
        /// Не строка в таблице - отдельное поле
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Не статус")]
        [PropertyDescription("По умолчанию (НЕТ) поле - статус строки в таблице для справочников и представлений. Если ДА то может быть где угодно")]
        [PropertyDefaultValue(false)]
        public bool NotRowImage { get; set; }

        /// <summary>
        /// Получить значок из конфигурации по ID
        /// </summary>
        /// <param name="value">ID</param>
        public int GetConfigImageResourceID(object value)
        {
            // Null or DBNull values get NotFoundImage without building the dictionary.
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return this.NotFoundImage;
            }
            if (_resDict == null)
            {
                // Without Config nothing is cached, so a later call tries loading again.
                if (Config != null)
                {
                    _resDict = new ConfigItemsDictionary<ConfigImageResource>();
                    _resDict.FromSerializeString(ImageDictionary, Config.ConfigManager);
                }
                else return this.NotFoundImage;
            }
            // The value is converted to an integer key, with 0 as the fallback. For example, "3"
            // looks up key 3 and returns that image's configuration ID, while a missing key gives
            // NotFoundImage.
            int key = ValueUtils.ValueAsInteger(value, 0);
            if (_resDict.ContainsKey(key))
            {
                return _resDict[key].ID;
            }
            else return NotFoundImage;
        }

        /// <summary>
        /// Получить словарь образов
        /// </summary>
        public ConfigItemsDictionary<ConfigImageResource> GetDictionary()
        {
            // Unlike the lookup methods, this caches an empty dictionary when Config is null, so
            // later calls do not load ImageDictionary.
            if (_resDict == null)
            {
                _resDict = new ConfigItemsDictionary<ConfigImageResource>();
                if (Config != null)
                {
                    _resDict.FromSerializeString(ImageDictionary, Config.ConfigManager);
                }
            }
            return _resDict;
        }

        /// <summary>
        /// Получить значок из конфигурации
        /// </summary>
        /// <returns>Сконфигурированный в параметре или NotFoundImage</returns>
        public ConfigImageResource GetImageResourceConfigItem(object value)
        {
            // Returns null rather than NotFoundImage for null input, missing Config or a missing
            // key.
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return null;
            }
            if (_resDict==null)
            {
                if (Config != null)
                {
                    _resDict=new ConfigItemsDictionary<ConfigImageResource>();
                    _resDict.FromSerializeString(ImageDictionary, Config.ConfigManager);
                }
                else return null;
            }
            int key = ValueUtils.ValueAsInteger(value,0);
            if (_resDict.ContainsKey(key))
            {
                return (_resDict[key] as ConfigImageResource);
            }
            else return null;
        }

        /// <summary>
        /// Добавить образ в словарь
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="imageResource">Образ</param>
        public void AddImageResource(int key, ConfigImageResource imageResource)
        {
            // Loads or creates the cache first, so the assignment has a dictionary to write into.
            if (_resDict == null)
            {
                GetDictionary();
            }
            _resDict[key] = imageResource;
        }

        /// <summary>
        /// Удалить образ из словаря
        /// </summary>
        public void RemoveImageResource(int key)
        {
            // Does nothing when the dictionary was never built or the key is absent.
            if (_resDict != null && _resDict.ContainsKey(key))
            {
                _resDict.Remove(key);
            }
        }
    }
}
