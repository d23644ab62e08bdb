namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// This is designed to convert from c# arrays until I figure out a way to work with arrays natively
    /// </summary>
    internal class DeviceRegRequestArray
    {
        /// <summary>
        /// Wrapper holding the request objects as one array property.
        /// </summary>
        public DeviceRegRequest[] DeviceRegRequestObjs { get; set; }
    }
}
