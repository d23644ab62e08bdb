/*
 * Exposes a paged offender search result to COM: counts and error fields, offenders fetched by
 * index through a method, and page-by-page loading and thumbnail access.
 */
using System;
using System.Runtime.InteropServices;
using stdole;
using System.Drawing.Imaging;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("A4EE0BF5-5ACE-4C4C-B182-7D41E48A67E5")]
    public interface IPredatorResponseSearch
    {
        int error_code { get; set; }
        string error_message { get; set; }
        Int32 total_count { get; set;}
        Int32 count { get; set; }
        Int16 TotalPages { get; }
        Int16 MaxRecordsPerPage { get; }

        string empty_image_url { get; set; }
        PredatorOffender offenders(short index);
        void Clear();
        void LoadPage(Int16 PageNumber);
        /// <summary>
        /// ErrMessage and NextAvailableImageNumber are passed by ref so the call can hand back an
        /// error text and an image number.
        /// </summary>
        IPicture GetThumbnailPicture(Int16 PageNumber, Int16 ImageIndex, bool GetNextAvailableImage,
            ref string ErrMessage, ref Int16 NextAvailableImageNumber);

        /// <summary>
        /// PageNumber is [Optional] even though it comes before a ref parameter, so COM callers may
        /// omit it.
        /// </summary>
        Boolean CheckIfImagesInPageAreReady([Optional] Int16 PageNumber, ref string ErrMsg);

        bool ImagesInPageReady(Int16 PageIndex);
    }
}
