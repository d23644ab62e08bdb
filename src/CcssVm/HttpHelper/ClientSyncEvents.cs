/*
 * Declares the IDispatch event interface that a VB or VBA client implements to hear about sync
 * progress, settings and license-code changes, new updates, errors and credential requests.
 * Because the interface is dispatch-only, events reach the client through IDispatch::Invoke, so
 * client handlers must match these signatures.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    //COM Interface to event VB/VBA refernces to IDKHttpClient

    [Guid("30A7ED25-8B0B-485D-9718-A7EC6EA4105F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ClientSyncEvents
    {
        void OnGlobalSettingsChanged(bool hasError, string param = null);
        void OnLabelsSettingsChanged(bool hasError, string param = null);
        void OnSpecialSettingsChanged(bool hasError, string param = null);
        void OnLicenseCodeChanged(ComGlobalSettingsLicenseInfo param);
        void OnSyncComplete(bool hasError, string param = null, int rowsReceived = 0);
        void OnNewUpdate(bool hasError, string param = null);
        void OnSyncStop(bool hasError, string param = null);
        /// <summary>
        /// Credentials is passed by ref, so the handler can write a value back to the code that
        /// raised the event; rowsReadyToSend defaults to 0.
        /// </summary>
        void OnNewCredentialsRequest(ref string Credentials, int rowsReadyToSend = 0);
        void OnImageSyncCompleted(bool hasError, string param = null);
        void OnSyncError(string ErrorMessage);
        void OnInternetConnectionChanged(bool hasError, string param = null);
    }

}
