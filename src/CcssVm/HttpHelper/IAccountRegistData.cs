/*
 * Dual COM interface for an account registration record: identity, school and district, license
 * expiry and activation dates, and an ErrorCode.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("B91B8A83-0598-4189-944E-0E9462F7DB03")]
    public interface IAccountRegistData
    {
        String RegistrationID { get; set; }
        int eRegCustID { get; set; }
        String SchoolName { get; set; }
        String State { get; set; }
        String ZipCode { get; set; }
        String EmailAddress { get; set; }
        /// <summary>
        /// The district number is kept both as a string and as an int; nothing in this interface
        /// ties the two together.
        /// </summary>
        String DistrictNumberString { get; set; }
        int DistrictNumber { get; set; }
        String DistrictLicenseCode { get; set; }
        DateTime LicenseExpirationDate { get; set; }
        bool ActivatedLicense { get; set; }
        DateTime ActivationDate { get; set; }
        int ErrorCode { get; set; }
    }
}
