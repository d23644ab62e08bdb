/*
 * One entry in NotificationSocMessage.socOffenders. JsonProperty fixes the JSON keys, and
 * imagesUrl serializes as a JSON list of URLs, as in that struct's sample.
 */
using Newtonsoft.Json;

namespace GalroRia.CcssVm.HttpHelper
{
    //Since these structures are sent to the api

    struct NotificationSocOffender
    {
        [JsonProperty(
            PropertyName = "name")]
        public string name;

        [JsonProperty(
            PropertyName = "imagesUrl")]
        public string[] imagesUrl;

        [JsonProperty(
            PropertyName = "dateOfBirth")]
        public string dateOfBirth;

        [JsonProperty(
            PropertyName = "status")]
        public string status;

        [JsonProperty(
            PropertyName = "recordUrl")]
        public string recordUrl;
    }
}
