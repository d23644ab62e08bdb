/*
 * Defines the dual COM interface through which a VB or VBA host drives the HTTP client. It covers
 * driver license barcode decoding, offender searches, client and device registration, license and
 * account lookups, and the notification calls. Properties hold session settings such as the base
 * address, registration ID, request timeout and TLS 1.2 support. Many methods return void and take
 * [Optional] controller URI and credential strings, which COM callers may omit. The callbacks in
 * HttpHelperEvents carry result types that match these methods, such as PredatorResponseSearch and
 * ComLicenseInfo3.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("51C293B6-1801-4EA9-86FE-020E8AB392EF")]
    public interface IIDKHttpClient
    {
        string ApplicationDataPath { get; set; }
        string ClientBaseAddress { get; set; }
        string LogFileName { get; set; }
        DateTime UtcNow { get; }

        string RegistrationID { get; set; }
        int RequestTimeOutMilSec { get; set; }
        float StopWatchElapsedMilliSeconds { get; }


        int AccountNumber { get; set; }
        
        String NotificationMessageID { get;  }
        String NotificationActionResponseMessageID { get; }
        String NotificationActionResponseHandledBy { get; }
        string NotificationAccessTokenType { get; }
        String NotificationSinceTimeStamp { get; }

        DateTime NotificationAccessTokenExpiration { get; }
        bool NotificationSettingsSet { get; }

        bool EnableTLS12Support { get; set; }

    //=================================
    // Methods
    //==============================

        string ProcessDrvLicBarCode(
            [MarshalAs(UnmanagedType.Interface)]stdole.IPictureDisp TwoDBarCodePicture,
            [Optional]String ControllerUri,
            [Optional]String UserName, [Optional]String Password);

        /// <summary>
        /// Takes the barcode text that has already been read, whereas ProcessDrvLicBarCode takes
        /// the barcode picture; both return a string.
        /// </summary>
        string ProcessDrvLicRowData(string BarCodeRowData, [Optional]String ControllerUri,
            [Optional]String UserName, [Optional]String Password);

        /// <summary>
        /// Returns nothing; the PredatorApiSearchCompleted delegate has the result's parameter
        /// list. The defaulted tail mirrors PredatorSearchSettings: 3 images per offender, no size
        /// ordering, start index 0, a download timeout of 15000 and 10 simultaneous downloads. The
        /// [Optional] strings before AcctNumber can be omitted by COM callers.
        /// </summary>
        void SearchPredatorApi(
                string FirstName, string LastName, string MiddleName, string DLState, 
                DateTime DOB,  [Optional]string ControllerUri,
                [Optional]string UserName, [Optional]string UserPassw,
                int AcctNumber, int MaxNumberOfImagesPerOffender = 3, 
                bool OrderImagesBySize = false, int FirstIndexWhenOrdering = 0,
                int DownloadTimeOut = 15000, int MaxSimultaneousDownloads = 10
                );

        /// <summary>
        /// [In, Out] with ref copies the request struct back after the call, so the caller sees any
        /// fields the implementation changes.
        /// </summary>
        void RegisterDevice([In, Out] ref DeviceRegRequest requestMsg, [Optional] string ControllerUri,
            [Optional] string UserName, [Optional] string UserPassw);

        /// <summary>
        /// ControllerUri is [Optional] yet comes before required parameters. OptionalAttribute
        /// allows this, but C# default-value syntax does not.
        /// </summary>
        void RegisterUpgradedClient([Optional] String ControllerUri, RegistrationData InstallationData,
                AccountRegistData AccountRegistrationData, RegistrationUpgradeData RegistUpgradeData,
                [Optional]String UserName, [Optional]String Password);

        void RegisterClient([Optional] String ControllerUri, RegistrationData InstallationData,
                AccountRegistData AccountRegistrationData, DBDownloadData DBDownldDatObj, 
                [Optional]String UserName, [Optional]String Password);

        /// <summary>
        /// Takes the array of requests by ref and returns the strings as a SAFEARRAY, the form in
        /// which VB receives a string array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray)]
        string[] TransferDeviceLicenses(
            [In, Out] ref DeviceRegRequest[] requestMsg, [Optional] string ControllerUri,
            [Optional] string UserName, [Optional] string UserPassw);


        string GetRegistrationToken([Optional]String ControllerUri);


        void GetRegisteredDataBase([Optional]String ControllerUri, int InstallationID, DBDownloadData DBDownldDatObj,
           [Optional]String UserName, [Optional]String Password);

        void GetLicenseInfo([Optional]String ControllerUri, int AppVersion, 
            [Optional] string UserName, [Optional] string Password,
            DateTime CredentialsUtcNow);

        /// <summary>
        /// LocationsInfo is passed by ref, so the caller's array can be replaced, not only filled.
        /// </summary>
        void GetLocationsInfoToReplace([Optional]String ControllerUri, 
            String LicenseCode, int SchoolNumber, ref LocationInfo[] LocationsInfo,
            [Optional] string UserName, [Optional] string Password);

        /// <summary>
        /// ImportInfoObj is passed by ref, so edits made to the struct during the call reach the
        /// caller.
        /// </summary>
        string ProcessPostRegistrationUpgrade(ref ImportInfo ImportInfoObj, [Optional]String ControllerUri,
            [Optional]String UserName, [Optional]String Password);

        void GetCcssVmAccountInfo([Optional]String ControllerUri,
            [Optional] string UserName, [Optional] string Password,
            DateTime CredentialsUtcNow,
            string EregUserName = null, string EregPassw = null
            );

        void CancelRequest();
        String GetOSFriendlyName();

        void ExecuteCommand(int Command);

        void StopWatchStart();

        /// <summary>
        /// AppInfo is [In, Out] by ref, so changes made during the call flow back into the caller's
        /// NotificationAppInfo.
        /// </summary>
        void SetNotificationSettings(String NotificationApiBaseAddress, int AcctNumber, 
                [In, Out] ref NotificationAppInfo AppInfo, int MaxSecondsToWaitForResponse);

        void GetNotificationAuthenticationToken(String ControllerUri,
                String OAuth2_ClientID, String OAuth2_SecID, String UserName, String Password,
                String GrantType);

        void SendSocNotificationRequest(String ControllerUri,
                [In, Out] ref NotificationCheckIn CheckInData, [In, Out] PredatorResponseSearch  socResponse,
                String AuthenticationToken, String TokenType);


        /// <summary>
        /// Shares CheckInData, token and token type with SendSocNotificationRequest; it differs by
        /// taking a NoGoName string instead of a search response.
        /// </summary>
        void SendNoGoNotificationRequest(String ControllerUri,
            [In, Out] ref NotificationCheckIn CheckInData, [In] String NoGoName,      
            string AuthenticationToken, String TokenType);

        void UploadNotificationImage(String ControllerUri,
                String NotificationMessageID, String ImageFilePath, 
                String AuthenticationToken, String TokenType);


        /// <summary>
        /// The last two parameters default to null, so both C# and COM callers can leave them out.
        /// </summary>
        void GetResponseToNotificationMessage(String ControllerUri,
                String QueryString, 
                String AuthenticationToken, String TokenType,
                String ValueInActionResponseToGetFullResponse = null,
                String ControllerToGetFullResponseFrom = null);

        void GetFullResponseToNotificationMessage(String ControllerUri,
                String QueryString,
                String AuthenticationToken, String TokenType);

        void SendResponseToNotificationMessage(String ControllerUri,
                String NotificationMessageID, String MessageStatus, String OverrideInitials,
                String Comments,
                String AuthenticationToken, String TokenType);

        void CancelNotificationPolling();

        void FlushLogErrors();

        void GetAppInstallationInfo(
            [Optional]String ControllerUri, 
            int InstallationID,
            [Optional]String UserName, [Optional]String Password,
            DateTime CredentialsUtcNow);
    }
}
