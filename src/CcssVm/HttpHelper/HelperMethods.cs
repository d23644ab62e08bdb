/*
 * Writes error entries to a text log file and turns HTTP failures into readable error strings,
 * plus a few machine-information lookups. The error path runs from ProcessUnsucessfullResponse or
 * ProcessAggregateException into the throttled WriteToLog. That overload uses three per-method
 * arrays, indexed by the HttpClientMethods value, to suppress repeats of the same message. It then
 * hands each entry to the plain WriteToLog, which appends to the file. InitializeErrorHandler must
 * run before throttled logging, and FlushErrorLogs writes pending repeat counts and resets them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Linq;
using System.Management;
using System.ComponentModel;

namespace GalroRia.CcssVm.HttpHelper
{
    internal static class HelperMethods
    {
        #region Logging
        /// <summary>
        /// Per-method repeat count of the current message. It is 0 after initialization or a flush,
        /// and 1 right after a message is written.
        /// </summary>
        static int[] lastErrorCounters = null;
        /// <summary>
        /// Per-method DateTime ticks of when the current counted run started, used to report how
        /// many minutes the repeats spanned.
        /// </summary>
        static long[] lastErrorStampDateTicks = null;
        /// <summary>
        /// Last message logged for each method index, compared against incoming messages to decide
        /// whether to write or just count.
        /// </summary>
        static ConcurrentDictionary<int, string> lastErrorMessages;

        /// <summary>
        /// Only the first call allocates, so a later call with a different size keeps the original
        /// arrays. The size must exceed the largest HttpClientMethods value that is logged.
        /// </summary>
        internal static void InitializeErrorHandler(int totalMethodsToTrack)
        {
            if (lastErrorCounters == null)
            {
                lastErrorCounters = new int[totalMethodsToTrack];
                lastErrorStampDateTicks = new long[totalMethodsToTrack];
                lastErrorMessages = new ConcurrentDictionary<int, string>();
            }
        }

        internal static void WriteToLog(string LogFilePath, string ErrDescription, string ErrorMsg, HttpClientMethods callerMethod)
        {
            try
            {
                // If InitializeErrorHandler has not run, the array access throws and the catch
                // below writes the entry through the plain overload without counting.
                var methodIndex = (int)callerMethod;
                int counter = lastErrorCounters[methodIndex];
                long stampDate = Interlocked.Read(ref lastErrorStampDateTicks[methodIndex]);
                string lastMessage = lastErrorMessages.GetOrAdd(methodIndex, ErrorMsg);
                // An entry is written when counting has been reset or the message differs from the
                // stored one. For example, message A seen 12 times writes once and leaves the
                // counter at 12. A following message B then logs an "(12 times in the last N
                // min.)" summary for A, resets the counter to 1 and writes B.
                if (counter == 0 || ErrorMsg != lastMessage)
                {
                    // Update error counters on the first error if zero or new error
                    // message, skip others
                    if (lastErrorMessages.TryUpdate(methodIndex, ErrorMsg, lastMessage))
                    {
                        // Write the last error counter to log if more than ten
                        if (counter > 10)
                        {
                            // This passes three arguments, so it resolves to the plain overload
                            // and cannot re-enter this throttling.
                            WriteToLog(LogFilePath, string.Format("{0}({1} times in the last {2:N0} min.)", callerMethod, counter, (DateTime.Now - new DateTime(stampDate)).TotalMinutes), lastMessage);
                        }
                        Interlocked.Exchange(ref lastErrorCounters[methodIndex], 1);
                        Interlocked.Exchange(ref lastErrorStampDateTicks[methodIndex], DateTime.Now.Ticks);
                    }
                    // Runs even when TryUpdate loses a race with another thread, so the new
                    // message is still written.
                    WriteToLog(LogFilePath, ErrDescription, ErrorMsg);
                }
                else
                {
                    // Identical repeat: only counted, and reported later by a summary here or in
                    // FlushErrorLogs.
                    Interlocked.Add(ref lastErrorCounters[methodIndex], 1);
                    return;
                }
            }
            catch (Exception Excp)
            {
                WriteToLog(LogFilePath, "WriteToLog - " + ErrDescription, Excp.ToString());
            }
        }

        /// <summary>
        /// Appends a block to the file: a timestamp, three spaces and the description, then the
        /// message, then blank lines. If FileMutex.WaitOne returns false, nothing is written.
        /// </summary>
        internal static void WriteToLog(string LogFilePath, string ErrDescription, string ErrorMsg)
        {
            FileMutex fm = new FileMutex();
            if (fm.WaitOne())
            {
                try
                {
                    string logFile = LogFilePath;
                    StreamWriter myStream;

                    // CreateText for a new file, AppendText otherwise, so earlier entries are
                    // kept.
                    if (!File.Exists(logFile))
                    {
                        myStream = File.CreateText(logFile);
                    }
                    else
                    {
                        myStream = File.AppendText(logFile);
                    }
                    myStream.WriteLine(DateTime.Now.ToString() + "   " + ErrDescription);
                    myStream.WriteLine(ErrorMsg);
                    myStream.WriteLine(System.Environment.NewLine);
                    myStream.Flush();
                    myStream.Close();
                    fm.Release();
                }
                catch
                {
                    // Releases the FileMutex on the failure path too, and any write error is
                    // dropped silently.
                    fm.Release();
                }
            }
        }

        /// <summary>
        /// Summaries here need more than 5 repeats, while the in-line summary needs more than 10.
        /// </summary>
        internal static void FlushErrorLogs(string LogFilePath)
        {
            if (lastErrorCounters != null)
            {
                for (int methodIndex = 0; methodIndex < lastErrorCounters.Length; methodIndex++)
                {
                    if (lastErrorCounters[methodIndex] > 5)
                    {
                        // GetOrAdd inserts an empty string for methods that never logged, and the
                        // empty check then skips them.
                        var lastMessage = lastErrorMessages.GetOrAdd(methodIndex, "");
                        if (!String.IsNullOrEmpty(lastMessage))
                        {
                            WriteToLog(LogFilePath, string.Format("{0}({1} times in the last {2:N0} min.)", (HttpClientMethods)methodIndex, lastErrorCounters[methodIndex], (DateTime.Now - new DateTime(Interlocked.Read(ref lastErrorStampDateTicks[methodIndex]))).TotalMinutes), lastMessage);
                        }
                    }
                    // Every counter is reset, summarized or not, so the next error for each method
                    // is written in full.
                    Interlocked.Exchange(ref lastErrorCounters[methodIndex], 0);
                }
            }
        }

        /// <summary>
        /// Picks the message by status code and returns it, possibly null. The throttled log is
        /// only written where shown, so not every branch logs.
        /// </summary>
        internal static string ProcessUnsucessfullResponse(string logFilePath, bool logErrors, HttpResponseMessage response, HttpClientMethods callerMethod)
        {
            string Err = null;
            // Status codes 503 and 502 are reported as connectivity loss, without logging or
            // reading the body.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable || response.StatusCode == HttpStatusCode.BadGateway)
            {
                Err = ("No Internet Connection");
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                //Verify Clock Sync
                string content = response.Content.ReadAsStringAsync().Result;
                // With an empty 401 body, Err stays null and null is returned.
                if (!string.IsNullOrEmpty(content))
                {
                    try
                    {
                        dynamic Item = JToken.Parse(content);
                        if (Item != null)
                        {
                            // A body whose Value equals this code is the clock-sync case. Its
                            // Message has "TimeDiff:" removed and is appended after the fixed
                            // prefix.
                            if (Item.Value == 365425)
                            {
                                Err = ("Local system time out of sync:" + Convert.ToString(Item.Message).Replace("TimeDiff:", ""));
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(Convert.ToString(Item.Message)))
                                {
                                    Err = Convert.ToString(Item.Message);
                                }
                                else
                                {
                                    Err = ("No success status: " + response.StatusCode.ToString());
                                }
                            }
                        }
                        else
                        {
                            Err = ("No success status: " + response.StatusCode.ToString());
                        }
                    }
                    catch (Exception Excp)
                    {
                        if (logErrors)
                        {
                            WriteToLog(logFilePath, string.Format("Error in {0}() - Unauthorized", callerMethod), Excp.ToString(), callerMethod);
                        }
                        // Argument order puts the method first, for example "RegisterClient()
                        // returned no-success status: Unauthorized - <exception message>".
                        Err = (string.Format("{2}() returned no-success status: {0} - {1}", response.StatusCode, Excp.Message, callerMethod));
                    }
                }
            }
            else
            {
                var registrationMethods = new HttpClientMethods[] { HttpClientMethods.RegisterClient, HttpClientMethods.RegisterUpgradedClient, HttpClientMethods.GetRegisteredDataBase, HttpClientMethods.ProcessPostRegistrationUpgrade };
                // The four registration calls read an InternalResponse body unless the status is
                // 500. Every other call, including those, on 500 goes to the generic branch.
                if (response.StatusCode != HttpStatusCode.InternalServerError && registrationMethods.Contains(callerMethod))
                {
                    //If it's an http registration method try to extract ErrMsg for internal respose model
                    Err = null;
                    try
                    {
                        var result = response.Content.ReadAsAsync<InternalResponse>().Result;
                        // An integer Value is shown in uppercase hex, so 255 with message "x"
                        // gives "Error 0xFF: x".
                        Err = string.Format("Error 0x{0:X}: {1}", result.Value, result.Message);
                    }
                    catch (Exception innerExcp)
                    {
                        if (logErrors)
                        {
                            WriteToLog(logFilePath, string.Format("{0}() fired an exception: ", callerMethod), innerExcp.ToString(), callerMethod);
                        }
                        // Any failure to read or format the body falls back to this fixed text,
                        // after logging the exception.
                        Err = ("General Error processing Client Registration.");
                    }
                }
                else
                {
                    Err = ("No success status: " + response.StatusCode.ToString());
                    //extract errror
                    try
                    {
                        // The status text is kept unless the body is JSON with a non-null
                        // "message" member. Parse and binding errors are swallowed.
                        dynamic item = JToken.Parse(response.Content.ReadAsStringAsync().Result);
                        if (item.message != null)
                        {
                            Err = Convert.ToString(item.message);
                        }
                    }
                    catch { }
                    if (logErrors)
                    {
                        WriteToLog(logFilePath, string.Format("Error in {0}()", callerMethod), Err, callerMethod);
                    }
                }
            }
            return Err;
        }

        /// <summary>
        /// With TaskExcp null, the passed-in ErrMsg is logged and returned unchanged. Otherwise
        /// ErrMsg is replaced by text built from the exception.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal static string ProcessAggregateException(string LogFilePath, string ErrMsg, HttpClientMethods callerMethod,
            AggregateException TaskExcp, bool logErrors, string additionalMessage = null)
        {
            if (TaskExcp != null)
            {
                if (TaskExcp.InnerExceptions.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    // Messages of every inner exception and each one's InnerException chain are
                    // joined with no separator. An inner "A" wrapping "B", plus a second inner
                    // "C", gives "ABC".
                    foreach (var excp in TaskExcp.InnerExceptions)
                    {
                        sb.Append(excp.Message);
                        var innerX = excp.InnerException;
                        while (innerX != null)
                        {
                            sb.Append(innerX.Message);
                            innerX = innerX.InnerException;
                        }
                    }
                    ErrMsg = sb.ToString();
                }
                else if (TaskExcp.InnerException != null)
                {
                    ErrMsg = TaskExcp.InnerException.Message;
                }
                else
                {
                    ErrMsg = TaskExcp.Message;
                }
            }
            // Goes through the throttled overload, so an identical message repeated by the same
            // method is counted rather than rewritten.
            if (logErrors)
            {
                WriteToLog(LogFilePath, string.Format("Error in {0}({1})", callerMethod, additionalMessage), ErrMsg, callerMethod);
            }
            return ErrMsg;
        }
        #endregion

        /// <summary>
        /// Reads the URL through WebClient and decodes the response stream as a GDI+ image. Network
        /// or decode errors propagate to the caller.
        /// </summary>
        internal static Image GetImageFromURL(string ImageUrl)
        {
            using (var wc = new System.Net.WebClient())
            {
                return Image.FromStream(wc.OpenRead(ImageUrl));
            }
        }

        /// <summary>
        /// Considers only interfaces of the given type that are up and have at least one gateway.
        /// If several IPv4 addresses match, the last one found wins, and the result is an empty
        /// string when none match.
        /// </summary>
        internal static string GetLocalIPv4(NetworkInterfaceType _type)
        {
            string output = "";
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)
                {
                    var adapterProperties = item.GetIPProperties();
                    if (adapterProperties.GatewayAddresses.FirstOrDefault() != null)
                    {
                        foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                output = ip.Address.ToString();
                            }
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// On the exception path OsIs64Bit stays false, so the result reads like "Unknown
        /// (&lt;error&gt;) 32-bit". A null name yields just " 32-bit".
        /// </summary>
        internal static string GetOSFriendlyName()
        {
            string osVersion, osServicePackVersion;
            bool osIs64Bit;
            var osFriendlyName = GetOSFriendlyName("Unknown", out osVersion, out osServicePackVersion, out osIs64Bit);
            return osFriendlyName + (osIs64Bit ? " 64-bit" : " 32-bit");
        }

        /// <summary>
        /// Queries WMI Win32_OperatingSystem and uses its first instance. The out values stay null
        /// or false unless the Version and Caption properties are read.
        /// </summary>
        internal static string GetOSFriendlyName(string DefaultValue, out string osVersion, out string osServicePackVersion, out bool OsIs64Bit)
        {
            string OSFriendlyName = null;
            osVersion = osServicePackVersion = null;
            OsIs64Bit = false;
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                using ManagementObjectCollection found = searcher.Get();
                // The using declarations dispose the searcher, collection and object when the try
                // block exits.
                using var operatingSystem = found
                   .Cast<ManagementObject>()
                   .FirstOrDefault();

                if (operatingSystem != null && operatingSystem.Properties["Version"] != null)
                {
                    osVersion = operatingSystem.Properties["Version"].Value.ToString();

                    if (operatingSystem.Properties["Caption"] != null)
                    {
                        OSFriendlyName = operatingSystem.Properties["Caption"].Value.ToString();

                        if (operatingSystem.Properties["ServicePackMajorVersion"] != null)
                        {
                            osServicePackVersion = operatingSystem.Properties["ServicePackMajorVersion"].Value.ToString();
                        }

                        // Set only on the Caption path, and taken from the .NET runtime rather
                        // than WMI.
                        OsIs64Bit = Environment.Is64BitOperatingSystem;
                    }
                    else
                    {
                        OSFriendlyName = DefaultValue;
                        osVersion = null;
                    }
                }
            }
            catch (Exception excp)
            {
                // A name already read before the exception is kept. Otherwise the default gets the
                // exception message appended, or null is returned when the default is null.
                if (String.IsNullOrEmpty(OSFriendlyName))
                {
                    OSFriendlyName = DefaultValue != null ? DefaultValue + " (" + excp.Message + ")" : null;
                }
            }
            return (OSFriendlyName);
        }
    }
}
