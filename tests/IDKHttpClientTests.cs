using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalroRia.CcssVm.HttpHelper;
using Xunit;
using static HttpHelper.Tests.StandInFixture;

namespace HttpHelper.Tests
{
    public class IDKHttpClientTests : IClassFixture<StandInFixture>
    {
        /// <summary>
        /// AAMVA barcode text. The first test expects its name, birth date and address fields back
        /// in DriverLicenseData.
        /// </summary>
        private const string Aamva = "@\n\x1e\rANSI 636014040002DL00410278ZC03190024DLDAQD1234562\nDCSSMITH\nDACJOHN\nDADQUINCY\n"
                                   + "DBB01311970\nDBC1\nDAIANYTOWN\nDAJCA\nDAK90223\n";
        private readonly StandInFixture _StandIn;

        public IDKHttpClientTests(StandInFixture standIn)
        {
            _StandIn = standIn;
        }

        private IDKHttpClient NewClient()
        {
            // Account 98 is the value the account-info rows must report as AccountNumber.
            return new IDKHttpClient { ClientBaseAddress = _StandIn.Address, AccountNumber = 98 };
        }

        private static TaskCompletionSource<Tuple<DriverLicenseData, string>> DriverLicence(IDKHttpClient client)
        {
            var ready = new TaskCompletionSource<Tuple<DriverLicenseData, string>>();
            // The data and the error arrive together; the first raise completes the task.
            client.DriverLicDataReady += (data, error) => ready.TrySetResult(Tuple.Create(data, error));
            return ready;
        }

        private static TaskCompletionSource<ComAccountInfoData> AccountInfo(IDKHttpClient client)
        {
            var ready = new TaskCompletionSource<ComAccountInfoData>();
            // Both events complete the same task, so one helper serves both account info and app
            // installation info.
            client.OnCcssVmAccountInfoReady += info => ready.TrySetResult(info);
            client.OnCcssVmAppInstallationInfoReady += info => ready.TrySetResult(info);
            return ready;
        }

        /// <summary>
        /// Flattens the rows to "Description=Value;" in index order, for example
        /// "AccountNumber=98;EregUser=;UserName=desk;", so a whole reply can be compared as one
        /// string.
        /// </summary>
        private static string Rows(ComAccountInfoData info)
        {
            string rows = "";
            for (short i = 0; i < info.Count; i++)
                rows += info[i].Description + "=" + info[i].Value + ";";
            return rows;
        }

        [Fact]
        public void RawBarcodeDataGivesTheDriverLicence()
        {
            var client = NewClient();
            var ready = DriverLicence(client);

            // An empty return means the text was accepted for sending. The licence itself arrives
            // later through DriverLicDataReady.
            Assert.Equal("", client.ProcessDrvLicRowData(Aamva));

            var result = Await(ready);
            Assert.Null(result.Item2);
            DriverLicenseData licence = result.Item1;
            Assert.Equal("SMITH JOHN QUINCY", licence.LastName + " " + licence.FirstName + " " + licence.MiddleName);
            // The birth date written as 01311970 in the barcode must come back formatted as
            // "01/31/1970".
            Assert.Equal("01/31/1970", licence.DOB);
            Assert.Equal("ANYTOWN CA 90223", licence.City + " " + licence.State + " " + licence.ZipCode);
        }

        [Fact]
        public void BarcodeTextThatIsNoLicenceGivesTheServersMessage()
        {
            var client = NewClient();
            var ready = DriverLicence(client);

            client.ProcessDrvLicRowData("not a licence");

            // Text that is not a licence still completes the event, but with null data and the
            // server's message as the error.
            Assert.Equal("The barcode is not an AAMVA driver licence.", Await(ready).Item2);
        }

        [Fact]
        public void EmptyBarcodeDataIsNotSent()
        {
            var client = NewClient();
            var ready = DriverLicence(client);

            Assert.Equal("No barcode data was given.", client.ProcessDrvLicRowData(""));

            // Empty input is refused at once with a message and never sent; no event must arrive
            // within half a second.
            Assert.False(ready.Task.Wait(500));
        }

        [Fact]
        public void RegistrationTokenIsReturned()
        {
            // The token must be exactly 32 uppercase hexadecimal characters.
            Assert.Matches("^[0-9A-F]{32}$", NewClient().GetRegistrationToken());
        }

        [Fact]
        public void RegisteredDataBaseFillsTheDownloadData()
        {
            var db = new DBDownloadData();

            // Registration 42 must appear zero-padded to eight digits in every derived name:
            // "Labels_00000042", "db/00000042" and "bucket-00000042".
            NewClient().GetRegisteredDataBase(null, 42, db, "desk", "pw");

            Assert.Equal("Labels_00000042", db.LabelsDBName);
            Assert.Equal("desk", db.DBUserName);
            Assert.Equal(_StandIn.Address + "db/00000042", db.ServiceURL);
            Assert.Equal("bucket-00000042", db.BucketName);
        }

        [Fact]
        public void PostRegistrationUpgradeReturnsTheResponseOrThrowsTheApiError()
        {
            var client = NewClient();
            var import = new ImportInfo { UpgradeToken = "T1", InstallationID = 7, LocationID = "L2", RequestedAction = "Import" };

            Assert.Equal("Import done for installation 00000007 at location L2.", client.ProcessPostRegistrationUpgrade(ref import));

            import.UpgradeToken = null;
            var error = Assert.Throws<Exception>(() => client.ProcessPostRegistrationUpgrade(ref import));
            // The API's error comes back as a plain Exception whose message joins the error code
            // and the server's text.
            Assert.Equal("Error 0x1001: An upgrade token is required.", error.Message);
        }

        [Fact]
        public void AccountInfoCarriesTheEregCredentialsWhenGiven()
        {
            var client = NewClient();
            var withEreg = AccountInfo(client);
            client.GetCcssVmAccountInfo(null, "desk", "pw", client.UtcNow, "ereg1", "secret");
            // Given ereg credentials, EregUser carries the user. Without them, the row below is
            // still present but empty.
            Assert.Equal("AccountNumber=98;EregUser=ereg1;UserName=desk;", Rows(Await(withEreg)));

            client = NewClient();
            var withoutEreg = AccountInfo(client);
            client.GetCcssVmAccountInfo(null, "desk", "pw", client.UtcNow);
            Assert.Equal("AccountNumber=98;EregUser=;UserName=desk;", Rows(Await(withoutEreg)));
        }

        [Fact]
        public void AppInstallationInfoIsReady()
        {
            var client = NewClient();
            var ready = AccountInfo(client);

            client.GetAppInstallationInfo(null, 7, "desk", "pw", client.UtcNow);

            // Installation 7 must come back zero-padded to "00000007".
            Assert.Equal("InstallationID=00000007;UserName=desk;", Rows(Await(ready)));
        }

        [Fact]
        public void CredentialsAnHourOffEndInTimeOutOfSync()
        {
            var client = NewClient();
            var ready = AccountInfo(client);

            client.GetCcssVmAccountInfo(null, "desk", "pw", client.UtcNow.AddHours(-1));

            // A timestamp an hour behind must come back as an error row carrying -60 minutes.
            Assert.Equal("Error=Local system time out of sync:-60;", Rows(Await(ready)));
        }

        [Fact]
        public void RepeatedErrorsAreLoggedOnceAndCountedWhenFlushed()
        {
            string folder = NewDataFolder(_StandIn.Address);
            // No server listens on this FreePort address, so every call fails. The folder from
            // NewDataFolder serves only to hold the log.
            var client = new IDKHttpClient { ClientBaseAddress = "http://localhost:" + FreePort() + "/" };
            client.ApplicationDataPath = folder;
            client.LogFileName = "http.log";
            string log = Path.Combine(folder, "http.log");

            for (int i = 0; i < 7; i++)
                Assert.Throws<Exception>(() => client.GetRegisteredDataBase(null, 1, new DBDownloadData()));
            // Seven failures must leave just one log line: repeats of the same error are counted
            // instead of written again.
            Assert.Single(Regex.Matches(File.ReadAllText(log), "Error in GetRegisteredDataBase"));
            client.ExecuteCommand(99);
            client.ExecuteCommand(4);

            string text = File.ReadAllText(log);
            Assert.Contains("Unknown command: 99", text);
            // After command 4 the log must hold the repeat count. The minutes figure is 0 because
            // all seven failures come within moments of each other.
            Assert.Contains("GetRegisteredDataBase(7 times in the last 0 min.)", text);
        }

        [Fact]
        public void CancelRequestLetsTheNextCallUseANewClient()
        {
            var client = NewClient();
            // Command 2 is the cancel request named by this test. A call made after it must still
            // get a token.
            client.ExecuteCommand(2);

            Assert.NotEmpty(client.GetRegistrationToken());
        }
    }
}
