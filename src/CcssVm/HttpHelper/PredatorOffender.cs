/*
 * Holds one offender from a search response together with the download slots for that offender's
 * images. The url field lists image IDs separated by commas, and image is the default image URL.
 * SetImageHolders sizes the picture, size-order and wait-state arrays from these and must run
 * before the other image members. PredatorResponseSearch fills WaitHandlesInPage and
 * DownloadedImages as downloads finish, and GetNextAvailableImageIndex cycles through the images,
 * optionally reordered once by downloaded size.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;


namespace GalroRia.CcssVm.HttpHelper
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("ABDC76FF-2F4E-47A6-9533-94A62C031BE8")]
    public class PredatorOffender : IPredatorOffender
    {
        //RULES FOR NAMING
        //Should not contain uppercase letters    
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Comma-separated image IDs; ImageUrl replaces the first ID inside image with one of the
        /// others.
        /// </summary>
        public string url { get; set; }
        public string image { get; set; }

        public string status { get; set; }
        public string birth { get; set; }
        public string race { get; set; }
        public string sex { get; set; }
        public string hair { get; set; }
        public string designation { get; set; }

        /// <summary>
        /// Per-image download state, indexed like DownloadedImages; ImageSize here feeds the size
        /// ordering.
        /// </summary>
        internal PredatorResponseSearch.PageWaitHandleState[] WaitHandlesInPage;
        internal stdole.IPicture[] DownloadedImages;
        /// <summary>
        /// One row per order position: column 0 holds the original image index and column 1 its
        /// size, which is -1 before sorting.
        /// </summary>
        private int[,] _ImagesSizeOrder;

        private string[] _imgIDs;
        private bool _imgOrdered;
        private int _AvailableImages;

        public PredatorOffender()
        {
            //Null for initialization only.
            DownloadedImages = null;
        }

        /// <summary>
        /// Order position last handed out; -1 makes the first cycling call return position 0.
        /// </summary>
        private int _CurOrderedImageIndex = -1;

        public int AvailableImages
        {
            get
            {
                return _AvailableImages;
            }
        }
        private string _LogFilePath;
        private bool _LogErrors;

        internal string LogFilePath
        {
            set
            {
                _LogFilePath = value;
                _LogErrors = !string.IsNullOrEmpty(value);
            }
        }
        

        /// <summary>
        /// An index from 1 up to AvailableImages-1 replaces every occurrence of the first ID in
        /// image with that index's ID. Index 0, an out-of-range index or an empty ID list returns
        /// image unchanged. With url "11,22,33" and image ".../11.jpg", ImageUrl(2) gives
        /// ".../33.jpg".
        /// </summary>
        internal string ImageUrl(int ImageIndex)
        {
            if (_imgIDs != null)
            {
                if (ImageIndex > 0 && ImageIndex < _AvailableImages)
                {
                    return image.Replace(_imgIDs[0], _imgIDs[ImageIndex]);
                }
                else
                    return image;
            }
            else
                return image;
        }

        internal void SetCurrentGrabbedImageIndex(int imgIndex)
        {
            _CurOrderedImageIndex = imgIndex;
        }

        internal int SetImageHolders(int MaxNumberOfImagesPerOffender)
        {
            if (!string.IsNullOrEmpty(url))
            {
                _imgIDs = url.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Capped at the maximum, so url "11,22,33" with a maximum of 2 gives 2. Zero or
                // one image needs no ordering.
                _AvailableImages = _imgIDs.Length > MaxNumberOfImagesPerOffender ? MaxNumberOfImagesPerOffender : _imgIDs.Length;
                _imgOrdered = (_AvailableImages < 2);
            }
            else
            {
                _imgIDs = null;
                // Without IDs, only the default image is counted, and only if it is present.
                _AvailableImages = string.IsNullOrEmpty(image) ? 0 : 1;
                _imgOrdered = true;
            }

            // With no images the arrays are left as they were.
            if (_AvailableImages > 0)
            {
                DownloadedImages = new stdole.IPicture[AvailableImages];
                _ImagesSizeOrder = new int[AvailableImages, 2]; //only required for MaxNumberOfImagesPerOffender > 1
                WaitHandlesInPage = new PredatorResponseSearch.PageWaitHandleState[AvailableImages];


                for (int i = 0; i < _AvailableImages; ++i)
                {
                    DownloadedImages[i] = null;
                    _ImagesSizeOrder[i, 0] = i; //Original Image Order
                    _ImagesSizeOrder[i, 1] = -1; // -1 No Sort
                    WaitHandlesInPage[i].ImageIsLoaded = false;
                }
            }

            return _AvailableImages;
        }


        /// <summary>
        /// Drops downloaded pictures but keeps the counts, wait states and order, so the slots can
        /// be filled again.
        /// </summary>
        internal void Clear()
        {
            for (int i = 0; i < _AvailableImages; ++i)
            {
                DownloadedImages[i] = null;
            }
        }

        /// <summary>
        /// A negative ImageIndex cycles: returns the next index in order, wrapping to the first in
        /// order, and sets NextImageNumber 1-based.
        /// </summary>
        internal int GetNextAvailableImageIndex(int ImageIndex, bool orderImagesBySize, int FirstIndexWhenOrdering,
                                                ref short NextImageNumber)
        {
            // Non-negative indexes skip cycling. An index in range comes back unchanged, a larger
            // one is clamped to the last image, and NextImageNumber is left alone.
            int imgIndex = 0;

            // With three images and no reordering, successive calls return positions 0, 1 and 2
            // with NextImageNumber 1, 2 and 3, then wrap to 0 with 1 again.
            if (ImageIndex < 0)
            {
                // Reordering happens once, on the first cycling call that asks for it with a start
                // index in range.
                if ( orderImagesBySize && !_imgOrdered && FirstIndexWhenOrdering >= 0 
                     && FirstIndexWhenOrdering < _AvailableImages)
                {
                    //First call
                    SetImageOrder(FirstIndexWhenOrdering);
                    _imgOrdered = true;
                }

                if (_CurOrderedImageIndex + 1 < _AvailableImages)
                {
                    _CurOrderedImageIndex++;
                    imgIndex = _ImagesSizeOrder[_CurOrderedImageIndex, 0];
                }
                else
                {
                    imgIndex = _ImagesSizeOrder[0, 0];
                    _CurOrderedImageIndex = 0; //Restart
                }

                NextImageNumber = (short)(_CurOrderedImageIndex + 1);
            }
            else if (ImageIndex < _AvailableImages)
                imgIndex = ImageIndex;
            else
                imgIndex = _AvailableImages - 1;

            return imgIndex;
        }

        /// <summary>
        /// Copies the downloaded sizes of the images from startIndex on, and moves the startIndex
        /// image to row 0 when startIndex is above 0. It then makes a single pass that swaps a row
        /// above its predecessor when its size is larger, so a large size moves up at most one row.
        /// With startIndex 0 and sizes 300, 500 and 200, the order becomes 1, 0, 2.
        /// </summary>
        private void SetImageOrder(int startIndex)
        {
            int i;
            for (i= startIndex; i < _AvailableImages; ++i)
            {
                _ImagesSizeOrder[i, 1] = WaitHandlesInPage[i].ImageSize;
            }

            if (startIndex > 0)
            {
                _ImagesSizeOrder[startIndex, 0] = 0;
                _ImagesSizeOrder[startIndex, 1] = WaitHandlesInPage[0].ImageSize;

                _ImagesSizeOrder[0, 0] = startIndex;
                _ImagesSizeOrder[0, 1] = WaitHandlesInPage[startIndex].ImageSize;
            }

            int greater = 0;
            for (i = startIndex; i < _AvailableImages; ++i)
            {   
                if (i > 0 && _ImagesSizeOrder[i, 1] > greater)
                {
                    int smallerIndex = _ImagesSizeOrder[i - 1, 0];
                    _ImagesSizeOrder[i - 1, 0] = _ImagesSizeOrder[i, 0];
                    _ImagesSizeOrder[i - 1, 1] = _ImagesSizeOrder[i, 1];

                    _ImagesSizeOrder[i, 0] = smallerIndex;
                    _ImagesSizeOrder[i, 1] = greater;
                }

                greater = _ImagesSizeOrder[i, 1];
            }
        }
    }
}
