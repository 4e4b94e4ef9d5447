/*
 * Checks that the online service, started with no saved login, asks for one through its values
 * dialog. With the typed credentials it must reach the server run by the shared OnlineServer
 * fixture, shown by a single subscription startup item.
 */
using System.Collections.Generic;
using GingerCore;
using Xunit;

namespace RaltaTec.Tests
{
    // The first session: no login stored, the online service asks for it at start.
    public class OnlineLoginTests : IClassFixture<OnlineServer>
    {
        /// <summary>
        /// One server per test class, shared by that class's tests through IClassFixture.
        /// </summary>
        readonly OnlineServer _server;
        public OnlineLoginTests(OnlineServer server) { _server = server; }

        // The user types demo / demo123 into the service's login dialog.
        class LoginUi : TestApp.ConfirmingUi
        {
            /// <summary>
            /// Every call on the visual manager proxy arrives here. Only ExecuteValuesDialog gets
            /// its value set, the first argument, filled before the base class answers the call.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName == "ExecuteValuesDialog")
                {
                    ValueControllerSet vcs = (ValueControllerSet)call.Args[0];
                    vcs["UserName"].Value = "demo";
                    vcs["UserPass"].Value = "demo123";
                }
                return base.Invoke(msg);
            }
        }

        [Fact]
        public void FirstSession_TypedLogin_ReachesTheService()
        {
            GingerAppManager app = TestApp.Load(TestApp.NewHome(), "<ConfigService><ID>7</ID><DisplayName>ZenlaTo Online</DisplayName><ServiceTypeName>RaltaTec.MobilePMService, RaltaTec</ServiceTypeName></ConfigService>", new List<string>());
            // The transparent proxy routes each IVisualElementManager call to LoginUi.Invoke.
            app.VisualComponentsManager = (IVisualElementManager)new LoginUi().GetTransparentProxy();
            MobilePMUtils.SetMobilePMGingerAppType(app, MobilePMGingerAppType.PC_INSTALLATION);
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_ADRESS, _server.Adress);
            // No UserName or UserPass is saved in settings here, so the dialog is the only source
            // of the login.
            app.LoadAssemblies();
            app.LoadServices();
            MobilePMService pm = Assert.IsType<MobilePMService>(app.GetService(7));
            // A single startup item carrying the subscription text shows that the typed login was
            // accepted.
            pm.CheckSubscribtionStatus();
            Assert.Equal("Подписка demo действует до 31.12.2030", Assert.Single(app.GetStartupItems()).Message);
        }
    }
}
