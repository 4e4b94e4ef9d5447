/*
 * Defines all rows of a document in one round trip. Rows get temporary random integer keys and are
 * copied into a DataTable. The table is bulk-posted to the target table, and a define command runs
 * with the partner ID. A result command then refills the same DataTable, and each result record's
 * product code is handed back to the row with the matching key. The after-work command runs only
 * after a successful fill. Update writes a single chosen product back through the update command.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;

namespace RaltaTec
{
    /// <summary>
    /// Реализует определитель, который считывает все строки из текущего документа, передает их в БД, отправкой 
    /// сообщения, результаты обращения читает в таблице результатов и пакетно обновляет
    /// </summary>
    public class BuilkLoadDefiner : DefinerBase ,IDefineVocabulary
    {
        /// <summary>
        /// Column order matters: DefineOffer reads results by position, with column 0 as the int
        /// key and column 3 as the product code.
        /// </summary>
        DataTable PrepareTable(OfferRowTempIDDictinary dct)
        {
            DataTable res =new DataTable("Rows");
            res.Columns.Add("RowIdent", typeof(int));
            res.Columns.Add("NativeID", typeof(string));
            res.Columns.Add("NativeName", typeof(string));
            // ProductID and PartnerID are created without a type, so they accept any code type.
            res.Columns.Add("ProductID");
            res.Columns.Add("PartnerID");
            foreach ( var k in dct.Keys)
            {
                DataRow dr = res.NewRow();
                dr[0] = k;
                dr[1] = dct[k].NativeID;
                dr[2] = dct[k].NativeName;
                dr[3] = dct[k].ProductID;
                dr[4] = dct[k].Document.GetPartnerID();
                res.Rows.Add(dr);
            }
            res.AcceptChanges();
            return res;
        }

        /// <summary>
        /// Коннектор, в таблице которого выполняется первичная загрузка
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        [ConfigDescription("Коннектор должен поддерживать BuilkLoad")]
        public int DataConnectorID { get; set; }
        [Configurable]
        public string TargetTableName { get; set; }
        [Configurable]
        public bool ClearTargetTableBefore { get; set; } = false;
        [Configurable(typeof(ConfigCommand))]
        public int DefineCommandID { get; set; } = 0;
        [Configurable(typeof(ConfigCommand))]
        public int GetResultCommandID { get; set; } = 0;
        [Configurable(typeof(ConfigCommand))]
        public int AfterWorkCommandID { get; set; } = 0;
        [Configurable(typeof(ConfigCommand))]
        public int UpdateCommandID { get; set; } = 0;
        /// <summary>
        /// Performs no configuration checks.
        /// </summary>
        protected override bool Initialize()
        {
            return true;
        }

        public override bool DefineOffer(IOfferDocument doc)
        {
            OfferRowTempIDDictinary dct = new OfferRowTempIDDictinary();
            dct.Load(doc);
            DataTable dt = PrepareTable(dct);
            IDataConnector cn = AppManager.GetDataConnector(DataConnectorID);
            // With no connector, the method returns false before anything is posted.
            if (cn == null) { return false; };
            // The only parameter given to the define, result and after-work commands is PartnerID.
            GingerContext cx = new GingerContext("PartnerID", doc.GetPartnerID());
            // Because of the short-circuit, the define command runs only if the bulk post
            // succeeded.
            if(cn.ExecuteBulkPost(dt, TargetTableName,false, ClearTargetTableBefore)  && AppManager.ExecuteCommand(DefineCommandID, cx))
            {
                // Rows are removed but the columns remain, so FillTable refills the same schema.
                dt.Rows.Clear();
                dt.AcceptChanges();
                if (cn.FillTable(AppManager.ConfigManager.Commands.Find( GetResultCommandID), dt, cx))
                {
                    // The result of the after-work command is not checked.
                    AppManager.ExecuteCommand(AfterWorkCommandID, cx);
                    for(int i = 0;i < dt.Rows.Count; i ++)
                    {
                        // The key column must come back as an int, or the cast fails.
                        int rowIdent = (int)dt.Rows[i][0];
                        // Result records with a key that is not in the dictionary are ignored.
                        if (dct.ContainsKey(rowIdent))
                        {
                            dct[rowIdent].SetProductFromDefiner(dt.Rows[i][3], this);
                        }
                    }
                    DataUtils.EmptyDataTable(dt);
                    dct.Clear();
                    return true;
                }
            }
            // Returned when the post, the define command or the fill fails; the dictionary and
            // table are left as they are.
            return false;
        }
        /// <summary>
        /// Выполняет команду в БД и переключает строку
        /// </summary>
        /// <param name="row">Строка</param>
        /// <param name="newProductID">Код записи</param>
        /// <returns></returns>
        public override bool Update(IOfferRow row, object newProductID)
        {
            // The update command receives the row's article code, name and partner together with
            // the new product code.
            GingerContext cx = new GingerContext();
            cx.Add("NativeID", row.NativeID);
            cx.Add("NativeName", row.NativeName);
            cx.Add("ProductID", newProductID);
            cx.Add("PartnerID", row.Document.GetPartnerID());
            return AppManager.ExecuteCommand(UpdateCommandID, cx);
        }

    }

    /// <summary>
    /// Объект кода для хранения строк ассортимента перед передачей в БД
    /// </summary>
    internal class OfferRowTempIDDictinary : Dictionary<int, IOfferRow>
    {
        /// <summary>
        /// One generator per dictionary, used only for key generation.
        /// </summary>
        Random rnd = new Random();
        private void AddRow(IOfferRow row)
        {
            int key;
            // Keys are drawn until an unused one appears, so they are unique within one Load;
            // Random.Next returns non-negative values.
            do
            {
                key = rnd.Next();
            }
            while (ContainsKey(key));
            Add(key, row);
        }
        public void Load(IOfferDocument doc)
        {
            // Clearing first means keys from an earlier document never mix with the current one.
            this.Clear();
            foreach (var row in doc.Rows)
            {
                AddRow(row);
            }
        }
    }
}
