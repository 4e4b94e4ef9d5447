/*
 * Builds supplier request documents from the order rows in a data table controller, one request
 * for each partner the user picks. Execute asks SelectPartnersID for the partners and then calls
 * CreateRequest for each one. CreateRequest runs the create command to get a request ID and groups
 * that partner's order rows by offer row. It appends one request row per group and writes the new
 * request-row ID back to every order row in the group, all over one database connection.
 * InitInstanceProperties must succeed first, because it resolves the connector and the order-rows
 * controller that the other methods read.
 */
using System;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{

  /// <summary>
  /// One aggregated line of a request: the summed quantity for one offer row in one request
  /// document, plus the IDs of the order rows that contributed to it.
  /// </summary>
  internal class RequestRow
  {
    /// <summary>
    /// Starts with the ID passed to the constructor; AddRequestList appends more IDs as rows merge.
    /// </summary>
    public List<int> orderIDList = new List<int>();

    public int DocID { get; }

    public decimal RequestQuant { get; set; }

    public int OfferRowID { get; }

    public RequestRow(int docID, int offerID, decimal qnt, int orderRowID)
    {
      this.DocID = docID;
      this.OfferRowID = offerID;
      this.RequestQuant = qnt;
      orderIDList.Add(orderRowID);
    }
  }

  [ConfigDisplayName("Запросы в документ запрос поставщику")]
  public class OrderToRequestComponent : GingerComponentBase, IGingerExecutableComponent
  {
    #region Configuration
    
    [Configurable(typeof(ConfigDocument))]
    public int RequestDocumentID { get; set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.ScalarValue)]
    public int CreateRequestCommandID { get; set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.ScalarValue)]
    public int AppendRequestRowCommandID { get; set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.InplaceEdit)]
    public int SetRequestToOrderRowCommandID { get; set; }

    [Configurable(typeof(ConfigDataTableController))]
    public int OrderRowsTableControllerID { get; set; }

    [Configurable]
    [PropertyDefaultValue("PartnerID")]
    public string FieldNamePartnerID { get; set; }

    [Configurable]
    [PropertyDefaultValue("OfferRowID")]
    public string FieldNameOfferRowID { get; set; }

    [Configurable]
    [PropertyDefaultValue("OrderQuant")]
    public string FieldNameOrderQuant { get; set; }

    [Configurable]
    [PropertyDefaultValue("RowID")]
    public string FieldNameOrderRowID { get; set; }

    [Configurable]
    [PropertyDefaultValue("DocID")]
    public string ParameterNameRequestDocID { get; set; }

    [Configurable]
    [PropertyDefaultValue("RequestQuant")]
    public string ParameterNameRequestQuant { get; set; }

    [Configurable]
    [PropertyDefaultValue("OfferRowID")]
    public string ParameterNameOfferRowID { get; set; }

    #endregion


    private ConfigDataConnector _configDataConnector = null;
    private IDataTableController _orderRowsController = null;

    /// <summary>
    /// Resolves the connector from the create-request command and checks that the order-rows table
    /// has the quantity, offer-row and order-row columns. Any miss reports a configuration error
    /// and returns false.
    /// </summary>
    protected override bool InitInstanceProperties()
    {
      ConfigCommand c = AppManager.ConfigManager.Commands.Find(CreateRequestCommandID);
      if (c == null)
      {
        AppManager.SendConfigurationError("Не задана команда создания запроса");
        return false;
      }
      _configDataConnector = c.GetConfigDataConnector();
      _orderRowsController = AppManager.GetDataController(OrderRowsTableControllerID, null) as IDataTableController;
      if (_orderRowsController == null)
      {
        AppManager.SendMessage("Нет контроллера с записями запросов", GetDisplayName(), MessageLevel.Error);
        return false;
      }
      string err = "Таблица с запросами поставщиков не содержит поля {0} ({1})";
      if (_orderRowsController.Table.Columns.IndexOf(FieldNameOrderQuant) < 0)
      {
        AppManager.SendConfigurationError(String.Format(err, "Количество", FieldNameOrderQuant));
        return false;
      }
      if (_orderRowsController.Table.Columns.IndexOf(FieldNameOfferRowID) < 0)
      {
        AppManager.SendConfigurationError(String.Format(err, "Код предложения", FieldNameOfferRowID));
        return false;
      }
      if (_orderRowsController.Table.Columns.IndexOf(FieldNameOrderRowID) < 0)
      {
        AppManager.SendConfigurationError(String.Format(err, "Код записи запроса", FieldNameOrderRowID));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Collects the distinct partner IDs from the table in first-seen order and labels each with
    /// the display text of the partner field. It returns the keys the user kept; when the selection
    /// call returns false, it returns an empty array, which makes Execute stop.
    /// </summary>
    private int[] SelectPartnersID()
    {
      DataField f = _orderRowsController.DataFields.Find(FieldNamePartnerID);

      List<int> ids = new List<int>();
      int id;
      for (int i = 0; i < _orderRowsController.Table.Rows.Count; i++)
      {
        id = ValueUtils.ValueAsInteger(_orderRowsController.Table.Rows[i][FieldNamePartnerID]);
        if (!ids.Contains(id)) ids.Add(id);
      }

      List<CompaundItem> itm = new List<CompaundItem>(ids.Count);
      for (int i = 0; i < ids.Count; i++)
      {
        CompaundItem ci = new CompaundItem(ids[i], f.GetDisplayValue(ids[i]));
        itm.Add(ci);
      }
      object[] values;
      if (AppManager.VisualComponentsManager.SelectItems(
              itm.ToArray(), "Поставщици в заказы",
              "Отметьте поставщиков для записи заказов",
              out values, "Display",
              itm.ToArray()))
      {
        ids.Clear();
        foreach (object v in values)
        {
          ids.Add(ValueUtils.ValueAsInteger(((CompaundItem)v).Key));
        }
        return ids.ToArray();
      }
      return new int[0];
    }

    /// <summary>
    /// Merges into an existing entry with the same document and offer row, otherwise adds a new
    /// one. Example: order rows 11 and 12 for offer 7 with quantities 3 and 2 become one entry with
    /// quantity 5 and orderIDList {11, 12}.
    /// </summary>
    private void AddRequestList(List<RequestRow> lst, int offerID, int docID, decimal qnt, int orderRowID)
    {
      for (int i = 0; i < lst.Count; i++)
      {
        if (lst[i].DocID == docID && lst[i].OfferRowID == offerID)
        {
          lst[i].RequestQuant += qnt;
          lst[i].orderIDList.Add(orderRowID);
          return;
        }
      }
      lst.Add(new RequestRow(docID, offerID, qnt, orderRowID));
    }

    /// <summary>
    /// Returns the new request ID, or 0 when no connection is obtained or the create command fails.
    /// </summary>
    private int CreateRequest(int partnerID)
    {
      GingerContext values = new GingerContext();
      values.Add(FieldNamePartnerID, partnerID);
    
      IDbConnection conn;
      if (!AppManager.ADOGetConnection(_configDataConnector.ID, out conn, true))
      {
        AppManager.SendMessage("Не удалось получить соединение", GetDisplayName(), MessageLevel.Error);
        return 0;
      }

      object requestID;
      if (!AppManager.ExecuteScalar(CreateRequestCommandID, values, conn, out requestID))
      {
        conn.Close();
        conn.Dispose();
        return 0;
      }

      int reqID = ValueUtils.ValueAsInteger(requestID);

      List<RequestRow> list = new List<RequestRow>();
      decimal qnt;
      int offerID;
      int orderRowID;
      for (int i = 0; i < this._orderRowsController.Count; i++)
      {
        offerID = ValueUtils.ValueAsInteger(this._orderRowsController.Table.Rows[i][FieldNameOfferRowID]);
        qnt = ValueUtils.ValueAsDecimal(this._orderRowsController.Table.Rows[i][FieldNameOrderQuant]);
        orderRowID = ValueUtils.ValueAsInteger(this._orderRowsController.Table.Rows[i][FieldNameOrderRowID]);
        // Rows with a zero offer, quantity or order-row ID, or with another partner, are left out
        // of this request.
        if ((offerID != 0) && (qnt != 0) && (orderRowID != 0) && (ValueUtils.ValueAsInteger(this._orderRowsController.Table.Rows[i][FieldNamePartnerID]) == partnerID))
        {
          this.AddRequestList(list, offerID, reqID, qnt, orderRowID);
        }
      }

      GingerContext cv;
      for (int i = 0; i < list.Count; i++)
      {
        cv = new GingerContext();
        cv.Add(ParameterNameRequestDocID, list[i].DocID);
        cv.Add(ParameterNameRequestQuant, list[i].RequestQuant);
        cv.Add(ParameterNameOfferRowID, list[i].OfferRowID);
        object rowID;
        // The scalar result is the new request row's ID, which is stored on each contributing
        // order row. A failed append is reported and the loop continues with the next entry.
        if (AppManager.ExecuteScalar(AppendRequestRowCommandID, cv, conn, out rowID))
        {
          foreach (int oid in list[i].orderIDList)
          {
            AppManager.ExecuteInplaceEdit(SetRequestToOrderRowCommandID, oid, rowID);
          }
        }
        else
        {
          AppManager.SendMessage("Не удалось добавить запись в запрос", GetDisplayName(), MessageLevel.Error);
        }
      }
        
      conn.Close();
      conn.Dispose();

      return reqID;
    }

    private GingerContext _executeContext = new GingerContext();
    public GingerContext ExecuteContext
    {
      get { return this._executeContext; }
    }

    public bool ExecuteResult { get; private set; }
    /// <summary>
    /// ExecuteResult stays false when no partner is chosen or when the user declines to continue
    /// after a failed request. Otherwise it becomes true, even if some requests failed and the user
    /// chose to go on.
    /// </summary>
    public void Execute()
    {
      this.ExecuteResult = false;

      int[] partners_id = SelectPartnersID();
      if (partners_id.Length == 0) return;

      foreach (int p in partners_id)
      {
        int i = this.CreateRequest(p);
        if (i > 0)
        {
          // Each created request is opened as a document right away.
          AppManager.OpenDocument(RequestDocumentID, i);
        }
        else
        {
          if (!AppManager.Confirm("Не удалось создать заказ."))
            return;
        }
      }
      this.ExecuteResult = true;
    }
  }
}
