/*
 * ImportInfo is passed by ref to IIDKHttpClient.ProcessPostRegistrationUpgrade, with its strings
 * marshalled as BSTRs. ImportOptions holds a single response string.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    public struct ImportInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string UpgradeToken;
        public int InstallationID;
        [MarshalAs(UnmanagedType.BStr)]
        public string LocationID;
        [MarshalAs(UnmanagedType.BStr)]
        public string RequestedAction;
    }

    public struct ImportOptions
    {
        public String ResponseString;
    }
}
