/*
 * Builds a lexem index of row IDs from the results of configured query commands, taking its
 * settings from a component configuration item. SetAppManager must succeed first: it applies the
 * configuration and parses the index field list that Load needs. Load then chooses between a full
 * rebuild through the base class and an incremental pass that asks the new-records command only
 * for rows past the highest ID already indexed.
 */
using GingerCore.Config;
using System.Collections.Generic;

namespace GingerCore
{
    public class IndexatorQueryRowIDComponent: IndexatorRowID, IGingerComponent
    {
        ConfigGingerComponent _config;

        /// <summary>
        /// Index field names parsed from IndexFieldNames by SetAppManager; Load passes them as the
        /// columns whose text is split into lexems.
        /// </summary>
        List<string> _indexFieldNames;

        [Config.Configurable(typeof(ConfigCommand))]
        [Config.ConfigCommandMethod(CommandMethod.select)]
        [Config.ConfigImportant]
        [PropertyDisplayName("Команда - получить все")]
        public int SelectAllCommandID
        {
            get;set;
        }

        /// <summary>
        /// Optional; when its command is available, Load uses it for incremental loads, passing
        /// KeyFieldName and MaxRowID as the execution context.
        /// </summary>
        [Config.Configurable(typeof(ConfigCommand))]
        [Config.ConfigCommandMethod(CommandMethod.select)]
        [Config.ConfigOptional]
        [PropertyDisplayName("Команда - добавить новые")]
        public int SelectNewCommandID
        {
            get; set;
        }

        [Config.Configurable]
        [PropertyDisplayName("Поле ID")]
        [PropertyDescription("Поля с идентификатором строки. Оно же параметр контекта выполнения команды получения новых записей")]
        public string KeyFieldName { get; set; }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Only empties the index; AppManager and the configuration stay set.
        /// </summary>
        public void Release()
        {
            Clear();
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // The checks below read KeyFieldName and IndexFieldNames after the extended
            // configuration is applied, so this call has to come first.
            _config.GetExtendedConfigProperties().Apply(this);
            if (string.IsNullOrEmpty(KeyFieldName))
            {
                AppManager.SendConfigurationError("Не задано поле ключа!", this);
                return false;
            }
            // A result with no names rejects the component, since Load would have no columns to
            // index.
            _indexFieldNames = ListUtils.FromSerializeString(IndexFieldNames, ";");
            if (_indexFieldNames.Count == 0)
            {
                AppManager.SendConfigurationError(
                    "Неверный параметр полей для индексации ('" + IndexFieldNames + "')",
                    this);
                return false;
            }
            return true;
        }

        public override void Load(SemanticServiceBase semanticService)
        {
            // A MaxRowID of zero means nothing with a positive ID has been indexed yet, so only a
            // full load makes sense; after that the new-records command is preferred, and a full
            // reload is the fallback when that command isn't available.
            if (MaxRowID == 0)
            {
                Load(semanticService, SelectAllCommandID, KeyFieldName, _indexFieldNames.ToArray());
                return;
            }
            if (AppManager.CheckCommandAvailable(SelectNewCommandID, false))
            {
                LoadPart(semanticService, SelectNewCommandID, KeyFieldName, _indexFieldNames.ToArray());
                return;
            }
            Load(semanticService, SelectAllCommandID, KeyFieldName, _indexFieldNames.ToArray());
        }
    }
}
