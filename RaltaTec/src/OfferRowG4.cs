/*
 * Wraps one data record held as an object array and exposes its cells as offer row values. Column
 * positions are found by matching field names against the service's configured field names. Reset
 * maps names to positions once. IsValid must then run before the native name and price are read,
 * because it parses and caches them. Product assignment goes through SetDefineProduct, which keeps
 * the document's product index in step with the cell and runs configured commands to store the
 * change.
 */
using GingerCore;
using System;

namespace RaltaTec
{
    /// <summary>
    /// Оболочка над записью goods4, для конкретного предложения! Наследники должны обеспечить функцию записи в удаленный источник
    /// </summary>
    public class OfferRowG4 : OfferRowBase
    {
        protected string _nativeProductName;
        protected decimal _nativePrice;
        /// <summary>
        /// The record's cells are addressed by the index fields below; an index of -1 means the
        /// column was not found, and the matching getter then returns a fallback.
        /// </summary>
        protected object[] cells;

        #region Поля индекса

        protected int _rowIDIndex = -1;
        protected int _nativeNameIndex = -1;
        protected int _nativeIDIndex = -1;
        protected int _productIDIndex = -1;
        protected int _nativePriceIndex = -1;
        protected int _priceIndex = -1;
        protected int _barcodeIndex = -1;
        protected int _commentIndex = -1;
        protected int _formattedNativeNameIndex = -1;
        protected int _ignoreIndex = -1;
        protected int _sourceRowIndex = -1;
        protected int _sourceTableIndex = -1;
        protected int _orderColumnIndex = -1;
        protected int _isNewIndex = -1;
        protected int _aromatIDIndex = -1;
        protected int _typeIDIndex = -1;
        protected int _packIDIndex = -1;
        protected int _volumeIndex = -1;
        protected int _detailIndex = -1;

        #endregion
        #region Закрытый конструктор

        /// <summary>
        /// Used only by CloneEmpty; leaves cells null.
        /// </summary>
        private OfferRowG4(IOfferDocument doc):base(doc)
        {

        }

        #endregion

        #region Конструкторы

        public OfferRowG4(IOfferDocument document, object[] values, string [] fieldNames) : base(document)
        {
            // The array is stored, not copied, so later changes to values show through this row.
            cells = values;
            Reset(fieldNames, values);
        }





        #endregion


        #region Методы и свойства

        /// <summary>
        /// Установка полей для быстрого доступа к индексам ячеек с данными
        /// </summary>
        protected virtual bool Reset(string[] fieldNames, Object [] values)
        {
            // With fewer values than names, no index is set and all stay -1, so IsValid later
            // fails on the missing name column.
            if (values.Length < fieldNames.Length) return false;

            for (int i = 0; i < fieldNames.Length; i++)
            {
                // Names compare case-insensitively. Each column matches the first branch whose
                // name equals it, and when a name occurs in several columns the last of them wins.
                if (fieldNames[i].Equals(Document.Service.FieldNameRowID, StringComparison.CurrentCultureIgnoreCase))
                {
                    _rowIDIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameNativeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    _nativeNameIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameNativeID, StringComparison.CurrentCultureIgnoreCase))
                {
                    _nativeIDIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameProductID, StringComparison.CurrentCultureIgnoreCase))
                {
                    _productIDIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameNativePrice, StringComparison.CurrentCultureIgnoreCase))
                {
                    _nativePriceIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNamePrice, StringComparison.CurrentCultureIgnoreCase))
                {
                    _priceIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameBarCode, StringComparison.CurrentCultureIgnoreCase))
                {
                    _barcodeIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameComment, StringComparison.CurrentCultureIgnoreCase))
                {
                    _commentIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameFormattedNativeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    _formattedNativeNameIndex = i;
                }
                else if (fieldNames[i].Equals(OfferServiceBase.DN_IGNORE, StringComparison.CurrentCultureIgnoreCase))
                {
                    _ignoreIndex = i;
                }
                else if (fieldNames[i].Equals(OfferServiceBase.DN_IGNORED, StringComparison.CurrentCultureIgnoreCase))
                {
                    _ignoreIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameSourceOrderColumnIndex, StringComparison.CurrentCultureIgnoreCase))
                {
                    _orderColumnIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameSourceRowIndex, StringComparison.CurrentCultureIgnoreCase))
                {
                    _sourceRowIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameSourceTableIndex, StringComparison.CurrentCultureIgnoreCase))
                {
                    _sourceTableIndex = i;
                }
                else if (fieldNames[i].Equals(Document.Service.FieldNameIsNew, StringComparison.CurrentCultureIgnoreCase))
                {
                    _isNewIndex = i;
                }
            }
            // Returns true even when no column matched; the result reports only the length check.
            return true;
        }

        private Object GetRowIDAsObject()
        {
            if (_rowIDIndex < 0)
            {
                return null;
            }
            return cells[_rowIDIndex];
        }

        public override int GetRowID()
        {
            if (_rowIDIndex < 0)
            {
                return 0;
            }
            // The cell is converted with ValueAsInteger using a fallback of 0, the same value that
            // is returned when there is no row id column.
            return cells[_rowIDIndex].ValueAsInteger(0);
        }

        #endregion

        protected OfferRowG4(OfferRowsCollection rows) : base(rows.Document)
        {

        }

        /// <summary>
        /// Copies the column positions but no cells, so the clone is invalid until SetValues gives
        /// it an array with the same layout.
        /// </summary>
        public OfferRowG4 CloneEmpty()
        {
            OfferRowG4 row = new OfferRowG4(Document);
            row._rowIDIndex = this._rowIDIndex;
            row._nativeNameIndex = this._nativeNameIndex;
            row._nativeIDIndex = this._nativeIDIndex;
            row._productIDIndex = this._productIDIndex;
            row._nativePriceIndex = this._nativePriceIndex;
            row._priceIndex = this._priceIndex;
            row._barcodeIndex = this._barcodeIndex;
            row._commentIndex = this._commentIndex;
            row._formattedNativeNameIndex = this._formattedNativeNameIndex;
            row._ignoreIndex = this._ignoreIndex;
            row._sourceRowIndex = this._sourceRowIndex;
            row._sourceTableIndex = this._sourceTableIndex;
            row._orderColumnIndex = this._orderColumnIndex;
            row._isNewIndex = this._isNewIndex;

            return row;
        }

        /// <summary>
        /// Keeps the current column positions, so the new array must follow the layout they were
        /// built from; the cached name and price change only at the next IsValid.
        /// </summary>
        public void SetValues(Object[] values)
        {
            cells = values;
        }

        public object RowID
        {
            get { return GetRowIDAsObject(); }
        }

        public override bool IsValid()
        {
            if (cells == null)
            {
                return false;
            }

            // Fewer than two cells are rejected before any index is used.
            if (cells.Length < 2)
            {
                return false;
            }

            if (_nativeNameIndex < 0)
            {
                return false;
            }
            // A DBNull cell becomes an empty string here and fails the check below; the name is
            // cached for GetNativeName.
            _nativeProductName = cells[_nativeNameIndex].ToString();
            if (String.IsNullOrWhiteSpace(_nativeProductName))
            {
                return false;
            }

            if (_nativePriceIndex < 0)
            {
                return false;
            }
            // Passes decimal.Zero as the ValueAsDecimal fallback; a missing price column fails
            // validation, but the price cell itself is not checked further.
            _nativePrice = cells[_nativePriceIndex].ValueAsDecimal(decimal.Zero);

            return true;
        }

        protected override string GetBarCode()
        {
            if (_barcodeIndex < 0)
            {
                return String.Empty; ;
            }
            // Returns the cell's text; a DBNull cell gives an empty string, like a missing column.
            return cells[_barcodeIndex].ToString();
        }

        protected override String GetComment()
        {
            if (_commentIndex < 0)
            {
                return String.Empty; ;
            }
            return cells[_commentIndex].ToString();
        }

        protected override String GetNativeID()
        {
            if (_nativeIDIndex < 0)
            {
                return String.Empty; ;
            }
            return cells[_nativeIDIndex].ToString();
        }

        protected override string GetNativeName()
        {
            // Null until IsValid has run, and afterwards the value cached then, even if the cells
            // have changed since.
            return _nativeProductName;
        }


        protected override decimal GetNativePrice()
        {
            // Zero until IsValid or SetNativePrice has run; SetNativePrice changes only this
            // cached value, not the cell.
            return _nativePrice;
        }

        protected override void SetNativePrice(decimal value)
        {
            _nativePrice = value;
        }

        protected override object GetProductID()
        {
            if (_productIDIndex < 0)
            {
                return base.GetProductID();
            }

            // Returns the cell as text, so a product id stored as 27 reads back as "27".
            return cells[_productIDIndex].ToString();
        }


        protected override int GetSourceRowIndex()
        {
            if (_sourceRowIndex < 0)
            {
                return -1;
            }
            // -1 means unknown, for the source row, the source table and the order column alike.
            return cells[_sourceRowIndex].ValueAsInteger(-1);
        }

        protected override int GetSourceTableIndex()
        {
            if (_sourceTableIndex < 0)
            {
                return -1;
            }
            return cells[_sourceTableIndex].ValueAsInteger(-1);
        }

        protected override int GetOrderColumnIndex()
        {
            if (_orderColumnIndex < 0)
            {
                return -1;
            }
            return cells[_orderColumnIndex].ValueAsInteger(-1);
        }


        protected override bool GetIsNew()
        {
            if (_isNewIndex < 0)
            {
                return false;
            }
            return cells[_isNewIndex].ValueAsBool(false);
        }

        /// <summary>
        /// A row counts as defined only when its product cell holds something other than null,
        /// DBNull or the text "0"; SetProductID stores 0 for null, which therefore reads as not
        /// defined.
        /// </summary>
        protected override bool GetDefined()
        {
            if (_productIDIndex < 0)
            {
                return false;
            }

            Object obj = cells[_productIDIndex];

            if (obj == null)
            {
                return false;
            }

            if (obj.Equals(DBNull.Value))
            {
                return false;
            }

            if (obj.ToString().Equals("0"))
            {
                return false;
            }

            return true;
        }


        public override bool SetDefineProduct(Object productID)
        {

            // Only OfferServiceDB carries the command ids used below; other services get an error
            // message and no change.
            if ((this.Document.Service as OfferServiceDB) == null)
            {
                Document.AppManager.SendMessage("Only OfferServiceDB supported", Document.GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            // The row's current product key leaves the document index first; every failure path
            // below puts it back, and only a successful definition adds the new key.
            if (this.Defined)
            {
                Document.Rows.IndexProductID.RemoveKey(this.ProductID.ToString(), this);
            }

            bool removePId = false;

            // Null and "0" both mean clearing the product.
            if (productID == null)
            {
                removePId = true;
            }
            else if (productID.ToString().Equals("0"))
            {
                removePId = true;
            }


            // Clearing uses its own command when one is configured; on success the cell gets the
            // given null or "0", and the row stays out of the index because it is no longer
            // defined.
            if (removePId && (this.Document.Service as OfferServiceDB).SetOfferRowNotDefineCommandID != 0)
            {
                GingerContext ct = new GingerContext("RowID", this.RowID);
                if (!Document.AppManager.ExecuteCommand((this.Document.Service as OfferServiceDB).SetOfferRowNotDefineCommandID, ct))
                {
                    // The cell still holds the old product, so Defined and ProductID here refer to
                    // the old key being restored.
                    if (this.Defined)
                    {
                        Document.Rows.IndexProductID.AddKey(this.ProductID.ToString(), this);
                    }
                    return false;
                }
                else
                {
                    cells[_productIDIndex] = productID;
                }
                return true;
            }

            // Otherwise the define command is looked up by id in the configuration and run through
            // its data connector, with RowID and ProductID in the context.
            GingerCore.Config.ConfigCommand cfc;
            cfc = (this.Document.Service as OfferServiceDB).AppManager.ConfigManager.Commands.Find((this.Document.Service as OfferServiceDB).SetOfferRowDefineProductCommandID);
            if (cfc == null)
            {
                Document.AppManager.SendMessage("Command for define offer row with ID = "
                    + (this.Document.Service as OfferServiceDB).SetOfferRowDefineProductCommandID.ToString()
                    + " not found", Document.GetDisplayName(), MessageLevel.Error, false, false);
                if (this.Defined)
                {
                    Document.Rows.IndexProductID.AddKey(this.ProductID.ToString(), this);
                }
                return false;
            }

            GingerContext ctx;
            ctx = new GingerContext("RowID", this.RowID);

            ctx.Add("ProductID", productID);

            if (!Document.AppManager.GetDataConnector(cfc.DataConnectorID).ExecuteCommand(cfc, ctx, false))
            {
                if (this.Defined)
                {
                    Document.Rows.IndexProductID.AddKey(this.ProductID.ToString(), this);
                }
                return false;
            }

            // Example: a row with product "15" given 27 leaves the index under "15", the command
            // runs, the cell becomes 27 and the row is indexed under "27"; had the command failed,
            // the row would be back under "15".
            cells[_productIDIndex] = productID;
            if (this.Defined)
            {
                Document.Rows.IndexProductID.AddKey(this.ProductID.ToString(), this);
            }

            return true;
        }

        protected override bool GetIgnored()
        {
            if (_ignoreIndex < 0)
            {
                return false;
            }

            return cells[_ignoreIndex].ValueAsBool(false);
        }

        /// <summary>
        /// Writes only the in-memory cell, and returns false when there is no ignore column.
        /// </summary>
        public override bool SetIgnored(bool value)
        {
            if (_ignoreIndex >= 0)
            {
                cells[_ignoreIndex] = value;
                return true;
            }

            return false;
        }

        protected override Boolean SetProductID(Object productID)
        {
            // Assumes a product id column exists; null is stored as 0, which GetDefined treats as
            // not defined. The document's product index is not touched here.
            if (productID == null)
            {
                cells[_productIDIndex] = 0;
            }
            else
            {
                cells[_productIDIndex] = productID;
            }

            return true;
        }
    }
}
