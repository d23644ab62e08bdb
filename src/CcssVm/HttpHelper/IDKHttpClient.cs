/*
 * Exposes to COM hosts a client for a web API rooted at ClientBaseAddress and for a separate
 * notification API. Each public call builds a request with ControllerRequest or
 * NotificationRequest. SendAsync returns at once and hands the parsed reply, or an error text, to
 * a callback that raises an event; Send blocks and throws on error. Both share ProcessAsyncTask
 * for status checks, logging and parsing, and both use one lazily made HttpClient that
 * CancelRequest or a timeout change discards. SetNotificationSettings must run before the
 * notification message calls, and ApplicationDataPath must be set before LogFileName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// The web API and notification API client that COM hosts create; results of the calls that
    /// return nothing come through the HttpHelperEvents events.
    /// </summary>
    [Guid("C8E961D2-E5BA-46AB-B46F-782168E36D3B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(HttpHelperEvents))]
    public class IDKHttpClient : IIDKHttpClient
    {
        /// <summary>
        /// These events are raised on the thread-pool thread where the request finishes, not on the
        /// thread of the caller.
        /// </summary>
        public event DriverLicDataReadyEventHandler DriverLicDataReady;
        public event BasicValueErrorEventHandler OnClientRegistrationComplete;
        public event PredatorApiSearchCompleted OnPredatorApiSearchCompleted;
        public event BasicValueErrorEventHandler OnDeviceRegistrationCompleted;
        public event LicenseInfoReadyEventHandler OnLicenseInfoReady;
        public event CcssVmAccountInfoReadyEventHandler OnCcssVmAccountInfoReady;
        public event BasicValueErrorEventHandler OnNotificationAuthTokenReady;
        public event BasicValueErrorEventHandler OnNotificationMessageResponse;
        public event BasicValueErrorEventHandler OnNotificationImageUploadResponse;
        public event BasicValueErrorEventHandler OnNotificationGetActionResponse;
        public event BasicValueErrorEventHandler OnNotificationSendActionResponse;
        public event CcssVmAccountInfoReadyEventHandler OnCcssVmAppInstallationInfoReady;

        #region Properties and Private Fields
        private string _ApplicationDataPath;
        private string _LogFileName;
        /// <summary>
        /// Turns on only when LogFileName is set; until then errors are returned as text and no log
        /// is written.
        /// </summary>
        private bool _LogErrors;
        /// <summary>
        /// Request timeout in milliseconds, read only when a new HttpClient is made.
        /// </summary>
        private int _RequestTimeOutMilSec = 30000;
        private bool _EnableTLS12Support;
        private HttpClient _AppHttpClient;
        private readonly Stopwatch _StopWatch = new Stopwatch();

        private string _NotificationApiBaseAddress;
        private int _NotificationAcctNumber;
        private NotificationAppInfo _NotificationAppInfo;
        /// <summary>
        /// Polling limit in seconds for GetResponseToNotificationMessage, copied when each poll
        /// starts.
        /// </summary>
        private int _MaxSecondsToWaitForResponse;
        /// <summary>
        /// Holds the source of the newest poll only; CancelNotificationPolling reaches that one.
        /// </summary>
        private CancellationTokenSource _NotificationPolling;

        public string ApplicationDataPath
        {
            get { return _ApplicationDataPath; }
            set
            {
                // Rejects null, empty and missing folders. The stored path always ends with a
                // backslash, because other paths are built by concatenation: folder X with log
                // http.log gives X\http.log.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("value");
                if (!Directory.Exists(value))
                    throw new ArgumentException("Application path does not exists.");
                _ApplicationDataPath = value.EndsWith("\\") ? value : value + "\\";
            }
        }

        public string LogFileName
        {
            get { return _LogFileName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("File Name is null or empty");
                // ApplicationDataPath must be set first, because LogFilePath is built from both.
                if (_ApplicationDataPath == null)
                    throw new ArgumentNullException("Application path is null.");
                _LogFileName = value;
                _LogErrors = true;
                // Runs on every set, and receives the count of HttpClientMethods names.
                HelperMethods.InitializeErrorHandler(Enum.GetNames(typeof(HttpClientMethods)).Length);
            }
        }

        /// <summary>
        /// Without a log file name this is just the data path; writes to it are guarded by
        /// _LogErrors.
        /// </summary>
        private string LogFilePath { get { return _ApplicationDataPath + _LogFileName; } }

        public string ClientBaseAddress { get; set; }
        /// <summary>
        /// Serves as the Date of requests and as the base for token expiry and polling deadlines.
        /// </summary>
        public DateTime UtcNow { get { return DateTime.UtcNow; } }
        public string RegistrationID { get; set; }
        public int AccountNumber { get; set; }

        public int RequestTimeOutMilSec
        {
            get { return _RequestTimeOutMilSec; }
            set
            {
                // A client's timeout is fixed once it has sent, so the next call takes a new one.
                _RequestTimeOutMilSec = value;
                _AppHttpClient = null;
            }
        }

        /// <summary>
        /// Time since the last StopWatchStart (command 1); it stays zero until that is called.
        /// </summary>
        public float StopWatchElapsedMilliSeconds { get { return (float)_StopWatch.Elapsed.TotalMilliseconds; } }

        public bool EnableTLS12Support
        {
            get { return _EnableTLS12Support; }
            set
            {
                _EnableTLS12Support = value;
                // Only adds TLS 1.2, for the whole process; setting false removes nothing.
                if (value)
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
        }

        public string NotificationMessageID { get; private set; }
        public string NotificationActionResponseMessageID { get; private set; }
        public string NotificationActionResponseHandledBy { get; private set; }
        /// <summary>
        /// Set from the token reply; hosts pass it back as TokenType on later calls.
        /// </summary>
        public string NotificationAccessTokenType { get; private set; }
        /// <summary>
        /// Updated to the UTC time, in round-trip format, before each poll request.
        /// </summary>
        public string NotificationSinceTimeStamp { get; private set; }
        public DateTime NotificationAccessTokenExpiration { get; private set; }
        public bool NotificationSettingsSet { get; private set; }

        private HttpClient AppHttpClient
        {
            get
            {
                // Reads the field once into a local, so a concurrent CancelRequest that clears it
                // cannot make this getter return null. The next client gets the current timeout.
                HttpClient client = _AppHttpClient;
                if (client == null)
                    _AppHttpClient = client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_RequestTimeOutMilSec) };
                return client;
            }
        }
        #endregion

        #region Requests
        /// <summary>
        /// A web API request to ControllerUri, else to the default route, relative to
        /// ClientBaseAddress; routeSuffix (an id or a query) follows either.
        /// </summary>
        private HttpRequestMessage ControllerRequest(HttpMethod method, string controllerUri, string defaultRoute,
            string routeSuffix, string userName, string password, DateTime credentialsUtcNow, object body)
        {
            // Picks the route and appends the suffix: a null ControllerUri, the default
            // api/License/Info and ?accountNumber=98&appVersion=3 give
            // api/License/Info?accountNumber=98&appVersion=3.
            string route = (string.IsNullOrEmpty(controllerUri) ? defaultRoute : controllerUri) + routeSuffix;
            // Resolved by Uri rules: a base without a trailing slash loses its last segment, and a
            // route starting with / replaces the base path.
            var request = new HttpRequestMessage(method, new Uri(new Uri(ClientBaseAddress), route));
            // Basic authorization is added only when a user name is given; the password may be
            // empty.
            if (!string.IsNullOrEmpty(userName))
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
            // SpecifyKind relabels the value as UTC without converting it, so callers must pass a
            // UTC time.
            request.Headers.Date = new DateTimeOffset(DateTime.SpecifyKind(credentialsUtcNow, DateTimeKind.Utc));
            if (body != null)
                request.Content = JsonContent(body);
            return request;
        }

        private HttpRequestMessage NotificationRequest(HttpMethod method, string controllerUri, string queryString,
            string authenticationToken, string tokenType, HttpContent content)
        {
            // Plain concatenation: the base address or the controller must supply the slash
            // between them, and the query gets a ? only when it is non-empty.
            var request = new HttpRequestMessage(method, _NotificationApiBaseAddress + controllerUri
                + (string.IsNullOrEmpty(queryString) ? "" : "?" + queryString)) { Content = content };
            // tokenType is the scheme, such as the value kept in NotificationAccessTokenType.
            if (!string.IsNullOrEmpty(authenticationToken))
                request.Headers.Authorization = new AuthenticationHeaderValue(tokenType, authenticationToken);
            return request;
        }

        private static HttpContent JsonContent(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Sends and hands the reply, or the error text, to done on the thread that completes it.
        /// </summary>
        private void SendAsync<T>(HttpRequestMessage request, HttpClientMethods callerMethod, Action<T, string> done)
        {
            // The continuation runs on a thread-pool thread and its task is not observed, so an
            // exception thrown inside done never reaches the caller.
            AppHttpClient.SendAsync(request).ContinueWith(t1 => ProcessAsyncTask(t1, callerMethod, done));
        }

        /// <summary>
        /// Sends and waits; a failure throws an Exception with the error text.
        /// </summary>
        private T Send<T>(HttpRequestMessage request, HttpClientMethods callerMethod)
        {
            Task<HttpResponseMessage> t1 = AppHttpClient.SendAsync(request);
            try
            {
                // Waiting throws on fault or cancellation; the catch lets ProcessAsyncTask turn
                // either one into error text.
                t1.Wait();
            }
            catch (AggregateException)
            {
                // The task's state is read below.
            }
            T result = default(T);
            string errMsg = null;
            // The task is complete here, so the callback runs before the check below and sets
            // result and errMsg in time.
            ProcessAsyncTask<T>(t1, callerMethod, (value, error) => { result = value; errMsg = error; });
            if (errMsg != null)
                throw new Exception(errMsg);
            return result;
        }

        private void ProcessAsyncTask<T>(Task<HttpResponseMessage> t1, HttpClientMethods callerMethod, Action<T, string> done)
        {
            // Checks in order: a fault (a failed send), a cancellation (which includes the
            // HttpClient timeout), a failure status, then parsing. Each path calls done exactly
            // once.
            if (t1.IsFaulted)
            {
                done(default(T), HelperMethods.ProcessAggregateException(LogFilePath, "Error returned from WebApi",
                    callerMethod, t1.Exception, _LogErrors, "(t1.IsFaulted)"));
                return;
            }
            if (t1.IsCanceled)
            {
                done(default(T), HelperMethods.ProcessAggregateException(LogFilePath, "Timeout Contacting Web Server.",
                    callerMethod, t1.Exception, _LogErrors, "(t1.IsCanceled)"));
                return;
            }

            HttpResponseMessage responseMsg = t1.Result;
            if (!responseMsg.IsSuccessStatusCode)
            {
                // Falls back to a status text when the helper returns null.
                done(default(T), HelperMethods.ProcessUnsucessfullResponse(LogFilePath, _LogErrors, responseMsg, callerMethod)
                                 ?? "No success status: " + responseMsg.StatusCode);
                return;
            }

            T value;
            try
            {
                // A parse failure becomes error text and does not escape the continuation.
                value = ReadReply<T>(responseMsg);
            }
            catch (Exception ex)
            {
                done(default(T), HelperMethods.ProcessAggregateException(LogFilePath, ex.Message, callerMethod,
                    new AggregateException(ex), _LogErrors, "(reading the reply)"));
                return;
            }
            done(value, null);
        }

        /// <summary>
        /// The offender search answers XML; every other call answers JSON.
        /// </summary>
        private static T ReadReply<T>(HttpResponseMessage responseMsg)
        {
            // Chosen by the requested type; SearchPredatorApi is the caller that asks for this
            // type.
            if (typeof(T) == typeof(PredatorResponseSearch))
                return (T)new XmlSerializer(typeof(PredatorResponseSearch)).Deserialize(responseMsg.Content.ReadAsStreamAsync().Result);
            return responseMsg.Content.ReadAsAsync<T>().Result;
        }
        #endregion

        #region Driver licence
        /// <summary>
        /// Converts the COM picture to PNG bytes and posts them. A null picture or a failed
        /// conversion returns error text at once. Otherwise it returns an empty string, and the
        /// result comes through DriverLicDataReady.
        /// </summary>
        public string ProcessDrvLicBarCode([MarshalAs(UnmanagedType.Interface)] stdole.IPictureDisp TwoDBarCodePicture,
            [Optional] string ControllerUri, [Optional] string UserName, [Optional] string Password)
        {
            if (TwoDBarCodePicture == null)
                return "No barcode picture was given.";
            byte[] picture;
            try
            {
                using (Image image = ImageConverter.IPictureToImage(TwoDBarCodePicture))
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    picture = stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                return HelperMethods.ProcessAggregateException(LogFilePath, "Picture conversion failed: " + ex.Message,
                    HttpClientMethods.ProcessDrvLicBarCode, null, _LogErrors);
            }
            // The body is passed as null, so the PNG content set next is the only body.
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/DriverLicense/Picture", "", UserName, Password, UtcNow, null);
            request.Content = new ByteArrayContent(picture);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            SendAsync<TwoDBarcodeResponse>(request, HttpClientMethods.ProcessDrvLicBarCode, RaiseDriverLicDataReady);
            return "";
        }

        public string ProcessDrvLicRowData(string BarCodeRowData, [Optional] string ControllerUri,
            [Optional] string UserName, [Optional] string Password)
        {
            // Empty input returns error text and sends nothing.
            if (string.IsNullOrEmpty(BarCodeRowData))
                return "No barcode data was given.";
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/DriverLicense/RawData", "", UserName, Password, UtcNow,
                new DriverLicenseRawData { BarCodeRawData = BarCodeRowData });
            SendAsync<TwoDBarcodeResponse>(request, HttpClientMethods.ProcessDrvLicRowData, RaiseDriverLicDataReady);
            return "";
        }

        /// <summary>
        /// A transport error gives a null licence. A reply with a non-zero ErrorCode gives its
        /// LicenseData together with its ErrorMessage.
        /// </summary>
        private void RaiseDriverLicDataReady(TwoDBarcodeResponse response, string errMsg)
        {
            if (errMsg != null)
                DriverLicDataReady?.Invoke(null, errMsg);
            else
                DriverLicDataReady?.Invoke(response.LicenseData, response.ErrorCode == 0 ? null : response.ErrorMessage);
        }
        #endregion

        #region Offender search
        public void SearchPredatorApi(string FirstName, string LastName, string MiddleName, string DLState,
            DateTime DOB, [Optional] string ControllerUri, [Optional] string UserName, [Optional] string UserPassw,
            int AcctNumber, int MaxNumberOfImagesPerOffender = 3, bool OrderImagesBySize = false,
            int FirstIndexWhenOrdering = 0, int DownloadTimeOut = 15000, int MaxSimultaneousDownloads = 10)
        {
            // The download settings are captured now and applied to the reply only if the search
            // succeeds.
            var settings = new PredatorSearchSettings
            {
                downloadTimeOut = DownloadTimeOut,
                maxSimultaneousDownloads = MaxSimultaneousDownloads,
                maxNumberOfImagesPerOffender = MaxNumberOfImagesPerOffender,
                orderImagesBySize = OrderImagesBySize,
                firstIndexWhenOrdering = FirstIndexWhenOrdering
            };
            // Names and state are escaped, with null sent as empty, and the date goes out as
            // yyyy-MM-dd, so 31 Jan 1970 becomes 1970-01-31. The leading ? makes the string the
            // route suffix.
            string query = string.Format("?firstName={0}&lastName={1}&middleName={2}&state={3}&dob={4:yyyy-MM-dd}&acctNumber={5}",
                Uri.EscapeDataString(FirstName ?? ""), Uri.EscapeDataString(LastName ?? ""), Uri.EscapeDataString(MiddleName ?? ""),
                Uri.EscapeDataString(DLState ?? ""), DOB, AcctNumber);
            var request = ControllerRequest(HttpMethod.Get, ControllerUri, "api/Predator/Search", query, UserName, UserPassw, UtcNow, null);
            SendAsync<PredatorResponseSearch>(request, HttpClientMethods.SearchPredatorApi, (response, errMsg) =>
            {
                // Three outcomes: a transport error gives a null response; a server error code
                // gives the response with its message; success prepares the image holders before
                // the event.
                if (errMsg != null)
                    OnPredatorApiSearchCompleted?.Invoke(null, errMsg);
                else if (response.error_code != 0)
                    OnPredatorApiSearchCompleted?.Invoke(response, response.error_message);
                else
                {
                    // The reply writes to the log only when this client logs.
                    response.LogFilePath = _LogErrors ? LogFilePath : null;
                    response.DownloadTimeOutMilSec = settings.downloadTimeOut;
                    response.MaxSimultaneousDownloads = settings.maxSimultaneousDownloads;
                    response.PrepareImagesHolder(settings.maxNumberOfImagesPerOffender, settings.orderImagesBySize, settings.firstIndexWhenOrdering);
                    OnPredatorApiSearchCompleted?.Invoke(response, null);
                }
            });
        }
        #endregion

        #region Registration, devices and licences
        /// <summary>
        /// DBDownldDatObj is not sent; CompleteRegistration fills it from the reply.
        /// </summary>
        public void RegisterClient([Optional] string ControllerUri, RegistrationData InstallationData,
            AccountRegistData AccountRegistrationData, DBDownloadData DBDownldDatObj,
            [Optional] string UserName, [Optional] string Password)
        {
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/Registration/Client", "", UserName, Password, UtcNow,
                new RegistrationObjects { InstallationData = InstallationData, AcctRegistrationData = AccountRegistrationData });
            SendAsync<ValidRegistrationReponse>(request, HttpClientMethods.RegisterClient,
                (response, errMsg) => CompleteRegistration(response, errMsg, DBDownldDatObj));
        }

        public void RegisterUpgradedClient([Optional] string ControllerUri, RegistrationData InstallationData,
            AccountRegistData AccountRegistrationData, RegistrationUpgradeData RegistUpgradeData,
            [Optional] string UserName, [Optional] string Password)
        {
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/Registration/Upgrade", "", UserName, Password, UtcNow,
                new RegistrationObjects { InstallationData = InstallationData, AcctRegistrationData = AccountRegistrationData });
            SendAsync<ValidRegistrationReponse>(request, HttpClientMethods.RegisterUpgradedClient, (response, errMsg) =>
            {
                // On success a missing download object is created, so the labels key from the
                // reply has somewhere to go.
                if (errMsg == null && RegistUpgradeData.DBDownldDatObj == null)
                    RegistUpgradeData.DBDownldDatObj = new DBDownloadData();
                CompleteRegistration(response, errMsg, RegistUpgradeData.DBDownldDatObj);
            });
        }

        /// <summary>
        /// On success it stores the new RegistrationID on this client and the labels database key
        /// on the given object, then raises the event with the id. On error only the event fires.
        /// </summary>
        private void CompleteRegistration(ValidRegistrationReponse response, string errMsg, DBDownloadData DBDownldDatObj)
        {
            if (errMsg != null)
            {
                OnClientRegistrationComplete?.Invoke(null, errMsg);
                return;
            }
            RegistrationID = response.Value.RegistrationID;
            DBDownldDatObj.LabelsDBName = response.Value.DBLabelsObjKey;
            OnClientRegistrationComplete?.Invoke(RegistrationID, null);
        }

        public void GetRegisteredDataBase([Optional] string ControllerUri, int InstallationID, DBDownloadData DBDownldDatObj,
            [Optional] string UserName, [Optional] string Password)
        {
            // The InstallationID, passed through MyPadd, is appended as a path segment.
            var request = ControllerRequest(HttpMethod.Get, ControllerUri, "api/Registration/DataBase",
                "/" + InstallationID.ToString().MyPadd(), UserName, Password, UtcNow, null);
            // Blocks; an error throws out of this method to the caller.
            DBDownloadData reply = Send<DBDownloadData>(request, HttpClientMethods.GetRegisteredDataBase);
            // Copies four fields into the caller's object instead of replacing it.
            DBDownldDatObj.LabelsDBName = reply.LabelsDBName;
            DBDownldDatObj.DBUserName = reply.DBUserName;
            DBDownldDatObj.ServiceURL = reply.ServiceURL;
            DBDownldDatObj.BucketName = reply.BucketName;
        }

        public string ProcessPostRegistrationUpgrade(ref ImportInfo ImportInfoObj, [Optional] string ControllerUri,
            [Optional] string UserName, [Optional] string Password)
        {
            // Blocks; ImportInfoObj is sent as the JSON body, and the reply's ResponseString is
            // returned.
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/Registration/PostUpgrade", "", UserName, Password, UtcNow, ImportInfoObj);
            return Send<ImportOptions>(request, HttpClientMethods.ProcessPostRegistrationUpgrade).ResponseString;
        }

        public string GetRegistrationToken([Optional] string ControllerUri)
        {
            // Sent without credentials.
            var request = ControllerRequest(HttpMethod.Get, ControllerUri, "api/Registration/Token", "", null, null, UtcNow, null);
            return Send<RegistrationToken>(request, HttpClientMethods.GetRegistrationToken).RegistrationTokenID;
        }

        public void RegisterDevice([In, Out] ref DeviceRegRequest requestMsg, [Optional] string ControllerUri,
            [Optional] string UserName, [Optional] string UserPassw)
        {
            // requestMsg is serialised as the body; the shown code does not change it.
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/Device/Register", "", UserName, UserPassw, UtcNow, requestMsg);
            SendAsync<DeviceRegResponse>(request, HttpClientMethods.RegisterDevice, (response, errMsg) =>
            {
                // A blank ErrorMsg in the reply counts as no error.
                if (errMsg != null)
                    OnDeviceRegistrationCompleted?.Invoke(null, errMsg);
                else
                    OnDeviceRegistrationCompleted?.Invoke(response.DeviceLicence,
                        string.IsNullOrWhiteSpace(response.ErrorMsg) ? null : response.ErrorMsg);
            });
        }

        [return: MarshalAs(UnmanagedType.SafeArray)]
        public string[] TransferDeviceLicenses([In, Out] ref DeviceRegRequest[] requestMsg, [Optional] string ControllerUri,
            [Optional] string UserName, [Optional] string UserPassw)
        {
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/Device/Transfer", "", UserName, UserPassw, UtcNow,
                new DeviceRegRequestArray { DeviceRegRequestObjs = requestMsg });
            DeviceRegResponseArray reply = Send<DeviceRegResponseArray>(request, HttpClientMethods.TransferDeviceLicenses);
            // Gives one string per device in reply order: the licence, or the error message when
            // the licence is blank.
            return reply.DeviceRegRespObjs
                        .Select(device => string.IsNullOrWhiteSpace(device.DeviceLicence) ? device.ErrorMsg : device.DeviceLicence)
                        .ToArray();
        }

        public void GetLicenseInfo([Optional] string ControllerUri, int AppVersion,
            [Optional] string UserName, [Optional] string Password, DateTime CredentialsUtcNow)
        {
            // The account comes from the AccountNumber property, not from a parameter.
            var request = ControllerRequest(HttpMethod.Get, ControllerUri, "api/License/Info",
                string.Format("?accountNumber={0}&appVersion={1}", AccountNumber, AppVersion), UserName, Password, CredentialsUtcNow, null);
            SendAsync<LicenseInfo3>(request, HttpClientMethods.GetLicenseInfo, (response, errMsg) =>
            {
                var accountLicenses = new ComLicenseInfo3();
                // On error the event still fires, with a single licence entry that carries the
                // message.
                LicenseInfo2[] licenses = errMsg != null ? new[] { new LicenseInfo2 { ErrMsg = errMsg } }
                                                         : response.Licenses ?? new LicenseInfo2[0];
                for (int i = 0; i < licenses.Length; i++)
                    accountLicenses.AddLicenseInfoObject(ref licenses[i]);
                accountLicenses.CompleteLicensesAddition(response.DeviceSerialNumbers);
                OnLicenseInfoReady?.Invoke(accountLicenses);
            });
        }

        public void GetLocationsInfoToReplace([Optional] string ControllerUri, string LicenseCode, int SchoolNumber,
            ref LocationInfo[] LocationsInfo, [Optional] string UserName, [Optional] string Password)
        {
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/License/Locations", "", UserName, Password, UtcNow,
                new LicenseInfo { LicenseCode = LicenseCode, AccountNumber = SchoolNumber });
            // Blocks, then replaces the caller's array with the reply.
            LocationsInfo = Send<LocationInfo[]>(request, HttpClientMethods.GetLocationsInfoToReplace);
        }
        #endregion

        #region Account
        public void GetCcssVmAccountInfo([Optional] string ControllerUri, [Optional] string UserName, [Optional] string Password,
            DateTime CredentialsUtcNow, string EregUserName = null, string EregPassw = null)
        {
            // The account number goes in the query, while the second pair of credentials travels
            // in the JSON body.
            var request = ControllerRequest(HttpMethod.Post, ControllerUri, "api/Account/Info", "?accountNumber=" + AccountNumber,
                UserName, Password, CredentialsUtcNow, new EregCredentials { UserName = EregUserName, Password = EregPassw });
            SendAsync<AccountInfoData[]>(request, HttpClientMethods.GetCcssVmAccountInfo,
                (response, errMsg) => OnCcssVmAccountInfoReady?.Invoke(AccountInfo(response, errMsg)));
        }

        public void GetAppInstallationInfo([Optional] string ControllerUri, int InstallationID,
            [Optional] string UserName, [Optional] string Password, DateTime CredentialsUtcNow)
        {
            var request = ControllerRequest(HttpMethod.Get, ControllerUri, "api/Account/Installation",
                "/" + InstallationID.ToString().MyPadd(), UserName, Password, CredentialsUtcNow, null);
            SendAsync<AccountInfoData[]>(request, HttpClientMethods.GetAppInstallationInfo,
                (response, errMsg) => OnCcssVmAppInstallationInfoReady?.Invoke(AccountInfo(response, errMsg)));
        }

        /// <summary>
        /// An error becomes a one-row list with Description "Error" and the message as its Value,
        /// and a null reply becomes an empty list, so hosts always get a list. Count is narrowed to
        /// short.
        /// </summary>
        private static ComAccountInfoData AccountInfo(AccountInfoData[] response, string errMsg)
        {
            AccountInfoData[] info = errMsg != null ? new[] { new AccountInfoData { Description = "Error", Value = errMsg } }
                                                    : response ?? new AccountInfoData[0];
            return new ComAccountInfoData { AcctInfo = info, Count = (short)info.Length };
        }
        #endregion

        #region Commands
        public void CancelRequest()
        {
            // Pending calls end through their error path; the next call makes a new client.
            HttpClient client = _AppHttpClient;
            // The field is cleared before disposing, so a later call builds a fresh client.
            _AppHttpClient = null;
            if (client != null)
                client.Dispose();
        }

        public string GetOSFriendlyName()
        {
            return HelperMethods.GetOSFriendlyName();
        }

        public void ExecuteCommand(int Command)
        {
            // Numeric commands for hosts: 1 restarts the stopwatch, 2 cancels requests, 3 cancels
            // polling, 4 flushes logs. Any other number is only logged, and only when logging is
            // on.
            switch (Command)
            {
                case 1: StopWatchStart(); break;
                case 2: CancelRequest(); break;
                case 3: CancelNotificationPolling(); break;
                case 4: FlushLogErrors(); break;
                default:
                    if (_LogErrors)
                        HelperMethods.WriteToLog(LogFilePath, "ExecuteCommand()", "Unknown command: " + Command, HttpClientMethods.None);
                    break;
            }
        }

        public void StopWatchStart()
        {
            // Restart zeroes the count and starts it; StopWatchElapsedMilliSeconds reads from this
            // point.
            _StopWatch.Restart();
        }

        public void FlushLogErrors()
        {
            HelperMethods.FlushErrorLogs(LogFilePath);
        }
        #endregion

        #region Notifications
        public void SetNotificationSettings(string NotificationApiBaseAddress, int AcctNumber,
            [In, Out] ref NotificationAppInfo AppInfo, int MaxSecondsToWaitForResponse)
        {
            // Fills the IP only when the host left it empty, trying Ethernet first and then
            // wireless; the ref lets the host see the filled value.
            if (string.IsNullOrEmpty(AppInfo.localIpAddress))
            {
                AppInfo.localIpAddress = HelperMethods.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                if (string.IsNullOrEmpty(AppInfo.localIpAddress))
                    AppInfo.localIpAddress = HelperMethods.GetLocalIPv4(NetworkInterfaceType.Wireless80211);
            }
            _NotificationApiBaseAddress = NotificationApiBaseAddress;
            _NotificationAcctNumber = AcctNumber;
            // The message calls put this app info and the account number into each message body.
            _NotificationAppInfo = AppInfo;
            _MaxSecondsToWaitForResponse = MaxSecondsToWaitForResponse;
            NotificationSettingsSet = true;
        }

        public void GetNotificationAuthenticationToken(string ControllerUri, string OAuth2_ClientID, string OAuth2_SecID,
            string UserName, string Password, string GrantType)
        {
            // Form fields are built from the arguments, and the grant type is passed in by the
            // host.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", GrantType },
                { "username", UserName },
                { "password", Password },
                { "client_id", OAuth2_ClientID },
                { "client_secret", OAuth2_SecID }
            });
            // Sent without an authorization header, since the token is what this call returns.
            SendAsync<NotificationAuthenticationResponse>(NotificationRequest(HttpMethod.Post, ControllerUri, null, null, null, form),
                HttpClientMethods.GetNotificationAuthenticationToken, (response, errMsg) =>
                {
                    if (errMsg != null)
                    {
                        OnNotificationAuthTokenReady?.Invoke(null, errMsg);
                        return;
                    }
                    NotificationAccessTokenType = response.token_type;
                    // Expiry is now plus expires_in seconds, so 3600 gives one hour from when the
                    // reply is handled.
                    NotificationAccessTokenExpiration = UtcNow.AddSeconds(response.expires_in);
                    OnNotificationAuthTokenReady?.Invoke(response.access_token, null);
                });
        }

        public void SendSocNotificationRequest(string ControllerUri, [In, Out] ref NotificationCheckIn CheckInData,
            [In, Out] PredatorResponseSearch socResponse, string AuthenticationToken, string TokenType)
        {
            // No search result, no offender list and an empty list all give a single
            // match_not_found entry.
            bool hasOffenders = socResponse != null && socResponse.offender != null && socResponse.offender.Count > 0;
            var message = new NotificationSocMessage
            {
                acctNumber = _NotificationAcctNumber,
                app = _NotificationAppInfo,
                socOffenders = hasOffenders ? socResponse.GetNotificationSocOffenders()
                                            : new[] { new NotificationSocOffender { status = "match_not_found" } },
                checkIn = CheckInData,
                createdAt = UtcNow
            };
            // Both message kinds share the sender, and so share the same response event.
            SendNotificationMessage(ControllerUri, message, AuthenticationToken, TokenType, HttpClientMethods.SendSocNotificationRequest);
        }

        public void SendNoGoNotificationRequest(string ControllerUri, [In, Out] ref NotificationCheckIn CheckInData,
            [In] string NoGoName, string AuthenticationToken, string TokenType)
        {
            var message = new NotificationNoGoMessage
            {
                acctNumber = _NotificationAcctNumber,
                app = _NotificationAppInfo,
                nogo = new NotificationNoGoName { name = NoGoName },
                checkIn = CheckInData,
                createdAt = UtcNow
            };
            SendNotificationMessage(ControllerUri, message, AuthenticationToken, TokenType, HttpClientMethods.SendNoGoNotificationRequest);
        }

        /// <summary>
        /// Stores the returned id in NotificationMessageID before raising the event, so hosts may
        /// read either one.
        /// </summary>
        private void SendNotificationMessage(string ControllerUri, object message, string AuthenticationToken, string TokenType,
            HttpClientMethods callerMethod)
        {
            SendAsync<NotificationMessageReply>(NotificationRequest(HttpMethod.Post, ControllerUri, null, AuthenticationToken, TokenType,
                JsonContent(message)), callerMethod, (response, errMsg) =>
                {
                    if (errMsg != null)
                    {
                        OnNotificationMessageResponse?.Invoke(null, errMsg);
                        return;
                    }
                    NotificationMessageID = response.messageUId;
                    OnNotificationMessageResponse?.Invoke(response.messageUId, null);
                });
        }

        public void UploadNotificationImage(string ControllerUri, string NotificationMessageID, string ImageFilePath,
            string AuthenticationToken, string TokenType)
        {
            string imageType;
            try
            {
                // Finds the image format through ImageHelper. A failure raises the upload event
                // with the error and sends nothing.
                imageType = ImageHelper.GetImageFormat(ImageFilePath).FileExtension().TrimStart('.');
            }
            catch (Exception ex)
            {
                OnNotificationImageUploadResponse?.Invoke(null, HelperMethods.ProcessAggregateException(LogFilePath, ex.Message,
                    HttpClientMethods.UploadNotificationImage, null, _LogErrors));
                return;
            }
            // The file is read whole, and its type sets the content type, so an extension of .png
            // gives image/png.
            var image = new ByteArrayContent(File.ReadAllBytes(ImageFilePath));
            image.Headers.ContentType = new MediaTypeHeaderValue("image/" + imageType);
            // Multipart fields: messageId, empty when null, and image, carrying the file's name.
            var form = new MultipartFormDataContent
            {
                { new StringContent(NotificationMessageID ?? ""), "messageId" },
                { image, "image", Path.GetFileName(ImageFilePath) }
            };
            SendAsync<NotificationUploadImageReply>(NotificationRequest(HttpMethod.Post, ControllerUri, null, AuthenticationToken, TokenType, form),
                HttpClientMethods.UploadNotificationImage,
                (response, errMsg) => OnNotificationImageUploadResponse?.Invoke(errMsg == null ? response.imageUrl : null, errMsg));
        }

        public void GetResponseToNotificationMessage(string ControllerUri, string QueryString,
            string AuthenticationToken, string TokenType,
            string ValueInActionResponseToGetFullResponse = null, string ControllerToGetFullResponseFrom = null)
        {
            // Each call gets its own source, and the field then points at this newest one.
            var polling = new CancellationTokenSource();
            _NotificationPolling = polling;
            // Copied now, so a later SetNotificationSettings does not change the limit of this
            // poll.
            int maxSeconds = _MaxSecondsToWaitForResponse;
            Task.Run(() =>
            {
                // The deadline counts from the start of polling: with a 10 s limit, requests go
                // out about once a second plus request time until 10 s pass.
                DateTime deadline = UtcNow.AddSeconds(maxSeconds);
                while (true)
                {
                    NotificationSinceTimeStamp = UtcNow.ToString("o");
                    NotificationPublishSocResponse response;
                    try
                    {
                        // A blocking Send inside the task; any failure ends polling with its
                        // message.
                        response = Send<NotificationPublishSocResponse>(NotificationRequest(HttpMethod.Get, ControllerUri, QueryString,
                            AuthenticationToken, TokenType, null), HttpClientMethods.GetResponseToNotificationMessage);
                    }
                    catch (Exception ex)
                    {
                        OnNotificationGetActionResponse?.Invoke(null, ex.Message);
                        return;
                    }
                    // Any non-empty status ends polling.
                    if (!string.IsNullOrEmpty(response.status))
                    {
                        NotificationActionResponseMessageID = response.messageUid;
                        NotificationActionResponseHandledBy = response.handledBy;
                        // When the status equals the given marker, a second request to the other
                        // controller fetches the full reply and raises its own event. Both default
                        // to null, and a null marker never equals a non-empty status.
                        if (response.status == ValueInActionResponseToGetFullResponse)
                            GetFullResponseToNotificationMessage(ControllerToGetFullResponseFrom, QueryString, AuthenticationToken, TokenType);
                        else
                            OnNotificationGetActionResponse?.Invoke(response.status, null);
                        return;
                    }
                    // Waits one second between polls and returns true early when cancelled.
                    if (polling.Token.WaitHandle.WaitOne(1000))
                    {
                        OnNotificationGetActionResponse?.Invoke(null, "Polling cancelled.");
                        return;
                    }
                    // Checked after the wait, so at least one request always goes out, even with a
                    // zero limit.
                    if (UtcNow >= deadline)
                    {
                        OnNotificationGetActionResponse?.Invoke(null, string.Format("No response received in {0} seconds.", maxSeconds));
                        return;
                    }
                }
            });
        }

        public void GetFullResponseToNotificationMessage(string ControllerUri, string QueryString,
            string AuthenticationToken, string TokenType)
        {
            // The comment of the full reply is reported as the event value.
            SendAsync<NotificationPublishNoGoResponse>(NotificationRequest(HttpMethod.Get, ControllerUri, QueryString,
                AuthenticationToken, TokenType, null), HttpClientMethods.GetFullResponseToNotificationMessage, (response, errMsg) =>
                {
                    if (errMsg != null)
                    {
                        OnNotificationGetActionResponse?.Invoke(null, errMsg);
                        return;
                    }
                    NotificationActionResponseMessageID = response.messageUid;
                    NotificationActionResponseHandledBy = response.handledBy;
                    OnNotificationGetActionResponse?.Invoke(response.comment, null);
                });
        }

        public void SendResponseToNotificationMessage(string ControllerUri, string NotificationMessageID, string MessageStatus,
            string OverrideInitials, string Comments, string AuthenticationToken, string TokenType)
        {
            // The reply reuses the poll response shape, with the initials carried in handledBy.
            var reply = new NotificationPublishSocResponse
            {
                messageUid = NotificationMessageID,
                status = MessageStatus,
                comment = Comments,
                handledBy = OverrideInitials
            };
            SendAsync<NotificationMessageReply>(NotificationRequest(HttpMethod.Post, ControllerUri, null, AuthenticationToken, TokenType,
                JsonContent(reply)), HttpClientMethods.SendResponseToNotificationMessage,
                (response, errMsg) => OnNotificationSendActionResponse?.Invoke(errMsg == null ? response.messageUId : null, errMsg));
        }

        public void CancelNotificationPolling()
        {
            // Only signals; the task sees it at its next wait and reports "Polling cancelled."
            CancellationTokenSource polling = _NotificationPolling;
            if (polling != null)
                polling.Cancel();
        }
        #endregion
    }
}
