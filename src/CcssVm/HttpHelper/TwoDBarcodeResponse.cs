/*
 * Maps a JSON barcode reply for Newtonsoft.Json: the lowercase errorcode, errmsg and licensedata
 * keys bind to the error code, message and DriverLicenseData properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;

namespace GalroRia.CcssVm.HttpHelper
{
    public class TwoDBarcodeResponse
    {
        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errmsg")]
        public string ErrorMessage { get; set; }

        [JsonProperty("licensedata")]
        public DriverLicenseData LicenseData { get; set; }
    }
}
