/*
 * Event argument classes for GingerCore events. Most of them wrap one or two values that are fixed
 * in the constructor and have private setters. Many also have public settable members, such as
 * Result, Failed, Accepted, Response, Connector, Value, ValueTri or ValueObject, which start with
 * a known value. Because every handler receives the same args instance, a value written to one of
 * these members can be read by the code that raised the event after the handlers return. None of
 * the classes contains logic beyond storing values.
 */
using GingerCore.Config;
using System;
using System.Data;
using System.Reflection;

namespace GingerCore
{
    #region _edit

    /// <summary>
    /// Data is fixed at construction. Failed starts as false and is the only member a receiver can
    /// change.
    /// </summary>
    public class GingerDataEventArgs:EventArgs
    {
        public GingerDataEventArgs(IGingerData data)
        {
            this.Data = data; 
            this.Failed = false;
        }

        public IGingerData Data { private set; get; }

        public bool Failed { get; set; }
    }

    public class DataTableEventArgs : EventArgs
    {
        public DataTableEventArgs(DataTable value)
        {
            this.Table = value;
        }

        public DataTable Table { private set; get; }

    }

    public class DataRowEventArgs : EventArgs
    {
        public DataRowEventArgs(DataRow row)
        {
            this.Row = row;
        }

        public DataRow Row { private set; get; }

    }

    /// <summary>
    /// MessageInBox is false unless the caller asks for it. All four values are read-only after
    /// construction.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message, string caption, MessageLevel level, bool messageBox = false)
        {
            Caption = caption;
            Message = message;
            Level = level;
            MessageInBox = messageBox;
        }

        public string Caption { private set; get; }

        public string Message { private set; get; }

        public MessageLevel Level { private set; get; }

        public bool MessageInBox { private set; get; }
    }

    /// <summary>
    /// The constructor sets nothing, so AppManager stays null until someone assigns it.
    /// </summary>
    public class GingerApplicationEventArgs : EventArgs
    {
        public GingerApplicationEventArgs()
        {
            
        }

        public GingerAppManager AppManager { get; set; }
    }

    public class GingerComponentEventArgs : EventArgs
    {
        public GingerComponentEventArgs(IGingerComponent component)
        {
            Component = component;
        }

        public IGingerComponent Component { get; private set; }
    }

    /// <summary>
    /// Item is fixed. Accepted starts as false, the bool default, until a receiver sets it.
    /// </summary>
    public class GingerConfigEventArgs : EventArgs
    {
        public GingerConfigEventArgs(ConfigItem item)
        {
            Item = item;
        }

        public ConfigItem Item { get; private set; }

        public bool Accepted { get; set; }
    }

    public class ConfigCommandEventArgs : EventArgs
    {
        public ConfigCommandEventArgs(ConfigCommand commandInfo)
        {
            ConfigCmd = commandInfo;
        }

        public ConfigCommand ConfigCmd { get; private set; }
    }

    public class ConfigMenuEventArgs : EventArgs
    {
        public ConfigMenuEventArgs(ConfigMenuItem menu)
        {
            MenuItem = menu;
        }

        public ConfigMenuItem MenuItem { get; private set; }
    }

    /// <summary>
    /// ConfigID is fixed at construction. Connector starts as null and can be filled in by whoever
    /// handles the event.
    /// </summary>
    public class DataConnectorEventArgs : EventArgs
    {
        public DataConnectorEventArgs(int id)
        {
            ConfigID = id;
        }
        public int ConfigID { get; private set; }
        public IDataConnector Connector { get; set; }
    }

    /// <summary>
    /// Result starts at the value given to the constructor instead of a fixed false.
    /// </summary>
    public class BooleanEventArgs : EventArgs
    {
        public BooleanEventArgs(bool initValue)
        {
            Result = initValue;
        }
        public bool Result { get; set; }
    }

    /// <summary>
    /// The parameterless constructor leaves Item null. Both constructors set Result to false.
    /// </summary>
    public class CompaundItemEventArgs : EventArgs
    {
        public CompaundItemEventArgs()
        {
            this.Result = false;
        }

        public CompaundItemEventArgs(CompaundItem item)
        {
            this.Item = item;
            this.Result = false;
        }

        public CompaundItem Item { get; set; }

        public bool Result { get; set; }
    }

    /// <summary>
    /// The single-argument constructor leaves KeyValue null. Both values are read-only once
    /// constructed.
    /// </summary>
    public class DataControllerEventArgs : EventArgs
    {
        public DataControllerEventArgs(IDataController controller)
        {
            this.DataController = controller;
        }

        public DataControllerEventArgs(IDataController controller, object valueKey)
        {
            this.DataController = controller;
            this.KeyValue = valueKey;
        }

        public IDataController DataController { get; private set; }

        public object KeyValue { get; private set; }
    }

    /// <summary>
    /// Simple EventArgs containg single string with result flag
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Value is fixed, and Result starts as false until a receiver sets it. The array and
        /// integer variants below follow the same pattern.
        /// </summary>
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public bool Result { get; set; }
    }

    /// <summary>
    /// Simple EventArgs containg single string array with result flag
    /// </summary>
    public class StringArrayEventArgs : EventArgs
    {
        public StringArrayEventArgs(string[] values)
        {
            Value = values;
        }

        public string[] Value { get; private set; }

        public bool Result { get; set; }
    }

    /// <summary>
    /// Simple EventArgs containg single int 
    /// </summary>
    public class IntegerEventArgs : EventArgs
    {
        public IntegerEventArgs(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }

        public bool Result { get; set; }
    }

    /// <summary>
    /// Simple EventArgs containg string and int 
    /// </summary>
    public class StringIntegerEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed. Only Result, which starts as false, can change.
        /// </summary>
        public StringIntegerEventArgs(string strValue, int intValue)
        {
            this.ValueString = strValue;
            this.ValueInteger = intValue;
        }

        public string ValueString { get; private set; }

        public int ValueInteger { get; private set; }

        public bool Result { get; set; }
    }

    /// <summary>
    /// Simple EventArgs containg boolean and int 
    /// </summary>
    public class BoolIntegerEventArgs : EventArgs
    {
        /// <summary>
        /// ValueInteger is fixed, while ValueBoolean starts at the optional argument, false by
        /// default, and stays writable.
        /// </summary>
        public BoolIntegerEventArgs(int intValue, bool boolValue = false)
        {
            this.ValueInteger = intValue;
            this.ValueBoolean = boolValue;
        }

        public int ValueInteger { get; private set; }

        public bool ValueBoolean { get; set; }
    }

    public class YesNoCancelIntegerEventArgs : EventArgs
    {
        /// <summary>
        /// ValueTri defaults to cancel and stays writable. ValueInteger is fixed.
        /// </summary>
        public YesNoCancelIntegerEventArgs(int intValue, YesNoCancel triValue = YesNoCancel.cancel)
        {
            this.ValueTri = triValue;
            this.ValueInteger = intValue;
        }

        public YesNoCancel ValueTri { get; set; }

        public int ValueInteger { get; private set; }
    }

    public class ObjectIntegerEventArgs : EventArgs
    {
        /// <summary>
        /// ValueObject starts at the optional argument, null by default, and stays writable.
        /// ValueInteger is fixed.
        /// </summary>
        public ObjectIntegerEventArgs(int intValue, object objValue = null)
        {
            this.ValueInteger = intValue;
            this.ValueObject = objValue;
        }

        public object ValueObject { get; set; }

        public int ValueInteger { get; private set; }

    }


    public class ValueControllerEventArgs : EventArgs
    {
        public ValueControllerEventArgs(ValueController vc)
        {
            this.Controller = vc;
        }
        public ValueController Controller { get; private set; }
    }

    /// <summary>
    /// Adds a flag that starts as false on top of the inherited Controller.
    /// </summary>
    public class ValueControllerBeforeEditEventArgs : ValueControllerEventArgs
    {
        public ValueControllerBeforeEditEventArgs(ValueController vc) : base(vc)
        {
            IgnoreStandartProcedure = false;
        }

        public bool IgnoreStandartProcedure { get; set; }
    }

    public class NativeInfoEventArgs : EventArgs
    {
        public NativeInfoEventArgs(NativeInfo info)
        {
            Info = info;
        }

        public NativeInfo Info { get; private set; }
    }
    #endregion


    /// <summary>
    /// Pairs the object being edited with the reflected PropertyInfo of the property being edited.
    /// Both are read-only.
    /// </summary>
    public class PropertyEditEventArgs : EventArgs
    {
        public PropertyEditEventArgs(object obj, PropertyInfo info)
        {
            EditableObject = obj;
            Property = info;
        }

        public object EditableObject { get; private set; }

        public PropertyInfo Property { get; private set; }

    }


    public class GingerContextEventArgs : EventArgs
    {
        public GingerContextEventArgs(GingerContext ctxt)
        {
            Context = ctxt;
        }

        public GingerContext Context { get; private set; }
    }


    /// <summary>
    /// Value starts as null and ExecResult as false. Both stay writable, so a receiver can supply a
    /// computed value and mark that it succeeded.
    /// </summary>
    public class GingerValueWithContextEventArgs : EventArgs
    {
        public GingerValueWithContextEventArgs(IGingerValuesContext context)
        {
            Context = context;
            ExecResult = false;
        }

        public IGingerValuesContext Context { get; private set; }

        public object Value { get; set; }

        public bool ExecResult { get; set; }
    }


    public class GingerEntityContextEventArgs : EventArgs
    {
        public GingerEntityContext Context { get; private set; }

        public GingerEntityContextEventArgs(GingerEntityContext ec)
        {
            this.Context = ec;
        }
    }



    /// <summary>
    /// Inherits the fixed Context. Response starts as null, Result as false and ResponseLevel as
    /// MessageLevel's default value, and all three are writable.
    /// </summary>
    public class ResponsableGingerContextEventArgs : GingerContextEventArgs
    {
        public ResponsableGingerContextEventArgs(GingerContext context) : base(context)
        {

        }

        public string Response { get; set; }

        public bool Result { get; set; }

        public MessageLevel ResponseLevel { get; set; }
    }

    /// <summary>
    /// All three values are read-only, so the args only carry information and a receiver cannot
    /// send anything back through them.
    /// </summary>
    public class DataFieldValueWithContextEventArgs : EventArgs
    {
        public IGingerValuesContext Context { get; private set;}

        public DataField Field { get; private set; }

        public object Value { get;  private set; }

        public DataFieldValueWithContextEventArgs(DataField df, object value, IGingerValuesContext context)
        {
            Field = df;
            Value = value;
            Context = context;
        }
    }

    /// <summary>
    /// Unlike the other args with a Result member, every value here is fixed in the constructor.
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(bool res, string mes, MessageLevel lvl)
        {
            Result = res;
            Message = mes;
            Level = lvl;
        }

        public string Message { get; private set; }

        public MessageLevel Level { get; private set; }

        public bool Result { get; private set; }


    }

    public class GingerValuesContextEventArgs : EventArgs
    {
        public GingerValuesContextEventArgs(IGingerValuesContext valuesContext)
        {
            Context = valuesContext;
        }

        public IGingerValuesContext Context { get; private set; }
    }





}
