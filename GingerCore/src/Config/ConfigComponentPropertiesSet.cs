/*
 * Holds a component's [Configurable] properties, found by reflection over a type, each with its
 * attribute metadata and a string value, and turns those values into a flat XML string and back.
 * Build the list with Retrieve first, then load values through SerializeString or
 * SetSerializeString. A later Retrieve clears the whole list, values included. Loading adds stored
 * names the type lacks as entries marked Exists = false, so writing back keeps them. Apply pushes
 * the values into a live object and falls back to configured defaults. Name lookups are linear and
 * case-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;

namespace GingerCore.Config
{
    /// <summary>
    /// Набор настраиваемых свойств компонента (по [Configurable] свойствам его типа),
    /// хранится в строковой колонке элемента конфигурации как XML
    /// </summary>
    public class ConfigComponentPropertiesSet
    {
        private const string ROOT_NAME = "Properties";

        /// <summary>
        /// Instance properties of any visibility are scanned. Static properties are ignored.
        /// </summary>
        private const BindingFlags PROPERTY_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Entries from Retrieve come in reflection order. Entries for unknown names that SetString
        /// adds follow them.
        /// </summary>
        readonly List<ConfigComponentProperty> _lst = new List<ConfigComponentProperty>();

        /// <summary>
        /// Holds the type last given to Retrieve. It stays null when no type was resolved, and then
        /// FindPropertyInfo returns null.
        /// </summary>
        private Type _configurableType;

        /// <summary>
        /// The set starts empty and has no item, so GetConfigID returns 0 and SendErrorMessage does
        /// nothing.
        /// </summary>
        public ConfigComponentPropertiesSet()
        {
        }

        /// <param name="itemInEdit">Элемент конфигурации</param>
        /// <param name="propertyName">Свойство элемента, хранящее набор; пустое - набор без свойств</param>
        public ConfigComponentPropertiesSet(ConfigItem itemInEdit, string propertyName)
        {
            ConfigItemInEdit = itemInEdit;
            // A non-empty propertyName only triggers reflection over the item's extended
            // configurable type. The name itself is not stored.
            if (!string.IsNullOrEmpty(propertyName))
            {
                Retrieve(itemInEdit.GetExtendedConfigurableType());
            }
        }

        public ConfigItem ConfigItemInEdit { get; }

        public int Count
        {
            get { return _lst.Count; }
        }

        public ConfigComponentProperty this[int index]
        {
            get { return _lst[index]; }
        }

        public void Retrieve(string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve, which leaves the set empty.
            Retrieve(string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName));
        }

        private void Retrieve(Type configurableType)
        {
            // Clearing first drops any loaded values, unknown-name entries included, so values
            // must be loaded again after this call.
            _lst.Clear();
            _configurableType = configurableType;
            if (configurableType == null)
            {
                return;
            }
            foreach (PropertyInfo pi in configurableType.GetProperties(PROPERTY_FLAGS))
            {
                if (!ReflectionUtils.AttributeExists(pi, typeof(ConfigurableAttribute)))
                {
                    continue;
                }
                ConfigComponentProperty p = new ConfigComponentProperty
                {
                    PropertyName = pi.Name,
                    DataType = pi.PropertyType,
                    ConfigType = ConfigurationManager.GetTargetPropertyType(pi),
                    DisplayName = ReflectionUtils.PropertyDisplayName(pi),
                    Description = ConfigurationManager.GetDescriptionConfig(pi),
                    PropertyValueDefault = ReflectionUtils.PropertyDefaultValueConfigurated(pi),
                    MissingValueText = ReflectionUtils.PropertyMissingValueText(pi),
                    Access = ReflectionUtils.PropertyConfigAccess(pi),
                    Requied = ConfigurationManager.IsImportant(pi),
                    Locked = ConfigurationManager.IsLocked(pi),
                    Disposable = ConfigurationManager.IsDisposable(pi),
                    DisposeValue = ConfigurationManager.GetDisposeValue(pi),
                    Order = ConfigurationManager.GetAttributeOrder(pi),
                    InvokeMethodOnChange = ReflectionUtils.PropertyEditedInvokeMethod(pi),
                    HaveDisplayMethod = ReflectionUtils.PropertyGetDisplayValueMethodName(pi, out string displayMethod),
                    HaveSuggestStrings = ReflectionUtils.AttributeExists(pi, typeof(ConfigGetSuggestListMethodAttribute)),
                    SelectTypeFilter = ConfigurationManager.GetSelectingType(pi),
                    SelectFileFilter = ConfigurationManager.GetSelectingFile(pi),
                    SelectContext = ConfigurationManager.GetContextConfig(pi),
                    TypeNameStorePropertyName = ConfigurationManager.GetTypeNameStorePropertyName(pi),
                    BaseProperyName = ReflectionUtils.PropertyConfigBaseName(pi),
                    Exists = true,
                    PropertiesSet = this
                };
                // The values-method fields are set only when that attribute is present. Otherwise
                // they keep their defaults.
                if (ReflectionUtils.PropertyGetValuesMethodName(pi, out string valuesMethod, out bool exactly))
                {
                    p.GetValuesMethodName = valuesMethod;
                    p.GetValuesMethodNameExactly = exactly;
                }
                _lst.Add(p);
            }
        }

        private ConfigComponentProperty Find(string propertyName)
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                // The comparison is ordinal and case-sensitive, and the first match wins.
                if (_lst[i].PropertyName.Equals(propertyName))
                {
                    return _lst[i];
                }
            }
            return null;
        }

        public bool Contains(string propertyName)
        {
            return Find(propertyName) != null;
        }

        public string GetValue(string propertyName)
        {
            ConfigComponentProperty p = Find(propertyName);
            // An unknown name and a known property with no value both give null. Contains tells
            // them apart.
            if (p == null)
            {
                return null;
            }
            return p.PropertyValue;
        }

        public PropertyInfo FindPropertyInfo(string propertyName)
        {
            if (_configurableType == null)
            {
                return null;
            }
            return _configurableType.GetProperty(propertyName, PROPERTY_FLAGS);
        }

        public int GetConfigID()
        {
            // A set with no item reports ID 0.
            if (ConfigItemInEdit == null)
            {
                return 0;
            }
            return ConfigItemInEdit.ID;
        }

        public void SendErrorMessage(string message)
        {
            // WriteError goes through ConfigManager, so the call is skipped when either link is
            // missing.
            if (ConfigItemInEdit != null && ConfigItemInEdit.ConfigManager != null)
            {
                ConfigItemInEdit.WriteError(message);
            }
        }

        /// <summary>
        /// Устанавливает заданные значения в [Configurable] свойства объекта
        /// </summary>
        public void Apply(object target)
        {
            // Reflects over the target's own type, not the retrieved type, and matches stored
            // values by property name.
            foreach (PropertyInfo pi in target.GetType().GetProperties(PROPERTY_FLAGS))
            {
                if (!ReflectionUtils.AttributeExists(pi, typeof(ConfigurableAttribute)))
                {
                    continue;
                }
                string valueExpression = GetValue(pi.Name);
                // не заданное значение - значение по умолчанию (как ConfigComponentProperty.GetValue)
                if (string.IsNullOrEmpty(valueExpression))
                    valueExpression = Convert.ToString(ReflectionUtils.PropertyDefaultValueConfigurated(pi), System.Globalization.CultureInfo.InvariantCulture);
                // With no value and no default the property is left as it was.
                if (!string.IsNullOrEmpty(valueExpression))
                {
                    ReflectionUtils.TrySetPropertyValueFromString(target, pi, valueExpression);
                }
            }
        }

        public bool ContainsConfigLink(Type configType, int id)
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                // Only entries whose link type equals configType are checked.
                if (!configType.Equals(_lst[i].ConfigType))
                {
                    continue;
                }
                if (_lst[i].IsLink() && _lst[i].ValueAsID() == id)
                {
                    return true;
                }
                // Example: an ID collection value holding 3, 7 and 9 matches id 7 and returns
                // true.
                if (_lst[i].IsConfigIDCollection() && Array.IndexOf(_lst[i].ValueAsIDCollection(), id) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetDisplayString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _lst.Count; i++)
            {
                // Entries with no value are left out. Output looks like "Name = A; Timeout = 30".
                if (string.IsNullOrEmpty(_lst[i].PropertyValue))
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.Append(_lst[i].DisplayName);
                sb.Append(" = ");
                sb.Append(_lst[i].PropertyValue);
            }
            return sb.ToString();
        }

        private string GetString()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ROOT_NAME);
            doc.AppendChild(root);
            for (int i = 0; i < _lst.Count; i++)
            {
                // Null values are omitted, but an empty string is written as an empty element, so
                // after a reload it stays empty rather than null.
                if (_lst[i].PropertyValue != null)
                {
                    XmlElement element = doc.CreateElement(_lst[i].PropertyName);
                    element.InnerText = _lst[i].PropertyValue;
                    root.AppendChild(element);
                }
            }
            // A set with no values serializes as an empty string, not as an empty Properties
            // element.
            if (!root.HasChildNodes)
            {
                return string.Empty;
            }
            return doc.OuterXml;
        }

        private void SetString(string value)
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                // Values are reset first, so properties absent from the XML end up null.
                _lst[i].PropertyValue = null;
            }
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed XML, and this method does not catch it.
            doc.LoadXml(value);
            // The root element's name is not checked. Only its children are read.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                ConfigComponentProperty p = Find(node.Name);
                if (p == null)
                {
                    // свойство отсутствует в типе - сохраняем значение
                    p = new ConfigComponentProperty { PropertyName = node.Name, Exists = false, PropertiesSet = this };
                    _lst.Add(p);
                }
                p.PropertyValue = node.InnerText;
            }
        }

        public void SetSerializeString(string value)
        {
            SetString(value);
        }

        public string SerializeString
        {
            get
            {
                return GetString();
            }
            set
            {
                SetString(value);
            }
        }
    }
}
