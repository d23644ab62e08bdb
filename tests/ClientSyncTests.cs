using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalroRia.CcssVm.HttpHelper;
using Xunit;
using static HttpHelper.Tests.StandInFixture;

namespace HttpHelper.Tests
{
    public class ClientSyncTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture _StandIn;

        public ClientSyncTests(StandInFixture standIn)
        {
            _StandIn = standIn;
        }

        /// <summary>
        /// One client with every event hooked, each into its own TaskCompletionSource. TrySetResult
        /// keeps only the first raise, so a repeated event cannot throw inside the client or change
        /// what the test sees.
        /// </summary>
        private class SyncRun
        {
            public readonly ClientSyncDataVB Client = new ClientSyncDataVB { RegistrationId = "00001234", AppVersion = "1.0.0" };
            public readonly TaskCompletionSource<string> Complete = new TaskCompletionSource<string>();
            public readonly TaskCompletionSource<string> Error = new TaskCompletionSource<string>();
            public readonly TaskCompletionSource<bool> Labels = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<string> Images = new TaskCompletionSource<string>();
            public readonly TaskCompletionSource<bool> NewUpdate = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<bool> ConnectionLost = new TaskCompletionSource<bool>();
            /// <summary>
            /// Starts at -1 so that "never asked" can be told apart from "asked with zero rows
            /// ready".
            /// </summary>
            public int CredentialsAsked = -1;
            public readonly string Folder;

            public SyncRun(string address, string credentials)
            {
                Folder = NewDataFolder(address);
                Client.AppDataPath = Folder;
                // Completion is recorded as "hasError param port". The tests check only the first
                // word and the trailing port.
                Client.OnSyncComplete += (hasError, param, port) => Complete.TrySetResult(hasError + " " + param + " " + port);
                Client.OnSyncError += message => Error.TrySetResult(message);
                // Labels and NewUpdate keep only hasError, so False means the event came without
                // an error, not that nothing changed or no update exists.
                Client.OnLabelsSettingsChanged += (hasError, param) => Labels.TrySetResult(hasError);
                Client.OnGlobalSettingsChanged += (hasError, param) => { };
                Client.OnImageSyncCompleted += (hasError, param) => Images.TrySetResult(hasError + " " + param);
                Client.OnNewUpdate += (hasError, param) => NewUpdate.TrySetResult(hasError);
                Client.OnInternetConnectionChanged += (hasError, param) => ConnectionLost.TrySetResult(hasError);
                Client.OnSyncStop += (hasError, param) => { };
                // The answer goes back to the client through the ref parameter; a null credentials
                // string leaves the client with none. rowsReadyToSend is kept so a test can see
                // how many local actions were waiting.
                Client.OnNewCredentialsRequest += (ref string answer, int rowsReadyToSend) =>
                {
                    CredentialsAsked = rowsReadyToSend;
                    answer = credentials;
                };
            }
        }

        [Fact]
        public void FirstSyncWritesTablesAndImagesAndSendsTheLocalActions()
        {
            var run = new SyncRun(_StandIn.Address, "desk1,secret");
            string code = Guid.NewGuid().ToString("N");
            run.Client.AddLocalAction(code, "CheckIn");
            run.Client.AddLocalAction(code, "CheckOut");

            run.Client.Start();

            // Stop comes only after completion, so the whole first sync has run before the files
            // are checked.
            string complete = Await(run.Complete);
            run.Client.Stop();
            Assert.StartsWith("False ", complete);
            Assert.EndsWith(" " + new Uri(_StandIn.Address).Port, complete);
            Assert.False(Await(run.Labels));
            Assert.Contains("Check In", File.ReadAllText(Path.Combine(run.Folder, "Labels.json")));
            Assert.True(File.Exists(Path.Combine(run.Folder, "Globals.json")));
            Assert.Equal("False 2", Await(run.Images));
            Assert.True(File.Exists(Path.Combine(run.Folder, "Images", "101.png")));
            Assert.False(Await(run.NewUpdate));

            using (var http = new HttpClient())
            {
                // GET api/Sync/Actions answers only with Basic credentials whose user and password
                // are both non-empty.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("desk1:secret")));
                string actions = http.GetStringAsync(_StandIn.Address + "api/Sync/Actions").Result;
                Assert.Contains("{\"Code\":\"" + code + "\",\"Action\":\"CheckIn\",\"RegistrationId\":\"00001234\"}", actions);
                Assert.Contains("{\"Code\":\"" + code + "\",\"Action\":\"CheckOut\",\"RegistrationId\":\"00001234\"}", actions);
            }
        }

        [Fact]
        public void UnauthorizedSyncAsksForCredentialsAndRetriesWithThem()
        {
            var run = new SyncRun(_StandIn.Address, "desk2,secret");
            run.Client.AddLocalAction("A1", "CheckIn");

            run.Client.Start();

            Assert.StartsWith("False ", Await(run.Complete));
            run.Client.Stop();
            // 1 is the single local action added above, reported as the rows ready to send when
            // credentials were asked.
            Assert.Equal(1, run.CredentialsAsked);
            // The refused first attempt must not surface as a sync error.
            Assert.False(run.Error.Task.IsCompleted);
        }

        [Fact]
        public void NoCredentialsFromTheHostEndsTheSyncInError()
        {
            var run = new SyncRun(_StandIn.Address, null);

            run.Client.Start();

            Assert.Equal("True Synchronization Failed!: Sync credentials required. 0", Await(run.Complete));
            run.Client.Stop();
            Assert.Equal("Sync credentials required.", Await(run.Error));
        }

        [Fact]
        public void NoServerRaisesConnectionLost()
        {
            // Nothing is expected to listen on the FreePort address, so the first request cannot
            // connect.
            var run = new SyncRun("http://localhost:" + FreePort() + "/", "desk3,secret");

            run.Client.Start();

            Assert.True(Await(run.ConnectionLost));
            run.Client.Stop();
        }

        [Fact]
        public void EventsWithoutASubscriberAreSkipped()
        {
            // Only completion, errors and credentials are hooked: the tables, images and stop
            // pass with no subscriber, and nothing is logged.
            string folder = NewDataFolder(_StandIn.Address);
            // LogFileName is set so that any event skipped for want of a subscriber would show up
            // in sync.log. The assert below requires that the file is never created.
            var client = new ClientSyncDataVB { RegistrationId = "00001235", AppDataPath = folder, LogFileName = "sync.log" };
            var complete = new TaskCompletionSource<bool>();
            var error = new TaskCompletionSource<string>();
            client.OnSyncComplete += (hasError, param, port) => complete.TrySetResult(hasError);
            client.OnSyncError += message => error.TrySetResult(message);
            client.OnNewCredentialsRequest += (ref string answer, int rowsReadyToSend) => answer = "desk5,secret";

            client.Start();

            Assert.False(Await(complete));
            client.Stop();
            Assert.False(error.Task.IsCompleted);
            Assert.False(File.Exists(Path.Combine(folder, "sync.log")));

            // A lost connection, and a sync error, with no subscriber: only logged.
            string lostFolder = NewDataFolder("http://localhost:" + FreePort() + "/");
            // A client with no RegistrationId and no server. The lost connection must be logged,
            // and it must not raise OnSyncError within a second.
            var lost = new ClientSyncDataVB { AppDataPath = lostFolder, LogFileName = "sync.log" };
            lost.OnSyncError += message => error.TrySetResult(message);
            lost.Start();
            Assert.True(SpinWait.SpinUntil(() => LogHolds(lostFolder, "No Internet Connection"), 10000));
            Assert.False(error.Task.Wait(1000));
            lost.Stop();
            // A separate fixture, so the clock offset never reaches the server shared by the
            // class.
            using (var skewed = new StandInFixture())
            {
                skewed.Server.ClockOffset = TimeSpan.FromHours(1);
                string skewedFolder = NewDataFolder(skewed.Address);
                var skewedClient = new ClientSyncDataVB { AppDataPath = skewedFolder, LogFileName = "sync.log" };
                skewedClient.Start();
                Assert.True(SpinWait.SpinUntil(() => LogHolds(skewedFolder, "Error code 401: TimeDiff:-60"), 10000));
                skewedClient.Stop();
                // "Object reference" is the start of a NullReferenceException message. Its absence
                // shows that the events with no subscriber were skipped without one.
                Assert.False(LogHolds(skewedFolder, "Object reference"));
            }
        }

        /// <summary>
        /// Reads the log without throwing. A FileNotFoundException is an IOException, so a log that
        /// does not exist yet, or is in use, gives false and lets SpinUntil try again.
        /// </summary>
        private static bool LogHolds(string folder, string text)
        {
            try
            {
                return File.ReadAllText(Path.Combine(folder, "sync.log")).Contains(text);
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Fact]
        public void ClockSkewRaisesSyncError()
        {
            using (var skewed = new StandInFixture())
            {
                skewed.Server.ClockOffset = TimeSpan.FromHours(1);
                var run = new SyncRun(skewed.Address, "desk4,secret");

                run.Client.Start();

                Assert.Equal("Local system time out of sync:-60", Await(run.Error));
                run.Client.Stop();
            }
        }
    }
}
