/*
 * Builds a DataColumn from a field configuration. The application manager creates the DataField,
 * whose type and caption are copied onto the column, and the pair is registered in DataUtils so
 * the DataField property can look the field up later. Creation throws without an application
 * manager.
 */
using System;
using System.Data;
using GingerCore.Config;

namespace GingerCore
{
    using Config;

    public class GingerDataColumn: DataColumn
    {

        private DataField GetMappedField()
        {
            return DataUtils.GetMappedDataField(this);
        } 


        public GingerDataColumn(ConfigDataField config) : base(config.ColumnName)
        {
            GingerAppManager manager = config.ConfigManager.GetAppManager();
            if (manager == null)
            {
                throw new Exception("GingerDataColumn need AppManager for create");
            }
            DataField df = manager.CreateDataField(config);
            DataType = df.DataType;
            Caption = df.Caption;
            DataUtils.MapDataFieldToColumn(this, df);
        }

        public DataField DataField
        {
            get
            {
                return GetMappedField();
            }
        }

    }
}
