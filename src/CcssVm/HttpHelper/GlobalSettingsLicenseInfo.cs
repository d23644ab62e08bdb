/*
 * One license entry, holding the code as a BSTR and a 16-bit type ID, as indexed by
 * IComGlobalSettingsLicenseInfo.
 */
using System.Runtime.InteropServices;
using GalroRia.CcssVm.HttpHelper;

namespace GalroRia.CcssVm.HttpHelper
{
    public struct GlobalSettingsLicenseInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string EncryptLicenseCode;
        public short LicenseTypeID;
    }

}
