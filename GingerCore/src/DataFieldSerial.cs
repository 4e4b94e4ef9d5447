/*
 * A generic string-backed field that stores an IGingerSerialObject of type T as its serialized
 * string in one cell. It also contains a formatter and two concrete fields, one for an address and
 * one for bank details. A value may arrive either as a T instance or as its serialized string. The
 * display, object and context methods accept both forms and parse a string into a new T. The
 * formatter repeats the display logic through reflection on SerialObjectType and is exposed
 * through IFormatProvider and ICustomFormatter.
 */
using System;
using System.Linq;

namespace GingerCore
{
    /// <summary>
    /// Хранит в Xml строке IGingerSerialObject.
    /// Помимо этого служит предком для хранения сложных объектов в одной ячейке базы данных.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [GingerCore.Config.ConfigHidden(true)]
    [GingerCore.Config.ConfigDescription("Текстовое поле для хранения IGingerSerialObject")]
    public class DataFieldSerial<T> : DataFieldString where T : IGingerSerialObject, new() 
    {
        private IGingerFormatter _formatter;

        /// <summary>
        /// The formatter is created on first use and cached for this field instance. Its
        /// SerialObjectType is set to T so it builds the matching object type.
        /// </summary>
        protected override IGingerFormatter GetFormatter()
        {
            if (_formatter == null)
            {
                var f = new GingerSerialObjectFormatter();
                f.SerialObjectType = typeof(T);
                _formatter = f;
            }
            return _formatter;
        }

        /// <summary>
        /// Cases are checked in order: null or DBNull gives an empty string, and a T instance gives
        /// its own display string. A string that SetSerializeString accepts gives the parsed
        /// object's display string. A rejected string, or any other type, falls through to the base
        /// display.
        /// </summary>
        public override string GetDisplayValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))
                return string.Empty;
            
            if(val is T)
            {
                return ((T)val).ToDisplayString();
            }            
            if(val is string)
            {
                T sobj = new T();
                if(sobj.SetSerializeString((string)val))
                {
                    return sobj.ToDisplayString();
                }
            }
            return base.GetDisplayValue(val);
        }

        protected override Type GetDataType()
        {
            return typeof(string);
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gSerial;
        }

        /// <summary>
        /// Never returns null. Null or DBNull gives a new default T. Any value that is not a T is
        /// turned into text and parsed, and the parse result is ignored, so text that fails to
        /// parse still returns a T in whatever state SetSerializeString left it.
        /// </summary>
        public override object GetObject(object val)
        {
            if(ValueUtils.IsNullOrDBNull(val))
            {
                return new T();
            }
            if(val is T)
            {
                return val;
            }

            T sobj = new T();
            sobj.SetSerializeString(val.ToString());
            return sobj;
        }

        /// <summary>
        /// The default value and the dismiss value are both an empty string, which is the stored
        /// form of no object.
        /// </summary>
        public override object GetDefaultValue(GingerCore.GingerAppManager appManager)
        {
            return string.Empty;
        }

        /// <summary>
        /// The base context is always returned. For a non-null value it is joined with the context
        /// of the object, using the instance directly or a T parsed from the value's text.
        /// </summary>
        public override GingerContext GetContext(object val)
        {
            GingerContext context = base.GetContext(val);
            if (ValueUtils.IsNullOrDBNull(val))
                return context;
            if (val is T)
            {
                context.Join(((T)val).GetContext(), false);
            }
            else
            {
                T sobj = new T();
                sobj.SetSerializeString(val.ToString());
                context.Join(sobj.GetContext(), false);
            }
            return context;
        }

        protected override object GetDismissValue()
        {
            return string.Empty;
        }

        protected override bool GetIsFormatable()
        {
            return true;
        }
        protected override bool GetIsConditionField()
        {
            return false;
        }
    }

    /// <summary>
    /// Поле для строкового сериализационного хранения IGingerSerialObject
    /// </summary>
    public class GingerSerialObjectFormatter : IGingerFormatter, IFormatProvider, ICustomFormatter
    {
        public GingerSerialObjectFormatter()
        {

        }

        public bool AllowCreate
        {
            get { return false; }
        }

        public bool AllowDismiss
        {
            get { return true; }
        }

        /// <summary>
        /// The internal setter means only code in this assembly, such as GetFormatter, can assign
        /// the type.
        /// </summary>
        public Type SerialObjectType { get; internal set; }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        /// <summary>
        /// SerialObjectType must be set and must have a public parameterless constructor. Each call
        /// builds a new instance, and the result of SetSerializeString is not checked.
        /// </summary>
        public string GetDisplayValue(object value)
        {
            if (ValueUtils.IsNullOrDBNull(value))
                return string.Empty;
            
            var obj = SerialObjectType.GetConstructor(new Type[] { }).Invoke(null) as IGingerSerialObject;
            obj.SetSerializeString(value.ToString());
            return obj.ToDisplayString();
        }

        /// <summary>
        /// Returning itself only when ICustomFormatter is requested sends String.Format calls that
        /// use this provider to Format. Format ignores the format string and returns the display
        /// value.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }
    }

    [GingerCore.Config.ConfigHidden(false)]
    [GingerCore.Config.ConfigDisplayName("Адрес")]    
    public class DataFieldSerialAdress : DataFieldSerial<BuisnessObjects.Adress>
    {
        public DataFieldSerialAdress() { }
    }


    [GingerCore.Config.ConfigHidden(false)]
    [GingerCore.Config.ConfigDisplayName("Банковские реквизиты")]
    public class DataFieldSerialBank : DataFieldSerial<BuisnessObjects.Bank>
    {
        public DataFieldSerialBank() { }
    }
}
