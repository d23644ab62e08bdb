using System.Reflection;

namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// This is designed to house a response after sending a device registration request.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class DeviceRegResponse
    {
        // returns the License Number if the device was sucessfully registered and last delivery date of content
        public string DeviceLicence { get; set; }
        // returns the error message if the device was not registered.  It is expected to return " " if sucess
        public string ErrorMsg { get; set; }
    }
}
