/*
 * Carries a license holder's name parts, birth date, sex, city, state and zip code as plain
 * strings, exposed to COM through IDriverLicenseData and used as the licensedata part of
 * TwoDBarcodeResponse.
 */
using System.Runtime.InteropServices;
using GalroRia.CcssVm.HttpHelper;

namespace MineVan
{
    [Guid("BF4242AF-F0D5-4386-B95C-9342271BAEFF")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DriverLicenseData : IDriverLicenseData
    {
        public DriverLicenseData() { }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string FirstName { get; set; }

        /// <summary>
        /// DOB stays the raw text received; nothing here parses it as a date.
        /// </summary>
        public string DOB { get; set; }

        public string Sex { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string ZipCode { get; set; }
    }
}
