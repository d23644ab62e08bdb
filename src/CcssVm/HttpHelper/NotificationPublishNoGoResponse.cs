/*
 * Reply fields from publishing a no-go notification; JsonProperty maps them to the keys
 * messageUid, status, comment and handledBy.
 */
using Newtonsoft.Json;
namespace GalroRia.CcssVm.HttpHelper
{
    struct NotificationPublishNoGoResponse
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
