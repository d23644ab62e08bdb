// File: RegistrationData.cs


using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// The Guid fixes the COM class ID. ClassInterfaceType.None exposes only IRegistrationData to
    /// COM, so a property added here is hidden from VB until it is also added to that interface.
    /// SchoolNumber and RegistrationType are 32-bit ints.
    /// </summary>
    [Guid("4DAE33F9-A40B-4A16-AD47-12985A0037BE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RegistrationData : IRegistrationData
    {
        public String RegistrationID { get; set; }
        public String MachineID { get; set; }
        public String LocationName { get; set; }
        public String LicenseCode { get; set; }
        public Int32 SchoolNumber { get; set; }
        public Int32 RegistrationType {get; set;}
        public DateTime CreationDate { get; set; }
        public String AdditionalRegistID { get; set; }
        public String UpgradeToken { get; set; }
        public String AppVersion { get; set; }
    }
}
