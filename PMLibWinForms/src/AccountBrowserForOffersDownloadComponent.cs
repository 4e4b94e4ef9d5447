/*
 * Makes the offer-download account browser a configurable component that resolves its offer
 * service by a configured ID; refresh does nothing and closing is always allowed.
 */
using GingerCore;
using GingerCore.Config;

namespace PMLibWinForms
{
    public class AccountBrowserForOffersDownloadComponent : AccountBroserForOffersDownload, IVisualGingerComponent
    {
        protected override void SetServices(GingerAppManager appManager)
        {
            base.SetServices(appManager);
            // The as cast leaves OfferSrv null if the service is absent or of another type.
            OfferSrv = AppManager.GetService(OfferServiceID) as RaltaTec.IOfferService;
        }

        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        public void RefreshView()
        { }

        public bool AllowCloseNow()
        {
            return true;
        }
    }
}
