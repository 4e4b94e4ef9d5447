using System;

namespace GingerCore
{
    /// <summary>
    /// Правила для свойства
    /// </summary>
    public class PropertyRuleAttribute : Attribute
    {
        public PropertyRuleAttribute(bool useView, bool useCreate, bool useEdit)
        {
            AllowView = useView;
            AllowCreate = useCreate;
            AllowEdit = useEdit;
        }

        public bool AllowView { get; }
        public bool AllowCreate { get; }
        public bool AllowEdit { get; }
    }

    public class PropertyIsKeyAttribute : Attribute
    {
        public PropertyIsKeyAttribute()
        {
        }
    }

    /// <summary>
    /// Указывает на то что свойство является стобцом данных
    /// </summary>
    public class PropertyIsDataFieldAttribute : Attribute
    {
        public PropertyIsDataFieldAttribute()
        {
        }
    }

    /// <summary>
    /// Задает тип для столбца данных которым является данное свойство
    /// </summary>
    public class PropertyDataFieldTypeAttribute : Attribute
    {
        public Type DataFieldType { get; }

        public PropertyDataFieldTypeAttribute(Type fieldType)
        {
            DataFieldType = fieldType;
        }
    }

    /// <summary>
    /// Задает пары свойство-значение для объекта контроль этого свойства
    /// </summary>
    public class PropertyValuesDictionaryAttribute : Attribute
    {
        public System.Collections.Generic.Dictionary<string, object> Properties { get; }

        public PropertyValuesDictionaryAttribute(string propName, object propValue)
        {
            Properties = new System.Collections.Generic.Dictionary<string, object>();
            Properties.Add(propName, propValue);
        }

        public PropertyValuesDictionaryAttribute(string propName1, object propValue1, string propName2, object propValue2)
        {
            Properties = new System.Collections.Generic.Dictionary<string, object>();
            Properties.Add(propName1, propValue1);
            Properties.Add(propName2, propValue2);
        }
    }

    /// <summary>
    /// Определяет тип данных свойства
    /// </summary>
    public class PropertyValueTypeAttribute : Attribute
    {
        public PropertyValueTypeAttribute(GingerValueType vtype)
        {
            ValueType = vtype;
        }

        public GingerValueType ValueType { get; }
    }

    /// <summary>
    /// Задает признак видимости свойства для конечных пользователей
    /// </summary>
    public class PropertyVisibleAttribute : Attribute
    {
        public PropertyVisibleAttribute(bool visible = true)
        {
            Value = visible;
        }

        public bool Value { get; }
    }

    /// <summary>
    /// Задает признак видимости свойства для разработчика
    /// </summary>
    public class UserPropertyAttribute : Attribute
    {
        public bool AllowUserEdit { get; }

        public UserPropertyAttribute(bool allowUserEditProperty = true)
        {
            AllowUserEdit = allowUserEditProperty;
        }
    }

    /// <summary>
    /// Указывает значение по умолчанию для данного свойства
    /// </summary>
    public class PropertyDefaultValueAttribute : Attribute
    {
        public object Value { get; }

        public PropertyDefaultValueAttribute(object val)
        {
            Value = val;
        }
    }

    /// <summary>
    /// Определяет тип классна, котрый используется для отображения значений свойства
    /// </summary>
    public class PropertyValueFormatterTypeAttribute : Attribute
    {
        public PropertyValueFormatterTypeAttribute(Type type)
        {
            if (ReflectionUtils.InterfaceImplemented(type, typeof(IGingerFormatter)))
            {
                _formatterType = type;
            }
            else
            {
                _formatterType = null;
            }
        }

        private readonly Type _formatterType;
        public Type TypeOfFormatter => _formatterType;
    }

    /// <summary>
    /// Задает отображаемое имя для свойства
    /// </summary>
    public class PropertyDisplayNameAttribute : Attribute
    {
        private readonly string _displayName;

        public PropertyDisplayNameAttribute(string text)
        {
            _displayName = text;
        }

        public string DicsplayName => _displayName;
    }

    /// <summary>
    /// Задает описание для свойства, которое вместе с именем свойства можно будет увидеть в окне свойств дизайнера
    /// </summary>
    public class PropertyDescriptionAttribute : Attribute
    {
        private readonly string _description;

        public PropertyDescriptionAttribute(string text)
        {
            _description = text;
        }

        public string Description => _description;
    }

    /// <summary>
    /// Определяет возможность изменения этого свойства в дизайнере
    /// </summary>
    public class PropertyEditableAttribute : Attribute
    {
        private readonly bool _editable;

        public PropertyEditableAttribute(bool value)
        {
            _editable = value;
        }

        public bool Editable => _editable;
    }

    /// <summary>
    /// Информация необходимая для работы с пустым значением свойства GSO
    /// </summary>
    public class PropertyValueMissingTextAttribute : Attribute
    {
        public string MissingValueText { get; }

        public PropertyValueMissingTextAttribute(string text)
        {
            MissingValueText = text;
        }
    }

    public class PropertySerializableAttribute : Attribute
    {
        public PropertySerializableAttribute()
        {
        }
    }

    public class CodeGeneratorMethodAttribute : Attribute
    {
        public CodeGeneratorMethodAttribute()
        {
        }
    }

    /// <summary>
    /// Отображаемое имя метода
    /// </summary>
    public class MethodDisplayNameAttribute : Attribute
    {
        public string DisplayName { get; }

        public MethodDisplayNameAttribute(string value)
        {
            DisplayName = value;
        }
    }

    /// <summary>
    /// Описание метода
    /// </summary>
    public class MethodDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public MethodDescriptionAttribute(string value)
        {
            Description = value;
        }
    }

    public class PropertyGingerSerialObjectAttribute : Attribute
    {
        public Type GingerSerialObjectType { get; }

        public PropertyGingerSerialObjectAttribute(Type t)
        {
            GingerSerialObjectType = t;
        }
    }

    public class PropertyStringEditorTypeAttribute : Attribute
    {
        public string TypeName { get; }

        public PropertyStringEditorTypeAttribute(string typeName)
        {
            TypeName = typeName;
        }
    }

    public class PropertyGingerAppKeyAttribute : Attribute
    {
        public string KeyName { get;}

        public PropertyGingerAppKeyAttribute(string keyName)
        {
            KeyName = keyName;
        }
    }

    /// <summary>
    /// Указывает на необходимость добавить свойство в контекст
    /// </summary>
    public class PropertyContextSendAttribute : Attribute
    {
        public PropertyContextSendAttribute()
        {
        }
    }

}
