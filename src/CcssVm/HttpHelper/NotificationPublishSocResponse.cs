/*
 * Reply fields from publishing a SOC notification, read from the JSON keys messageUid, status,
 * comment and handledBy; the layout is the same as NotificationPublishNoGoResponse.
 */
using Newtonsoft.Json;
namespace GalroRia.CcssVm.HttpHelper
{
    //Since these structures are received from the api

    struct NotificationPublishSocResponse
    {
        [JsonProperty(
            PropertyName = "messageUid")]
        public string messageUid;

        [JsonProperty(
            PropertyName = "status")]
        public string status;

        [JsonProperty(
            PropertyName = "comment")]
        public string comment;

        [JsonProperty(
            PropertyName = "handledBy")]
        public string handledBy;
    }
}
