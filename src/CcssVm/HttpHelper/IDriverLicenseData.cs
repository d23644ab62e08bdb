/*
 * Dual COM interface for the parsed driver license fields, implemented by DriverLicenseData. DOB
 * is a string, so no date format is enforced here.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("B55FE73B-815C-4551-9799-942B83483C33")]
    public interface IDriverLicenseData
    {
        String LastName { get; set; }
        String MiddleName { get; set; }
        String FirstName { get; set; }
        String DOB { get; set; }
        String Sex { get; set; }
        String City { get; set; }
        String State { get; set; }
        String ZipCode { get; set; }
    }

}
