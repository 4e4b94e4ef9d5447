/*
 * Creates and extends supplier request documents from offer data through configured database
 * commands. FillTitle and both Fill methods first run the header command against an offer
 * document's context to get a new document ID, then load that document. Fill(IOfferDocument) also
 * imports every row with a positive order quantity, and Fill(IOfferRow) imports the single row.
 * AppendOrders and AppendOrder add rows to the already loaded document after checking that the
 * offers come from the partner in its header, and SetDelivered records that the request was sent.
 * Bulk imports run in one transaction, so a failing row undoes the rows already written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
  [ConfigDisplayName("Документ - запрос поставщику")]
  [ConfigDescription("Сохранение текущего заказа поставщика как отдельный документ")]
  public class RequestDocumentDB : DocumentControllerWithAccess, IRequestDocument
  {
    /// <summary>
    /// Plain value holder for one imported line: offer row, requested quantity and the offer's
    /// native price.
    /// </summary>
    public struct RequestData : IRequestData
    {
      #region IRequestData Members

      public int OfferRowID { get; set; }

      public decimal RequestQuant { get; set; }

      public decimal RequestPrice { get; set; }

      #endregion
    }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.ScalarValue)]
    [PropertyDisplayName("Request -  заголовок импорт")]
    [PropertyDescription("Скалярная команда получающая параметры из контекста заголовка прайс-листа и возвращающая идентификатор созданного документа")]
    public int CreateTitleFromOfferCommandID { get; set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.NonQuery)]
    [PropertyDisplayName("Request - запись импорт")]
    [PropertyDescription("Команда добавления записи из заказа в прайс-листе. Контекст - OfferRowID, RequestQuant, RequestPrice, DocID")]
    public int ImportOrderRowCommnandID { get; set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.NonQuery)]
    [PropertyDisplayName("Request - поставить отправлено")]
    [PropertyDescription("Команда записи данных об отправке заказа поставщику. Контекст - Sended, LastSendDate, DocID")]
    public int SetDeliveredCommandID { get; set; }

    [Configurable]
    [PropertyDefaultValue("OfferRowID")]
    public string ContextNameOfferRowID { get; set; }

    [Configurable]
    [PropertyDefaultValue("RequestQuant")]
    public string ContextNameRequestQuant { get; set; }

    [Configurable]
    [PropertyDefaultValue("RequestPrice")]
    public string ContextNameRequestPrice { get; set; }

    [Configurable]
    [PropertyDefaultValue("DocID")]
    public string ContextNameRequestDoc { get; set; }

    [Configurable]
    [PropertyDefaultValue("Sended")]
    public string ContextNameRequestSended { get; set; }

    [Configurable]
    [PropertyDefaultValue("LastSendDate")]
    public string ContextNameLastSendDate { get; set; }

    [Configurable(typeof(ConfigService))]
    [SelectType(typeof(IOfferService))]
    public int OfferServiceID { get; set; }

    #region IRequestDocument Members

    /// <summary>
    /// Creates only the header, without rows, and adopts the returned ID as this document's ID
    /// before loading it. Returns false if the ID is invalid or cannot be applied.
    /// </summary>
    public bool FillTitle(IOfferDocument doc)
    {
      // Looked up to check that the command exists; the execution below goes by its ID.
      ConfigCommand c = AppManager.ConfigManager.Commands.Find(CreateTitleFromOfferCommandID);
      if (c == null)
      {
        AppManager.SendConfigurationError("Команда импорта заголовка в request document не найдена!");
        return false;
      }

      object id;
      // Parameters come from the offer document's header context; id receives the scalar result.
      if (AppManager.ExecuteScalar(c.ID, doc.ValuesController.GetContext(), out id))
      {
        if (!ValueUtils.ValidateDocumentID(id))
        {
          AppManager.SendConfigurationError(String.Format("Некорректный идентификатор '{0}' созданного документа", id));
          return false;
        }
        if (!SetDocumentID(id))
        {
          AppManager.SendConfigurationError(String.Format("Идентификатор '{0}' созданного документа не удалось применить", id));
          return false;
        }
        return LoadData();
      }
      
      return false;
    }

    /// <summary>
    /// Rows are gathered before any command runs, so an offer document without ordered quantities
    /// fails early without creating a header.
    /// </summary>
    public bool Fill(IOfferDocument doc)
    {
      List<RequestData> rows = new List<RequestData>();
      foreach (IOfferRow r in doc.Rows)
      {
        // Rows with a zero or negative order quantity are not imported.
        if (r.OrderQuantaty > 0)
        {
          RequestData rd = new RequestData();
          rd.OfferRowID = r.GetRowID();
          rd.RequestQuant = r.OrderQuantaty;
          rd.RequestPrice = r.NativePrice;
          rows.Add(rd);
        }
      }

      if (rows.Count == 0)
      {
        AppManager.SendPopupMessage("Нет заказа. Нечего сохранять", GetDisplayName());
        return false;
      }
      
      ConfigCommand titleCmd = AppManager.ConfigManager.Commands.Find(CreateTitleFromOfferCommandID);
      if (titleCmd == null)
      {
        AppManager.SendConfigurationError("Команда импорта заголовка в request document не найдена!");
        return false;
      }

      ConfigCommand rowCmd = AppManager.ConfigManager.Commands.Find(ImportOrderRowCommnandID);
      if (rowCmd == null)
      {
        AppManager.SendConfigurationError("Команда импорта записи в request document не найдена!");
        return false;
      }

      // Both commands go over the single connection opened from the header command's connector, so
      // differing connectors are rejected.
      if (titleCmd.DataConnectorID != rowCmd.DataConnectorID)
      {
        AppManager.SendConfigurationError("Коннекторы команд импорта заголовка и записей в request document не совпадают!");
        return false;
      }

      IDbConnection conn;
      if (AppManager.ADOGetConnection(titleCmd.DataConnectorID, out conn, true))
      {
        object id;
        if (AppManager.ExecuteScalar(titleCmd, doc.ValuesController.GetContext(), conn, out id))
        {
          // An invalid ID stops the import before any row is written; the connection is closed on
          // this path as on every other path that opened it.
          if (!ValueUtils.ValidateDocumentID(id))
          {
            AppManager.SendConfigurationError(String.Format("Некорректный идентификатор '{0}' созданного документа", id));
            conn.Close();
            conn.Dispose();
            return false;
          }
          // The header was written before this transaction began, so a rollback below removes only
          // the imported rows.
          IDbTransaction tran = conn.BeginTransaction();
          foreach (RequestData rd in rows)
          {
            // Each row gets a fresh context whose document key holds the new ID, together with
            // offer row, quantity and price under the configured names.
            GingerContext values = new GingerContext(ContextNameRequestDoc, id);
            values.Add(ContextNameOfferRowID, rd.OfferRowID);
            values.Add(ContextNameRequestQuant, rd.RequestQuant);
            values.Add(ContextNameRequestPrice, rd.RequestPrice);
            if (!AppManager.ExecuteCommand(rowCmd, values, tran))
            {
              tran.Rollback();
              tran.Dispose();
              conn.Close();
              conn.Dispose();
              return false;
            }
          }

          tran.Commit();
          tran.Dispose();
          conn.Close();
          conn.Dispose();

          return LoadData(id);
        }

        conn.Close();
        conn.Dispose();

        return false;
      }

      //нет соединения - ничего не делаем
      AppManager.SendPopupMessage("Не удалось установить соединение с базой данных", GetDisplayName(), MessageLevel.Error);
      return false;
    }

    /// <summary>
    /// Creates a header from the row's own offer document and imports that one row with a requested
    /// quantity of 1 at its native price, without a transaction.
    /// </summary>
    public bool Fill(IOfferRow row)
    {

      ConfigCommand titleCmd = AppManager.ConfigManager.Commands.Find(CreateTitleFromOfferCommandID);
      if (titleCmd == null)
      {
        AppManager.SendConfigurationError("Команда импорта заголовка в request document не найдена!");
        return false;
      }

      ConfigCommand rowCmd = AppManager.ConfigManager.Commands.Find(ImportOrderRowCommnandID);
      if (rowCmd == null)
      {
        AppManager.SendConfigurationError("Команда импорта записи в request document не найдена!");
        return false;
      }

      if (titleCmd.DataConnectorID != rowCmd.DataConnectorID)
      {
        AppManager.SendConfigurationError("Коннекторы команд импорта заголовка и записей в request document не совпадают!");
        return false;
      }

        IDbConnection conn;
        if (AppManager.ADOGetConnection(titleCmd.DataConnectorID, out conn, true))
        {
          object id;
          // The header command reads the context of the offer document that owns the row.
          if (AppManager.ExecuteScalar(titleCmd, row.Document.ValuesController.GetContext(), conn, out id))
          {
            if (!ValueUtils.ValidateDocumentID(id))
            {
              AppManager.SendConfigurationError(String.Format("Некорректный идентификатор '{0}' созданного документа", id));
              conn.Close();
              conn.Dispose();
              return false;
            }
            
            GingerContext values = new GingerContext(ContextNameRequestDoc, id);
            values.Add(ContextNameOfferRowID, row.GetRowID());
            values.Add(ContextNameRequestQuant, 1);
            values.Add(ContextNameRequestPrice, row.NativePrice);
            if (!AppManager.ExecuteCommand(rowCmd, values))
            {
              conn.Close();
              conn.Dispose();
              return false;
            }

            conn.Close();
            conn.Dispose();            
            return LoadData(id); 
 
          }

          conn.Close();
          conn.Dispose();

          return false;
        }

        AppManager.SendPopupMessage("Не удалось установить соединение с базой данных", GetDisplayName(), MessageLevel.Error);
        return false;
    }

    /// <summary>
    /// Collects ordered rows from every offer document of the service whose partner equals the
    /// partner stored in this document's header. It then imports them into the current DocumentID
    /// in one transaction.
    /// </summary>
    public bool AppendOrders()
    {
      IOfferService offer = AppManager.GetService(OfferServiceID) as IOfferService;
      if (offer == null)
      {
        AppManager.SendPopupMessage("Сервис предложений не найден", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      if (!ValuesController.Contains(offer.FieldNamePartnerID))
      {
        AppManager.SendPopupMessage("Документ не содержит сведений о поставщике", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      // Falls back to -1 when the header value is not a readable integer.
      int request_partner_id = ValueUtils.ValueAsInteger(ValuesController.GetValue(offer.FieldNamePartnerID), -1);

      List<RequestData> rows = new List<RequestData>();
      foreach (IOfferDocument r in offer.OfferDocuments)
      {
        // Offer documents of other partners are skipped entirely.
        if (r.GetPartnerID().Equals(request_partner_id))
        {
          foreach (IOfferRow rr in r.Rows)
          {
            if (rr.OrderQuantaty > 0)
            {
              RequestData rd = new RequestData();
              rd.OfferRowID = rr.GetRowID();
              rd.RequestQuant = rr.OrderQuantaty;
              rd.RequestPrice = rr.NativePrice;
              rows.Add(rd);
            }
          }
        }
      }

      // An empty result reports that no orders were found and writes nothing.
      if (rows.Count == 0)
      {
        AppManager.SendPopupMessage("Заказы не найдены", GetDisplayName());
        return false;
      }

      ConfigCommand rowCmd = AppManager.ConfigManager.Commands.Find(ImportOrderRowCommnandID);
      if (rowCmd == null)
      {
        AppManager.SendConfigurationError("Команда импорта записи в request document не найдена!");
        return false;
      }

      IDbConnection conn;
      // Here the connection is opened from the command itself rather than from a connector ID.
      if (AppManager.ADOGetConnection(rowCmd, out conn, true))
      {

        IDbTransaction tran = conn.BeginTransaction();
        foreach (RequestData rd in rows)
        {
          // Rows go to the current document's DocumentID, not to a newly created header.
          GingerContext values = new GingerContext(ContextNameRequestDoc, DocumentID);
          values.Add(ContextNameOfferRowID, rd.OfferRowID);
          values.Add(ContextNameRequestQuant, rd.RequestQuant);
          values.Add(ContextNameRequestPrice, rd.RequestPrice);
          if (!AppManager.ExecuteCommand(rowCmd, values, tran))
          {
            tran.Rollback();
            tran.Dispose();
            conn.Close();
            conn.Dispose();
            return false;
          }
        }

        tran.Commit();
        tran.Dispose();
        conn.Close();
        conn.Dispose();

        // Reached only after a successful commit; a failed import returns before any reload.
        this.ReloadChildControllers(false);
        return true;

      }
      // Without a connection, returns false and shows no message.
      return false;
    }

    /// <summary>
    /// Does nothing when the command is unavailable. Otherwise it sets the sent flag to true and
    /// the last send date to the local current time for this DocumentID, and refreshes the header
    /// values only if the command succeeds.
    /// </summary>
    public void SetDelivered()
    {
      if (!AppManager.CheckCommandAvailable(SetDeliveredCommandID))
      {
        return;
      }

      GingerContext values = new GingerContext(ContextNameRequestDoc, DocumentID);
      values.Add(ContextNameRequestSended, true);
      values.Add(ContextNameLastSendDate, DateTime.Now);
      if (AppManager.ExecuteCommand(SetDeliveredCommandID, values))
      {
        RefreshControllerValues();
      }
    }

    /// <summary>
    /// Adds one row with the given quantity to the current document, refusing rows whose offer
    /// document belongs to a partner other than this document's header. It runs without a
    /// transaction and reloads child controllers on success.
    /// </summary>
    public bool AppendOrder(IOfferRow row, decimal quantaty)
    {
      IOfferService offer = AppManager.GetService(OfferServiceID) as IOfferService;
      if (offer == null)
      {
        AppManager.SendPopupMessage("Сервис предложений не найден", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      if (!ValuesController.Contains(offer.FieldNamePartnerID))
      {
        AppManager.SendPopupMessage("Документ не содержит сведений о поставщике", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      int request_partner_id = ValueUtils.ValueAsInteger(ValuesController.GetValue(offer.FieldNamePartnerID), -1);

      // Example: a row whose offer document has partner 5 is refused when this header holds
      // partner 8, or holds an unreadable value mapped to -1.
      if (row.Document.GetPartnerID() != request_partner_id)
      {
        AppManager.SendPopupMessage("Поставщик предложения не совпадает с поставщиком запроса", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      GingerContext values = new GingerContext(ContextNameRequestDoc, DocumentID);
      values.Add(ContextNameOfferRowID, row.GetRowID());
      values.Add(ContextNameRequestQuant, quantaty);
      values.Add(ContextNameRequestPrice, row.NativePrice);
      if (AppManager.ExecuteCommand(ImportOrderRowCommnandID, values))
      {
        this.ReloadChildControllers(false);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Checks every item before writing anything: each must point to an offer row the service can
    /// find, and that row's partner must match this document's header. Only then are all items
    /// inserted in one transaction, so a single failure leaves no new rows.
    /// </summary>
    public bool AppendOrder(IEnumerable<IRequestData> rows)
    {
      IOfferService offer = AppManager.GetService(OfferServiceID) as IOfferService;
      if (offer == null)
      {
        AppManager.SendPopupMessage("Сервис предложений не найден", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      if (!ValuesController.Contains(offer.FieldNamePartnerID))
      {
        AppManager.SendPopupMessage("Документ не содержит сведений о поставщике", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      int request_partner_id = ValueUtils.ValueAsInteger(ValuesController.GetValue(offer.FieldNamePartnerID), -1);

      foreach (IRequestData rd in rows)
      {
        IOfferRow offr = offer.FindOfferRow(rd.OfferRowID);
        if (offr == null)
        {
          AppManager.SendMessage("Не все записи ссылаются на текущие предложения", GetDisplayName(), MessageLevel.Error);
          return false;
        }
        if (offr.Document.GetPartnerID() != request_partner_id)
        {
          AppManager.SendMessage("Как минимум одно предложение от другого поставщика", GetDisplayName(), MessageLevel.Error);
          return false;
        }
      }

      ConfigCommand rowCmd = AppManager.ConfigManager.Commands.Find(ImportOrderRowCommnandID);
      if (rowCmd == null)
      {
        AppManager.SendConfigurationError("Команда импорта не найдена");
        return false;
      }

      IDbConnection conn;
      if (!AppManager.ADOGetConnection(rowCmd, out conn, true))
      {
        AppManager.SendPopupMessage("Не удалось открыть соединение с базой данных", GetDisplayName(), MessageLevel.Error);
        return false;
      }

      IDbTransaction tran = conn.BeginTransaction();
      foreach (IRequestData rd in rows)
      {
        GingerContext values = new GingerContext(ContextNameRequestDoc, DocumentID);
        values.Add(ContextNameOfferRowID, rd.OfferRowID);
        values.Add(ContextNameRequestQuant, rd.RequestQuant);
        values.Add(ContextNameRequestPrice, rd.RequestPrice);
        // A failed insert rolls back the rows written so far in this call and closes the
        // connection.
        if (!AppManager.ExecuteCommand(rowCmd, values, tran))
        {
          tran.Rollback();
          tran.Dispose();
          conn.Close();
          conn.Dispose();
          return false;
        }
      }

      tran.Commit();
      tran.Dispose();
      conn.Close();
      conn.Dispose();

      this.ReloadChildControllers(false);
      return true;
    }

    #endregion


  }

  #region Additional
  /// <summary>
  /// Offer service variant whose stored documents are read by calling ReloadDocuments with both
  /// flags set to true.
  /// </summary>
  public class OfferServiceDBAdditional : OfferServiceDB
  {
    public override void ReadStoredDocuments()
    {
      this.ReloadDocuments(true, true);
    }
  }
  #endregion
}
