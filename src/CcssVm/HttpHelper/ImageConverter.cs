using System.Windows.Forms;
using stdole;
using System.Drawing;

namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// Derives from AxHost only to reach its protected static picture conversion helpers; the
    /// private constructor keeps instances from being created.
    /// </summary>
    class ImageConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Never called, but required because AxHost has no parameterless constructor.
        /// </summary>
        private ImageConverter(string clsid): base(clsid) { }

        /// <summary>
        /// Converts an StdPicture COM object to a Image.IPicture instance.
        /// </summary>
        /// <param name="PictureObj"></param>
        /// <returns></returns>
        public static Image IPictureToImage(StdPicture PictureObj)
        {
            return AxHost.GetPictureFromIPicture(PictureObj);
        }


        /// <summary>
        /// Converts an IPictureDisp COM object to a Image.IPicture instance.
        /// </summary>
        /// <param name="PictureObj"></param>
        /// <returns></returns>
        public static Image IPictureToImage(IPictureDisp PictureObj)
        {
            return AxHost.GetPictureFromIPicture(PictureObj);
        }


        /// <summary>
        /// Converts a System.Drawing.Image instance to a COM IPicture instance. 
        /// </summary>
        /// <param name="ImageObj"></param>
        /// <returns></returns>
        public static IPicture ImageToIPicture(Image ImageObj)
        {
            // The cast is needed because GetIPictureFromPicture returns object.
            return (IPicture)AxHost.GetIPictureFromPicture(ImageObj);
        }

    }
}
