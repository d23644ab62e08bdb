/*
 * COM collection of GlobalSettingsLicenseInfo entries with a 16-bit index and count; each entry is
 * returned as a VARIANT.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("B6418CAE-765F-4137-9112-A28AE88DA4C3")]
    public interface IComGlobalSettingsLicenseInfo
    {
        GlobalSettingsLicenseInfo this[Int16 index]
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        Int16 Count
        {
            get;
        }
    }
}
