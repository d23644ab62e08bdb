/*
 * Holds one offender record's text fields, which PredatorResponseSearch fills from each offender
 * element of its XML, and builds a COM picture from the image URL on demand. The first successful
 * read of ThumbnailPicture downloads the image, converts it and caches the result in
 * _thumbnailPicture, so later reads skip the network. If that load throws, the getter tries
 * emptyImageUrl instead, and it returns null when no fallback URL is set.
 */
using System;
using System.Runtime.InteropServices;
namespace MineVan
{
    [Guid("ABDC76FF-2F4E-47A6-9533-94A62C031BE8")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PredatorOffender : IPredatorOffender
    {
        /// <summary>
        /// Lazily filled cache for ThumbnailPicture; null means no picture has loaded yet.
        /// </summary>
        private stdole.IPicture _thumbnailPicture = null;

        private string _id;
        private string _name;
        private string _url;
        private string _image;
        private string _status;
        private string _birth;
        private string _race;
        private string _sex;
        private string _hair;
        private string _designation;
        private string _emptyImageUrl;

        public PredatorOffender() { }

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string image
        {
            get { return _image; }
            set { _image = value; }
        }

        public string status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string birth
        {
            get { return _birth; }
            set { _birth = value; }
        }

        public string race
        {
            get { return _race; }
            set { _race = value; }
        }

        public string sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        public string hair
        {
            get { return _hair; }
            set { _hair = value; }
        }

        public string designation
        {
            get { return _designation; }
            set { _designation = value; }
        }

        public string emptyImageUrl
        {
            get { return _emptyImageUrl; }
            set { _emptyImageUrl = value; }
        }

        public stdole.IPicture ThumbnailPicture
        {
            get
            {
                // Only non-null pictures are cached, so after a failed load every later read tries
                // the download again.
                if (_thumbnailPicture != null)
                {
                    return _thumbnailPicture;
                }

                try
                {
                    // Any exception from the download or the conversion of the image URL is caught
                    // below.
                    _thumbnailPicture = ImageUtility.ConvertToIPictureDisp(HttpHelper.GetStreamFromUrl(image));
                    return _thumbnailPicture;
                }
                catch
                {
                    // The fallback is tried only when a fallback URL is present; an exception
                    // thrown by this second load is not caught and reaches the caller.
                    if (!String.IsNullOrEmpty(emptyImageUrl))
                    {
                        _thumbnailPicture = ImageUtility.ConvertToIPictureDisp(HttpHelper.GetStreamFromUrl(emptyImageUrl));
                        return _thumbnailPicture;
                    }
                }

                // Reached only when the main load failed and emptyImageUrl is null or empty.
                return null;
            }
        }
    }
}
