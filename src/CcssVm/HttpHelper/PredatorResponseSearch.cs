/*
 * Deserialises a paged search response from XML, splits its offenders into pages and downloads
 * their images in the background for display through COM. PrepareImagesHolder must run first: it
 * creates the DownloadHttpClient, sizes each offender's image slots, works out the page size and
 * starts page 1. LoadPage queues every image on a page, and the client reports each result to
 * CompleteDownloadImage, which fills the offender's slots and the page counters that
 * CheckIfImagesInPageAreReady and GetThumbnailPicture read. GetThumbnailPicture polls those slots
 * with short sleeps, and Clear ends the session by dropping the offender list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Drawing;

namespace GalroRia.CcssVm.HttpHelper
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A8D1D423-A1D0-4F70-BBDA-5C7408879F7C")]
    [XmlRootAttribute("response", Namespace = "", ElementName = "response")]
    public class PredatorResponseSearch : IPredatorResponseSearch
    {
        [XmlElementAttribute("error_code")]
        public int error_code { get; set; }

        [XmlElementAttribute("error_message")]
        public string error_message { get; set; }

        [XmlElementAttribute("total_count")]
        public int total_count { get; set; }


        [XmlElementAttribute("count")]
        public int count { get; set; }

        [XmlElementAttribute("empty_image_url")]
        public string empty_image_url { get; set; }

        /// <summary>
        /// Filled from each offender element. Paging code indexes it up to total_count, so it must
        /// hold at least that many entries.
        /// </summary>
        [XmlElementAttribute("offender")]
        public List<PredatorOffender> offender { get; set; }

        /// <summary>
        /// Per-page progress. PrepareImagesHolder sets ImagesCountNotLoadedInPage and
        /// TotalOffendersInPage to -1, which means the page has not been loaded.
        /// </summary>
        internal struct PageLoadState
        {
            public bool PageLoadComplete;

            public int TotalOffendersInPage;
            public int DefaultImagesCountLoadedInPage; //Counts only the default image to determine if all images can be displayed in the app.
            public int ImagesCountNotLoadedInPage;  //Counts only after the page is loaded and until all images are downloaded
        }
        /// <summary>
        /// Download slot for one offender image: ImageIsLoaded is set on success, ErrMessage is
        /// non-null on failure, and ImageSize is used for size ordering.
        /// </summary>
        internal struct PageWaitHandleState
        {
            public bool ImageIsLoaded;
            public string ErrMessage;
            public int ImageSize;
        }

        private PageLoadState[] _ImagesStateInPage;
        /// <summary>
        /// Per page, true once the callback has seen a loaded default image for every offender on
        /// that page.
        /// </summary>
        private bool[] _ImagesInPageReady { get; set; }

        /// <summary>
        /// Limits client creation and SetImageHolders to the first PrepareImagesHolder call.
        /// </summary>
        private bool _ImagesHolderReady;

        private short _TotalPages;
        private int _MaxNumberOfImagesPerOffender;
        private short _MaxRecordsPerPage;
        private bool _OrderImagesBySize;
        private int _FirstIndexWhenOrdering;


        /// <summary>
        /// Used both by the download client and by the polling wait in GetThumbnailPicture.
        /// </summary>
        private int _DownloadTimeOutMilSec = 15000;
        private int _MaxSimultaneousDownloads = 20;
        /// <summary>
        /// Placeholder picture fetched from empty_image_url when first needed and then reused.
        /// </summary>
        private stdole.IPicture _EmptyImage;

        private string _LogFilePath;
        private bool _LogErrors;
        
        internal string LogFilePath //This property must be set before AsyncDownload
        {
            get { return _LogFilePath;  }
            set
            {
                _LogFilePath = value;
                _LogErrors = !string.IsNullOrEmpty(value);
            }
        }

        public PredatorOffender offenders(short index)
        {
            // The bounds come from total_count rather than from the list's Count.
            if (index < 0 || index >= total_count)
                throw new ArgumentOutOfRangeException("Array index ouf of range.");

            return offender[index];
        }

        public short TotalPages
        {
            get
            {
                return _TotalPages;
            }
        }

        public short MaxRecordsPerPage
        {
            get
            {
                return _MaxRecordsPerPage;
            }
        }

        internal int DownloadTimeOutMilSec
        {
            get { return _DownloadTimeOutMilSec; }
            set
            {
                // Zero or negative values are ignored. The client reads this value only when
                // PrepareImagesHolder creates it; the polling loop reads it on every call.
                _DownloadTimeOutMilSec = value > 0 ? value : _DownloadTimeOutMilSec;
            }
        }

        internal int MaxSimultaneousDownloads
        {
            get { return _MaxSimultaneousDownloads;  }
            set
            {
                // Values of 2 or less are ignored, so setting 2 keeps 20; the client picks up the
                // value only when it is created.
                _MaxSimultaneousDownloads = value > 2 ? value : _MaxSimultaneousDownloads;
            }
        }

        /// <summary>
        /// Walks the offenders of each page, cancelling pending requests on pages not yet complete
        /// and dropping downloaded pictures. Unloaded pages hold -1 offenders, so their inner loop
        /// does nothing. Errors are logged when a log path is set, and the finally block empties
        /// and drops the list either way.
        /// </summary>
        public void Clear()
        {
            int curIndex;
            bool canCancelDownload = false;

            try
            {
                for (int i = 0; i < TotalPages; ++i)
                {                    
                    int pageRecordsCount = _ImagesStateInPage[i].TotalOffendersInPage;

                    // Offenders are stored one page after another, so a page starts at its page
                    // index times the page size.
                    curIndex = i * _MaxRecordsPerPage;
                    for (int j = 0; j < pageRecordsCount; ++j)
                    {
                        if(!canCancelDownload && !_ImagesStateInPage[i].PageLoadComplete)
                            DownloaderClient.CancelRequest();

                        offender[curIndex].Clear();
                        curIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                if(_LogErrors)
                    HelperMethods.WriteToLog(_LogFilePath, "PredatorOffender.Close()", ex.ToString());
            }
            finally
            {
                offender?.Clear();
                offender = null;
            }
        }

        /// <summary>
        /// Takes a 1-based page number and ignores any other value. A page that has already started
        /// is retried through ReloadPage, and only when it finished with no default image loaded. A
        /// new page that is neither current nor complete gets its images counted and queued;
        /// otherwise the call only makes it the current page.
        /// </summary>
        public void LoadPage(short PageNumber)
        {
            int pageIndex = PageNumber - 1;
            if (pageIndex < _TotalPages && PageNumber > 0)
            {
                if (_ImagesStateInPage[pageIndex].ImagesCountNotLoadedInPage >= 0) //Checks if page load was called before
                {
                    if (_ImagesStateInPage[pageIndex].PageLoadComplete
                        && _ImagesStateInPage[pageIndex].DefaultImagesCountLoadedInPage == 0)
                    {
                        //All downloads failed.
                        _ImagesStateInPage[pageIndex].PageLoadComplete = false;
                        _ImagesInPageReady[pageIndex] = false;
                        ReloadPage(PageNumber);
                    }

                    return;
                }
                else if (pageIndex != _CurrentPageIndex && !_ImagesStateInPage[pageIndex].PageLoadComplete)
                {
                    _CurrentPageIndex = (short)pageIndex;

                    // The last page gets the remainder: 23 records at 8 per page over 3 pages
                    // leaves 23 - 16 = 7.
                    int recordsInCurrentPage = (PageNumber == _TotalPages) ? total_count - (_MaxRecordsPerPage * (_TotalPages - 1))
                                                                           : _MaxRecordsPerPage;


                    int firstOffenderIndexInPage = pageIndex * _MaxRecordsPerPage;
                    int curPageImagesCountId = firstOffenderIndexInPage;
                    int thisPageDownlodImagesCount = 0;
                    
                    //Set ImagesCountNotLoadedInPage
                    for(int i=0; i < recordsInCurrentPage; ++i)
                    {
                        for(int j=0; j < offender[curPageImagesCountId].AvailableImages; ++j)
                        {
                            thisPageDownlodImagesCount++;
                        }
                        curPageImagesCountId++;
                    }

                    // A count of 0 or more marks the page as started for later LoadPage calls.
                    _ImagesStateInPage[pageIndex].ImagesCountNotLoadedInPage = thisPageDownlodImagesCount;
                    _ImagesStateInPage[pageIndex].TotalOffendersInPage = recordsInCurrentPage;

                    // The image index runs in the outer loop below, so every default image on the
                    // page is queued before any second image.
                    if (thisPageDownlodImagesCount > 0)
                    {
                        //download all images

                        for (int i = 0; i < _MaxNumberOfImagesPerOffender; ++i)
                        {
                            curPageImagesCountId = firstOffenderIndexInPage;
                            for (int j = 0; j < recordsInCurrentPage; ++j)
                            {
                                if (i == 0)
                                {
                                    // Hands the log path to each offender once, on the first pass.
                                    offender[curPageImagesCountId].LogFilePath = _LogFilePath;
                                }

                                if (i < offender[curPageImagesCountId].AvailableImages)
                                {
                                    // Wait state is reset before the request is queued, so a
                                    // completion arriving first keeps its result.
                                    offender[curPageImagesCountId].WaitHandlesInPage[i] = new PageWaitHandleState
                                                                                             {
                                                                                                 ImageIsLoaded = false,
                                                                                                 ErrMessage = null
                                                                                             };

                                    // The offender and image indexes travel with the request so
                                    // CompleteDownloadImage can find the slot.
                                    DownloaderClient.DownloadAsync(offender[curPageImagesCountId].ImageUrl(i),
                                                                   curPageImagesCountId, i);
                                }

                                curPageImagesCountId++;
                            }
                        }
                    }
                }
                else
                    _CurrentPageIndex = (short)pageIndex;
            }
        }
        /// <summary>
        /// -1 until the first page loads, and again each time PrepareImagesHolder resets the pages.
        /// </summary>
        private short _CurrentPageIndex = -1;


        /// <summary>
        /// Returns the picture for one offender on a page, identified by its position within that
        /// page, and loads the page first if needed. It returns null with no message for a bad
        /// position or an offender without images, and null with a message when no default image on
        /// the page has loaded. With GetNextAvailableImage it steps the offender's image cycle and
        /// may wait for or fetch that image; otherwise it takes image 0 and resets the cycle.
        /// </summary>
        public stdole.IPicture GetThumbnailPicture(short PageNumber, short ImageIndexInPage,
                                                    bool GetNextAvailableImage,
                                                    ref string ErrMessage, ref short NextAvailableImageNumber)
        {
            int pageIndex = PageNumber - 1;
            if (pageIndex < _TotalPages && PageNumber > 0)
            {
                // -1 offenders means the page has not been loaded yet.
                if(_ImagesStateInPage[pageIndex].TotalOffendersInPage < 0)
                        LoadPage(PageNumber);


                int firstOffenderIndexInPage = pageIndex * _MaxRecordsPerPage;
                // For example, page 2 at 8 per page with ImageIndexInPage 3 gives offender 11.
                int offenderImageId = firstOffenderIndexInPage + ImageIndexInPage;
                if (offenderImageId < 0 || offenderImageId >= total_count)
                    return null;

                if (offender[offenderImageId].AvailableImages <= 0)
                    return null;

                if(_ImagesStateInPage[pageIndex].DefaultImagesCountLoadedInPage == 0)
                {
                    ErrMessage = "No Loaded Images Available In Page";
                    return null;
                }



                int waitCount = 0;
                int imgIndexInOffender = 0;


                if (GetNextAvailableImage)
                {
                    imgIndexInOffender = offender[offenderImageId].GetNextAvailableImageIndex(-1, _OrderImagesBySize,
                                                                                              _FirstIndexWhenOrdering,
                                                                                              ref NextAvailableImageNumber);
                }
                else
                {
                    offender[offenderImageId].SetCurrentGrabbedImageIndex(imgIndexInOffender);
                    // Image 0 is reported as 0 here, while cycling reports 1-based numbers.
                    NextAvailableImageNumber = (short)imgIndexInOffender;
                }

                //since defaut image is imageNumber 0 then it is already loaded
                if (imgIndexInOffender > 0 && _ImagesStateInPage[pageIndex].ImagesCountNotLoadedInPage > 0
                   && !offender[offenderImageId].WaitHandlesInPage[imgIndexInOffender].ImageIsLoaded)
                {
                    //Wait for Image to Load.
                    if (offender[offenderImageId].WaitHandlesInPage[imgIndexInOffender].ErrMessage == null)
                    {
                        // Polls every 55 ms until the image loads or fails. With the 15000 ms
                        // default it gives up after 273 sleeps and falls through to the picture
                        // check.
                        do
                        {
                            if (offender[offenderImageId].WaitHandlesInPage[imgIndexInOffender].ImageIsLoaded)
                            {
                                // Only an image seen as loaded here comes off the page's
                                // not-loaded count.
                                _ImagesStateInPage[pageIndex].ImagesCountNotLoadedInPage -= 1; 
                                break;
                            }
                            else if (offender[offenderImageId].WaitHandlesInPage[imgIndexInOffender].ErrMessage != null)
                            {
                                ErrMessage = offender[offenderImageId].WaitHandlesInPage[imgIndexInOffender].ErrMessage;
                                return null;
                            }
                            System.Threading.Thread.Sleep(55);
                            waitCount += 55;
                        } while (waitCount < _DownloadTimeOutMilSec);
                    }
                    else
                    {
                        ErrMessage = offender[offenderImageId].WaitHandlesInPage[imgIndexInOffender].ErrMessage;
                        return null;
                    }
                }

                // A missing picture is fetched synchronously only when cycling; otherwise null is
                // returned.
                if(offender[offenderImageId].DownloadedImages[imgIndexInOffender] != null)
                    return offender[offenderImageId].DownloadedImages[imgIndexInOffender];
                else if(GetNextAvailableImage)
                {
                    try
                    {                        
                        offender[offenderImageId].DownloadedImages[imgIndexInOffender] = ImageConverter.ImageToIPicture(HelperMethods.GetImageFromURL(offender[offenderImageId].ImageUrl(imgIndexInOffender)));
                        return offender[offenderImageId].DownloadedImages[imgIndexInOffender];
                    }
                    catch (Exception ex)
                    {                        
                        if (_LogErrors)
                            HelperMethods.WriteToLog(_LogFilePath, "PredatorOffender.GetThumbnailPicture()", ex.ToString());

                        try
                        {
                            // On failure the placeholder is fetched once and reused; with no
                            // empty_image_url it stays null.
                            if (!string.IsNullOrEmpty(empty_image_url) && _EmptyImage == null)
                            {
                                _EmptyImage = ImageConverter.ImageToIPicture(HelperMethods.GetImageFromURL(empty_image_url));
                            }

                            return _EmptyImage;
                        }
                        catch
                        {

                        }
                    }
                }
                return null;
            }

            return null;
        }


        /// <summary>
        /// Unlike the other page methods, this takes a zero-based page index.
        /// </summary>
        public bool ImagesInPageReady(short PageIndex)
        {
            return _ImagesInPageReady[PageIndex];
        }

        /// <summary>
        /// Polled after LoadPage with a 1-based page number. It answers from the ready flag when
        /// that is set; otherwise it recounts the finished default images, which can mark the page
        /// complete.
        /// </summary>
        public bool CheckIfImagesInPageAreReady(short PageNumber, ref string ErrMsg)
        {
            int pageIndex = PageNumber - 1;
            if (pageIndex < _TotalPages && PageNumber > 0)
            {
                if (_ImagesStateInPage[pageIndex].TotalOffendersInPage < 0)
                { 
                    ErrMsg = "The provided page number must be loaded first.";
                    return false;
                }

                int firstOffenderIndexInPage = pageIndex * _MaxRecordsPerPage;
                int recordsInCurrentPage = _ImagesStateInPage[pageIndex].TotalOffendersInPage;

                if (_ImagesInPageReady[pageIndex])
                    return true;
                else // call this function again or until _ImagesInPageReady is true
                    return DefaultImagesInPageReady(pageIndex, recordsInCurrentPage, firstOffenderIndexInPage);
            }

            ErrMsg = "Invalid page number. Max number of pages: " + _TotalPages.ToString();
            return false;
        }


        /// <summary>
        /// Stores the image settings, rebuilds the page state on every call and then loads page 1.
        /// The client and the per-offender slots are built only on the first call, using that
        /// call's maximum number of images per offender.
        /// </summary>
        internal void PrepareImagesHolder(int MaxNumberOfImagesPerOffender, bool OrderImagesBySize, int FirstIndexWhenOrdering)
        {
            _MaxNumberOfImagesPerOffender = MaxNumberOfImagesPerOffender;
            _OrderImagesBySize = OrderImagesBySize;
            _FirstIndexWhenOrdering = FirstIndexWhenOrdering;

            if (!_ImagesHolderReady)
            {
                // Timeout and download limit are read here, so later changes to those properties
                // do not reach this client.
                DownloaderClient = new DownloadHttpClient(_DownloadTimeOutMilSec, _MaxSimultaneousDownloads);
                DownloaderClient.OnDownloadedImageReady += this.CompleteDownloadImage;


                for (int i = 0; i < total_count; ++i)
                {
                    offender[i].SetImageHolders(MaxNumberOfImagesPerOffender);
                }

                _ImagesHolderReady = true;
            }

            CalculatePagesAndRecordsPerPage(this.total_count, out _MaxRecordsPerPage, out _TotalPages);

            _ImagesStateInPage = new PageLoadState[_TotalPages];
            _ImagesInPageReady = new bool[_TotalPages];
            for(int i=0; i < _TotalPages; i++)
            {
                _ImagesStateInPage[i].PageLoadComplete = false;
                _ImagesStateInPage[i].ImagesCountNotLoadedInPage = -1;
                _ImagesStateInPage[i].TotalOffendersInPage = -1;
                _ImagesInPageReady[i] = false;
            }
            _CurrentPageIndex = -1;

            // _CurrentPageIndex is -1 and page 1 has not started, so this always takes the
            // download branch for page 1.
            LoadPage(1);
        }

        /// <summary>
        /// Builds one notification record per offender in the list, using the raw default URL for
        /// image 0 and ImageUrl for later images. AvailableImages is 0 until SetImageHolders has
        /// run, which gives empty URL arrays.
        /// </summary>
        internal NotificationSocOffender[] GetNotificationSocOffenders()
        {
            NotificationSocOffender[] SocOffenders = new NotificationSocOffender[offender.Count];

            for (int o = 0; o < offender.Count; o++)
            {
                SocOffenders[o] = new NotificationSocOffender
                {
                    dateOfBirth = offender[o].birth,
                    name = offender[o].name,
                    status = offender[o].status,
                    imagesUrl = new string[offender[o].AvailableImages]
                };

                if (SocOffenders[o].imagesUrl.Length > 0)
                {
                    SocOffenders[o].imagesUrl[0] = offender[o].image;
                    for (int i = 1; i < offender[o].AvailableImages; i++)
                    {
                        SocOffenders[o].imagesUrl[i] = offender[o].ImageUrl(i);
                    }
                }
            }

            return SocOffenders;
        }

        /// <summary>
        /// Queues again only those images on this page that have not loaded, clearing their error
        /// first, and reuses the offender count that LoadPage stored.
        /// </summary>
        private void ReloadPage(int PageNumber)
        {
            int pageIndex = PageNumber - 1;

            //Reload Images
            int recordsInCurrentPage = _ImagesStateInPage[pageIndex].TotalOffendersInPage; //no need to recalculate 
            
            int firstOffenderIndexInPage = pageIndex * _MaxRecordsPerPage;
            int curPageImagesCountId;

            for (int i = 0; i < _MaxNumberOfImagesPerOffender; ++i)
            {
                curPageImagesCountId = firstOffenderIndexInPage;
                for (int j = 0; j < recordsInCurrentPage; ++j)
                {
                    if (i < offender[curPageImagesCountId].AvailableImages 
                        && !offender[curPageImagesCountId].WaitHandlesInPage[i].ImageIsLoaded)
                    {
                        offender[curPageImagesCountId].WaitHandlesInPage[i].ErrMessage = null;
                        DownloaderClient.DownloadAsync(offender[curPageImagesCountId].ImageUrl(i),
                                                        curPageImagesCountId, i);
                    }

                    curPageImagesCountId++;
                }
            }

        }

        /// <summary>
        /// Loaded default images come off ImagesCountNotLoadedInPage once, when the last default
        /// image has finished (loaded or failed) and the page is marked complete.
        /// </summary>
        private bool DefaultImagesInPageReady(int pageIndex, int recordsInCurrentPage, int firstOffenderIndexInPage)
        {
            // With 8 offenders, 6 default images loaded and 2 failed, the count is 8, so the page
            // is marked complete and 6 comes off the not-loaded count.
            if (_ImagesStateInPage[pageIndex].ImagesCountNotLoadedInPage >= 0) //Is it waiting for images to load?
            {
                int count = 0;
                int curPageImagesCountId = firstOffenderIndexInPage;
                for (int j = 0; j < recordsInCurrentPage; ++j)
                {   //Check default images status only
                    if (offender[curPageImagesCountId].WaitHandlesInPage[0].ImageIsLoaded
                        || !string.IsNullOrEmpty(offender[curPageImagesCountId].WaitHandlesInPage[0].ErrMessage)
                       )
                    {
                        count++;
                    }

                    curPageImagesCountId++;
                }

                if (count == _ImagesStateInPage[pageIndex].TotalOffendersInPage && !_ImagesStateInPage[pageIndex].PageLoadComplete)
                {
                    _ImagesStateInPage[pageIndex].ImagesCountNotLoadedInPage -= _ImagesStateInPage[pageIndex].DefaultImagesCountLoadedInPage;
                    _ImagesStateInPage[pageIndex].PageLoadComplete = true;
                }
                return count == _ImagesStateInPage[pageIndex].TotalOffendersInPage;
            }
            else
                return false;
        }


        /// <summary>
        /// A response of 10 records or fewer gets one page holding all of them. Otherwise 10, 8 and
        /// 6 records per page are tried, keeping the fewest pages and breaking ties toward the
        /// larger remainder so the last page is fuller. An exact fit that lowers the page count
        /// stops the search. For 23 records, 10 gives 3 pages with 3 left over, 8 also gives 3
        /// pages with 7 left over and wins, and 6 gives 4 pages, so the result is 8 per page over 3
        /// pages. For 20, 10 fits exactly and gives 2 pages.
        /// </summary>
        private static void CalculatePagesAndRecordsPerPage(int totalRecordsInResponse, out short maxRecordsPerPage, out short totalPages)
        {
            double j;
            int restRecords;

            short minPages;
            int minRest = 0;

            totalPages = 1;
            maxRecordsPerPage = (short)totalRecordsInResponse;

            if (totalRecordsInResponse > 10)
            {
                totalPages = 1000; //Max pages since 10 is min records allowed before paginating
                for (short i = 10; i > 5; i -= 2)
                {
                    // Pages needed at i records a page, rounded up: 20/10 gives 2, 23/10 gives 3.
                    j = (double)totalRecordsInResponse / i;
                    restRecords = totalRecordsInResponse % i;

                    if (restRecords == 0)
                    {
                        minPages = (short)Math.Ceiling(j);

                        if (minPages < totalPages)
                        {
                            maxRecordsPerPage = i;
                            totalPages = minPages;
                            break;
                        }
                    }
                    else
                    {
                        minPages = (short)Math.Ceiling(j);
                        if (minPages < totalPages)
                        {
                            totalPages = minPages;
                            maxRecordsPerPage = i;
                            minRest = restRecords;
                        }
                        else if (minPages == totalPages)
                        {
                            if (restRecords > minRest)
                            {
                                maxRecordsPerPage = i;
                                minRest = restRecords;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created once by PrepareImagesHolder; its OnDownloadedImageReady event calls
        /// CompleteDownloadImage.
        /// </summary>
        private DownloadHttpClient DownloaderClient;
        /// <summary>
        /// Records one download result in the offender's slot. A failure clears the picture and
        /// stores the message. Success stores the converted picture, even when it is null, marks
        /// the slot loaded and keeps the size cast to int.
        /// </summary>
        private void CompleteDownloadImage(Image DownloadedImg, int offenderIndex, int ImgIndex, string ErrMsg, long ImgSize)
        {
            if (ErrMsg != null)
            {
                offender[offenderIndex].DownloadedImages[ImgIndex] = null;
                offender[offenderIndex].WaitHandlesInPage[ImgIndex].ImageIsLoaded = false;
                offender[offenderIndex].WaitHandlesInPage[ImgIndex].ErrMessage = ErrMsg;
            }
            else
            {
                offender[offenderIndex].DownloadedImages[ImgIndex] = DownloadedImg == null ? null : ImageConverter.ImageToIPicture(DownloadedImg);
                offender[offenderIndex].WaitHandlesInPage[ImgIndex].ImageIsLoaded = true;
                offender[offenderIndex].WaitHandlesInPage[ImgIndex].ErrMessage = null;
                offender[offenderIndex].WaitHandlesInPage[ImgIndex].ImageSize = (int)ImgSize;
            }

            // Loaded default images count toward the page that holds the offender.
            if (ImgIndex == 0 && ErrMsg == null)
            {
                // For example, offender 11 at 8 per page belongs to page index 1.
                int pageIndex = offenderIndex / _MaxRecordsPerPage;
                _ImagesStateInPage[pageIndex].DefaultImagesCountLoadedInPage += 1;

                // Failed default images never count here, so a page with any failed default image
                // does not get its ready flag set by this line.
                if (_ImagesStateInPage[pageIndex].DefaultImagesCountLoadedInPage
                    == _ImagesStateInPage[pageIndex].TotalOffendersInPage)
                    _ImagesInPageReady[pageIndex] = true;
            }
        }

    }
}
