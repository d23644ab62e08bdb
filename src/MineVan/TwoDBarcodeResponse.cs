/*
 * Receives a JSON reply through Newtonsoft.Json, mapping the errorcode, errmsg and licensedata
 * keys onto properties, with the license part deserialized into DriverLicenseData.
 */
using Newtonsoft.Json;

namespace MineVan
{
    public class TwoDBarcodeResponse
    {
        public TwoDBarcodeResponse() { }

        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errmsg")]
        public string ErrorMessage { get; set; }

        [JsonProperty("licensedata")]
        public DriverLicenseData LicenseData { get; set; }
    }
}
