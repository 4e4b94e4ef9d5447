/*
 * Acts as a configurable value converter that translates an input value into an output value by
 * looking it up in a data table controller's table. SetAppManager must run first and return true.
 * It applies the stored configuration to the Configurable properties, resolves the controller by
 * DataTableControllerID, and resolves the input and output fields by name. TryConvert,
 * OutputValueType and OutputValueName read the state set there, and ConfigID, GetDescription and
 * GetDisplayName need the stored configuration.
 */
using System;
using GingerCore.Config;
using GingerCore;
using System.Data;

namespace GingerCore
{
    [ConfigDisplayName("Конвертер значенмй по таблице")]
    [ConfigDescription("IValueConverter компонент на основе данных контроллера таблицы")]
    public class ValueConverterByTableControolerComponent: IGingerComponent, IValueConverter
    { 
        ConfigGingerComponent _config = null;
        IDataTableController _controller = null;
        DataField _inputField = null;
        DataField _outputField = null;

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        [GingerCore.Config.Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Контроллер")]
        [PropertyDescription("Контроллер таблицы со значениями")]
        public int DataTableControllerID { get; set; }

        [GingerCore.Config.Configurable()]
        public string InputFieldName { get; set; }

        [GingerCore.Config.Configurable()]
        public string OutputFieldName { get; set; }

        /// <summary>
        /// Reading this before a successful SetAppManager fails, because _outputField is still
        /// null.
        /// </summary>
        public Type OutputValueType
        {
            get 
            {
                return _outputField.DataType;
            }
        }

        public string OutputValueName
        {
            get
            {
                return _outputField.FieldName;
            }
        }

        public void Dispose()
        {
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void Release()
        {
        }

        public bool SetAppManager(GingerAppManager value, GingerCore.Config.ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null)
                return false;

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return (false);
            }

            // The configuration must be applied before the controller ID and field names below are
            // read, since they come from these properties.
            _config.GetExtendedConfigProperties().Apply(this);

            _controller = AppManager.GetDataController(DataTableControllerID, null) as IDataTableController;
            if (_controller == null)
            {
                AppManager.SendConfigurationError("Контроллер таблицы значений недоступен", this);
                return false;
            }

            // Each field name is checked with Contains before Find, and the first missing field
            // stops setup with a configuration error.
            if (!_controller.DataFields.Contains(InputFieldName))
            {
                AppManager.SendConfigurationError(string.Format("Поле {0} не найдено в контроллере", InputFieldName), this);
                return false;
            }
            _inputField = _controller.DataFields.Find(InputFieldName);
            if (!_controller.DataFields.Contains(OutputFieldName))
            {
                AppManager.SendConfigurationError(string.Format("Поле {0} не найдено в контроллере", OutputFieldName), this);
                return false;
            }
            _outputField = _controller.DataFields.Find(OutputFieldName);

            return true;
        }
        
        /// <summary>
        /// Scans the rows in table order and returns the output field of the first row whose input
        /// field text equals the input's text. Because both sides are compared through ToString, an
        /// int 5 matches a stored "5". A null input, or no match, yields false with a null output.
        /// </summary>
        public bool TryConvert(object inputValue, out object outputValue)
        {
            if (inputValue == null)
            {
                outputValue = null;
                return false;
            }

            foreach (DataRow rw in _controller.Table.Rows)
            {
                object val = _controller.GetValue(rw, _inputField);
                if (val != null && val.ToString().Equals(inputValue.ToString()))
                {
                    outputValue = _controller.GetValue(rw, _outputField);
                    return true;
                }
            }

            outputValue = null;
            return false;
        }
    }
}
