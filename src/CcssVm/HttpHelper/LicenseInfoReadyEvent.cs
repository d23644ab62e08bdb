/*
 * Callback that delivers ComLicenseInfo3, as HttpHelperEvents.OnLicenseInfoReady does.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void LicenseInfoReadyEventHandler(ComLicenseInfo3 AccountLicenses);
}
