/*
 * Keeps records in memory as object arrays whose positions follow the order of DataFields.
 * SetAppManager must be called first: it stores the app manager and the config, builds DataFields
 * from the config, and applies extended properties. Until then, the config-based properties fall
 * back to defaults and DataFields is null. Add, Update, Delete and SetValue change List in place
 * and raise DataSourceChanged. LoadData and SaveData are virtual and simply return true.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    /// <summary>
    /// Контроллер данных, хранящий записи в виде списка массивов значений
    /// </summary>
    public class DataArrayListController : IDataController, IDataOwner
    {
        /// <summary>
        /// Null until SetAppManager accepts a ConfigDataListController, which is why every getter
        /// reads it with ?. and a default.
        /// </summary>
        ConfigDataListController _config;
        bool _listenMapped;
        /// <summary>
        /// Returned by SelectContext; it starts empty.
        /// </summary>
        GingerContext _selectContext = new GingerContext();

        /// <summary>
        /// A new command set is built on every read of CommandsSet. It is null when no select
        /// command is found, for example when there is no config or no app manager.
        /// </summary>
        ConfigCommandSet GetCommandSet()
        {
            int selectCommandID = _config?.SelectCommandID ?? 0;
            ConfigCommand selectCommand = AppManager?.ConfigManager.Commands.Find(selectCommandID);
            if (selectCommand == null)
            {
                return null;
            }
            return new ConfigCommandSet(this) { SelectCommand = selectCommand };
        }
        /// <summary>
        /// Virtual so that derived controllers can override the permissions read from the config.
        /// </summary>
        protected virtual bool GetAllowAdd()
        {
            return _config?.AllowAdd ?? false;
        }
        protected virtual bool GetAllowUpdate()
        {
            return _config?.AllowUpdate ?? false;
        }
        protected virtual bool GetAllowDelete()
        {
            return _config?.AllowDelete ?? false;
        }

        /// <summary>
        /// Записи данных
        /// </summary>
        public List<object[]> List { get; } = new List<object[]>();
        public DataFieldSet DataFields { get; private set; }
        public string KeyFieldName
        {
            get { return _config?.KeyFieldName ?? string.Empty; }
        }
        public DataLoadModel LoadModel
        {
            get { return _config?.LoadModel ?? default(DataLoadModel); }
        }
        public GingerContext SelectContext
        {
            get { return _selectContext; }
        }
        public ConfigCommandSet CommandsSet
        {
            get { return GetCommandSet(); }
        }
        public bool DataLoaded { get; private set; }
        public bool AllowAdd
        {
            get { return GetAllowAdd(); }
        }
        public bool AllowUpdate
        {
            get { return GetAllowUpdate(); }
        }
        public bool AllowDelete
        {
            get { return GetAllowDelete(); }
        }
        public bool ListenMapped
        {
            get { return _listenMapped; }
        }
        public int ConfigID
        {
            get { return _config?.ID ?? 0; }
        }
        public GingerAppManager AppManager { get; private set; }

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// When appendMissingFields is true, the field set and the existing records are widened
        /// before the new record is built.
        /// </summary>
        public void Add(ValueControllerSet vcs, bool appendMissingFields = false)
        {
            if (appendMissingFields)
            {
                foreach (ValueController vc in vcs)
                {
                    // Clones of unknown fields are added at the end, so existing column indexes
                    // keep their positions.
                    if (!DataFields.Contains(vc.DataPropertyName))
                    {
                        DataFields.Add(vc.Field.Clone());
                    }
                }
                for (int i = 0; i < List.Count; i++)
                {
                    object[] row = List[i];
                    // Array.Resize creates a new array, so it must be stored back into List; the
                    // new slots are null. For example, with 3 fields growing to 4, [a,b,c] becomes
                    // [a,b,c,null].
                    if (row.Length < DataFields.Count)
                    {
                        Array.Resize(ref row, DataFields.Count);
                        List[i] = row;
                    }
                }
            }
            // The new record is sized to the current field count; values whose property is not a
            // field are dropped.
            object[] values = new object[DataFields.Count];
            foreach (ValueController vc in vcs)
            {
                int colIndex = DataFields.IndexOf(vc.DataPropertyName);
                if (colIndex >= 0)
                {
                    values[colIndex] = vc.Value;
                }
            }
            List.Add(values);
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }
        /// <summary>
        /// Values are written into the existing array; an index outside List throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Update(ValueControllerSet vcs, int index)
        {
            object[] values = List[index];
            foreach (ValueController vc in vcs)
            {
                int colIndex = DataFields.IndexOf(vc.DataPropertyName);
                if (colIndex >= 0)
                {
                    values[colIndex] = vc.Value;
                }
            }
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }
        public void Delete(int index)
        {
            List.RemoveAt(index);
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }
        public bool SetValue(string dataPropertyName, object value, int index)
        {
            // An unknown property, or a value rejected by the field's validation, is reported as
            // an error and returns false with no change.
            DataField df = DataFields.Find(dataPropertyName);
            if (df == null)
            {
                AppManager.SendMessage("Property '" + dataPropertyName + "' not exists!", GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }
            string errorMsg;
            if (!df.ValidateValue(value, out errorMsg))
            {
                AppManager.SendMessage(errorMsg, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }
            List[index][DataFields.IndexOf(df)] = value;
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            return true;
        }
        public object GetValue(string dataPropertyName, int index)
        {
            int colIndex = DataFields.IndexOf(dataPropertyName);
            if (colIndex < 0)
            {
                return null;
            }
            return GetValue(colIndex, index);
        }
        public object GetValue(DataField df, int index)
        {
            int colIndex = DataFields.IndexOf(df);
            if (colIndex < 0)
            {
                return null;
            }
            return GetValue(colIndex, index);
        }
        public object GetValue(int colIndex, int rowIndex)
        {
            // Only the row index is checked here; the name and field overloads pass a column index
            // already found in DataFields.
            if (rowIndex < 0 || rowIndex >= List.Count)
            {
                return null;
            }
            return List[rowIndex][colIndex];
        }
        /// <summary>
        /// Disposing only clears the records.
        /// </summary>
        public void Dispose()
        {
            Release();
        }
        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }
        public virtual bool LoadData()
        {
            return true;
        }
        public void Release()
        {
            List.Clear();
        }
        public virtual bool SaveData()
        {
            return true;
        }
        /// <summary>
        /// A null app manager returns false. A config of any other type is reported and leaves
        /// DataFields unbuilt.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            if (config is ConfigDataListController)
            {
                _config = (ConfigDataListController)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            DataFields = new DataFieldSet(AppManager);
            DataFields.RetrieveConfig(_config.GetConfigDataFieldSet());
            // Extended properties are applied after DataFields exists, so they can rely on it.
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
        public void SetListenMapped(bool value)
        {
            _listenMapped = value;
        }
    }
}
