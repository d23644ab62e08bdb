/*
 * LicenseInfo2 is the per-license record that IComLicenseInfo3 indexes. LicenseInfo3 bundles an
 * array of them with the device serial numbers string, the same two things that interface exposes.
 */
using System;
using System.Runtime.InteropServices;
using stdole;
using System.Drawing.Imaging;
using System.Security.Cryptography.X509Certificates;

namespace GalroRia.CcssVm.HttpHelper
{
    // The interface for this struct is defined as IComLicenseInfo3.cs
    public struct LicenseInfo2
    {
        public Int16 LicenseTypeID;
        public DateTime LicenseExpDate;
        public Int16 LicenseStatus;
        [MarshalAs(UnmanagedType.BStr)]
        public string ErrMsg;
    }

    public struct LicenseInfo3
    {
        public LicenseInfo2[] Licenses;
        [MarshalAs(UnmanagedType.BStr)]
        public string DeviceSerialNumbers;
    }
}
