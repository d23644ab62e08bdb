/*
 * Holds one account registration and district license record as a COM-visible class with a fixed
 * GUID and no generated class interface, so callers reach it through IAccountRegistData. Every
 * member is a plain auto-property with no validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("F1B285D6-EB01-4894-B030-1F52B3D75C0C")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AccountRegistData : IAccountRegistData
    {
        public string RegistrationID  { get; set; }

        public int eRegCustID { get; set; }

        public string SchoolName { get; set; }

        public string State { get; set; }

        public string ZipCode { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// Kept apart from DistrictNumber; nothing here converts one to the other or keeps the two
        /// in step.
        /// </summary>
        public string DistrictNumberString { get; set; }        

        public int DistrictNumber { get; set; }

        public string DistrictLicenseCode { get; set; }

        public DateTime LicenseExpirationDate { get; set; }

        public bool ActivatedLicense { get; set; }

        public DateTime ActivationDate { get; set; }

        public int ErrorCode { get; set; }
    }
}
