// File: DriverLicenseData.cs


using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// The Guid fixes the COM class ID. ClassInterfaceType.None means COM clients see only
    /// IDriverLicenseData, so a property added here stays hidden from VB unless it is also added
    /// there.
    /// </summary>
    [Guid("BF4242AF-F0D5-4386-B95C-9342271BAEFF")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DriverLicenseData : IDriverLicenseData
    {
        public String LastName { get; set; }
        public String MiddleName { get; set; }
        public String FirstName { get; set; }
        public String DOB { get; set; }
        public String Sex { get; set; }
        public String City { get; set; }
        public String State { get; set; }
        public String ZipCode { get; set; }
    }

}
