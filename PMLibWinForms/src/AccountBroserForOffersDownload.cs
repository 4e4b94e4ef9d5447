/*
 * Handles the choice of a mail account when downloading offers. It builds a mail list browser
 * bound to that account and folder, loads its messages, opens it as a tab, then closes this
 * browser.
 */
using System;
using System.Windows.Forms;
using GingerWinForms.Mail;
using GingerCore.Mail;

using RaltaTec;

namespace PMLibWinForms
{
    public class AccountBroserForOffersDownload : MailAccountsBrowser
    {

        public IOfferService OfferSrv { get; set; }

        public override void AccountSelect(MailAccount account, string folder)
        {
            if (account == null)
            { return; }
            // DateAfter is midnight of the previous day, so at any hour of day N the list starts
            // at day N-1, 00:00.
            MailListBrowserForOffersDownloads listBrowser = new MailListBrowserForOffersDownloads()
            {
                Account = account
                ,
                Service = Service
                ,
                OfferSrv = OfferSrv
                ,
                DateAfter = DateTime.Now.Date.AddDays(-1),
                Folder = folder
            };
            // The wait cursor covers only the synchronous load.
            Cursor = Cursors.WaitCursor;
            listBrowser.LoadData();
            Cursor = Cursors.Default;
            OfferSrv.AppManager.VisualComponentsManager.Show(listBrowser, GingerCore.VisualElementLocation.tabHeader);
            OfferSrv.AppManager.VisualComponentsManager.Close(this);
        }
    }
}
