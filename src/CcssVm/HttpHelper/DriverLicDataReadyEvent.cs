/*
 * Callback that delivers parsed DriverLicenseData and an error message, like DriverLicDataReady.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void DriverLicDataReadyEventHandler (DriverLicenseData DriverLicData, 
        string ErrorMessage);
}
