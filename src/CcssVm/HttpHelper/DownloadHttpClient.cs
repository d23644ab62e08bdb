using System;
using System.Net.Http;
using System.Drawing;
using System.Threading.Tasks;


namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// Wraps one HttpClient whose timeout applies to every image request; results are delivered
    /// through OnDownloadedImageReady on whatever thread runs the continuation.
    /// </summary>
    internal class DownloadHttpClient
    {
        internal event DownloadedImageReadyEventHandler OnDownloadedImageReady;

        internal DownloadHttpClient(int DownloadTimeOutMilSec, int MaxSimultaneousDownloads)
        {
            AppHttpClient = new HttpClient();
            // Timeout is in milliseconds, so 5000 gives a five second limit; a request that runs
            // past it ends as a cancelled task and is reported as a timeout.
            AppHttpClient.Timeout = new TimeSpan(0, 0, 0, 0, DownloadTimeOutMilSec);
        }


        #region Properties and Private Fields
        private HttpClient AppHttpClient;
        private string _LogFilePath;
        private bool _LogErrors;

        internal string LogFilePath
        {
            // gets or sets the LogFilePath and between SetValues places a 
            // boolean value in _LogErorrors to keep track if a logfile is being used
            get { return _LogFilePath; }
            set
            {
                _LogFilePath = value;
                // Logging is on only while a non-empty path is set; assigning null or an empty
                // string turns it off.
                _LogErrors = !String.IsNullOrEmpty(value);
            }
        }

        #endregion
        // **********************************


        internal void CancelRequest()
        {
            // Disposing the client cancels pending requests, which then reach the continuation as
            // cancelled or faulted; the client cannot be reused afterwards.
            AppHttpClient.Dispose();
        }


        /// <summary>
        /// Initiates a .GetAsync() and adds a Task.ContinueWith action 
        /// which locates errors and actions to notify download event subscribers.
        /// </summary>
        /// <param name="imgUrl"></param>
        /// <param name="offenderIndex">The package where the request came from.</param>
        /// <param name="imgCounter">Each Package may contain multiple images, so provide us an index.</param>
        internal void DownloadAsync(string imgUrl, int offenderIndex, int imgCounter)
        {
            var tsk = AppHttpClient.GetAsync(new Uri(imgUrl));
            // The event delegate is captured now, so subscribers added after this call are not
            // notified for this download.
            tsk.ContinueWith(t1 => ProcessAsyncDownloadTask(t1, offenderIndex, imgCounter, HttpClientMethods.DownloadAsync, OnDownloadedImageReady));
        }


        private void ProcessAsyncDownloadTask(Task<HttpResponseMessage> t1, int offenderIndex, int imgIndex, 
                                                        HttpClientMethods callerMethod, DownloadedImageReadyEventHandler callBackEvent)
        {
            // Faults are checked first because reading Result on a faulted task would throw.
            if (t1.IsFaulted)
            {
                // Handle errors here.
                ProcessAsyncDownloadResponseEvent(null, offenderIndex, imgIndex, HelperMethods.ProcessAggregateException(_LogFilePath, "Error returned from WebApi",
                                                        callerMethod, t1.Exception, _LogErrors, "(t1.IsFaulted)"), 0, callBackEvent);
                return;
            }

            // Reaching here with a completed, non-cancelled task means Result is available without
            // waiting.
            if (t1.IsCompleted && (!t1.IsCanceled))
            {
                var responseMsg = t1.Result; // blocks from Task COMPLETIONS

                if (responseMsg.IsSuccessStatusCode)
                {
                    // This is the part where we process the response, because success returned and we're here. ...  
                    Task<System.IO.Stream> t2 = responseMsg.Content.ReadAsStreamAsync();

                    t2.ContinueWith(t3 =>
                    {
                        if (t3.IsFaulted)
                        {
                            // A failed stream read is only logged; no event is raised, so
                            // listeners get no callback for this image.
                            if (_LogErrors)
                                HelperMethods.WriteToLog(_LogFilePath, "ProcessAsyncDownloadTask() fired an exception: ", t3.Exception.ToString(), callerMethod);
                        }
                        else
                        {
                           // A null stream raises no event either; content that is no image, or a
                           // stream without a length, is reported to listeners as the error.
                           if (t3.Result != null)
                           {
                                Image downloadedImg;
                                long imgSize;
                                try
                                {
                                    downloadedImg = Image.FromStream(t3.Result);
                                    imgSize = t3.Result.Length;
                                }
                                catch (Exception excp)
                                {
                                    ProcessAsyncDownloadResponseEvent(null, offenderIndex, imgIndex, HelperMethods.ProcessAggregateException(_LogFilePath, excp.Message,
                                                                    callerMethod, null, _LogErrors, "(Image.FromStream)"), 0, callBackEvent);
                                    return;
                                }
                                ProcessAsyncDownloadResponseEvent(downloadedImg, offenderIndex, imgIndex, null, imgSize, callBackEvent);
                           }
                        }
                    });

                }
                else // t1.Result Failed.

                    ProcessAsyncDownloadResponseEvent(null, offenderIndex, imgIndex, HelperMethods.ProcessUnsucessfullResponse(_LogFilePath, _LogErrors,
                                                                     responseMsg, callerMethod), 0, callBackEvent);
                return;
            }

            // Only cancelled tasks reach this point; a Canceled status is reported to listeners as
            // a timeout.
            ProcessAsyncDownloadResponseEvent(null, offenderIndex, imgIndex,
                                        HelperMethods.ProcessAggregateException(_LogFilePath,
                                        (t1.Status == TaskStatus.Canceled) ? "Timeout Contacting Web Server." : "Error Contacting Server.",
                                        callerMethod, t1.Exception, _LogErrors, "(t1.NotComplete or Cancelled)"),
                                        0, callBackEvent);
        }


        private void ProcessAsyncDownloadResponseEvent(Image downloadedImg, int offenderIndex, int imgIndex, string errMsg,
                                                                       long imgSize, DownloadedImageReadyEventHandler callBackEvent)
        {
            // With no subscriber the result is dropped silently.
            if (callBackEvent != null)
                callBackEvent(downloadedImg, offenderIndex, imgIndex, errMsg, imgSize);
        }

    }
}
