namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// This is designed to convert from c# arrays until I figure out a way to work with arrays natively
    /// </summary>
    internal class DeviceRegResponseArray
    {
        /// <summary>
        /// Wrapper holding the response objects as one array property.
        /// </summary>
        public DeviceRegResponse[] DeviceRegRespObjs { get; set; }
    }
}
