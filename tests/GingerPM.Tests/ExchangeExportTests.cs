using System.Data;
using System.IO;
using GingerCore;
using Xunit;

namespace GingerPM.Tests
{
    public class ExchangeExportTests : System.IDisposable
    {
        GingerWinForms.GingerMainForm _main;

        public void Dispose()
        {
            _main?.Dispose();
        }

        // A price list stored by the shipped configuration goes into the ExchangePM data set with its title fields.
        [Fact]
        public void Shipped_price_list_goes_into_the_ExchangePM_data_set()
        {
            string home = Path.Combine(Path.GetTempPath(), "gpm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            GingerAppManager app = new GingerAppManager();
            app.SetBinPath(System.AppDomain.CurrentDomain.BaseDirectory);
            app.SetHomePath(home);
            using (FormSplash splash = new FormSplash { AppManager = app, StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            _main = new GingerWinForms.GingerMainForm { AppManager = app };
            GingerContext title = new GingerContext("DocDate", System.DateTime.Today);
            title.Add("PartnerName", "Альфа");
            Assert.True(app.ExecuteCommand(447, title), app.GetLogString());
            RaltaTec.OfferServiceDB svc = (RaltaTec.OfferServiceDB)app.GetService(410);
            svc.ReadStoredDocuments();

            DataSet set = RaltaTec.PMUtils.CreateExchangeDataSet(svc, new DataTable(), null);
            Assert.Single(set.Tables[RaltaTec.PMUtils.OfferTitlesTableName].Rows);
        }
    }
}
