/*
 * Delegates whose signatures mirror the ClientSyncEvents callbacks, including the default values
 * for param and rowsReceived.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void EventClientSyncCompleteVB(bool hasError, string param = null, int rowsReceived = 0);

    public delegate void EventClientSyncDataVB(bool hasError, string param = null);

    public delegate void EventClientSyncError(string ErrorMessage);

    public delegate void EventClientSyncLicDataVB(ComGlobalSettingsLicenseInfo param);
}
