/*
 * Tests the plug-in's tiles and launches through HostTests. Each test sets the QuickBooks state
 * that the stubs read from the environment (QB_ADMIN, QB_SAMPLE_COMPANY, QB_OFFLINE,
 * QB_OAUTH_TOKEN and a QBENV_ endpoint override) or adds an ACE expression. It then calls Start
 * and Execute and checks the tiles and the commands, messages and browser launches printed to the
 * captured output. Settings changed after Start still take effect, because the stubs read them at
 * each call. HostTests.Dispose resets every such setting after each test.
 */
using System;
using System.Windows.Forms;
using HBAttachServices;
using HBServiceEngine;
using Xunit;

namespace GenericServices.Tests
{
    public class ServiceTests : HostTests
    {
        [Fact]
        public void LoadGivesTheConfiguredTilesAsRecommended()
        {
            // With nothing set no ACE expression is true, so each of the 5 configured tiles comes
            // back as a recommended one.
            var tiles = Start();

            Assert.Equal(5, tiles.Count);
            Assert.All(tiles.Values, tile => Assert.False(tile.isSubscribed));
            var acft = tiles["PURCHASE_ACFT_GS"];
            Assert.Equal("Try Accountant's Copy File Transfer", acft.srvText4Image);
            Assert.Equal("Share your books with your accountant without a disk.", acft.srvTextunderImage);
            Assert.Equal("/GenericServices;component/res/ac_accopy_file_transfer.png", acft.srvIcon);
            // Priorities are as configured: 3 for this tile, 9 for PURCHASE_PAP_GS and default for
            // the resellers tile.
            Assert.Equal(APP_PRIORITY.APP_PRIORITY_3, acft.priority);
            Assert.Equal("/GenericServices;component/res/ac_pro_advisor_pending.png", tiles["PURCHASE_PAP_GS"].srvIcon);
            Assert.Equal(APP_PRIORITY.APP_PRIORITY_9, tiles["PURCHASE_PAP_GS"].priority);
            Assert.Equal("Intuit Resellers Program", tiles["PURCHASE_ISP_BEL_GS"].srvText4Image);
            Assert.Equal(APP_PRIORITY.APP_PRIORITY_DEFAULT, tiles["PURCHASE_ISP_BEL_GS"].priority);
        }

        [Fact]
        public void ExecuteSendsARecommendedTilesRecommendedAction()
        {
            Start();

            // A recommended tile's Execute sends its recommended action wrapped in an
            // appcardbrowser command.
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_SUCCESS, service.Execute("PURCHASE_ISP_BEL_GS"));
            Assert.Contains("QuickBooks command: qbw:appcardbrowser?url=https://shop.example/resellers", output.ToString());
        }

        [Fact]
        public void ExecuteLetsOnlyTheAdminLaunchASubscribedPurchaseTile()
        {
            // This ACE expression alone marks the tile subscribed; QB_ADMIN=false makes
            // HBUtil.IsAdmin false, and the tile still loads as subscribed.
            ProxyToQb.TrueAceExpressions.Add("Entitlements.AccountantsCopyFileTransfer == true");
            Environment.SetEnvironmentVariable("QB_ADMIN", "false");
            var tile = Start()["PURCHASE_ACFT_GS"];
            Assert.True(tile.isSubscribed);
            // The subscribed text drops the "Try" of the recommended one.
            Assert.Equal("Accountant's Copy File Transfer", tile.srvText4Image);

            // A non-admin gets CANCELLED and the administrator message, and no command reaches
            // QuickBooks.
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_CANCELLED, service.Execute("PURCHASE_ACFT_GS"));
            Assert.Contains("only the QuickBooks Administrator can see this information", output.ToString());
            Assert.DoesNotContain("QuickBooks command", output.ToString());

            // Once the variable is cleared, the stub counts the user as admin (any value but
            // "false"), so the same tile now launches its qbw command.
            Environment.SetEnvironmentVariable("QB_ADMIN", null);
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_SUCCESS, service.Execute("PURCHASE_ACFT_GS"));
            Assert.Contains("QuickBooks command: qbw:AccountantsCopyFileTransfer", output.ToString());
        }

        [Fact]
        public void ExecuteCancelsCrmAndEcomWithTheirMessages()
        {
            Start();

            // With a sample company open, CRM is cancelled with its sample-company message.
            Environment.SetEnvironmentVariable("QB_SAMPLE_COMPANY", "true");
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_CANCELLED, service.Execute("CRM_CONNECTOR_GS"));
            Assert.Contains("CRM Connector: This feature is not available in a sample company file.", output.ToString());

            Environment.SetEnvironmentVariable("QB_SAMPLE_COMPANY", null);
            // With no sample company but a non-admin, CRM and ECommerce are each cancelled with
            // their own admin message, and neither sends a command.
            Environment.SetEnvironmentVariable("QB_ADMIN", "false");
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_CANCELLED, service.Execute("CRM_CONNECTOR_GS"));
            Assert.Contains("CRM Connector: Only an admin can enable the service at the moment.", output.ToString());
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_CANCELLED, service.Execute("DIAMOND_ECOMAddOn_INTEGRATE_NOTENTITLED_GS"));
            Assert.Contains("ECommerce: Only an admin can enable the service at the moment.", output.ToString());
            Assert.DoesNotContain("QuickBooks command", output.ToString());
        }

        [Fact]
        public void ExecuteOfflineOpensTheOfflinePage()
        {
            Start();
            Environment.SetEnvironmentVariable("QB_OFFLINE", "true");

            service.Execute("PURCHASE_PAP_GS");
            // In the regex the ? is escaped and .* takes the local path in front of the offline
            // page; the dots of /../ match any character.
            Assert.Matches("QuickBooks command: qbw:appcardbrowser\\?url=.*/../Common/resources/Offline.html", output.ToString());
        }

        [Fact]
        public void ExecuteOpensAPreProdUrlInTheQuickBooksBrowser()
        {
            Start();
            // An endpoint override for the tile's recommended app opens that URL in the QuickBooks
            // browser with BrowserSize=FullClient and HideURL=y.
            Environment.SetEnvironmentVariable("QBENV_PURCHASE_PAP_GS_RECOMMENDEDAPP", "https://preprod.example/pap");

            service.Execute("PURCHASE_PAP_GS");
            Assert.Contains("QuickBooks command: qbw:qbbrowser?url=https://preprod.example/pap&BrowserSize=FullClient&HideURL=y", output.ToString());
        }

        [Fact]
        public void ExecuteSignedInOpensTheHydratedUrlInTheInternalBrowser()
        {
            Start();
            // When signed in, the stubbed Hydration returns the URL unchanged, and it opens in the
            // internal browser instead of being sent as a command.
            Environment.SetEnvironmentVariable("QB_OAUTH_TOKEN", "consumer:consumerSecret:access:accessSecret");

            service.Execute("CRM_CONNECTOR_GS");
            Assert.Contains("QuickBooks internal browser: https://crm.example/connect", output.ToString());
            Assert.DoesNotContain("QuickBooks command", output.ToString());
        }

        [Fact]
        public void AppCardProceedHidesTheAppCardAndTheBuyControlIsTheServices()
        {
            // Creating and showing a Form is WinForms work, so it runs on HostTests' single UI
            // thread; srvAppCard is on BasicServiceImpl, not on IQBService, hence the cast. Start
            // is not needed for these calls.
            OnUiThread(() =>
            {
                var appCard = new Form();
                ((BasicServiceImpl)service).srvAppCard = appCard;
                appCard.Show();

                // AppCardProceed returns true and hides the app card set above.
                Assert.True(service.AppCardProceed("PURCHASE_PAP_GS", "1", "<xml/>"));
                Assert.False(appCard.Visible);
            });
            Assert.IsType<ServiceUserControl>(service.GetBuyUserControl("PURCHASE_PAP_GS"));
        }
    }
}
