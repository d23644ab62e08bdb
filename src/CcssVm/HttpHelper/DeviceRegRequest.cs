/*
 * Request sent across COM to register a device or transfer its license; each string is marshalled
 * as a BSTR, and IIDKHttpClient passes it [In, Out].
 */
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    public struct DeviceRegRequest
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string RegistrationId;
        [MarshalAs(UnmanagedType.BStr)]
        public string SerialNo;
        public int DeviceType;
        [MarshalAs(UnmanagedType.BStr)]
        public string UninstallLicenseCode;
        [MarshalAs(UnmanagedType.BStr)]
        public string RegistrationIDToUnistallFrom;
        public int ActionOnDevice;
    }
}
