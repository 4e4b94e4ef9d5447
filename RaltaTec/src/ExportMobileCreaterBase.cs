/*
 * Builds an in-memory DataSet of price offers for a mobile client, then either returns it as a
 * preview or passes it to a file connector that writes a database. CreateExportDataSet defines the
 * empty schema, and the Load methods fill it in a fixed order: document heads, offer rows with
 * their lowercased lexems, synonym strings from the service engine, then a name/value table of
 * settings. The offer service must be assigned through Service before either entry point runs,
 * because both schema creation and row loading read it. CreatePreview and CreateDB share the same
 * build sequence, and CreateDB then finds the connector type and its static method by reflection
 * at run time.
 */
using System.Data;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

using GingerCore;

namespace RaltaTec
{
    public class ExportMobileCreaterBase
    {
        /// <summary>
        /// Backing field of Service, read by CreateExportDataSet, LoadRows and LoadSynonims, so it
        /// must be non-null before CreatePreview or CreateDB runs.
        /// </summary>
        protected IOfferService _offerService;
        /// <summary>
        /// Multiplier applied to every exported price in LoadRows; as a decimal field it starts at
        /// 0, so unless it is assigned every exported price comes out as 0.
        /// </summary>
        protected decimal _exrate;
        /// <summary>
        /// Chooses SalePrice or Price in LoadRows, and also decides whether markups are applied
        /// after or before the exchange rate.
        /// </summary>
        protected bool _useSalePrice;

        /// <summary>
        /// Head table: LoadHeads writes one row per exported document, keyed by DocID.
        /// </summary>
        protected static string TABLE_HEADS_NAME = "price_head";
        protected static string HEAD_DOCID = "DocID"; //dec
        protected static string HEAD_DOCDATE = "DocDate";//--
        protected static string HEAD_PARTNERID = "PartnerID"; //dec
        protected static string HEAD_PARTNERNAME = "PartnerName";//--
        protected static string HEAD_PARTNER_MAIL = "PartnerMail"; //--

        /// <summary>
        /// Row table; its DocID column has the same name as the head table's DocID and holds the
        /// owning document's ID, which is how a row points to its head.
        /// </summary>
        protected static string TABLE_ROWS_NAME = "price_rows";
        protected static string ROW_ID = "RowID"; //dec
        protected static string ROW_DOCID = "DocID"; //dec
        protected static string ROW_NATIVE_ID = "NativeID"; //--
        protected static string ROW_NATIVE_NAME = "NativeName"; //--
        protected static string ROW_FORMATTED_NAME = "FormattedNativeName"; //--
        protected static string ROW_PRODUCT_ID = "ProductID"; //dec
        protected static string ROW_PRICE = "Price"; //dec
        protected static string ROW_QUANT = "Qty"; //dec
        protected static string ROW_COMMENT = "Comment"; //--

        /// <summary>
        /// Single-column table filled by LoadSynonims, one row per synonym string.
        /// </summary>
        protected static string TABLE_SYNONIMS = "synonim_sys";
        protected static string SYN_VALUE = "synonimtranslation";

        /// <summary>
        /// Distinct lexems collected by LoadRows; the only column is also the primary key.
        /// </summary>
        protected static string TABLE_LEXEMS = "synonims";
        protected static string LEXEM_VALUE = "SynonimLex";

        /// <summary>
        /// Name/value settings table; CreateExportDataSet declares these columns with literal
        /// strings, so these constants must keep the same text or LoadProperties would address
        /// columns that do not exist.
        /// </summary>
        protected static string TABLE_PROPERTIES = "config";
        protected static string PROPERTY_NAME = "propname";
        protected static string PROPERTY_VALUE = "propvalue";

        /// <summary>
        /// Lexem index: each distinct token gets an integer ID, and the relation table links that
        /// ID to a row ID and the token's position in the name. Only LoadLexemIndex fills these two
        /// tables.
        /// </summary>
        protected static string LEXEM_INDEX_TABLE = "Lexems";
        protected static string LEXEM_INDEX_LEXEM_ID = "LexemID"; //dec
        protected static string LEXEM_INDEX_LEXEM_VALUE = "Lexem"; //--

        protected static string LEXEM_OFFER_RELATION_TABLE = "LexemOfferRelations";
        protected static string LEXEM_OFFER_RELATION_ID = "LexemOfferRelationID"; //dec autoincrement
        protected static string LEXEM_OFFER_RELATOIN_LEXEM_ID = "LexemID"; //dec
        protected static string LEXEM_OFFER_RELATION_OFFER_ROW_ID = "OfferRowID"; //dec
        protected static string LEXEM_OFFER_RELATION_LEXEM_POSITION = "LexemPosition"; //dec

        //Behaviour

        [UserProperty(true), PropertyDisplayName("Заголовок"), PropertyDescription("Текст для заголовка в верхней части")]
        [DBReflected]
        public string SiteCaption { get; set; }

        /// <summary>
        /// When non-blank, each partner name in the head table becomes string.Format of this
        /// template with the partner ID; blank or whitespace keeps the real name.
        /// </summary>
        [UserProperty(true), PropertyDisplayName("Шаблон имени поставщика"),
        PropertyDescription("Чтобы показывать имя поставщика оставьте поле ПУСТЫМ. Пример для скрытия 'Поставщик {0}', где {0} будет код поставщика в программе.")]
        public string PartnerNameFormat { get; set; }

        /// <summary>
        /// Serialized markup list parsed by SelfOfferAverageList in LoadRows; if parsing throws,
        /// LoadRows reports the error and adds no rows.
        /// </summary>
        [UserProperty(true), PropertyDisplayName("Наценки")]
        [PropertyDescription("Наценки применяемые для расчета выгружаемых цен в зависимости от цены в прайс-листе")]
        [PropertyDefaultValue("")]
        [PropertyStringEditorType("PMLibWinForms.FormAverageListEditor")]
        [PropertyValueFormatterType(typeof(SelfOfferAverageListFormatter))]
        public string Averages { get; set; }

        /// <summary>
        /// Creates the empty seven-table schema. Only the row ID column depends on the offer
        /// service. Primary keys make DataTable reject duplicates, so a second head with the same
        /// DocID or a second row with the same RowID throws a ConstraintException on Rows.Add.
        /// </summary>
        private DataSet CreateExportDataSet()
        {
            DataSet exportData = new DataSet("ZenlaToMobile");
            DataTable tableHeads = new DataTable(TABLE_HEADS_NAME);
            tableHeads.Columns.Add(HEAD_DOCID, typeof(int));
            tableHeads.Columns.Add(HEAD_DOCDATE, typeof(string));
            tableHeads.Columns.Add(HEAD_PARTNERID, typeof(int));
            tableHeads.Columns.Add(HEAD_PARTNERNAME, typeof(string));
            tableHeads.Columns.Add(HEAD_PARTNER_MAIL, typeof(string));
            tableHeads.PrimaryKey = new DataColumn[] { tableHeads.Columns[HEAD_DOCID] };
            exportData.Tables.Add(tableHeads);

            DataTable tableRows = new DataTable(TABLE_ROWS_NAME);
            DataColumn rowID = tableRows.Columns.Add(ROW_ID, typeof(int));
            // When the service supplies its own row IDs, LoadRows writes them; otherwise this
            // column numbers rows 1, 2, 3 in the order they are added.
            if (!_offerService.OfferRowsHaveID)
            {
                rowID.AutoIncrement = true;
                rowID.AutoIncrementSeed = 1;
                rowID.AutoIncrementStep = 1;
            }
            tableRows.Columns.Add(ROW_DOCID, typeof(int));
            tableRows.Columns.Add(ROW_NATIVE_ID, typeof(string));
            tableRows.Columns.Add(ROW_NATIVE_NAME, typeof(string));
            tableRows.Columns.Add(ROW_FORMATTED_NAME, typeof(string));
            tableRows.Columns.Add(ROW_PRODUCT_ID, typeof(int)).DefaultValue = 0;
            tableRows.Columns.Add(ROW_PRICE, typeof(decimal));
            tableRows.Columns.Add(ROW_QUANT, typeof(int)).DefaultValue = 0;
            tableRows.Columns.Add(ROW_COMMENT, typeof(string));

            tableRows.PrimaryKey = new DataColumn[] { rowID };
            exportData.Tables.Add(tableRows);

            DataTable tableSyn = new DataTable(TABLE_SYNONIMS);
            tableSyn.Columns.Add(SYN_VALUE, typeof(string));
            exportData.Tables.Add(tableSyn);

            DataTable tableNames = new DataTable(TABLE_LEXEMS);
            tableNames.Columns.Add(LEXEM_VALUE, typeof(string));
            tableNames.PrimaryKey = new DataColumn[] { tableNames.Columns[0] };
            exportData.Tables.Add(tableNames);

            DataTable tableProps = new DataTable(TABLE_PROPERTIES);
            tableProps.Columns.Add("propname", typeof(string));
            tableProps.Columns.Add("propvalue", typeof(string));
            tableProps.PrimaryKey = new DataColumn[] { tableProps.Columns[0] };
            exportData.Tables.Add(tableProps);

            //Индекс лексем
            DataTable lexems = new DataTable(LEXEM_INDEX_TABLE);
            lexems.Columns.Add(LEXEM_INDEX_LEXEM_ID, typeof(int));
            lexems.Columns.Add(LEXEM_INDEX_LEXEM_VALUE, typeof(string));
            lexems.PrimaryKey = new DataColumn[] { lexems.Columns[0] };
            exportData.Tables.Add(lexems);

            DataTable lexemRelations = new DataTable(LEXEM_OFFER_RELATION_TABLE);
            DataColumn relationID = lexemRelations.Columns.Add(LEXEM_OFFER_RELATION_ID, typeof(int));
            // Relation IDs are always generated here, starting at 1 and stepping by 1.
            relationID.AutoIncrement = true;
            relationID.AutoIncrementSeed = 1;
            relationID.AutoIncrementStep = 1;
            lexemRelations.Columns.Add(LEXEM_OFFER_RELATOIN_LEXEM_ID, typeof(int));
            lexemRelations.Columns.Add(LEXEM_OFFER_RELATION_OFFER_ROW_ID, typeof(int));
            lexemRelations.Columns.Add(LEXEM_OFFER_RELATION_LEXEM_POSITION, typeof(int));
            lexemRelations.PrimaryKey = new DataColumn[] { relationID };
            exportData.Tables.Add(lexemRelations);

            return exportData;
        }

        #region Preview
        /// <summary>
        /// Builds the export data without writing it anywhere. Properties marked DBReflected are
        /// gathered into a context, merged with the optional caller context, and written as config
        /// rows.
        /// </summary>
        public DataSet CreatePreview(GingerContext propContext = null)
        {
            // Only bit 1 of mask is tested; when it is set, LoadLexemIndex also fills the index
            // and relation tables.
            int mask = 0;
            //8-bit lexem mask 
            //value 0 - old style integer lexems
            //value 1 - using lexem index tables

            GingerContext settingsContext = ReflectionUtils.GetPropertiesContext(this, typeof(DBReflectedAttribute));
            if (propContext is not null)
                settingsContext.Join(propContext, true);
            // Order matters: every Load step needs the schema, and LoadLexemIndex reads the RowID
            // and NativeName values that LoadRows writes.
            DataSet exportData = CreateExportDataSet();

            IOfferDocument[] listToSave = GetOfferDocumentsToExport();
            LoadHeads(exportData, listToSave);
            LoadRows(exportData, listToSave);
            LoadSynonims(exportData);
            LoadProperties(exportData, settingsContext);
            if ((mask & 1) != 0)
            {
                LoadLexemIndex(exportData);
            }
            // Marks every added row as unchanged, so the returned set carries no pending changes.
            exportData.AcceptChanges();
            return exportData;
        }

        /// <summary>
        /// Subclasses can override this to limit which documents are exported; the base version
        /// returns every document from the service.
        /// </summary>
        protected virtual IOfferDocument[] GetOfferDocumentsToExport()
        {
            return _offerService.OfferDocuments.ToArray();
        }

        /// <summary>
        /// Writes one head row per document, with the date stored as text in yyyy-MM-dd form.
        /// Example with a template: "Supplier {0}" and partner ID 42 give the name "Supplier 42".
        /// </summary>
        protected virtual void LoadHeads(DataSet ds, IOfferDocument[] documents)
        {
            bool noNameFormat = string.IsNullOrWhiteSpace(PartnerNameFormat);
            DataTable headTable = ds.Tables[TABLE_HEADS_NAME];
            for (int i = 0; i < documents.Length; i++)
            {
                DataRow row = headTable.NewRow();
                row[HEAD_DOCID] = documents[i].DocumentID;
                row[HEAD_DOCDATE] = documents[i].DocumentDate.ToString("yyyy-MM-dd");
                row[HEAD_PARTNERID] = documents[i].GetPartnerID();
                if (noNameFormat)
                {
                    row[HEAD_PARTNERNAME] = documents[i].PartnerName;
                }
                else
                {
                    row[HEAD_PARTNERNAME] = string.Format(PartnerNameFormat, documents[i].GetPartnerID());
                }
                row[HEAD_PARTNER_MAIL] = documents[i].GetOrderMail();
                headTable.Rows.Add(row);
            }
        }
        /// <summary>
        /// Fills the row table and the distinct lexem table. The documents it walks come from
        /// GetOfferDocumentsToExport, not from the documents argument.
        /// </summary>
        protected virtual void LoadRows(DataSet ds, IOfferDocument[] documents)
        {
            bool haveID = _offerService.OfferRowsHaveID;
            DataTable rowsTable = ds.Tables[TABLE_ROWS_NAME];
            DataTable lexemsTable = ds.Tables[TABLE_LEXEMS];
            // Case-insensitive sorted set, so "Milk" and "milk" count once and lexems are written
            // in sorted order.
            SortedSet<string> allLexems = new SortedSet<string>(System.StringComparer.InvariantCultureIgnoreCase);
            bool useAverages = false;
            SelfOfferAverageList averages = null;
            // Blank Averages leaves useAverages false, so prices are only scaled by the rate. A
            // parse error sends a failure message and returns before any row is added.
            if (!string.IsNullOrWhiteSpace(Averages))
            {
                try
                {
                    averages = new SelfOfferAverageList();
                    averages.FromSerializeString(Averages);
                    // Markups apply only if the parsed list reports that it has any.
                    useAverages = averages.HaveAverages();
                }
                catch (System.Exception ex)
                {
                    Service.AppManager.SendMessage("Ошибка чтения наценок. " + ex.Message, Service.GetDisplayName(), MessageLevel.Failure, false, false);
                    return;
                }
            }

            foreach (IOfferDocument document in GetOfferDocumentsToExport())
            {
                // Per-document settings choose whether the exported name comes from the linked
                // product or from the offer's own name; either one is lowercased.
                ExportMobileOfferSettings docSettings = document.GetExportMobileSettings();
                decimal price;
                for (int rowIndex = 0; rowIndex < document.Rows.Count; rowIndex++)
                {
                    DataRow row = rowsTable.NewRow();
                    // Without service IDs the column is left for its auto-increment value.
                    if (haveID)
                    {
                        row[ROW_ID] = document.Rows[rowIndex].GetRowID();
                    }
                    row[ROW_DOCID] = document.DocumentID;
                    row[ROW_NATIVE_ID] = document.Rows[rowIndex].NativeID;
                    if (docSettings.UseProductName)
                    {
                        row[ROW_NATIVE_NAME] = document.Rows[rowIndex].GetProductName().ToLower();
                    }
                    else
                    {
                        row[ROW_NATIVE_NAME] = document.Rows[rowIndex].NativeName.ToLower();
                    }

                    // Example: lexems "Milk", "2", "%" give "_milk_2_%_"; "milk" and "2" go into
                    // the lexem set, while "%" (one character, neither letter nor digit) appears
                    // only in the formatted name.
                    string[] lexems = document.Rows[rowIndex].GetLexems(false);
                    StringBuilder formattedName = new StringBuilder();
                    formattedName.Append("_");
                    for (int i = 0; i < lexems.Length; i++)
                    {
                        string l = lexems[i].ToLower();
                        formattedName.Append(l);
                        formattedName.Append("_");
                        //Если лексема не односимвольная не-буквенно-цифровая
                        if ((l.Length != 1) || (char.IsLetterOrDigit(l[0])))
                        {
                            if (!allLexems.Contains(l))
                                allLexems.Add(l);
                        }
                    }
                    row[ROW_FORMATTED_NAME] = formattedName.ToString();
                    row[ROW_PRODUCT_ID] = document.Rows[rowIndex].ProductID;
                    // The two paths order steps differently. With the sale price, SalePrice 10 at
                    // rate 2 becomes 20 and the markup is computed from 20. Otherwise, Price 10
                    // gets the markup first and the result is multiplied by 2.
                    if (_useSalePrice)
                    {
                        price = document.Rows[rowIndex].SalePrice * _exrate;
                        if (useAverages)
                        {
                            price = averages.Calculate(price);
                        }
                    }
                    else
                    {
                        price = document.Rows[rowIndex].Price;
                        if (useAverages)
                        {
                            price = averages.Calculate(price);
                        }
                        price = price * _exrate;
                    }
                    row[ROW_PRICE] = price;
                    // Quantity starts at 0 and the comment empty for every row.
                    row[ROW_QUANT] = 0;
                    row[ROW_COMMENT] = string.Empty;
                    rowsTable.Rows.Add(row);
                }
            }

            // Writes the distinct lexems in sorted order; any exception from adding a row is
            // ignored and the loop moves on to the next lexem.
            foreach (string lexem in allLexems)
            {

                DataRow lexemRow = lexemsTable.NewRow();
                lexemRow[0] = lexem;
                try
                {
                    lexemsTable.Rows.Add(lexemRow);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Adds one row for each synonym string the engine exports when called with true.
        /// </summary>
        private void LoadSynonims(DataSet ds)
        {
            foreach (string syn in _offerService.Engine.ExportSysnonimStrings(true))
            {
                DataRow newRow = ds.Tables[TABLE_SYNONIMS].NewRow();
                newRow[0] = syn;
                ds.Tables[TABLE_SYNONIMS].Rows.Add(newRow);
            }
        }

        /// <summary>
        /// A null context leaves the table empty; otherwise one row is added per key, with its
        /// value read through GetStringOrEmpty.
        /// </summary>
        private void LoadProperties(DataSet ds, GingerContext context)
        {
            if (context is null)
                return;
            DataTable propTable = ds.Tables[TABLE_PROPERTIES];
            foreach (string key in context.Keys)
            {
                DataRow row = propTable.NewRow();
                row[PROPERTY_NAME] = key;
                row[PROPERTY_VALUE] = context.GetStringOrEmpty(key);
                propTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Handles each row with a non-blank name and a row ID of 0 or more (the ID falls back to
        /// -1 when it can't be read). It uppercases and tokenizes the name, gives each new token a
        /// random integer ID in the index, and adds a relation row for every token occurrence with
        /// its zero-based position. Example: "red apple red" gives index entries RED and APPLE and
        /// relations at positions 0, 1 and 2, with RED's ID at 0 and 2.
        /// </summary>
        private void LoadLexemIndex(DataSet ds)
        {
            //Новая версия экспорта
            //8-bit support
            System.Random random = new System.Random();
            //Выделение лексем
            char[] delims = GingerCore.StringUtils.TokenizeDelimeters();
            Dictionary<string, int> indexedLexems = new Dictionary<string, int>(System.StringComparer.CurrentCultureIgnoreCase);
            for (int i = 0; i < ds.Tables[TABLE_ROWS_NAME].Rows.Count; i++)
            {
                string nativeName = ValueUtils.ValueToString(ds.Tables[TABLE_ROWS_NAME].Rows[i][ROW_NATIVE_NAME]);
                int rowID = ValueUtils.ValueAsInteger(ds.Tables[TABLE_ROWS_NAME].Rows[i][ROW_ID], -1);
                if ((!string.IsNullOrWhiteSpace(nativeName)) && (rowID >= 0))
                {
                    string[] lexems = GingerCore.StringUtils.Tokenize(nativeName.ToUpper(), delims);
                    for (int lexemID = 0; lexemID < lexems.Length; lexemID++)
                    {
                        //Лексема может уже присутствовать в таблице, тогда есть поайдишка ее ID

                        int lexemAssociatedID = -1;
                        if (!indexedLexems.ContainsKey(lexems[lexemID]))
                        {
                            lexemAssociatedID = random.Next();
                            indexedLexems.Add(lexems[lexemID], lexemAssociatedID);
                            DataRow indexRow = ds.Tables[LEXEM_INDEX_TABLE].NewRow();
                            indexRow[LEXEM_INDEX_LEXEM_ID] = lexemAssociatedID;
                            indexRow[LEXEM_INDEX_LEXEM_VALUE] = lexems[lexemID];
                            ds.Tables[LEXEM_INDEX_TABLE].Rows.Add(indexRow) ;
                        }
                        else
                        {
                            lexemAssociatedID = indexedLexems[lexems[lexemID]];
                        }

                        //Добавлем строку связи
                        DataRow relationRow = ds.Tables[LEXEM_OFFER_RELATION_TABLE].NewRow();
                        relationRow[LEXEM_OFFER_RELATOIN_LEXEM_ID] = lexemAssociatedID;
                        relationRow[LEXEM_OFFER_RELATION_OFFER_ROW_ID] = rowID;
                        relationRow[LEXEM_OFFER_RELATION_LEXEM_POSITION] = lexemID;
                        ds.Tables[LEXEM_OFFER_RELATION_TABLE].Rows.Add(relationRow);
                    }
                }
            }
        }

        /// <summary>
        /// Offer service that supplies the documents, the row ID mode, synonyms and the message
        /// sink; assign it before building an export.
        /// </summary>
        public IOfferService Service
        {
            get
            {
                return _offerService;
            }
            set
            {
                _offerService = value;
            }
        }
        #endregion
        #region For saving

        /// <summary>
        /// Resets errorHandler to success, then builds the same data set as CreatePreview. Returns
        /// false with a reason in errorHandler when the connector type or method is not found, and
        /// otherwise true only if the connector's method returns true.
        /// </summary>
        public bool CreateDB(string fileName, ErrorMessageHandler errorHandler, GingerContext propContext = null)
        {
            bool result = false;
            errorHandler.SetError(string.Empty, MessageLevel.Success);
            int mask = 0;
            //8-bit lexem mask 
            //value 0 - old style integer lexems
            //value 1 - using lexem index tables

            GingerContext settingsContext = ReflectionUtils.GetPropertiesContext(this, typeof(DBReflectedAttribute));
            if (propContext is not null)
                settingsContext.Join(propContext, true);
            DataSet exportData = CreateExportDataSet();

            IOfferDocument[] listToSave = GetOfferDocumentsToExport();
            LoadHeads(exportData, listToSave);
            LoadRows(exportData, listToSave);
            LoadSynonims(exportData);
            LoadProperties(exportData, settingsContext);
            if ((mask & 1) != 0)
            {
                LoadLexemIndex(exportData);
            }
            exportData.AcceptChanges();

            // The connector class is looked up by name through the application factory at run
            // time; a null type ends the export with a failure.
            System.Type connectorType = Service.AppManager.Factory.CreateType("DataConnectorFile.DataConnectorLite", null);
            if (connectorType is null)
            {
                errorHandler.SetError("Не удлось загрузить класс коннектора", MessageLevel.Failure);
                return false;
            }

            // GetMethod finds a public method by this exact name. Invoke passes null as the
            // target, so the method must be static and take the file name, data set and error
            // handler.
            MethodInfo connectorMethod = connectorType.GetMethod("CreatDB");
            if (connectorMethod is null)
            {
                errorHandler.SetError("Метод 'CreateDB' не найден", MessageLevel.Failure);
                return false;
            }

            // Equals(true) succeeds only for a boxed boolean true; any other return value leaves
            // result false.
            if (connectorMethod.Invoke(null, new object[] { fileName, exportData, errorHandler }).Equals(true))
            {
                result = true;
            }

            return result;
        }

        #endregion
    }
}
