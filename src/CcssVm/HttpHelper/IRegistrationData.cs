/*
 * Dual COM interface for one installation's registration record, implemented by RegistrationData.
 * AppVersion is a string here, whereas AppInfo.AppVersion is an int.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("4157533B-42CB-4448-A124-76A80B2850EF")]
    public interface IRegistrationData
    {
        String RegistrationID { get; set; }
        String MachineID { get; set; }
        String LocationName { get; set; }
        String LicenseCode { get; set; }
        Int32 SchoolNumber { get; set; }
        Int32 RegistrationType { get; set; }
        DateTime CreationDate { get; set; }
        String AdditionalRegistID { get; set; }
        String UpgradeToken { get; set; }
        String AppVersion { get; set; }
   }

}
