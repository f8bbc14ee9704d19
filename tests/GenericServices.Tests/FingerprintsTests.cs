using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using HBServiceEngine;
using Xunit;

namespace GenericServices.Tests
{
    /// <summary>
    /// The recommendation server stand-in with its sample recommendations, and the requests it printed
    /// </summary>
    public sealed class RecommendationServer : IDisposable
    {
        public const string Prefix = "http://127.0.0.1:8765/";
        /// <summary>
        /// Every line the server process printed, in order, including the null that ends the
        /// stream; it is written on the output-reader thread and read by WaitFor, so both sides
        /// lock it.
        /// </summary>
        private readonly List<string> requests = new List<string>();
        private readonly Process process;

        public RecommendationServer()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // Runs RecommendationServer.exe under mono with the prefix and the recommendations
            // file found next to the test assembly; stdout is redirected so each printed request
            // becomes a line in requests.
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                    Path.Combine(directory, "RecommendationServer.exe"), Prefix, Path.Combine(directory, "recommendations.xml")))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            process.OutputDataReceived += (sender, e) => { lock (requests) { requests.Add(e.Data); } };
            process.Start();
            process.BeginOutputReadLine();
            // The constructor returns only once the listener has started, so no test posts before
            // the server can answer; a server that never starts makes this throw after the 10 s
            // wait.
            WaitFor(line => line.StartsWith("Listening on"));
        }

        public int Count
        {
            // Tests read this before acting and pass it as from to WaitFor, so lines left by
            // earlier tests sharing the fixture are not matched.
            get { lock (requests) { return requests.Count; } }
        }

        /// <summary>
        /// The first line printed from index on that matches, within a bounded wait
        /// </summary>
        public string WaitFor(Func<string, bool> match, int from = 0)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                lock (requests)
                {
                    // Skips the first from lines and the null that OutputDataReceived delivers
                    // when the stream closes, so match is never called with null.
                    string line = requests.Skip(from).FirstOrDefault(l => l != null && match(l));
                    if (line != null)
                    {
                        return line;
                    }
                }
                // Polls every 20 ms for up to 10 s; the lock is released between polls so the
                // reader thread can add lines meanwhile.
                Thread.Sleep(20);
            }
            throw new TimeoutException("The recommendation server printed no such line");
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class FingerprintsTests : HostTests, IClassFixture<RecommendationServer>
    {
        private const string Resource = "v1/recommendations/contexts/QB2014/HomeBase";
        private readonly RecommendationServer server;

        public FingerprintsTests(RecommendationServer server)
        {
            this.server = server;
            // The plug-in reads the server's base URL through QBEnvironment.ReadBaseURLForKey,
            // which in the stubs reads QBENV_ plus the key; HostTests.Dispose clears it, so it is
            // set again for each test.
            Environment.SetEnvironmentVariable("QBENV_FingerprintServerHost", RecommendationServer.Prefix);
        }

        [Fact]
        public void LoadMergesTheServersRecommendationsUnlessExcluded()
        {
            // The server sees this body with the trailing & trimmed and ?as=xml added to the
            // resource path, as the line awaited below shows.
            Environment.SetEnvironmentVariable("FP_QUERY_PARAMS", "companyId=42&region=US&");
            int from = server.Count;
            var tiles = Start();

            server.WaitFor(line => line == "POST /" + Resource + "?as=xml companyId=42&region=US", from);
            // The 5 configured tiles plus PAYMENTS_SPA_RECOMMENDED_GS from the server; the
            // server's text for PURCHASE_PAP_GS replaces the configured one.
            Assert.Equal(6, tiles.Count);
            Assert.Equal("/GenericServices;component/res/ac_accept_cc.png", tiles["PAYMENTS_SPA_RECOMMENDED_GS"].srvIcon);
            Assert.Equal("Join the ProAdvisor Program", tiles["PURCHASE_PAP_GS"].srvText4Image);
            Assert.DoesNotContain("PAYROLL_RECOMMENDED_GS", tiles.Keys);

            // With this set, Start on the same service gives only the configured tiles and text
            // again; Init replaces the earlier callback.
            Environment.SetEnvironmentVariable("QBDATA_Platform_ExcludeFingerprints", "1");
            tiles = Start();
            Assert.Equal(5, tiles.Count);
            Assert.Equal("ProAdvisor Program", tiles["PURCHASE_PAP_GS"].srvText4Image);
        }

        [Fact]
        public void ExecuteOnARecommendedTilePostsTheFeedbackToItsUrl()
        {
            Environment.SetEnvironmentVariable("FP_QUERY_PARAMS", "companyId=7&");
            Start();
            int from = server.Count;

            // Execute sends the tile's action to QuickBooks at once but posts the feedback in the
            // background, so the feedback line is waited for rather than checked at once.
            Assert.Equal(SERVICE_STATUS.SERVICE_STATUS_SUCCESS, service.Execute("PAYMENTS_SPA_RECOMMENDED_GS"));
            Assert.Contains("QuickBooks command: qbw:appcardbrowser?url=https://shop.example/payments", output.ToString());
            // Unlike the recommendations request, the feedback body keeps FP_QUERY_PARAMS exactly
            // as set, trailing & included.
            server.WaitFor(line => line == "POST /feedback/PAYMENTS_SPA_RECOMMENDED_GS companyId=7&", from);
        }

        [Fact]
        public void GetRecommendationsSendsOnlyWithQueryParamsAndAsksForXmlOnlyForXml()
        {
            int from = server.Count;
            // With no query params the result is empty and nothing is sent: the line awaited next,
            // the first after from whatever it is, must be the JSON call's request.
            Assert.Equal(string.Empty, new FingerprintsProcessor().GetRecommendations());

            string json = new FingerprintsProcessor().GetRecommendations(null, "a=1&", FingerprintsProcessor.RESPONSE_FORMAT.RESPONSE_AS_JSON);
            Assert.Contains("<recommendations>", json);
            Assert.Equal("POST /" + Resource + " a=1", server.WaitFor(line => true, from));
        }

        [Fact]
        public void TranslateFPRecommendationsSetsPrioritiesAndIconsAndClearsAllOnBadXml()
        {
            var tiles = new List<srvMetaData>();
            var actions = new Dictionary<string, GenericServiceAppItemActions>();
            var translator = new FingerprintsXMLRecoProcessor();
            Assert.True(translator.TranslateFPRecommendations("<recommendations>" +
                Recommendation("PAYMENTS_SPA_RECOMMENDED_GS", "Accept Credit Cards", "") +
                Recommendation("UPGRADE_TO_QBES_GS", "QuickBooks Enterprise Solutions", "https://cdn.example/qbes.png") +
                Recommendation("OTHER_GS", "Advanced Pricing", "") + "</recommendations>", ref tiles, ref actions));

            // The three recommendations, in the order given, come out as priority 3, 9 and
            // default.
            Assert.Equal(new[] { APP_PRIORITY.APP_PRIORITY_3, APP_PRIORITY.APP_PRIORITY_9, APP_PRIORITY.APP_PRIORITY_DEFAULT },
                tiles.Select(tile => tile.priority).ToArray());
            // An empty creative gives a built-in icon chosen by product; a non-empty creative is
            // used as given.
            Assert.Equal(new[] { "/GenericServices;component/res/ac_accept_cc.png", "https://cdn.example/qbes.png",
                "/GenericServices;component/res/ac_advanced_pricing.png" }, tiles.Select(tile => tile.srvIcon));
            Assert.Equal("qbw:OTHER_GS", actions["OTHER_GS"].recommendedAppAction);
            Assert.Equal("https://feedback.example/OTHER_GS", actions["OTHER_GS"].FP_FeedbackUrl);

            // Without the closing tag the call returns false and empties both lists passed by ref,
            // including the three entries from the call above.
            Assert.False(translator.TranslateFPRecommendations("<recommendations>" +
                Recommendation("PAYMENTS_SPA_RECOMMENDED_GS", "Accept Credit Cards", ""), ref tiles, ref actions));
            Assert.Empty(tiles);
            Assert.Empty(actions);
        }

        private static string Recommendation(string id, string product, string creative)
        {
            return string.Format("<recommendation><id>{0}</id><product>{1}</product><creative>{2}</creative>" +
                "<action>qbw:{0}</action><url>https://feedback.example/{0}</url></recommendation>", id, product, creative);
        }

        [Fact]
        public void DoHttpSendSignsWhenSignedInAndAppendsAGetsPayloadToTheUrl()
        {
            // The stubbed QIMWrapper.GetOauthToken splits this on ':' into consumer key, consumer
            // secret, access key and access secret; these sign the request because the last
            // argument is true.
            Environment.SetEnvironmentVariable("QB_OAUTH_TOKEN", "consumer:consumerSecret:access:accessSecret");
            int from = server.Count;

            Assert.Contains("<recommendations>", HttpUtil.DoHttpSend(RecommendationServer.Prefix + "signed", "b=2", 5000, HttpUtil.HttpSendMethod.POST, true));
            // The server prints the Authorization header on its own line before the request line,
            // so it is matched separately.
            Assert.Contains("oauth_consumer_key=\"consumer\"", server.WaitFor(line => line.StartsWith("Authorization: OAuth "), from));
            server.WaitFor(line => line == "POST /signed b=2", from);

            // For GET the payload is appended to the URL ("query?" + "c=3") and the body is empty,
            // hence the trailing space in the awaited line.
            HttpUtil.DoHttpSend(RecommendationServer.Prefix + "query?", "c=3", 5000, HttpUtil.HttpSendMethod.GET);
            server.WaitFor(line => line == "GET /query?c=3 ", from);
        }

        [Fact]
        public void IsPathUrlLikeTakesWebAndFtpLinksOnly()
        {
            Assert.True(HttpUtil.IsPathUrlLike("HTTPS://shop.example/"));
            Assert.True(HttpUtil.IsPathUrlLike("www.example.com"));
            Assert.True(HttpUtil.IsPathUrlLike("see ftp://files.example"));
            Assert.False(HttpUtil.IsPathUrlLike("C:\\Program Files\\Intuit\\Offline.html"));
        }
    }
}
