/*
 * Copies one offer row's values out of a DataRow when the row is built, and later answers the base
 * class's getters from those copies rather than from the row. ResetSource records where the row
 * came from, then walks the mapper's column list and, for each column that has a source, reads the
 * value with the matching reader on the mapper. Custom columns go into the base class's
 * _additionalValues under their InternalMappingID. The only value changed after construction is
 * the product ID, apart from the price setter.
 */
using System;
using System.Data;
using GingerCore;

namespace RaltaTec
{
  public class OfferRowData : OfferRowBase
  {
    private string _barCode;
    private string _nativeID;
    private string _nativeName;
    private decimal _nativePrice;
    private string _comment;

    /// <summary>
    /// Source position kept for the Get…Index and name overrides.
    /// </summary>
    private int _rowIndex, _tableIndex;
    private string _tableName;
    private int _columnOrderIndex;

    /// <summary>
    /// The same path serves all four constructors, so a row built from a document or from a
    /// collection reads identical fields.
    /// </summary>
    private void ResetSource(DataRow row, OfferSourceColumnMapper mapper)
    {
      DataTable tbl = row.Table;
      // DataRowCollection.IndexOf searches the table linearly and gives -1 for a row not in that
      // table's Rows.
      _rowIndex = tbl.Rows.IndexOf(row);
      _tableIndex = mapper.SourceTableIndex;
      _tableName = tbl.TableName;
      _columnOrderIndex = mapper.ColumnOrderIndex;
      for (int i = 0; i < mapper.InfoList.Count; i++)
      {
        // Columns without a source are skipped, so their fields stay null, or 0 for the price.
        if (mapper.InfoList[i].HaveSource())
        {
          if (mapper.InfoList[i].ColumnType == OfferColumnType.nativeID)
            _nativeID = mapper.NativeID.GetNativeID(row);
          else if (mapper.InfoList[i].ColumnType == OfferColumnType.barCode)
            _barCode = mapper.BarCode.GetBarCode(row);
          else if (mapper.InfoList[i].ColumnType == OfferColumnType.nativeName)
            _nativeName = mapper.NativeName.GetNativeName(row).Trim();
          else if (mapper.InfoList[i].ColumnType == OfferColumnType.nativePrice)
            _nativePrice = mapper.NativePrice.GetPrice(row);
          else if (mapper.InfoList[i].ColumnType == OfferColumnType.comment)
            _comment = mapper.Comment.GetComment(row);
          else if(mapper.InfoList[i].ColumnType == OfferColumnType.custom)
          {
            OfferColumnInfoCustom ocic = (OfferColumnInfoCustom)mapper.InfoList[i];
            _additionalValues.Add(ocic.Config.InternalMappingID, ocic.GetStringValue(row));
          }

        }
      }
    }

    /// <summary>
    /// Without an explicit mapper, the document's Mapper is used; a null row is rejected before any
    /// field is set.
    /// </summary>
    public OfferRowData(IOfferDocument document, DataRow rowBase):base(document)
    {
      if (rowBase == null)
        throw new Exception("Source row is null");
      ResetSource(rowBase, document.Mapper);
    }

    public OfferRowData(IOfferDocument document, DataRow rowBase, OfferSourceColumnMapper mapper)
      : base(document)
    {
      if (rowBase == null)
        throw new Exception("Source row is null");
      ResetSource(rowBase, mapper);
    }

    /// <summary>
    /// Collection-based overloads pass the collection to the base; the mapperless one takes the
    /// mapper from collection.Document.
    /// </summary>
    public OfferRowData(OfferRowsCollection collection, DataRow rowBase, OfferSourceColumnMapper mapper)
      : base(collection)
    {
      if (rowBase == null)
          throw new Exception("Source row is null");
      ResetSource(rowBase, mapper);
    }

    public OfferRowData(OfferRowsCollection collection, DataRow rowBase)
      : base(collection)
    {
      if (rowBase == null)
        throw new Exception("Source row is null");
      ResetSource(rowBase, collection.Document.Mapper);
    }

    protected override string GetBarCode()
    {
      return _barCode;
    }


    protected override string GetNativeID()
    {
      return _nativeID;
    }

    protected override string GetNativeName()
    {
      return _nativeName;
    }

    protected override decimal GetNativePrice()
    {
      return _nativePrice;
    }

    protected override void SetNativePrice(decimal value)
    {
      _nativePrice = value;
    }

    protected override string GetComment()
    {
      return _comment;
    }

    /// <summary>
    /// Stays 0 until SetProductID is called; GetProductID returns it boxed as an object.
    /// </summary>
    private int _productID;

    protected override object GetProductID()
    {
      return _productID;
    }

    /// <summary>
    /// A row counts only with a non-empty name and a price other than exactly zero; negative prices
    /// pass.
    /// </summary>
    public override bool IsValid()
    {
      if (string.IsNullOrEmpty(NativeName))
        return false;
      if (NativePrice == 0M)
        return false;
      return true;
    }

    protected override int GetSourceRowIndex()
    {
      return _rowIndex;
    }

    protected override int GetSourceTableIndex()
    {
      return _tableIndex;
    }
 
    protected override string GetSourceTableName()
    {
      return _tableName;
    }
 
    protected override int GetOrderColumnIndex()
    {
      return _columnOrderIndex;
    }
    
    /// <summary>
    /// Keeps no flag and reports false, so rows of this type can't be marked ignored through this
    /// method.
    /// </summary>
    public override bool SetIgnored(bool value)
    {
      return false;
    }

    /// <summary>
    /// Null becomes 0; other values go through ValueUtils.ValueAsInteger with 0 as its default
    /// argument. The method reports true in both cases.
    /// </summary>
    protected override bool SetProductID(object productID)
    {

      if (productID == null)
        _productID = 0; 
      else
        _productID = ValueUtils.ValueAsInteger(productID, 0);
      return true;
    }
  }
}
