/*
 * Enumerates the client's operations and sync events, most named after IIDKHttpClient methods or
 * ClientSyncEvents callbacks. None has the value 0, so it is the default for an unset field.
 * Values follow declaration order, so inserting a member renumbers every member after it.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    internal enum HttpClientMethods
    {
        None,
        LogFileName,
        SearchPredatorApi,
        DownloadAsync,
        ProcessDrvLicBarCode,
        ProcessDrvLicRowData,
        RegisterUpgradedClient,
        GetRegisteredDataBase,
        RegisterClient,
        ProcessPostRegistrationUpgrade,
        RegisterDevice,
        TransferDeviceLicenses,
        GetRegistrationToken,
        GetCcssVmAccountInfo,
        GetLicenseInfo,
        GetLocationsInfoToReplace,
        GetNotificationAuthenticationToken,
        GetResponseToNotificationMessage,
        UploadNotificationImage,
        SendSocNotificationRequest,
        SendNoGoNotificationRequest,
        SendResponseToNotificationMessage,
        GetFullResponseToNotificationMessage,
        GetAppInstallationInfo,
        ClientSyncDataVBStart,
        OnInternetConnectionChanged, 
        OnNewCredentailsRequest,
        OnNewUpdateEvent,
        ClientSyncOnError,
        OnSyncCompleteEvent,
        ClientSyncDataVBStop
    }
}
