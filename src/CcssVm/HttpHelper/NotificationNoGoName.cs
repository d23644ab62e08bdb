using Newtonsoft.Json;

namespace GalroRia.CcssVm.HttpHelper
{
    // NotificationNoGoName structure must be converted
    // into JSON in order to be used with the encode function
    // This will produce an object like 
    // {
    //    "name":"SSAN"
    // }
    struct NotificationNoGoName
    {
        /// <summary>
        /// JsonProperty keeps the key "name" whatever the field is called.
        /// </summary>
        [JsonProperty(
            PropertyName = "name")]
        public string name;
    }
}
