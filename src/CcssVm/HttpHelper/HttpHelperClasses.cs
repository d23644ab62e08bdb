/*
 * Exposes a background sync client to COM callers. DBDownloadData and RegistrationUpgradeData only
 * hold values. ClientSyncDataVB collects its settings and local actions, and on the first Start it
 * builds one ClientSyncData and subscribes to its events. Each client event is converted into a
 * simpler COM event, usually with a leading bool and a string. AppDataPath must be set before
 * LogFileName, and all settings must be in place before the first Start, because that is the only
 * time they are copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;

using GalroRia.CcssVm.Client.Sync;
using GalroRia.CcssVm.Client.Sync.Models;


namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// A property bag seen by COM only through IDBDownloadData, because ClassInterfaceType.None
    /// generates no class interface.
    /// </summary>
    [Guid("B0E735AC-DE06-4F83-B589-B4A982E83E64")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DBDownloadData : IDBDownloadData
    {
        public string LabelsDBName { get; set; }
        public string DBUserName { get; set; }
        public string ServiceURL { get; set; }
        public string BucketName { get; set; }
    }

    /// <summary>
    /// A property bag reached through IRegistrationUpgradeData; DBDownldDatObj nests the database
    /// download settings.
    /// </summary>
    [Guid("3E0AD9FA-1312-4EF6-B15E-FFD0E702D588")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RegistrationUpgradeData : IRegistrationUpgradeData
    {
        public string SettingsFileName { get; set; }
        public string PrintSettingsFileName { get; set; }
        public string RFIDUsersFileName { get; set; }
        public string SettingsToMigratePath { get; set; }
        public DBDownloadData DBDownldDatObj { get; set; }
    }

    /// <summary>
    /// ComSourceInterfaces names the interface that COM clients use to sink the events declared
    /// below.
    /// </summary>
    [Guid("CB0EDA9F-A404-4C2F-9A46-1A997ED649DE")]
    [ComSourceInterfaces("GalroRia.CcssVm.HttpHelper.ClientSyncEvents")]
    public class ClientSyncDataVB : IClientSyncDataVB
    {
        /// <summary>
        /// Once set, this always ends with a backslash, so file names are appended to it directly
        /// when building the log path.
        /// </summary>
        private string _ApplicationDataPath;
        private string _LogFileName;
        /// <summary>
        /// Becomes true only inside the LogFileName setter and is never reset.
        /// </summary>
        private bool _LogErrors;
        /// <summary>
        /// Buffers local actions until the first Start, which copies them to the client and then
        /// empties this list.
        /// </summary>
        private List<LocalAction> _LocalActionList;
        private bool _EnableTLS12Support;

        /// <summary>
        /// The handlers below raise these events with a leading bool; for OnSyncStop,
        /// OnSyncComplete and OnImageSyncCompleted it is true when the client event carried an
        /// error.
        /// </summary>
        public event EventClientSyncDataVB OnGlobalSettingsChanged;

        public event EventClientSyncDataVB OnLabelsSettingsChanged;

        public event EventClientSyncDataVB OnSyncStop;

        public event EventClientSyncDataVB OnSpecialSettingsChanged;

        public event EventClientSyncLicDataVB OnLicenseCodeChanged;

        public event EventClientSyncCompleteVB OnSyncComplete;

        public event EventClientSyncDataVB OnNewUpdate;

        public event EventClientSyncDataVB OnImageSyncCompleted;

        public event EventClientSyncError OnSyncError;

        public event EventClientSyncDataVB OnInternetConnectionChanged;

        /// <summary>
        /// Raised with a ref string that the subscriber fills with comma-separated credentials,
        /// plus an int taken from the client's request.
        /// </summary>
        public event EventReturnClientSyncDataVB OnNewCredentialsRequest;

        public string RegistrationId { get; set; }
        /// <summary>
        /// While true, OnNewUpdate is not raised, even if the client reports an update.
        /// </summary>
        public bool StopUpdate { get; set; }

        public ClientSyncDataVB()
        {
            _LocalActionList = new List<LocalAction>();
        }

        /// <summary>
        /// Created on the first Start and reused afterwards, so Stop and ForceStart need Start to
        /// have run first.
        /// </summary>
        private ClientSyncData ClientObj { get; set; }

        public DateTime UtcNow { get { return DateTime.UtcNow; } }
        public string AppVersion { get; set; }
        public string AppDataPath
        {
            get
            {
                return _ApplicationDataPath;
            }
            set
            {
                // The path must be non-empty and must exist on disk when it is set.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("value");

                if (Directory.Exists(value))
                {
                    // For example, "C:\Data" is stored as "C:\Data\", and "C:\Data\" is kept as it
                    // is.
                    if (value.EndsWith("\\"))
                        _ApplicationDataPath = value;
                    else
                        _ApplicationDataPath = value + "\\";
                }
                else
                    throw new ArgumentException("Application path does not exists.");
            }
        }
        public string LogFileName
        {
            get
            {
                return _LogFileName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("File Name is null or empty");
                // The log file sits under AppDataPath, so that property has to be assigned first.
                if (_ApplicationDataPath == null)
                    throw new ArgumentNullException("Application path is null.");

                FileInfo Fi = new FileInfo(_ApplicationDataPath + value);
                // Setting a log name switches on the _LogErrors checks in the handlers below.
                _LogFileName = value;
                _LogErrors = true;

                // The handler is sized by the number of names in HttpClientMethods, which must
                // cover its largest value. Adding or removing a member changes that size.
                HelperMethods.InitializeErrorHandler(Enum.GetNames(typeof(HttpClientMethods)).Length);
            }
        }
        public bool EnableTLS12Support
        {
            set
            {
                // Copied to the client only on the first Start, so changing it later does not
                // affect an existing client.
                _EnableTLS12Support = value;
            }
        }
        public void AddLocalAction(string newCode, string newAction)
        {
            // Only actions added before the first Start reach the client.
            _LocalActionList.Add(new LocalAction() { Action = newAction, Code = newCode });
        }
        public void Start()
        {
            // Configuration and event wiring happen only once; later Start calls restart the same
            // client with its original settings.
            if (ClientObj == null)
            {
                ClientObj = new ClientSyncData();
                ClientObj.RegistrationId = RegistrationId;
                ClientObj.AppDataPath = AppDataPath;
                ClientObj.AppVersion = AppVersion;
                // ToArray takes a separate array, so clearing the list afterwards leaves the
                // client's actions intact.
                ClientObj.LocalActionsObj = _LocalActionList.ToArray();
                
                ClientObj.IsLocalHost = false;
                ClientObj.EnableTLS12Support = _EnableTLS12Support;

                // These subscriptions are inside the null check, so calling Start again does not
                // attach duplicate handlers.
                ClientObj.EventOnCredentialsChange += OnNewCredentailsRequest;
                ClientObj.EventOnInternetConnectionChanged += OnInternetConnectionChangedEvent;
                ClientObj.EventOnStop += SyncStop;
                ClientObj.EventOnDataReceived += OnDataReceived;
                ClientObj.EventSyncCompleted += OnSyncCompleteEvent;
                ClientObj.EventOnNewUpdate += OnNewUpdateEvent;
                ClientObj.EventImageSyncCompleted += OnImageSyncCompletedEvent;
                ClientObj.EventOnError += OnError;

                _LocalActionList.Clear();
            }
            try
            {
                // Exceptions from starting are swallowed and are written to the log only when
                // logging is enabled.
                ClientObj.Start();
            }
            catch (Exception Ex)
            {
                if (_LogErrors)
                {
                    HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, Ex.Message, Ex.StackTrace, HttpClientMethods.ClientSyncDataVBStart);
                }
            }
        }
        public void Stop()
        {
            try
            {
                // As with Start, a failure is swallowed and written to the log only when logging
                // is enabled.
                ClientObj.Stop();
            }
            catch (Exception Ex)
            {
                if (_LogErrors)
                {
                    HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, Ex.Message, Ex.StackTrace, HttpClientMethods.ClientSyncDataVBStop);
                }
            }
        }
        public void ForceStart()
        {
            // There is no try/catch here, so exceptions reach the COM caller.
            ClientObj.ForceToSync();
        }
        private void OnDataReceived(ResponseErrorMsg e, object[] p)
        {
            // p[0] is expected to be a List of ETableName; p[1] is read only when that list
            // contains GlobalSettingsLicense.
            if (p != null && p.Length > 0)
            {
                List<ETableName> TSetsToSync = (List<ETableName>)p[0];
                if (TSetsToSync.Contains(ETableName.Labels))
                {
                    OnLabelsSettingsChanged?.Invoke(false,null);
                }
                if (TSetsToSync.Contains(ETableName.GlobalSettingsLicense))
                {
                    List<GlobalSettingsLicenseCode> RetList = (List<GlobalSettingsLicenseCode>)p[1];
                    ComGlobalSettingsLicenseInfo LicensesInfo = new ComGlobalSettingsLicenseInfo();
                    // The count is cast to short for the COM structure.
                    LicensesInfo.Count = (short)RetList.Count;
                    GlobalSettingsLicenseInfo[] licInfoArr = new GlobalSettingsLicenseInfo[RetList.Count];
                    // Each license code is copied unchanged into EncryptLicenseCode, with its type
                    // ID, into a plain array for COM.
                    for (int i = 0; i < RetList.Count; i++)
                    {
                        licInfoArr[i] = new GlobalSettingsLicenseInfo()
                        {
                            EncryptLicenseCode = RetList[i].LicenseCode,
                            LicenseTypeID = RetList[i].LicenseTypeID
                        };
                    }
                    LicensesInfo.Licenses = licInfoArr;

                    OnLicenseCodeChanged?.Invoke(LicensesInfo);
                }
                // Like the handlers above, the global settings event is raised only when a
                // subscriber is attached.
                if (TSetsToSync.Contains(ETableName.Globals) && OnGlobalSettingsChanged != null)
                {
                    OnGlobalSettingsChanged(false,null);
                }
            }
        }
        private void OnError(ResponseErrorMsg e, object[] p)
        {
            // A null error is ignored entirely.
            if (e != null)
            {
                if (_LogErrors)
                {
                    HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, "ClientSyncDataVB.OnError()", string.Format("Error code {0}: {1}", e.Code, e.Message), HttpClientMethods.ClientSyncOnError);
                }
                if (!string.IsNullOrEmpty(e.Message))
                {
                    // For example, "TimeDiff: 120" becomes "Local system time out of sync: 120";
                    // an empty message logs but raises no event.
                    OnSyncError?.Invoke(e.Message.Replace("TimeDiff:", "Local system time out of sync:"));
                }
            }
        }
        private void OnInternetConnectionChangedEvent(ResponseErrorMsg e, object[] p )
        {
            // p[0] must be a boxed bool.
            bool IsConnected = (bool)p[0];

            // Only a lost connection is reported, so the flag passed as !IsConnected is always
            // true here.
            if (!IsConnected)
            {
                if (_LogErrors)
                {
                    HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, "Warning: ", "No Internet Connection to Sync Base URL", HttpClientMethods.OnInternetConnectionChanged);
                }
                OnInternetConnectionChanged?.Invoke(!IsConnected,null);
            }
        }
        private void SyncStop(ResponseErrorMsg e, object[] p)
        {
            if (e != null)
            {
                OnSyncStop?.Invoke(true, null);
            }
            else
            {
                OnSyncStop?.Invoke(false, null);
            }
        }
        private void OnSyncCompleteEvent(ResponseErrorMsg e, object[] p)
        {
            if (e != null)
            {
                // A failed sync reports port 0 and the client's message.
                OnSyncComplete?.Invoke(true, string.Format("Synchronization Failed!: {0}", e.Message), 0);
            }
            else
            {
                if (p != null && p.Length > 0)
                {
                    // Count records which element was being read, so the catch block can name it
                    // in the log.
                    int Count = 0;
                    try
                    {
                        // If p[0] is not a DateTime, the cast throws and control passes to the
                        // catch below.
                        DateTime ClientUtcTime = (DateTime)p[Count];
                        Count++;
                        // p[1] is an optional boxed int port; when it is missing or of another
                        // type, 0 is sent.
                        if (p.Length > 1 && p[1] != null && p[1] is int)
                        {
                            Int32 PortNumber = Convert.ToInt32(p[1]);
                            // The custom format gives month/day/year with a 24-hour time; "/" is
                            // replaced by the current culture's date separator.
                            OnSyncComplete?.Invoke(false, ClientUtcTime.ToString("MM/dd/yyyy HH:mm:ss"), PortNumber);
                        }
                        else
                        {
                            OnSyncComplete?.Invoke(false, ClientUtcTime.ToString("MM/dd/yyyy HH:mm:ss"), 0);
                        }
                    }
                    catch
                    {
                        // This write does not check _LogErrors.
                        HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, "ClientSyncDataVB.OnSyncCompleteEvent()", string.Format("Invalid object in 'p[{0}]' element of array: {1}", Count, p.Length > Count ? p[Count] : p[0]), HttpClientMethods.OnSyncCompleteEvent);
                    }
                }
            }
        }
        private void OnImageSyncCompletedEvent(ResponseErrorMsg e, object[] p)
        {
            if(e!=null)
            {
                OnImageSyncCompleted?.Invoke(true, e.Message);
            }
            else
            {
                if(p!=null && p.Length>0)
                {
                    // p[0] is unboxed as an int and sent as its decimal string.
                    OnImageSyncCompleted?.Invoke(false, ((int)p[0]).ToString());
                }
            }
        }
        private void OnNewUpdateEvent(ResponseErrorMsg e, object[] p)
        {
            if (e != null)
            {
                if (_LogErrors)
                {
                    HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, "ClientSyncDataVB.OnNewUpdate()", e.Message, HttpClientMethods.OnNewUpdateEvent);
                }
            }
            else
            {
                // The event is skipped when nobody has subscribed or StopUpdate is set.
                if (OnNewUpdate != null && !StopUpdate)
                {
                    OnNewUpdate(false, null);
                }
            }
        }
        /// <summary>
        /// Returns the credentials the subscriber supplies, split on commas, or null when none are
        /// given or an exception occurs.
        /// </summary>
        private object[] OnNewCredentailsRequest(object[] p)
        {
            try
            {
                string AdminKeyCode = null;
                // A leading int in p is passed on to the subscriber; otherwise 0 is passed.
                if (p != null && p[0] is int)
                {
                    OnNewCredentialsRequest(ref AdminKeyCode, (int)p[0]);
                }
                else
                {
                    OnNewCredentialsRequest(ref AdminKeyCode, 0);
                }
                if (AdminKeyCode == null)
                {
                    HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, "ClientSyncDataVB.OnNewCredentailsRequest(): ", "Null credentials", HttpClientMethods.OnNewCredentailsRequest);
                    return null;
                }
                // For example, "admin,1234" becomes the two elements "admin" and "1234"; a string
                // without commas gives one element.
                return AdminKeyCode.Split(new char[] { ',' });
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the subscriber, is logged and turned into
                // a null result.
                HelperMethods.WriteToLog(_ApplicationDataPath + _LogFileName, "ClientSyncDataVB.OnNewCredentailsRequest(): ", ex.ToString(), HttpClientMethods.OnNewCredentailsRequest);
                return null;
            }
        }
    }
}
