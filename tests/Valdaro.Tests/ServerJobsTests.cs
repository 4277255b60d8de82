using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valdaro.Services;
using Xunit;

namespace Valdaro.Tests
{
    /// <summary>
    /// The game's server stand-in, run from its built program (stubs/Server) on a free port with its own data
    /// folder (the log file) and its own copy of the static content; stopped after the tests.
    /// </summary>
    public sealed class ServerStandIn : IDisposable
    {
        /// <summary>
        /// The running server process; Dispose kills it together with its child processes.
        /// </summary>
        private readonly Process _process;

        public ServerStandIn()
        {
            // Trimming the trailing separator makes build the framework folder of the test output
            // and build.Parent its configuration folder. The next line reuses both names.
            var build = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Five levels up from the test output, then stubs/Server/bin with the same two folder
            // names as the test build. The server therefore has to be built with the same
            // configuration and framework as the tests.
            var program = Path.Combine(build.FullName, "..", "..", "..", "..", "..", "stubs", "Server", "bin", build.Parent.Name, build.Name);
            // Folder and Port are already set by their initializers when this body runs. Each
            // content file is copied under ContentFolder with its relative path kept, so tests can
            // rewrite or delete content without touching the built server.
            foreach (var file in Directory.GetFiles(Path.Combine(program, "wwwroot"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(ContentFolder, Path.GetRelativePath(Path.Combine(program, "wwwroot"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Both streams are redirected: output to find the startup line, and error to show why
            // startup failed.
            var start = new ProcessStartInfo("dotnet", Path.Combine(program, "Valdaro.Server.dll")) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["VALDARO_SERVER_PORT"] = Port.ToString();
            start.Environment["VALDARO_SERVER_DATA"] = Folder;
            start.Environment["VALDARO_SERVER_CONTENT"] = ContentFolder;
            _process = Process.Start(start);
            // Reads output until a line contains "listening" or the stream ends. A null line means
            // the output closed without that announcement.
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("The server stand-in did not start: " + _process.StandardError.ReadToEnd());
            // Keeps reading both streams in the background without awaiting, so a full pipe cannot
            // stall the server after startup.
            _process.StandardOutput.ReadToEndAsync();
            _process.StandardError.ReadToEndAsync();
        }

        /// <summary>
        /// A new Guid for each fixture instance keeps each class's data and content folders apart.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "valdaro-server-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Chosen once per fixture; the same number goes into the server's environment, Url and
        /// Settings.
        /// </summary>
        public int Port { get; } = FreePort();

        public string Url => "http://127.0.0.1:" + Port;

        public string ContentFolder => Path.Combine(Folder, "wwwroot");

        /// <summary>
        /// Each line of logs.jsonl is one JSON record. Before the server writes any, this gives an
        /// empty array, so the tests' Assert.Contains fails instead of the read throwing.
        /// </summary>
        public string[] Logs => File.Exists(Path.Combine(Folder, "logs.jsonl")) ? File.ReadAllLines(Path.Combine(Folder, "logs.jsonl")) : new string[0];

        /// <summary>The host's settings: the gift-code server, and the log service's and content's host names, here.</summary>
        public Dictionary<string, string> Settings(string giftServer = null) => new Dictionary<string, string>
        {
            ["VALDARO_SERVER"] = giftServer ?? Url,
            ["VALDARO_HOST_MAP"] = $"logs-01.loggly.com=127.0.0.1:{Port};content.valdaro.test=127.0.0.1:{Port}"
        };

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back and then
            // released by Stop.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Ends the whole process tree before deleting the temporary folder, which holds the
            // copied content and the log file.
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Gift codes, deep links, logs and external content against the server stand-in. Network
    /// answers and save writes take real time while `wait` runs game time fast, so the waits are long.
    /// </summary>
    public class ServerJobsTests : IClassFixture<ServerStandIn>, IClassFixture<DataFolder>
    {
        /// <summary>
        /// Gift code ids that the deep-link test sends with the codes C0FFEE and F00D42.
        /// </summary>
        private const string CoffeeId = "6b1f0c2e-4d7a-4e8b-9c31-0a5d2f7e1c01";
        private const string FreezeId = "6b1f0c2e-4d7a-4e8b-9c31-0a5d2f7e1c02";
        private readonly ServerStandIn _server;

        public ServerJobsTests(ServerStandIn server)
        {
            _server = server;
        }

        /// <summary>
        /// Every host starts from a stats save marking the tutorial as completed.
        /// </summary>
        private static HostRun PastTutorial()
        {
            var host = new HostRun();
            host.WriteSave("stats.ld", "{ \"HasCompletedTutorial\": true }");
            return host;
        }

        /// <summary>Clears the pad and types the code on it.</summary>
        private static string Type(string code) => string.Join("; ", Enumerable.Repeat("tap ClearButton", 6).Concat(code.Select(c => "tap Pad" + c)));

        /// <summary>
        /// Opens the gift-code panel through the coin gift button; each wait lets the next screen
        /// appear.
        /// </summary>
        private const string ToGiftCodes = "tap CoinGiftButton; wait 2; tap GiftCodeButton; wait 2";

        [Fact]
        public void GiftCodesGiveCoinsAndPowerUpAndAnswerEmptyWrongAndUsedCodes()
        {
            using (var host = PastTutorial())
            {
                var settings = _server.Settings();
                // A fresh device id per test run, reused by the second run so that C0FFEE counts
                // as already redeemed for this device.
                settings["VALDARO_DEVICE_ID"] = Guid.NewGuid().ToString("N");
                // In order: submit with an empty field, submit the wrong code ABCDEF, dismiss the
                // error popup, then enter and claim C0FFEE. Each look prints the screen at that
                // point.
                var first = host.Run($"wait 6; {ToGiftCodes}; tap SubmitButton; wait 1; {Type("ABCDEF")}; tap SubmitButton; wait 20; look; tap PopupSubmitButton; wait 2; " +
                    $"{Type("C0FFEE")}; tap SubmitButton; wait 20; tap ClaimGiftButton; wait 3; look; wait 30", settings);
                // The empty field cannot be submitted: the first code sent is the wrong one.
                Assert.Equal(2, first.Split("POST to " + _server.Url + "/api/giftcodes/redeemgift").Length - 1);
                // Status 12 is logged with the server's message, and the player is shown the
                // game's own wording on the next line.
                Assert.Contains("RedeemGift failed (12): The gift code was not found.", first);
                Assert.Contains("There is no gift with that code.", first);
                Assert.Contains("screens: SelectionPanel", first);
                // The balance after claiming C0FFEE. The second run expects the same 300, so the
                // repeated code gave nothing.
                Assert.Contains("\"Balance\": 300", host.ReadSave("ucs.ld"));

                // The same device again: the used code, then a power-up.
                var second = host.Run($"wait 6; {ToGiftCodes}; {Type("C0FFEE")}; tap SubmitButton; wait 20; look; tap PopupSubmitButton; wait 2; " +
                    $"{Type("F00D42")}; tap SubmitButton; wait 20; look; tap ClaimGiftButton; wait 30", settings);
                // Status 10 answers the repeat redemption from the same device id.
                Assert.Contains("RedeemGift failed (10): The gift code has already been redeemed.", second);
                Assert.Contains("This gift code has already been used as many times as it can be.", second);
                Assert.Contains("Freeze! | Freeze! | You got a free Freeze power-up.", second);
                // F00D42 grants a Freeze power-up with three uses, saved in profile.ld and not in
                // the coin save.
                Assert.Matches("\"PowerUpId\": \"Freeze\",\\s*\"RemainingUsages\": 3", host.ReadSave("profile.ld"));
                Assert.Contains("\"Balance\": 300", host.ReadSave("ucs.ld"));
            }
        }

        [Fact]
        public void DeepLinkOpensGiftCodesAtStartAndWhileRunning()
        {
            using (var host = PastTutorial())
            {
                // The first link is given before any wait, so the game starts with it pending. The
                // second arrives while the game runs, after C0FFEE was claimed.
                var output = host.Run($"link https://valdaro.app.link/?GiftCodeId={CoffeeId}&GiftCode=C0FFEE; wait 6; look; tap SubmitButton; wait 20; " +
                    $"tap ClaimGiftButton; wait 3; link https://valdaro.app.link/?GiftCodeId={FreezeId}&GiftCode=F00D42; wait 3; look", _server.Settings());

                // Screen changes are printed as lines beginning with [screen]. Keeping them in
                // order lets the test check the first and the last.
                var screens = output.Split('\n').Where(l => l.StartsWith("[screen]")).Select(l => l.Trim()).ToList();
                // The link opens the gift-code panel as the very first screen.
                Assert.Equal("[screen] GiftCodesPanel", screens[0]);
                // The link's code fills the six pad fields, one character each.
                Assert.Contains("texts: C | 0 | F | F | E | E", output);
                // The request body carries the gift code id taken from the link.
                Assert.Contains($"\"GiftCodeId\":\"{CoffeeId}\"", output);
                Assert.Contains("RedeemGift succeeded (200)", output);
                Assert.Contains("[screen] SelectionPanel", screens);
                // After the second link the panel is open again, filled with F00D42.
                Assert.Equal("[screen] GiftCodesPanel", screens.Last());
                Assert.Contains("texts: F | 0 | 0 | D | 4 | 2", output);
            }
        }

        [Fact]
        public void LogsAreSentFromSettingsAndAfterAnException()
        {
            using (var host = PastTutorial())
            using (var brokenGiftServer = new HttpListener())
            {
                // A gift-code server that answers a page instead of JSON: the game's DataHandler throws on it.
                var port = ServerStandIn.FreePort();
                brokenGiftServer.Prefixes.Add($"http://127.0.0.1:{port}/");
                brokenGiftServer.Start();
                // Every request gets the same HTML page with the default status, so the game's
                // deserialization of the answer fails.
                Task.Run(() =>
                {
                    while (brokenGiftServer.IsListening)
                    {
                        var context = brokenGiftServer.GetContext();
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html>Down for maintenance</html>"));
                        context.Response.Close();
                    }
                });

                host.Run("wait 6; tap SettingsButton; wait 2; tap SendLogsButton; wait 20", _server.Settings());
                // Each stored line is parsed and its fields.Tag compared.
                Assert.Contains(_server.Logs, l => JObject.Parse(l)["fields"]["Tag"].ToString() == "IAP Manager");

                var output = host.Run($"wait 6; {ToGiftCodes}; {Type("C0FFEE")}; tap SubmitButton; wait 20", _server.Settings($"http://127.0.0.1:{port}"));
                Assert.Contains("Exception detected, sending applicable logs", output);
                // The uploaded summary names the failed deserialization of the HTML answer.
                Assert.Contains(_server.Logs, l => JObject.Parse(l)["fields"]["LogSummary"].ToString().Contains("Deserialization to HttpResult`1 failed"));
            }
        }

        [Fact]
        public void ExternalLibrariesLoadWhenNewerAndLocalOnesStayWhenOlderOrBroken()
        {
            using (var host = PastTutorial())
            {
                var settings = _server.Settings();
                settings["VALDARO_EXTERNAL_LIBS"] = "1";
                // The server's copies are version 2, and both are taken over the local assets.
                var newer = host.Run("wait 20; look; tap SettingsButton; wait 2; look", settings);
                Assert.Contains("LiftLibrary: updated to version 2 from external source.", newer);
                Assert.Contains("StageLibrary: updated to version 2 from external source.", newer);
                Assert.Contains("Lift Library, version: 2", newer);
                // The newer lift library's cheaper speed upgrade.
                Assert.Contains("| 40 | 60 | 200 |", newer);

                var lifts = Path.Combine(_server.ContentFolder, "content", "LiftLibrary.json");
                var stages = Path.Combine(_server.ContentFolder, "content", "StageLibrary.json");
                // The lift library becomes version 1 with no items, so it is ignored as older. The
                // stage library is cut off mid-object, so it fails to deserialize. Both leave the
                // local assets in use.
                File.WriteAllText(lifts, "{ \"Version\": 1, \"Items\": [] }");
                File.WriteAllText(stages, "{ \"Version\": 3, \"Constants\": {");
                var olderOrCut = host.Run("wait 20; look", settings);
                Assert.Contains("LiftLibrary: the external source was ignored", olderOrCut);
                Assert.Contains("Failed to deserialize the loaded library, falling back on the local asset.", olderOrCut);
                // The speed-upgrade row shows the local asset's value again.
                Assert.Contains("| 40 | 80 | 200 |", olderOrCut);

                File.Delete(lifts);
                File.Delete(stages);
                var missing = host.Run("wait 20; look", settings);
                // With both files gone, the failure message appears once per library. Split
                // therefore gives three parts, and the game still reaches SelectionPanel.
                Assert.True(3 == missing.Split("Failed to deserialize the loaded library").Length, missing);
                Assert.Contains("screens: SelectionPanel", missing);
            }
        }

        /// <summary>
        /// DataHandler's paths under the gift calls: a server's error code, a lost connection (code 0), and the
        /// token login: credentials, the saved refresh token, a wrong password with the server's own description.
        /// </summary>
        [Fact]
        public void DataHandlerGivesServerCodesLostConnectionAndRenewsItsToken()
        {
            ValdaroDataHandler handler = null;
            SceneManager.RegisterScene("ServerJobs", () =>
            {
                var go = new GameObject("DataHandler");
                handler = go.AddComponent<ValdaroDataHandler>();
                AssetLoader.Populate(handler, JObject.Parse($@"{{ ""_hostName"": ""Valdaro"",
                    ""_serviceHosts"": [ {{ ""_name"": ""Valdaro"", ""_url"": ""{_server.Url}"" }}, {{ ""_name"": ""Down"", ""_url"": ""http://127.0.0.1:{ServerStandIn.FreePort()}"" }} ],
                    ""_encryptionKeys"": ""uktVNB67tpfPnaA4awFS9ljNt7wQJG5mcP4MEYnii5A="", ""_encryptionVector"": ""oPPttj80WDxb6yp8hmhV3g=="",
                    ""_autoInitAnonymous"": true, ""_clientId"": ""MobileApp"", ""_clientSecret"": ""valdaro-mobile-secret"", ""_apiRootPath"": ""api"" }}"), go, go);
            });
            SceneManager.LoadScene("ServerJobs");

            // Turns a callback API into a return value. The callback stores the result and sets
            // done, while the loop steps the player loop by 1/30 s of game time and sleeps 5 ms of
            // real time, for at most 20 real seconds.
            T Await<T>(Action<Action<T>> call)
            {
                var done = false;
                var result = default(T);
                call(r => { result = r; done = true; });
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (!done && DateTime.UtcNow < deadline)
                {
                    PlayerLoop.Step(1f / 30f);
                    Thread.Sleep(5);
                }
                // Without an answer in time the test fails here, instead of returning default(T).
                Assert.True(done, "no answer");
                return result;
            }
            // Only RedeemGift's status is kept; the gift is dropped.
            int Redeem(string id, string code) => Await<int>(back => handler.RedeemGift(id, code, (status, gift) => back(status)));

            // Before any login, an unknown code gets the server's status 12.
            Assert.Equal(12, Redeem(null, "ABCDEF"));

            // Success and failure both report through back, so a failure yields the error text in
            // place of the user name.
            Assert.Equal("ann", Await<string>(back => handler.TryLoginWithCredentials("ann", "secret1", back, (error, status) => back(error))));
            Assert.True(handler.IsLoggedIn);
            Assert.Equal(Fox.Data.DataStoreStatus.Ready, handler.Status);
            // Sent with the bearer token, which the server checks.
            Assert.Equal(200, Redeem(CoffeeId, "C0FFEE"));
            // Logs in again using the refresh token saved by the credential login.
            Assert.Equal("ann", Await<string>(back => handler.TryLoginWithRefreshToken(back, (error, status) => back(error))));
            // The wrong password returns the server's own description as the error.
            Assert.Equal("The user name or password is incorrect.", Await<string>(back => handler.TryLoginWithCredentials("ann", "wrong", back, (error, status) => back(error))));

            // Requests now go to Down, where nothing listens, and RedeemGift reports status 0.
            handler.HostName = "Down";
            Assert.Equal(0, Redeem(null, "F00D42"));
        }
    }
}
