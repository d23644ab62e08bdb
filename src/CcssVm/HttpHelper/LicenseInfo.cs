using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    // This private class is to be used when comunicating with API Service
    internal struct LicenseInfo 
    {
        public string LicenseCode { get; set; }
        public int AccountNumber { get; set; }
        public short AppTypeID { get; set; }
    }

    /// <summary>
    /// BStr fields let COM hosts receive both strings as BSTRs inside the struct.
    /// </summary>
    public struct AccountInfoData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        [MarshalAs(UnmanagedType.BStr)]
        public string Value;
    }

}
