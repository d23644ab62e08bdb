/*
 * Application details sent with notifications. Json.NET writes the fields under their own names,
 * as in the "app" sample, so renaming a field changes the JSON keys.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    using System.Runtime.InteropServices;

    using Newtonsoft.Json;

    public struct NotificationAppInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string appVersion;
        public int installationId;

        [MarshalAs(UnmanagedType.BStr)]
        public string location;

        [MarshalAs(UnmanagedType.BStr)]
        public string locationId;

        [MarshalAs(UnmanagedType.BStr)]
        public string localIpAddress;
    }

}
