/*
 * COM collection of LicenseInfo2 entries plus a device serial numbers string. Entries are added or
 * replaced by ref. CompleteLicensesAddition is the only member that takes the serial numbers.
 */
using System;
using System.Runtime.InteropServices;
using stdole;
using System.Drawing.Imaging;
using System.Security.Cryptography.X509Certificates;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("534EB99F-57A7-43A4-84FF-63700125AB71")]
    public interface IComLicenseInfo3
    {
        LicenseInfo2 this[Int16 index] { get; }
        string DeviceSerialNumbers { get; }
        Int16 Count { get; }

        void SetLicenseInfoObject(Int16 index, ref LicenseInfo2 LicenseObj);
        void AddLicenseInfoObject(ref LicenseInfo2 LicenseObj);
        void CompleteLicensesAddition(String deviceSerialNumbers);        
    }

}
