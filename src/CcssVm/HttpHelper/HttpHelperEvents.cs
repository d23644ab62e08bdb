/*
 * Declares the IDispatch event interface that VB or VBA clients implement to receive the results
 * of HttpHelper calls. Most callbacks pair a result value with an ErrorMessage string. License,
 * account and installation info arrive alone, as COM collection objects.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    //COM Interface to event VB/VBA refernces to IDKHttpClient

    [Guid("BD40DAF4-9E0D-416B-996E-B7109525E216")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HttpHelperEvents
    {
        void DriverLicDataReady(DriverLicenseData DriverLicData, string ErrorMessage);
        void OnClientRegistrationComplete(string RegistrationID, string ErrorMessage);
        /// <summary>
        /// Has the same parameters as the PredatorApiSearchCompleted delegate. Likewise,
        /// DriverLicDataReady matches DriverLicDataReadyEventHandler, so changing one signature
        /// means changing its partner too.
        /// </summary>
        void OnPredatorApiSearchCompleted(PredatorResponseSearch response, string ErrorMessage);
        void OnDeviceRegistrationCompleted(String DeviceLicense, string ErrorMessage);
        void OnLicenseInfoReady(ComLicenseInfo3 AccountLicenses);
        void OnCcssVmAccountInfoReady(ComAccountInfoData AccountInfo);
        void OnNotificationAuthTokenReady(string AuthorizationToken, string ErrorMessage);
        void OnNotificationMessageResponse(string MessageID, string ErrorMessage);
        void OnNotificationImageUploadResponse(string ImageURL, String ErrorMessage);
        void OnNotificationGetActionResponse(string NotificationStatus, string ErrorMessage);
        void OnNotificationSendActionResponse(string MessageID, string ErrorMessage);
        void OnCcssVmAppInstallationInfoReady(ComAccountInfoData AccountInfo);
    }
}
