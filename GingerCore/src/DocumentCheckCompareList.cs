/*
 * Turns data reader rows into per-document rows for the check view and defines that row type.
 * loadDataReader groups rows by document ID, makes each row one item of its document, and appends
 * the documents to the list. It also subscribes the list to each document's CheckedChanged, which
 * reaches OnDocumentCheckedChanged so a derived list can react to checkbox changes. A document's
 * sums are recomputed from its Items on every read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace GingerCore
{
    /// <summary>
    /// List base that holds the row objects; derived classes set AppManager.
    /// </summary>
    public class DocumentCheckCompareList : List<DocumentCheckCompare>
    {
        public GingerAppManager AppManager
        {
            get;
            protected set;
        }
                
        /// <summary>
        /// The document ID, item price and balance price columns are required, and a missing one
        /// throws before any row is read. The other columns are optional and looked up by their
        /// configured names; a negative index means the column is absent.
        /// </summary>
        protected void loadDataReader(IDataReader reader, DocumentCheckCompareConfigQueryComponent cmp)
        {

            int iIDDoc = DataUtils.IndexOfFieldInReader(cmp.ConfigDoc.DocumentIDFieldName, reader);
            if (iIDDoc < 0)
            {
                throw new Exception("Не найдено обязательное поле с идентификатором документа");
            }
            int iItemPrice = DataUtils.IndexOfFieldInReader(cmp.FieldNameItemPrice, reader);
            if (iItemPrice < 0)
            {
                throw new Exception("Не найдено обязательное поле с ценой (суммой)");
            }
            int iBalancePrice = DataUtils.IndexOfFieldInReader(cmp.FieldNameBalancePrice, reader);
            if (iBalancePrice < 0)
            {
                throw new Exception("Не найдно обязательное поле с балансовой ценой (суммой)");
            }

            int iIDDocName = DataUtils.IndexOfFieldInReader(cmp.FieldNameDocumentName, reader);
            int iIDDocDate = DataUtils.IndexOfFieldInReader(cmp.ConfigDoc.DocumentDateFieldName, reader);
            int iIDDocReg = DataUtils.IndexOfFieldInReader(cmp.FieldNameDocumentRegistered, reader);
            int iIDDocExRate = DataUtils.IndexOfFieldInReader(cmp.FieldNameDocumentExRate, reader);
            int iIDDocCheck = DataUtils.IndexOfFieldInReader(cmp.FieldNameIsChecked, reader);
            int iCurrency = DataUtils.IndexOfFieldInReader(cmp.FieldNameCurrency, reader);
            int iItemName = DataUtils.IndexOfFieldInReader(cmp.FieldNameItemName, reader);
            int iItemQuant = DataUtils.IndexOfFieldInReader(cmp.FieldNameItemQuant, reader);

            // Rows of one document need not be adjacent: rows with IDs 7, 8, 7 make two documents,
            // 7 with two items and 8 with one.
            Dictionary<int, DocumentCheckCompare> docDict = new Dictionary<int, DocumentCheckCompare>();
            while (reader.Read())
            {
                int docID = reader.GetInt32(iIDDoc);
                DocumentCheckCompare doc;
                if (docDict.ContainsKey(docID))
                {
                    doc = docDict[docID];
                }
                else
                {
                    doc = new DocumentCheckCompare(this, cmp.ConfigDoc);
                    doc.DocumentID = docID;
                    if (iIDDocDate >= 0)
                    {
                        // A date that cannot be read as a DateTime, such as a database null,
                        // leaves DocDate null, and sortByDate places such documents first.
                        try
                        {
                            doc.DocDate = reader.GetDateTime(iIDDocDate);
                        }
                        catch (InvalidCastException)
                        {
                            doc.DocDate = null;
                        }
                    }
                    // Without a rate column, the rate defaults to 1.
                    if (iIDDocExRate >= 0)
                    {
                        doc.ExRate = reader.GetDecimal(iIDDocExRate);
                    }
                    else
                    {
                        doc.ExRate = 1;
                    }
                    // With a registration column, Selected starts equal to it; without one,
                    // Registered stays null and the document starts selected.
                    if (iIDDocReg >= 0)
                    {
                        doc.Registered = reader.GetBoolean(iIDDocReg);
                        if (doc.Registered.HasValue)
                        {
                            doc.Selected = doc.Registered.Value;
                        }
                    }
                    else
                    {
                        doc.Registered = null;
                        doc.Selected = true;
                    }
                    if (iIDDocName >= 0)
                    {
                        doc._documentCustomName = reader.GetString(iIDDocName);
                    }
                    if (iCurrency >= 0)
                    {
                        doc.CurrencyID = reader.GetInt32(iCurrency);
                    }
                    if (iIDDocCheck >= 0)
                    {
                        doc.IsChecked = reader.GetBoolean(iIDDocCheck);
                    }
                    docDict.Add(docID, doc);
                    // Subscribed only after Selected has been set above, so the initial selection
                    // does not trigger OnDocumentCheckedChanged for each loaded document.
                    doc.CheckedChanged += DocCheckComparer_CheckedChanged;
                }

                string IName;
                // The quantity defaults to 1 without a quantity column; a value that
                // ValueAsInteger cannot convert becomes 0.
                int qty = 1;
                decimal itemPrice = reader.GetDecimal(iItemPrice);
                decimal balancePrice = reader.GetDecimal(iBalancePrice);
                if (iItemName >= 0)
                {
                    IName = reader.GetString(iItemName);
                }
                else
                {
                    IName = string.Empty;
                }
                if (iItemQuant >= 0)
                {
                    qty = ValueUtils.ValueAsInteger(reader.GetValue(iItemQuant), 0);
                }

                // Each reader row yields an item built from its document, name, quantity and both
                // prices.
                DocumentItemCheckCompare item = new DocumentItemCheckCompare(doc, IName, qty, itemPrice, balancePrice);
            }

            // Documents are appended only after the reader is exhausted, so an exception while
            // reading adds nothing from this reader.
            AddRange(docDict.Values);
        }

        /// <summary>
        /// Forwards any document's Selected change to the overridable hook.
        /// </summary>
        private void DocCheckComparer_CheckedChanged(object sender, EventArgs e)
        {
            OnDocumentCheckedChanged();
        }

        /// <summary>
        /// Empty in the base; derived lists override it to react to checkbox changes.
        /// </summary>
        protected virtual void OnDocumentCheckedChanged()
        {
        }
    }

    /// <summary>
    /// One document row: Selected is the editable checkbox, the sums are read from Items each time,
    /// and BalanceBefore and BalanceAfter are set from outside.
    /// </summary>
    public class DocumentCheckCompare
    {
        public event EventHandler CheckedChanged;

        private bool _checked;

        private bool getChecked()
        {
            return _checked;
        }
        /// <summary>
        /// Raises CheckedChanged on every set, even when the value does not change.
        /// </summary>
        private void setChecked(bool value)
        {
            _checked = value;
            if (CheckedChanged != null)
            {
                CheckedChanged(this, new EventArgs());
            }
        }

        [PropertyVisible(false)]
        public DocumentCheckCompareList OwnerList { get; }

        [PropertyDataFieldType(typeof(DataFieldBool))]
        [PropertyDisplayName("Включить")]
        [PropertyDescription("Включить документ в сверку")]
        [PropertyVisible(true)]
        [PropertyEditable(true)]
        public bool Selected
        {
            get
            {
                return getChecked();
            }
            set
            {
                setChecked(value);
            }
        }
                
        private GingerCore.Config.ConfigDocument _configDoc;
        internal string _documentCustomName;
        /// <summary>
        /// Prefers the custom name from the query and falls back to the document config's display
        /// name, then appends № and the ID. For example, a blank custom name, config name X and ID
        /// 42 give "X №42".
        /// </summary>
        private string getDocumentName()
        {
            if (string.IsNullOrWhiteSpace(_documentCustomName))
            {
                return string.Format("{0} №{1}", _configDoc.DisplayName, DocumentID);
            }
            return string.Format("{0} №{1}", _documentCustomName, DocumentID);
        }

        [PropertyDataFieldType(typeof(DataFieldString))]
        [PropertyVisible(true)]
        [PropertyDisplayName("Документ")]
        [PropertyDescription("Название документа и его номер в базе данных")]
        public string DocumentName
        {
            get
            {
                return getDocumentName();
            }
        }

        [PropertyDataFieldType(typeof(DataFieldRowImageDict))]
        [PropertyVisible(true)]
        public int DocumentTypeID
        {
            get
            {
                return _configDoc.ID;
            }
        }

        [PropertyDataFieldType(typeof(DataFieldIntegerDocumentJump))]
        [PropertyVisible(false)]
        public int DocumentID { get; set; }

        [PropertyDataFieldType(typeof(DataFieldDateTime))]
        [PropertyVisible(true)]
        [PropertyDisplayName("Дата")]
        [PropertyDescription("Дата создания документа")]
        [PropertyEditable(false)]
        public DateTime? DocDate { get; set; }

        [PropertyDataFieldType(typeof(DataFieldEntity))]
        [PropertyDisplayName("Валюта")]
        [PropertyDescription("Валюта документа")]
        [PropertyVisible(true)]
        [PropertyEditable(false)]
        public int CurrencyID { get; set; }
        
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyVisible(true)]
        [PropertyDisplayName("Курс")]
        [PropertyDescription("Значение курса для расчета учетной суммы")]
        [PropertyEditable(false)]
        public decimal ExRate { get; set; }

        [PropertyDataFieldType(typeof(DataFieldBool))]
        [PropertyVisible(true)]
        [PropertyDisplayName("Проведение")]
        [PropertyDescription("Отметка о проведении документа (если оно требуется)")]
        [PropertyEditable(false)]
        public bool? Registered { get; set; }

        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Баланс до")]
        [PropertyDescription("Нарастающий итог до операции")]
        [PropertyVisible(true)]
        [PropertyEditable(false)]
        public decimal BalanceBefore { get; set; }

        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма в документе")]
        [PropertyDescription("Сумма документа без учета курса и типа документа")]
        [PropertyVisible(true)]
        [PropertyEditable(false)]
        public decimal Summa
        {
            get
            {
                return getDocumentSumma();
            }
        }

        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма учета")]
        [PropertyDescription("Сумма документа с учетом курса и типа документа")]
        [PropertyVisible(true)]
        [PropertyEditable(false)]
        public decimal Balance
        {
            get
            {
                return getDocumentBalanceSumma();
            }
        }

        /// <summary>
        /// Sum of the items' Summa values; 0 for a document without items.
        /// </summary>
        private decimal getDocumentSumma()
        {
            decimal retVal = 0;
            foreach (DocumentItemCheckCompare item in Items)
            {
                retVal = retVal + item.Summa;
            }
            return retVal;
        }

        /// <summary>
        /// Sum of BalancePrice times Quantaty for each item, with ExRate not read here; items at 10
        /// × 3 and 5 × 2 give 40.
        /// </summary>
        private decimal getDocumentBalanceSumma()
        {
            decimal retVal = 0;
            foreach (DocumentItemCheckCompare item in Items)
            {
                decimal ibal = item.BalancePrice * item.Quantaty;
                retVal = retVal + ibal;
            }
            return retVal;
        }

        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Баланс после")]
        [PropertyDescription("Нарастающий итог после операции")]
        [PropertyVisible(true)]
        [PropertyEditable(false)]
        public decimal BalanceAfter { get; set; }

        [PropertyDataFieldType(typeof(DataFieldBool))]
        [PropertyDisplayName("Уже сверен")]
        [PropertyDescription("Документ уже был сверен с контрагентом")]
        [PropertyVisible(true)]
        [PropertyEditable(false)]
        public bool? IsChecked { get; set; }

        /// <summary>
        /// Filled while loading; both sums read it on every access.
        /// </summary>
        public List<DocumentItemCheckCompare> Items = new List<DocumentItemCheckCompare>();

        /// <summary>
        /// The config must be set, because DocumentTypeID and the name fallback read it without a
        /// null check.
        /// </summary>
        public DocumentCheckCompare(DocumentCheckCompareList ownerList, GingerCore.Config.ConfigDocument config)            
        {
            OwnerList = ownerList;
            _configDoc = config;
        }
    }
}
