using Newtonsoft.Json;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GingerCore;

namespace DataServices
{
    /// <summary>
    /// Модуль с функциями для работы с JSON
    /// </summary>
    public static class JSONUtils
    {
        /// <summary>
        /// Выгрузка таблицы в JSON строку
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static string GetJsonStringFromDataTable(DataTable table)
        {
            return JsonConvert.SerializeObject(table, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Конвертация Json в простой текст
        /// </summary>
        /// <param name="jsonText"></param>
        /// <returns></returns>
        public static string JsonToPlainText(string jsonText)
        {
            StringBuilder builder = new StringBuilder();
            JsonTextReader reader = new JsonTextReader(new StringReader(jsonText));
            while (reader.Read())
            {
                if (builder.Length > 0)
                    builder.Append("\r\n");

                builder.Append(reader.TokenType);
                builder.Append(": ");
                builder.Append(reader.Value);
            }
            return builder.ToString();
        }
    }
}
