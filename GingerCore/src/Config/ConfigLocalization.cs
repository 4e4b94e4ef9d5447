/*
 * Sets column captions of a configuration dataset from a translation dictionary loaded as
 * "name=translation" lines. The dataset is remembered, so loading new lines re-captions it at
 * once.
 */
using System.Data;

namespace GingerCore.Config
{
    /// <summary>
    /// Перевод имен колонок таблиц конфигурации (заголовки колонок).
    /// Строки словаря: "имя=перевод"
    /// </summary>
    public class ConfigLocalization : LocalizatorBase
    {
        private DataSet _configDataSet;

        public void ReadConfigDataset(DataSet configDataSet)
        {
            _configDataSet = configDataSet;
            foreach (DataTable table in configDataSet.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    // Only Caption changes. ColumnName stays as it is for data access.
                    column.Caption = Translate(column.ColumnName);
                }
            }
        }

        public void SetPlainString(string[] values)
        {
            Clear();
            foreach (string value in values)
            {
                int eq = value.IndexOf('=');
                // A line with no '=' or starting with '=' is skipped. Key and translation are
                // trimmed.
                if (eq > 0)
                {
                    Add(value.Substring(0, eq).Trim(), value.Substring(eq + 1).Trim());
                }
            }
            // A dataset read earlier is re-captioned with the new dictionary.
            if (_configDataSet != null)
            {
                ReadConfigDataset(_configDataSet);
            }
        }
    }
}
