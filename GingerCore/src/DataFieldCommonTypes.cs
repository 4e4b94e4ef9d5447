/*
 * Defines configurable data field kinds: one holds the integer ID of a configuration item and can
 * show readable text for it, and two are string fields that carry a selectable type or file-name
 * options. The component field finds its configuration manager from the app manager passed to
 * ApplyAppManager, or else from its field set. It gets a ConfigIDFormatter only after
 * ApplyAppManager has run with a SelectConfigTypeName that Type.GetType can resolve.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDisplayName("Компонент")]
    [ConfigDescription("Для значения ID компонента конфигурации")]
    public class DataFieldComponentItem : DataField
    {
        /// <summary>
        /// Built only in ApplyAppManager. It stays null when no type name is set or the name does
        /// not resolve, and then formatting is switched off.
        /// </summary>
        private ConfigIDFormatter _formatter;
        private GingerAppManager _appManager;

        /// <summary>
        /// Prefers the manager given to ApplyAppManager, falls back to the owning field set's app
        /// manager, and returns null when neither is available.
        /// </summary>
        private ConfigurationManager GetConfigManager()
        {
            if (_appManager != null)
                return _appManager.ConfigManager;
            if (FieldSet != null)
                return FieldSet.AppManager.ConfigManager;
            return null;
        }

        /// <summary>
        /// A blank name defaults to ConfigItem. A non-blank name that Type.GetType cannot resolve
        /// returns null rather than the default.
        /// </summary>
        private Type GetItemType()
        {
            if (string.IsNullOrWhiteSpace(SelectConfigTypeName))
                return typeof(ConfigItem);
            return Type.GetType(SelectConfigTypeName);
        }

        /// <summary>
        /// Follows the same fallback rule as GetItemType, with IGingerComponent as the default
        /// filter type.
        /// </summary>
        private Type GetItemFilterType()
        {
            if (string.IsNullOrWhiteSpace(ForFilterTypeName))
                return typeof(IGingerComponent);
            return Type.GetType(ForFilterTypeName);
        }

        [Configurable]
        public string SelectConfigTypeName { get; set; }

        [Configurable]
        public string ForFilterTypeName { get; set; }

        public Type TypeForSelect { get { return GetItemType(); } }

        public Type TypeForFilter { get { return GetItemFilterType(); } }

        public ConfigurationManager ConfigManager { get { return GetConfigManager(); } }

        public override void ApplyAppManager(GingerAppManager appManager)
        {
            _appManager = appManager;
            if (!string.IsNullOrWhiteSpace(SelectConfigTypeName))
            {
                Type type = Type.GetType(SelectConfigTypeName);
                // An unresolvable type name leaves any earlier formatter in place and is not
                // reported.
                if (type != null)
                    _formatter = new ConfigIDFormatter(_appManager.ConfigManager, type);
            }
        }

        protected override bool GetAllowCreate()
        {
            return false;
        }

        protected override Type GetDataType()
        {
            return typeof(int);
        }

        protected override IGingerFormatter GetFormatter()
        {
            return _formatter;
        }

        protected override bool GetIsFormatable()
        {
            return _formatter != null;
        }

        protected override DataFieldEditRule GetEditRule()
        {
            return DataFieldEditRule.configItemSelect;
        }


        /// <summary>
        /// Falls back to the base display text whenever no formatter was built.
        /// </summary>
        public override string GetDisplayValue(object val)
        {
            if (_formatter != null)
                return _formatter.GetDisplayValue(val);
            else
                return base.GetDisplayValue(val);
        }
    }

    [ConfigHidden(true)]
    public class DataFieldTypeName: DataFieldString
    {
        public Type SelectType { get; set; }
    }

    [ConfigDisplayName("Имя файла")]
    public class DataFieldFileName : DataFieldString
    {
        public string Filter { get; set; }

        public bool ShortFileName { get; set; }
    }
}
