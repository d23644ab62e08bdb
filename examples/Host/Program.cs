/*
 * Drives the library end to end against a server address (args[0]) and a data folder (args[1]). It
 * writes a sync settings file into the folder, runs one sync cycle through ClientSyncDataVB, then
 * makes a series of IDKHttpClient calls in turn. Every asynchronous result arrives on an event
 * handler, which prints it and sets the shared Done event. After each call Main blocks in Wait
 * until that signal comes or 30 seconds pass. Values caught by handlers (the search result, the
 * token, the message id) feed later calls, so the calls must stay in this order.
 */
using System;
using System.IO;
using System.Threading;
using GalroRia.CcssVm.HttpHelper;

namespace Host
{
    /// <summary>
    /// Does what the desktop host does through COM: creates the library's classes, sets them up,
    /// hooks their events and calls them once each, printing what comes back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Raw barcode text passed as is to ProcessDrvLicRowData, which posts it inside a
        /// DriverLicenseRawData body; the escaped control characters are part of the data and must
        /// stay in place.
        /// </summary>
        private const string Aamva = "@\n\x1e\rANSI 636014040002DL00410278ZC03190024DLDAQD1234562\nDCSSMITH\nDACJOHN\nDADQUINCY\n"
                                   + "DBB01311970\nDBC1\nDAIANYTOWN\nDAJCA\nDAK90223\n";
        /// <summary>
        /// Auto-reset, so each Set releases exactly one Wait and then rearms. If two handlers set
        /// it before the next Wait, that Wait returns at once.
        /// </summary>
        private static readonly AutoResetEvent Done = new AutoResetEvent(false);

        /// <summary>
        /// Prints the label, then the values joined by " | "; string.Join turns null elements into
        /// empty text, so a null error shows as a blank column.
        /// </summary>
        private static void Print(string what, params object[] values)
        {
            Console.WriteLine(what + ": " + string.Join(" | ", values));
        }

        /// <summary>
        /// Blocks the main thread for up to 30000 ms until some handler calls Done.Set. On timeout
        /// it only prints a note and Main moves on, so later calls may run with captured values
        /// still null.
        /// </summary>
        private static void Wait()
        {
            if (!Done.WaitOne(30000))
                Console.WriteLine("(no answer in 30 s)");
        }

        public static void Main(string[] args)
        {
            // args[0] is the server base address used by both classes; args[1] is the folder that
            // holds the settings, the logs and the downloaded tables.
            string address = args[0], folder = args[1];
            // CreateDirectory does nothing when the folder already exists, so a folder can be
            // reused between runs.
            Directory.CreateDirectory(folder);
            // Start reads this file for the base address and the timer period. With a 60 second
            // period and Wait capped at 30 seconds, only the timer's immediate first tick syncs
            // before Stop.
            File.WriteAllText(Path.Combine(folder, "ClientSync.json"),
                "{\"SyncBaseAddress\": \"" + address + "\", \"SyncIntervalSeconds\": 60}");

            // Configured fully before Start, which is where the settings file is read.
            var sync = new ClientSyncDataVB { AppDataPath = folder, RegistrationId = "00001234", AppVersion = "1.0.0" };
            sync.LogFileName = "sync.log";
            sync.OnGlobalSettingsChanged += (hasError, param) => Print("OnGlobalSettingsChanged", hasError, param);
            sync.OnLabelsSettingsChanged += (hasError, param) => Print("OnLabelsSettingsChanged", hasError, param);
            sync.OnSpecialSettingsChanged += (hasError, param) => Print("OnSpecialSettingsChanged", hasError, param);
            sync.OnLicenseCodeChanged += licences => Print("OnLicenseCodeChanged", licences.Count);
            // Sync completion, reported for success and for failure alike, is one of three
            // handlers that release Wait; the error and connection-change handlers are the other
            // two.
            sync.OnSyncComplete += (hasError, param, port) => { Print("OnSyncComplete", hasError, param, port); Done.Set(); };
            sync.OnNewUpdate += (hasError, param) => Print("OnNewUpdate", hasError, param);
            sync.OnSyncStop += (hasError, param) => Print("OnSyncStop", hasError, param);
            // Answers a credentials request by writing a comma-separated user and password into
            // the ref string. It does not release Wait, because a sync result follows it.
            sync.OnNewCredentialsRequest += (ref string credentials, int rows) => { Print("OnNewCredentialsRequest", rows); credentials = "frontdesk,secret"; };
            sync.OnImageSyncCompleted += (hasError, param) => Print("OnImageSyncCompleted", hasError, param);
            sync.OnSyncError += message => { Print("OnSyncError", message); Done.Set(); };
            sync.OnInternetConnectionChanged += (hasError, param) => { Print("OnInternetConnectionChanged", hasError, param); Done.Set(); };
            // Queues one local action so that it goes out with the next sync.
            sync.AddLocalAction("V-1", "CheckIn");
            // Starts the timer, whose first tick syncs at once on a thread-pool thread while Main
            // waits below.
            sync.Start();
            Wait();
            // Stops further ticks before the sync folder is inspected.
            sync.Stop();
            // Labels.json exists only if a sync reply carried a table named Labels.
            Print("Labels.json", File.Exists(Path.Combine(folder, "Labels.json")) ? File.ReadAllText(Path.Combine(folder, "Labels.json")) : "missing");

            // Default routes such as api/DriverLicense/RawData resolve against ClientBaseAddress.
            // ApplicationDataPath must name an existing folder, which CreateDirectory above
            // ensures, and it must be set before LogFileName.
            var client = new IDKHttpClient { ApplicationDataPath = folder, ClientBaseAddress = address, AccountNumber = 98 };
            client.LogFileName = "http.log";
            var app = new NotificationAppInfo { appVersion = "1.0.0", installationId = 1234, location = "Front desk" };
            // Stores the notification base address, the account and the app info for later
            // notification calls. An empty localIpAddress is filled in through the ref, and 10
            // sets the polling limit in seconds.
            client.SetNotificationSettings(address, 98, ref app, 10);
            // Written by handlers on thread-pool threads and read by Main only after Wait returns.
            PredatorResponseSearch found = null;
            string token = null, messageUid = null;
            client.DriverLicDataReady += (licence, error) =>
            {
                Print("DriverLicDataReady", licence?.LastName, licence?.FirstName, licence?.DOB, licence?.City, licence?.State, licence?.ZipCode, error);
                Done.Set();
            };
            client.OnClientRegistrationComplete += (id, error) => { Print("OnClientRegistrationComplete", id, error); Done.Set(); };
            client.OnPredatorApiSearchCompleted += (response, error) => { found = response; Print("OnPredatorApiSearchCompleted", response?.count, error); Done.Set(); };
            client.OnDeviceRegistrationCompleted += (licence, error) => { Print("OnDeviceRegistrationCompleted", licence, error); Done.Set(); };
            client.OnLicenseInfoReady += licences => { Print("OnLicenseInfoReady", licences.Count); Done.Set(); };
            client.OnCcssVmAccountInfoReady += info =>
            {
                // Count is a short, so the loop counter is one too.
                for (short i = 0; i < info.Count; i++)
                    Print("OnCcssVmAccountInfoReady", info[i].Description, info[i].Value);
                Done.Set();
            };
            client.OnCcssVmAppInstallationInfoReady += info => { Print("OnCcssVmAppInstallationInfoReady", info.Count); Done.Set(); };
            client.OnNotificationAuthTokenReady += (value, error) => { token = value; Print("OnNotificationAuthTokenReady", value, error); Done.Set(); };
            client.OnNotificationMessageResponse += (id, error) => { messageUid = id; Print("OnNotificationMessageResponse", id, error); Done.Set(); };
            client.OnNotificationImageUploadResponse += (url, error) => { Print("OnNotificationImageUploadResponse", url, error); Done.Set(); };
            client.OnNotificationGetActionResponse += (status, error) => { Print("OnNotificationGetActionResponse", status, error); Done.Set(); };
            client.OnNotificationSendActionResponse += (id, error) => { Print("OnNotificationSendActionResponse", id, error); Done.Set(); };

            // Returns an empty string at once; the parsed licence, or the error, arrives later on
            // DriverLicDataReady.
            client.ProcessDrvLicRowData(Aamva);
            Wait();

            // Empty first and middle names go out as empty query values, and a null ControllerUri
            // selects the default search route.
            client.SearchPredatorApi("", "Smith", "", "CA", new DateTime(1970, 1, 31), null, "frontdesk", "secret", 98);
            Wait();
            // Lists offenders only when the search event delivered a reply with error_code 0.
            if (found != null && found.error_code == 0)
                for (short i = 0; i < found.MaxRecordsPerPage; i++)
                    Print("Offender " + (i + 1), found.offenders(i).name, found.offenders(i).birth, found.offenders(i).status, found.offenders(i).AvailableImages + " images");

            // Passes the current UTC time, which becomes the Date header of the request.
            client.GetCcssVmAccountInfo(null, "frontdesk", "secret", client.UtcNow);
            Wait();

            // The token comes back through OnNotificationAuthTokenReady, and its scheme through
            // NotificationAccessTokenType; both are used by the calls below.
            client.GetNotificationAuthenticationToken("oauth/token", "desk-app", "app-secret", "frontdesk", "secret", "password");
            Wait();
            var checkIn = new NotificationCheckIn { firstName = "John", lastName = "Smith", dateOfBirth = "01/31/1970", checkInMethod = "Manual Entry" };
            // Without offenders in found, the message carries a single match_not_found entry. The
            // message id it returns is kept in messageUid for the two calls that follow.
            client.SendSocNotificationRequest("api/notification/soc", ref checkIn, found, token, client.NotificationAccessTokenType);
            Wait();
            // Posts a reply, with status, initials and a comment, to the message just created.
            client.SendResponseToNotificationMessage("api/notification/response", messageUid, "acknowledged", "JD", "Escorted to office", token, client.NotificationAccessTokenType);
            Wait();
            // Starts polling on a background task. Wait returns when a status arrives, when the 10
            // second limit passes, or when a request fails.
            client.GetResponseToNotificationMessage("api/notification/response", "messageUid=" + messageUid, token, client.NotificationAccessTokenType);
            Wait();
        }
    }
}
