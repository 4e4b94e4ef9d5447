/*
 * Rebuilds the whole lexem index for offer rows from scratch. ExecuteAll loads every offer row's
 * ID and text, deletes all existing index records, loads the lexem dictionary and passes each
 * row's text to AppendRowToIndexList together with a shared relation list. Inside one transaction
 * it first inserts the lexems flagged new and then one relation row per collected relation,
 * committing only at the end. Lexems are written before relations because a lexem that fails to
 * write has its relations dropped from the list, so no relation is inserted for it.
 */
using GingerCore;
using GingerCore.Config;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RaltaTec
{
    /// <summary>
    /// Действие полного индексирования лексем предложения
    /// </summary>
    public class TotalLexemOfferIndexatorDB : LexemOfferIndexatorDB, IGingerExecutableComponent
    {
        /// <summary>
        /// Загружает данные строк предложения
        /// </summary>
        private bool LoadOfferRows()
        {
            // Cleared on every load so that repeated runs do not accumulate rows.
            _rowLIst.Clear();
            if (AppManager.ExecuteReader(out IDataReader reader, SelectOffersCommandID, ExecuteContext))
            {
                try
                {
                    // Ordinals are resolved once before the loop. A NULL in either column makes
                    // GetInt32 or GetString throw, which ends the load after the reader is closed
                    // in finally.
                    int iRowID = reader.GetOrdinal(FieldOfferRowID);
                    int iNativeName = reader.GetOrdinal(FieldNativeName);
                    while (reader.Read())
                    {
                        _rowLIst.Add(new OfferRecord() { OfferRowID = reader.GetInt32(iRowID), NativeName = reader.GetString(iNativeName) });
                    }
                }
                finally
                {
                    reader.Close();
                    reader.Dispose();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Структура - строка
        /// </summary>
        private struct OfferRecord
        {
            public int OfferRowID;
            public string NativeName;
        }

        /// <summary>
        /// Контекст исполнения
        /// </summary>
        private GingerContext _execContext = new GingerContext();

        /// <summary>
        /// Список загруженных данных
        /// </summary>
        private List<OfferRecord> _rowLIst = new List<OfferRecord>();

        /// <summary>
        /// ID-команды удаления всех записей
        /// </summary>
        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.DeleteAll)]
        public int DeleteAllIndexCommandID { get; set; }

        /// <summary>
        /// ID-команды выборки данных для индексации
        /// </summary>
        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Select)]
        public int SelectOffersCommandID { get; set; }

        /// <summary>
        /// Имя поля с текстом индексации
        /// </summary>
        [Configurable, PropertyDefaultValue("NativeName")]
        public string FieldNativeName { get; set; }

        /// <summary>
        /// Контекст исполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }

        /// <summary>
        /// Результат исполнения
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Выполняет индексацию всех данных
        /// </summary>
        public void ExecuteAll()
        {
            // Stays false unless the transaction commits.
            ExecuteResult = false;
            AppManager.WaitUpdate("Загрузка данных");
            if (!LoadOfferRows())
            {
                AppManager.WaitEnd();
                return;
            }

            // Both values come from integer fields of the relation, so they are formatted into the
            // SQL text as numeric literals.
            string cmdLexOfferFormat = "INSERT INTO LexemOfferRelations (LexemID, OfferRowID, LexemPosition) VALUES ({0}, {1}, {2})";
            // If no connection is obtained, nothing is deleted or written and the result stays
            // false.
            if (AppManager.ADOGetConnection(DataConnectorID, out IDbConnection connection, true))
            {
                IDbTransaction transLex = null;
                try
                {
                    AppManager.WaitBegin("Удаление существующих индексов");
                    // Indexing happens only if deleting the old index succeeds, so the new
                    // relations are never mixed with the old ones.
                    if (AppManager.ExecuteCommand(DeleteAllIndexCommandID, ExecuteContext, connection))
                    {
                        LoadLexems(connection);
                        IDataConnector dataConnector = AppManager.GetDataConnector(DataConnectorID);
                        AppManager.WaitUpdate("Индексирование");
                        int count = 0;
                        // The capacity is only a preallocation estimate of 12 relations per row,
                        // e.g. 500 rows reserve 6000 entries; the list grows past that if needed.
                        List<LexemOfferRelation> relations = new List<LexemOfferRelation>(_rowLIst.Count * 12);
                        for (int i = 0; i < _rowLIst.Count; i++)
                        {
                            AppendRowToIndexList(_rowLIst[i].OfferRowID, _rowLIst[i].NativeName, relations, connection);
                            count++;
                            // Progress is reported every 100 rows. At i = 99 the text reads
                            // "Обработано 100 из N".
                            if (count == 100)
                            {
                                count = 0;
                                AppManager.WaitUpdate($"Обработано {i + 1} из {_rowLIst.Count}");
                            }
                        }

                        count = 0;
                        int lexemCount = 0;
                        AppManager.WaitUpdate("Запись данных");
                        // Lexem and relation inserts share this transaction; if an exception
                        // escapes before Commit, it is disposed uncommitted.
                        transLex = connection.BeginTransaction();
                        foreach (string key in LexemDictionary.Keys)
                        {
                            // Only lexems flagged new are inserted. A failed insert drops that
                            // lexem's relations from the list and reports a message, and the loop
                            // goes on with the next lexem.
                            if (LexemDictionary[key].IsNew)
                            {
                                GingerContext context = new GingerContext();
                                context.Add(FieldLexemID, LexemDictionary[key].LexemID);
                                context.Add(FieldLexemValue, key);

                                if (!AppManager.ExecuteCommand(AppendLexemCommandID, context, connection))
                                {
                                    RemoveRelationFromCache(LexemDictionary[key].LexemID, relations);
                                    AppManager.SendMessage($"Не удалось записать лексему '{key}'.", GetDisplayName());
                                }
                                else
                                {
                                    count++;
                                    lexemCount++;
                                    if (count == 100)
                                    {
                                        count = 0;
                                        AppManager.WaitUpdate($"Добавлено лексем {lexemCount}");
                                    }
                                }
                            }
                        }

                        count = 0;
                        lexemCount = 0;
                        foreach (LexemOfferRelation relation in relations)
                        {
                            // One SQL statement is executed per relation, all on the same
                            // connection.
                            dataConnector.ExecuteSQLText(string.Format(cmdLexOfferFormat, relation.LexemID, relation.OfferRowID, relation.OrderPosition), connection);
                            count++;
                            lexemCount++;
                            if (count == 100)
                            {
                                count = 0;
                                AppManager.WaitUpdate($"Записано связей {lexemCount} из {relations.Count}");
                            }
                        }
                        transLex.Commit();
                        ExecuteResult = true;
                    }
                }
                finally
                {
                    // transLex is still null when the failure happened before BeginTransaction,
                    // hence the null-conditional call.
                    transLex?.Dispose();
                    connection.Close();
                    connection.Dispose();
                }
            }
            AppManager.WaitEnd();
        }

        /// <summary>
        /// Выполняет действие по умолчанию - индексация всех данных
        /// </summary>
        public void Execute()
        {
            // The default action is the full reindex.
            ExecuteAll();
        }
    }
}
