/*
 * Keeps local JSON tables in step with a sync server on a timer. Start reads the base address and
 * the period from ClientSync.json under AppDataPath, then starts a timer whose callback runs
 * ForceToSync at once and after each period. ForceToSync runs under a lock and POSTs api/Sync with
 * the queued local actions and the last successful sync time. On a 401 it may retry once with
 * credentials from the host. It then writes each returned table to a file, downloads the listed
 * images and drops the sent actions from the queue. Every outcome reaches the host only through
 * events, connection changes included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using GalroRia.CcssVm.Client.Sync.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalroRia.CcssVm.Client.Sync
{
    /// <summary>
    /// Keeps the local tables in step with the sync server: POSTs api/Sync now and then every
    /// SyncIntervalSeconds of AppDataPath + "ClientSync.json", and tells the host by its events.
    /// </summary>
    public class ClientSyncData
    {
        /// <summary>
        /// A 401 whose error body carries this Value is reported through EventOnError and is never
        /// answered by asking for new credentials.
        /// </summary>
        private const int TimeDiffErrorValue = 365425;

        public event ClientSyncCredentialsHandler EventOnCredentialsChange;
        public event ClientSyncEventHandler EventOnInternetConnectionChanged;
        public event ClientSyncEventHandler EventOnStop;
        public event ClientSyncEventHandler EventOnDataReceived;
        public event ClientSyncEventHandler EventSyncCompleted;
        public event ClientSyncEventHandler EventOnNewUpdate;
        public event ClientSyncEventHandler EventImageSyncCompleted;
        public event ClientSyncEventHandler EventOnError;

        public string RegistrationId { get; set; }
        public string AppDataPath { get; set; }
        public string AppVersion { get; set; }
        public LocalAction[] LocalActionsObj { get; set; }
        public bool IsLocalHost { get; set; }
        public bool EnableTLS12Support { get; set; }

        /// <summary>
        /// Serialises ForceToSync, so a timer tick and a direct call never sync at the same time or
        /// update _LastSync and the action queue together.
        /// </summary>
        private readonly object _SyncLock = new object();
        private Timer _Timer;
        private HttpClient _Client;
        private Uri _SyncBaseAddress;
        /// <summary>
        /// Null until the first successful sync, so the first request sends a null Since.
        /// </summary>
        private DateTime? _LastSync;
        /// <summary>
        /// Starts true, so the first connection event fires only when a request fails.
        /// </summary>
        private bool _Connected = true;
        /// <summary>
        /// Set from the credentials event after a 401; once set, every later request carries Basic
        /// authorization.
        /// </summary>
        private string _UserName;
        private string _Password;

        /// <summary>
        /// Shape of the api/Sync reply; a missing part is simply skipped by ProcessReply.
        /// </summary>
        private class SyncReply
        {
            public Dictionary<string, JToken> Tables { get; set; }
            public List<GlobalSettingsLicenseCode> Licenses { get; set; }
            public List<string> Images { get; set; }
            public bool NewUpdate { get; set; }
        }

        public void Start()
        {
            // AppDataPath is joined by plain concatenation, so it must already end with a
            // separator.
            JObject settings = JObject.Parse(File.ReadAllText(AppDataPath + "ClientSync.json"));
            UriBuilder address = new UriBuilder((string)settings["SyncBaseAddress"]);
            // Keeps the configured scheme, port and path but points the host name at this machine.
            if (IsLocalHost)
                address.Host = "localhost";
            _SyncBaseAddress = address.Uri;
            int interval = (int)settings["SyncIntervalSeconds"];

            // ORs the flag in, so the other enabled protocols stay on; the setting applies to the
            // whole process.
            if (EnableTLS12Support)
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            // One HttpClient is reused across Starts.
            if (_Client == null)
                _Client = new HttpClient { BaseAddress = _SyncBaseAddress };
            // Disposing the old timer first means that a second Start never leaves two timers
            // ticking.
            if (_Timer != null)
                _Timer.Dispose();
            // Due time 0 runs the first sync immediately on a thread-pool thread; the period is
            // seconds times 1000, so 60 gives 60000 ms.
            _Timer = new Timer(state => TimedSync(), null, 0, interval * 1000);
        }

        public void Stop()
        {
            if (_Timer != null)
            {
                _Timer.Dispose();
                _Timer = null;
            }
            // Raised even when no timer was running. Disposing the timer does not interrupt a tick
            // already in progress.
            EventOnStop?.Invoke(null, null);
        }

        /// <summary>
        /// A timer thread has no caller to throw to, so what fails there is reported as an error.
        /// </summary>
        private void TimedSync()
        {
            try
            {
                ForceToSync();
            }
            catch (Exception ex)
            {
                EventOnError?.Invoke(new ResponseErrorMsg { Message = ex.GetBaseException().Message }, null);
            }
        }

        public void ForceToSync()
        {
            lock (_SyncLock)
            {
                // Taken once, so that a retry sends the same Date header and _LastSync marks the
                // start of this exchange.
                DateTime syncTime = DateTime.UtcNow;
                // Snapshot of the queue; actions added while the request runs are not in it, so
                // they survive the removal below.
                LocalAction[] sentActions = LocalActionsObj ?? new LocalAction[0];
                HttpResponseMessage response = Send(syncTime, sentActions);
                // Server unreachable: SetConnected has already reported it, and nothing else is
                // raised for this tick.
                if (response == null)
                    return;

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var error = ReadError(response);
                    if (error.Value == TimeDiffErrorValue)
                    {
                        EventOnError?.Invoke(new ResponseErrorMsg { Code = 401, Message = error.Message }, null);
                        return;
                    }
                    // The host gets the number of actions being sent and may return a user and a
                    // password as the first two elements. Fewer than two keeps the old
                    // credentials, and the 401 falls through to the error path below.
                    object[] credentials = EventOnCredentialsChange?.Invoke(new object[] { sentActions.Length });
                    if (credentials != null && credentials.Length > 1)
                    {
                        _UserName = Convert.ToString(credentials[0]);
                        _Password = Convert.ToString(credentials[1]);
                        // Retried once only; a second 401 is reported as an ordinary failure.
                        response = Send(syncTime, sentActions);
                        if (response == null)
                            return;
                    }
                }

                if (!response.IsSuccessStatusCode)
                {
                    // Any failure status, an unanswered 401 included, sends the same error object
                    // to EventOnError and to EventSyncCompleted.
                    ResponseErrorMsg error = new ResponseErrorMsg { Code = (int)response.StatusCode, Message = ReadError(response).Message };
                    EventOnError?.Invoke(error, null);
                    EventSyncCompleted?.Invoke(error, null);
                    return;
                }

                // Blocks the timer thread while the JSON reply is read and processed.
                ProcessReply(response.Content.ReadAsAsync<SyncReply>().Result);
                // Removes only what was sent, by LocalAction's default equality, so actions queued
                // meanwhile stay for the next sync.
                LocalActionsObj = (LocalActionsObj ?? new LocalAction[0]).Except(sentActions).ToArray();
                // Advances only after the reply was processed without throwing.
                _LastSync = syncTime;
                // On success the arguments are the completion time and the server port.
                EventSyncCompleted?.Invoke(null, new object[] { DateTime.UtcNow, _SyncBaseAddress.Port });
            }
        }

        /// <summary>
        /// Sends one sync request; null when the server could not be reached.
        /// </summary>
        private HttpResponseMessage Send(DateTime syncTime, LocalAction[] sentActions)
        {
            // The body carries RegistrationId, AppVersion, the previous sync time (null the first
            // time) and the actions being sent.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/Sync")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    RegistrationId,
                    AppVersion,
                    Since = _LastSync,
                    LocalActions = sentActions
                }), Encoding.UTF8, "application/json")
            };
            // The Date header holds the sync time, so both attempts of one sync send the same
            // value.
            request.Headers.Date = syncTime;
            if (_UserName != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(_UserName + ":" + _Password)));
            try
            {
                // Blocks for the reply. A failure status still counts as a response and marks the
                // connection up; only a transport failure or a timeout throws.
                HttpResponseMessage response = _Client.SendAsync(request).Result;
                SetConnected(true);
                return response;
            }
            catch (AggregateException)
            {
                // Only AggregateException is caught here; any other exception goes up to
                // TimedSync, which reports it through EventOnError.
                SetConnected(false);
                return null;
            }
        }

        private void SetConnected(bool connected)
        {
            // Raises only on a change, so a run of failed requests reports the disconnection once.
            if (_Connected != connected)
            {
                _Connected = connected;
                EventOnInternetConnectionChanged?.Invoke(null, new object[] { connected });
            }
        }

        /// <summary>
        /// Reads the error body. A JSON object gives its Value (0 when absent) and its Message (the
        /// raw text when absent). Text that fails to parse gives 0 with the text, or with the
        /// status name when the body is empty; for example a plain "denied" body gives (0,
        /// "denied").
        /// </summary>
        private static (int Value, string Message) ReadError(HttpResponseMessage response)
        {
            string text = response.Content.ReadAsStringAsync().Result;
            try
            {
                JObject item = JObject.Parse(text);
                return ((int?)item["Value"] ?? 0, (string)item["Message"] ?? text);
            }
            catch (JsonException)
            {
                return (0, string.IsNullOrEmpty(text) ? response.StatusCode.ToString() : text);
            }
        }

        private void ProcessReply(SyncReply reply)
        {
            // Only keys that parse as ETableName are reported; every other table is still written
            // to disk.
            List<ETableName> tables = new List<ETableName>();
            foreach (var table in reply.Tables ?? new Dictionary<string, JToken>())
            {
                // Each table overwrites AppDataPath + key + ".json" with its JSON text, so the key
                // Labels becomes Labels.json.
                File.WriteAllText(AppDataPath + table.Key + ".json", table.Value.ToString());
                if (Enum.TryParse(table.Key, out ETableName name))
                    tables.Add(name);
            }
            // Licences count as a table change of their own, and the list travels as the second
            // element of the event arguments.
            bool hasLicenses = reply.Licenses != null && reply.Licenses.Count > 0;
            if (hasLicenses)
                tables.Add(ETableName.GlobalSettingsLicense);
            if (tables.Count > 0)
                EventOnDataReceived?.Invoke(null, new object[] { tables, hasLicenses ? reply.Licenses : null });

            // Images are fetched after the data event; a failure there is reported by the image
            // event and does not fail the sync.
            if (reply.Images != null && reply.Images.Count > 0)
                SaveImages(reply.Images);

            if (reply.NewUpdate)
                EventOnNewUpdate?.Invoke(null, null);
        }

        private void SaveImages(List<string> images)
        {
            try
            {
                // Files go to an Images subfolder, each named by the last segment of its URL path;
                // a file with the same name is overwritten.
                string folder = AppDataPath + "Images\\";
                Directory.CreateDirectory(folder);
                foreach (string image in images)
                {
                    // A relative entry resolves against the sync base address; an absolute entry
                    // replaces it entirely.
                    Uri imageUri = new Uri(_SyncBaseAddress, image);
                    File.WriteAllBytes(folder + Path.GetFileName(imageUri.LocalPath), _Client.GetByteArrayAsync(imageUri).Result);
                }
                EventImageSyncCompleted?.Invoke(null, new object[] { images.Count });
            }
            catch (Exception ex)
            {
                // One failed download stops the rest, and the files already written stay.
                EventImageSyncCompleted?.Invoke(new ResponseErrorMsg { Message = ex.GetBaseException().Message }, null);
            }
        }
    }
}
