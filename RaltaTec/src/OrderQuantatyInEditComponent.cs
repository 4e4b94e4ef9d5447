/*
 * Sets an order quantity on an offer row when an edited value is committed. SetAppManager must run
 * first: it stores the manager and the ConfigInEditItem, applies the extended configuration to
 * this object (which supplies OfferServiceID), and checks that this service exists. Execute then
 * uses that service to find the row named in the edit context and passes the new value to the
 * service's order manager.
 */
using System;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
/// <summary>
/// Реализация установки заказа в IGingerInEditComponent.
/// Этот вариант не требует заполнения почти никаких полей.
/// </summary>
  [ConfigDisplayName("Редактор заказа в прайс-листе")]
  [ConfigDescription("Заполнение ключевых полей не требуется.")]
  public class OrderQuantatyInEditComponent : IGingerInEditComponent
  {
    private ConfigInEditItem _config = null;

    #region IGingerComponent Members

    public void Dispose()
    {
      Release();
    }

    public GingerAppManager AppManager { get; private set; }

    /// <summary>
    /// Returns false when the context lacks the service's row-ID field or when no offer row
    /// matches. The ID falls back to -1 when it cannot be read as an integer.
    /// </summary>
    public bool Execute(object newValue, IGingerValuesContext context)
    {
      IOfferService serv = AppManager.GetService(OfferServiceID) as IOfferService;
      if (context.Contains(serv.FieldNameRowID))
      {
        IOfferRow row = serv.FindOfferRow(ValueUtils.ValueAsInteger(context[serv.FieldNameRowID], -1));
        if (row == null) return false;

        return serv.OrderManager.AddOrderQuantaty(row, ValueUtils.ValueAsDecimal(newValue));
      }
      return false;
    }

    public string GetDescription()
    {
      // Relies on _config having been set by a successful SetAppManager.
      return _config.Description;
    }

    public string GetDisplayName()
    {
      return _config.DisplayName;
    }

    public void Release()
    {
      if (AppManager != null)
      {
        AppManager = null;
      }
    }

    public bool SetAppManager(GingerAppManager value, ConfigItem config)
    {
      AppManager = value;
      if (AppManager == null)
        return false;
      _config = config as ConfigInEditItem;
      if (_config == null)
      {
        AppManager.SendConfigurationError(this, config);
        return false;
      }
      // Must come before the Exists check below, because this is what sets OfferServiceID from
      // configuration.
      _config.GetExtendedConfigProperties().Apply(this);

      if (!AppManager.ConfigManager.Services.Exists(OfferServiceID))
      {
        AppManager.SendConfigurationError("Не найден сервис предложений");
        return false;
      }
      return true;
    }

    public bool Available
    {
      get { return true; }
    }

    public bool AllowInReadOnlyMode
    {
      get { return true; }
    }

    public int ConfigID
    {
      get { return _config.ID; }
    }

    #endregion

    [Configurable(typeof(ConfigService))]
    [SelectType(typeof(IOfferService))]
    public int OfferServiceID { get; set; }
  }
}
