/*
 * Internal callback for one downloaded image, with offender index, image index, error text and
 * size.
 */
using System.Drawing;


namespace GalroRia.CcssVm.HttpHelper
{
    internal delegate void DownloadedImageReadyEventHandler (Image DownloadedImg,
        int offenderIndex, int ImgIndex, string ErrMsg, long ImgSize);
}
