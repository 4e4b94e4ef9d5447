using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Связь лексемы со строкой предложения
    /// </summary>
    public class LexemOfferRelation
    {
        public int LexemID;
        public int OfferRowID;
        public int OrderPosition;
    }

    /// <summary>
    /// Базовый индексатор лексем предложений в БД: таблицы Lexems (словарь лексем) и LexemOfferRelations (связи лексем со строками)
    /// </summary>
    public abstract class LexemOfferIndexatorDB : GingerComponentBase
    {
        /// <summary>
        /// Лексема словаря: код и признак новой, еще не записанной в БД
        /// </summary>
        public class LexemItem
        {
            public int LexemID;
            public bool IsNew;
        }

        /// <summary>
        /// Словарь лексем
        /// </summary>
        protected Dictionary<string, LexemItem> LexemDictionary { get; } = new Dictionary<string, LexemItem>(System.StringComparer.CurrentCultureIgnoreCase);

        //последний выданный код лексемы
        private int _maxLexemID;

        /// <summary>
        /// Коннектор БД индекса
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        public int DataConnectorID { get; set; }

        /// <summary>
        /// Команда добавления лексемы в словарь
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.insert)]
        public int AppendLexemCommandID { get; set; }

        /// <summary>
        /// Поле кода строки предложения
        /// </summary>
        [Configurable, PropertyDefaultValue("OfferRowID")]
        public string FieldOfferRowID { get; set; }

        /// <summary>
        /// Поле кода лексемы
        /// </summary>
        [Configurable, PropertyDefaultValue("LexemID")]
        public string FieldLexemID { get; set; }

        /// <summary>
        /// Поле значения лексемы
        /// </summary>
        [Configurable, PropertyDefaultValue("Lexem")]
        public string FieldLexemValue { get; set; }

        protected override bool InitInstanceProperties()
        {
            return true;
        }

        /// <summary>
        /// Загружает словарь лексем из БД
        /// </summary>
        protected void LoadLexems(IDbConnection connection)
        {
            LexemDictionary.Clear();
            _maxLexemID = 0;
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT {FieldLexemID}, {FieldLexemValue} FROM Lexems";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int lexemID = System.Convert.ToInt32(reader.GetValue(0));
                        LexemDictionary[reader.GetString(1)] = new LexemItem() { LexemID = lexemID };
                        if (lexemID > _maxLexemID)
                        {
                            _maxLexemID = lexemID;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Добавляет в список связи лексем названия со строкой, новые лексемы попадают в словарь с признаком IsNew
        /// </summary>
        protected void AppendRowToIndexList(int offerRowID, string nativeName, List<LexemOfferRelation> relations, IDbConnection connection)
        {
            string[] lexems = StringUtils.Tokenize((nativeName ?? string.Empty).ToUpper(), StringUtils.TokenizeDelimeters());
            for (int i = 0; i < lexems.Length; i++)
            {
                if (!LexemDictionary.TryGetValue(lexems[i], out LexemItem item))
                {
                    item = new LexemItem() { LexemID = ++_maxLexemID, IsNew = true };
                    LexemDictionary.Add(lexems[i], item);
                }
                relations.Add(new LexemOfferRelation() { LexemID = item.LexemID, OfferRowID = offerRowID, OrderPosition = i });
            }
        }

        /// <summary>
        /// Индексирует строку сразу в БД: новые лексемы и связи
        /// </summary>
        protected void AppendRowToIndex(int offerRowID, string nativeName, IDbConnection connection)
        {
            List<LexemOfferRelation> relations = new List<LexemOfferRelation>();
            AppendRowToIndexList(offerRowID, nativeName, relations, connection);
            foreach (string key in LexemDictionary.Keys)
            {
                LexemItem item = LexemDictionary[key];
                if (item.IsNew)
                {
                    GingerContext context = new GingerContext();
                    context.Add(FieldLexemID, item.LexemID);
                    context.Add(FieldLexemValue, key);
                    if (AppManager.ExecuteCommand(AppendLexemCommandID, context, connection))
                    {
                        item.IsNew = false;
                    }
                    else
                    {
                        RemoveRelationFromCache(item.LexemID, relations);
                    }
                }
            }
            foreach (LexemOfferRelation relation in relations)
            {
                ExecuteSql(connection, "INSERT INTO LexemOfferRelations (LexemID, OfferRowID, LexemPosition) VALUES (@p0, @p1, @p2)", relation.LexemID, relation.OfferRowID, relation.OrderPosition);
            }
        }

        //выполняет SQL с параметрами @p0, @p1...
        private static void ExecuteSql(IDbConnection connection, string sql, params object[] values)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Убирает из списка связи с лексемой, которую не удалось записать
        /// </summary>
        protected void RemoveRelationFromCache(int lexemID, List<LexemOfferRelation> relations)
        {
            relations.RemoveAll(r => r.LexemID == lexemID);
        }

        /// <summary>
        /// Индексирует строки предложения
        /// </summary>
        /// <param name="rows">Строки</param>
        /// <param name="removeOld">Удалить прежние связи строк</param>
        public void IndexateOfferRows(IOfferRow[] rows, bool removeOld)
        {
            if (!AppManager.ADOGetConnection(DataConnectorID, out IDbConnection connection, true))
            {
                return;
            }
            LoadLexems(connection);
            foreach (IOfferRow row in rows)
            {
                if (removeOld)
                {
                    ExecuteSql(connection, "DELETE FROM LexemOfferRelations WHERE OfferRowID = @p0", row.GetRowID());
                }
                AppendRowToIndex(row.GetRowID(), row.NativeName, connection);
            }
            connection.Close();
            connection.Dispose();
        }
    }
}
