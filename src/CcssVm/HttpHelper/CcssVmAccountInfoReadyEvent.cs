/*
 * Callback signature that delivers a ComAccountInfoData, matching
 * HttpHelperEvents.OnCcssVmAccountInfoReady.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void CcssVmAccountInfoReadyEventHandler(ComAccountInfoData AccountInfo);
}
