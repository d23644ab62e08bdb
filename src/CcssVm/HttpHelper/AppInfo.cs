/*
 * Plain struct of application and host details: app version and type, local IP address, computer
 * name and OS version information.
 */
using System.Net.Http;

namespace GalroRia.CcssVm.HttpHelper
{
    public struct AppInfo
    {
        public int AppVersion;
        public string AppType;

        public string LocalIPAddress;
        public string ComputerName;

        public string OSFriendlyName;
        public int OSVersion;
        public byte OSServicePackVersion;
        public bool OSIs64bit;
    }
}
