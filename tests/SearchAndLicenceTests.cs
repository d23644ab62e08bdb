/*
 * Runs the HTTP helper client against local HTTP servers to check search results and their paging,
 * image loading and retry, and the licence and registration calls. Tests that use the shared class
 * fixture call its address; the others start their own server with Serve, whose handler sets the
 * status and body for each request path. The client reports asynchronous calls through events, so
 * each test attaches a TaskCompletionSource or CountdownEvent before the call and then blocks on
 * it with Await or a timed wait. Image readiness has no event, so it is polled with
 * SpinWait.SpinUntil under a ten-second limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalroRia.CcssVm.HttpHelper;
using Xunit;
using static HttpHelper.Tests.StandInFixture;

namespace HttpHelper.Tests
{
    /// <summary>
    /// xUnit creates one StandInFixture for the whole class, so every test here shares the same
    /// server and address.
    /// </summary>
    public class SearchAndLicenceTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture _StandIn;

        public SearchAndLicenceTests(StandInFixture standIn)
        {
            _StandIn = standIn;
        }

        /// <summary>
        /// The handler is attached before SearchPredatorApi runs so a completion raised during the
        /// call is still caught; TrySetResult ignores any later raise. The response and the error
        /// string come back together as one pair.
        /// </summary>
        private static Tuple<PredatorResponseSearch, string> Search(string address, string firstName, string lastName)
        {
            var client = new IDKHttpClient { ClientBaseAddress = address };
            var completed = new TaskCompletionSource<Tuple<PredatorResponseSearch, string>>();
            client.OnPredatorApiSearchCompleted += (response, error) => completed.TrySetResult(Tuple.Create(response, error));
            client.SearchPredatorApi(firstName, lastName, "", "CA", new DateTime(1970, 1, 31), null, "desk", "pw", 98);
            return Await(completed);
        }

        [Fact]
        public void SearchFindsTheOffendersAndSetsUpTheirPages()
        {
            var result = Search(_StandIn.Address, "J", "Smith");

            Assert.Null(result.Item2);
            PredatorResponseSearch response = result.Item1;
            Assert.Equal(3, response.count);
            Assert.Equal(3, response.total_count);
            Assert.Equal("Smith, John Quincy|Smith, Joanna|Smithson, Jake",
                string.Join("|", Enumerable.Range(0, 3).Select(i => response.offenders((short)i).name)));
            // Three records fit on one page, so the page size equals the record count.
            Assert.Equal(1, response.TotalPages);
            Assert.Equal(3, response.MaxRecordsPerPage);
            Assert.Equal(3, response.offenders(0).AvailableImages);
            // The expected URL shows image paths are joined onto the server address that served
            // the search.
            Assert.Equal(_StandIn.Address + "images/310102.png", response.offenders(0).ImageUrl(1));
        }

        [Fact]
        public void SearchWithoutALastNameGivesTheServersError()
        {
            // A rejection from the server arrives as the error half of the pair, not as an
            // exception.
            Assert.Equal("A last name is required.", Search(_StandIn.Address, "J", "").Item2);
        }

        /// <summary>
        /// Pages hold at most ten records, and the records are spread evenly over the pages. For 23
        /// records, 23 over 10 rounds up to 3 pages, and 23 over 3 rounds up to 8 records per page.
        /// </summary>
        [Theory]
        [InlineData(7, 1, 7)]
        [InlineData(20, 2, 10)]
        [InlineData(23, 3, 8)]
        [InlineData(30, 3, 10)]
        public void PagesHoldAtMostTenRecords(int total, short pages, short recordsPerPage)
        {
            var response = new PredatorResponseSearch
            {
                total_count = total,
                offender = Enumerable.Range(0, total).Select(i => new PredatorOffender { name = "Offender " + i }).ToList()
            };

            // The page figures are read only after this call, because this call is what computes
            // them.
            response.PrepareImagesHolder(3, false, 0);

            Assert.Equal(pages, response.TotalPages);
            Assert.Equal(recordsPerPage, response.MaxRecordsPerPage);
        }

        [Fact]
        public void FailedImagesAreReportedAndTheirPageIsFetchedAgain()
        {
            // Request counts per path are kept in a concurrent map because the server may handle
            // requests on several threads.
            var requests = new ConcurrentDictionary<string, int>();
            string address;
            using (Serve(context =>
            {
                string path = context.Request.Url.AbsolutePath;
                requests.AddOrUpdate(path, 1, (key, count) => count + 1);
                // The first offender's image is missing; the second's is text, no image.
                context.Response.StatusCode = path == "/images/1.png" ? 404 : 200;
                // Both replies carry a plain text body, so even the 200 reply cannot be loaded as
                // an image.
                return "no picture";
            }, out address))
            {
                var response = new PredatorResponseSearch
                {
                    total_count = 2,
                    offender = new List<PredatorOffender>
                    {
                        new PredatorOffender { image = address + "images/1.png" },
                        new PredatorOffender { image = address + "images/2.png" }
                    }
                };
                // CheckIfImagesInPageAreReady fills this through ref when it has something to
                // report.
                string error = null;

                response.PrepareImagesHolder(1, false, 0);

                // A failed load still counts as settled, so this wait ends even though neither
                // image loads.
                Assert.True(SpinWait.SpinUntil(() => response.CheckIfImagesInPageAreReady(1, ref error), 10000));
                // A 404 status is reported with its status name.
                Assert.Equal("No success status: NotFound", response.offenders(0).WaitHandlesInPage[0].ErrMessage);
                // A 200 reply whose body is not an image still records an error and leaves
                // ImageIsLoaded false.
                Assert.NotNull(response.offenders(1).WaitHandlesInPage[0].ErrMessage);
                Assert.False(response.offenders(1).WaitHandlesInPage[0].ImageIsLoaded);
                // Reloading the page fetches both failed images again, which brings each path's
                // count to two.
                response.LoadPage(1);
                Assert.True(SpinWait.SpinUntil(() => requests["/images/1.png"] == 2 && requests["/images/2.png"] == 2, 10000));
                Assert.True(SpinWait.SpinUntil(() => response.CheckIfImagesInPageAreReady(1, ref error), 10000));
                // Preparing the holders again requests only the missing image, raising its count
                // to three.
                response.PrepareImagesHolder(1, false, 0);
                Assert.True(SpinWait.SpinUntil(() => requests["/images/1.png"] == 3, 10000));
            }
        }

        [Fact]
        public void CyclingImagesBySizeShowsEachOnceThenWrapsToTheFirstInOrder()
        {
            // The comma-separated url gives three images, which matches the three holders set up
            // below.
            var offender = new PredatorOffender { image = "http://localhost/images/1.png", url = "1,2,3" };
            offender.SetImageHolders(3);
            for (int i = 0; i < 3; i++)
                offender.WaitHandlesInPage[i].ImageSize = 100 * (i + 1);
            short next = 0;

            // All four calls share the same ref counter. Starting after index 0 they go to 1, then
            // 2, wrap back to 0, and then go to 1 again.
            var order = Enumerable.Range(0, 4).Select(cycle => offender.GetNextAvailableImageIndex(-1, true, 0, ref next)).ToArray();

            Assert.Equal(new[] { 1, 2, 0, 1 }, order);
        }

        [Fact]
        public void LicenceBoundCallsDeliverTheRefusal()
        {
            var client = new IDKHttpClient { ClientBaseAddress = _StandIn.Address, AccountNumber = 98 };
            var registrations = new List<string>();
            // Both client registration calls raise the same event, so the countdown starts at two.
            var registered = new CountdownEvent(2);
            // The handlers may run on different threads, so adding to the list is done under a
            // lock.
            client.OnClientRegistrationComplete += (id, error) => { lock (registrations) registrations.Add(id + "|" + error); registered.Signal(); };
            var device = new TaskCompletionSource<string>();
            client.OnDeviceRegistrationCompleted += (licence, error) => device.TrySetResult(licence + "|" + error);
            var licences = new TaskCompletionSource<ComLicenseInfo3>();
            client.OnLicenseInfoReady += info => licences.TrySetResult(info);
            var request = new DeviceRegRequest { RegistrationId = "R1", SerialNo = "SN1" };
            var requests = new[] { request };
            var locations = new LocationInfo[0];

            // All four calls are issued before any wait, so their replies can arrive in any order.
            client.RegisterClient(null, new RegistrationData(), new AccountRegistData(), new DBDownloadData(), "desk", "pw");
            client.RegisterUpgradedClient(null, new RegistrationData(), new AccountRegistData(), new RegistrationUpgradeData(), "desk", "pw");
            client.RegisterDevice(ref request, null, "desk", "pw");
            client.GetLicenseInfo(null, 3, "desk", "pw", client.UtcNow);

            Assert.True(registered.Wait(10000));
            // Each refused registration gives an empty id followed by the server's coded message.
            Assert.Equal(new[] { "|Error 0x1001: Licence refused.", "|Error 0x1001: Licence refused." }, registrations);
            // The device call reports the HTTP 403 status by name.
            Assert.Equal("|No success status: Forbidden", Await(device));
            ComLicenseInfo3 info = Await(licences);
            // A failed licence lookup still raises the event, with a single entry that holds the
            // error.
            Assert.Equal(1, info.Count);
            Assert.Equal("No success status: Forbidden", info[0].ErrMsg);
            // The synchronous calls throw a plain Exception carrying the same status message.
            Assert.Equal("No success status: Forbidden",
                Assert.Throws<Exception>(() => client.TransferDeviceLicenses(ref requests, null, "desk", "pw")).Message);
            Assert.Equal("No success status: Forbidden",
                Assert.Throws<Exception>(() => client.GetLocationsInfoToReplace(null, "LIC", 98, ref locations, "desk", "pw")).Message);
        }

        [Fact]
        public void SuccessfulLicenceRepliesAreRead()
        {
            // Replies are chosen by request path; no reply is defined for any other path.
            var replies = new Dictionary<string, string>
            {
                { "/api/Registration/Client", "{\"Message\":\"ok\",\"Value\":{\"RegistrationID\":\"R-77\",\"DBLabelsObjKey\":\"labels-77\"}}" },
                { "/api/Device/Register", "{\"DeviceLicence\":\"DL-1\",\"ErrorMsg\":\" \"}" },
                { "/api/Device/Transfer", "{\"DeviceRegRespObjs\":[{\"DeviceLicence\":\"DL-2\",\"ErrorMsg\":\" \"},{\"ErrorMsg\":\"Serial unknown\"}]}" },
                { "/api/License/Info", "{\"Licenses\":[{\"LicenseTypeID\":2,\"LicenseStatus\":1}],\"DeviceSerialNumbers\":\"SN1,SN2\"}" }
            };
            string address;
            using (Serve(context =>
            {
                context.Response.ContentType = "application/json";
                return replies[context.Request.Url.AbsolutePath];
            }, out address))
            {
                var client = new IDKHttpClient { ClientBaseAddress = address };
                var registered = new TaskCompletionSource<string>();
                client.OnClientRegistrationComplete += (id, error) => registered.TrySetResult(id + "|" + error);
                var device = new TaskCompletionSource<string>();
                client.OnDeviceRegistrationCompleted += (licence, error) => device.TrySetResult(licence + "|" + error);
                var licences = new TaskCompletionSource<ComLicenseInfo3>();
                client.OnLicenseInfoReady += info => licences.TrySetResult(info);
                // RegisterClient writes the reply's DBLabelsObjKey into this object, which is
                // checked below.
                var db = new DBDownloadData();
                var request = new DeviceRegRequest();
                // The same request is sent twice, matching the two entries in the transfer reply.
                var requests = new[] { request, request };

                // These calls use the overloads without credentials.
                client.RegisterClient(null, new RegistrationData(), new AccountRegistData(), db);
                client.RegisterDevice(ref request);
                client.GetLicenseInfo(null, 3, null, null, client.UtcNow);

                Assert.Equal("R-77|", Await(registered));
                Assert.Equal("R-77", client.RegistrationID);
                Assert.Equal("labels-77", db.LabelsDBName);
                // The device reply has a blank ErrorMsg, and the empty text after the separator
                // shows that blank counts as no error.
                Assert.Equal("DL-1|", Await(device));
                ComLicenseInfo3 info = Await(licences);
                Assert.Equal(1, info.Count);
                Assert.Equal(2, info[0].LicenseTypeID);
                Assert.Equal("SN1,SN2", info.DeviceSerialNumbers);
                // The transfer result keeps the request order and gives the licence for each
                // success and the error message for each failure.
                Assert.Equal(new[] { "DL-2", "Serial unknown" }, client.TransferDeviceLicenses(ref requests));
            }
        }
    }
}
