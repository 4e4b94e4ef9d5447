/*
 * Runs one configured command once per row of a source table, with each input parameter fed from a
 * default value, a column of the row, or a fixed value. Initialize must be called first: it stores
 * the application manager and gives every input parameter a default-value source. The
 * SetParameterSource overloads can then swap a parameter's source. Execute builds one parameter
 * context per row and hands all of them to the command's data connector in a single call.
 */
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;

namespace GingerCore.Data
{
    public class CommandOnSourceExecuter
    {
        public DataTable SourceTable { get; set; }


        /// <summary>
        /// Holds exactly the command's input parameters; parameters of other directions are never
        /// added, so they cannot be given a source.
        /// </summary>
        Dictionary<ConfigParameter, ParameterSourceBase> _dict = new Dictionary<ConfigParameter, ParameterSourceBase>();

        ConfigCommand _configCommand;

        /// <summary>
        /// Clearing first means that changing the command discards all sources set for the previous
        /// one.
        /// </summary>
        void SetConfigCommandExecute(ConfigCommand value)
        {
            _dict.Clear();
            _configCommand = value;
            if (_configCommand == null) return;

            ConfigParameter[] param = _configCommand.GetConfigParameters();
            for (int i = 0; i < param.Length; i++)
            {
                if (param[i].Direction == ParameterDirectionConfig.input)
                {
                    var sourceDef = new ParameterSourceDefaultValue();
                    sourceDef.Field = AppManager.CreateDataField(param[i]);
                    _dict.Add(param[i], sourceDef);
                }
            }
        }

        public ConfigCommand ConfigCommandExecute
        {
            get
            {
                return _configCommand;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        public void Initialize(GingerAppManager amng, ConfigCommand cmd)
        {
            AppManager = amng;
            SetConfigCommandExecute(cmd);
        }

        /// <summary>
        /// After Release, Initialize must run again before SetParameterSource or Execute, which
        /// both use AppManager.
        /// </summary>
        public void Release()
        {
            if (AppManager != null) AppManager = null;
        }

        /// <summary>
        /// Ignored for parameters that are not inputs of the current command. The column should be
        /// one of SourceTable's columns, since Execute reads it from each of that table's rows.
        /// </summary>
        public void SetParameterSource(ConfigParameter prm, DataColumn column)
        {
            if (!_dict.ContainsKey(prm)) return;
            var sourceDef = new ParameterSourceDataColumn();
            sourceDef.Field = AppManager.CreateDataField(prm);
            sourceDef.Column = column;
            _dict[prm] = sourceDef;
        }

        /// <summary>
        /// Gives the parameter the same value for every row.
        /// </summary>
        public void SetParameterSource(object value, ConfigParameter prm)
        {
            if (!_dict.ContainsKey(prm)) return;
            var sourceDef = new ParameterSourceInputValue();
            sourceDef.Field = AppManager.CreateDataField(prm);
            sourceDef.Value = value;
            _dict[prm] = sourceDef;
        }

        /// <summary>
        /// For example, 3 source rows and 2 input parameters give 3 contexts of 2 named values
        /// each; an empty table sends an empty context array.
        /// </summary>
        public void Execute()
        {
            var dataConnector = AppManager.GetDataConnector(_configCommand.DataConnectorID);
            GingerContext[] arrCtxt = new GingerContext[SourceTable.Rows.Count];
            for (int i = 0; i < SourceTable.Rows.Count; i++)
            {
                GingerContext ctxt = new GingerContext();
                foreach (var prmKey in _dict.Keys) // создаем новый контекст для каждого запроса
                {
                    ctxt.Add(prmKey.ParameterName, _dict[prmKey].GetValue(SourceTable.Rows[i], AppManager));
                }
                arrCtxt[i] = ctxt;
            }
            dataConnector.ExecuteCommand(ConfigCommandExecute, arrCtxt);
        }


    }


    /// <summary>
    /// A parameter's value source; GetValue is called once per source row, and SourceType reports
    /// which kind of source the instance is.
    /// </summary>
    public abstract class ParameterSourceBase
    {
        protected abstract ParameterSourceType GetSourceType();

        public abstract object GetValue(DataRow row, GingerAppManager appManager);

        public ParameterSourceType SourceType
        {
            get
            {
                return GetSourceType();
            }
        }

        public DataField Field { get; set; }

    }

    public class ParameterSourceDefaultValue : ParameterSourceBase
    {
        public override object GetValue(DataRow row, GingerAppManager appManager)
        {
            return Field.GetDefaultValue(appManager);
        }

        protected override ParameterSourceType GetSourceType()
        {
            return ParameterSourceType.defaultValue;
        }
    }

    public class ParameterSourceDataColumn : ParameterSourceBase
    {
        public DataColumn Column { get; set; }

        public override object GetValue(DataRow row, GingerAppManager appManager)
        {
            return row[Column];
        }

        protected override ParameterSourceType GetSourceType()
        {
            return ParameterSourceType.dataColumn;
        }
    }

    public class ParameterSourceInputValue : ParameterSourceBase
    {
        public object Value { get; set; }

        public override object GetValue(DataRow row, GingerAppManager appManager)
        {
            return Value;
        }

        protected override ParameterSourceType GetSourceType()
        {
            return ParameterSourceType.inputValue;
        }
    }
}
