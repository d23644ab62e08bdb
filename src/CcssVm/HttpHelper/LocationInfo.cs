/*
 * Pairs a location name, marshalled as a BSTR, with its installation ID for
 * GetLocationsInfoToReplace.
 */
using System.Runtime.InteropServices;
using stdole;
using System.Drawing.Imaging;
using System.Security.Cryptography.X509Certificates;

namespace GalroRia.CcssVm.HttpHelper
{
    public struct LocationInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string LocationName;
        public int InstallationID;
    }
}
