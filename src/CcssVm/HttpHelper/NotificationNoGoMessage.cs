using Newtonsoft.Json;
using System;

namespace GalroRia.CcssVm.HttpHelper
{
    // NotificationNoGoMessage structure must be converted
    // into JSON in order to be used with the encode function
    // This will produce an object like 
    //  {
    //      "acctNumber":98,
    //      "app" : { "appVersion":"Beta9", "installationId" : 102307, "location":"Test", "locationId":"", "localIpAddress":"..."},
    //      "nogo":{"name":"120"},
    //      "checkIn":{    "firstName":"First",  "lastName":"JohnD",  "middleName":"Middle",     "info1":"Info1",
    //                      "info2" :"Info2",      "info3":"Info3",          "info4" :"Info4",    "checkInMethod":"Manual Entry",    
    //                      "hasImage":false,      "labelTitle":"",          "imageUrl" :"",      "dateOfBirth":"08/12/1935"   },
    //      "createdAt" : "2018-09-19T17:29:37.3196536Z"    
    //  }
    // The app settings and the checkin settings can be obtained from NotificationSocMessage structure

    // This private class is to be used when comunicating with API Service
    struct NotificationNoGoMessage
    {
        /// <summary>
        /// JsonProperty fixes each key shown above, so renaming a field does not change the
        /// payload.
        /// </summary>
        [JsonProperty(
            PropertyName = "acctNumber")]
        public Int32 acctNumber;

        [JsonProperty(
            PropertyName = "app")]
        public NotificationAppInfo app;

        /// <summary>
        /// Serializes as an object with one key, for example {"name":"SSAN"}.
        /// </summary>
        [JsonProperty(
            PropertyName = "nogo")]
        public NotificationNoGoName nogo;

        [JsonProperty(
            PropertyName = "checkIn")]
        public NotificationCheckIn checkIn;

        /// <summary>
        /// For a DateTime with UTC kind, Newtonsoft.Json writes ISO 8601 with a trailing Z, as in
        /// the example; other kinds are written without the Z.
        /// </summary>
        [JsonProperty(
            PropertyName = "createdAt")]
        public DateTime createdAt;
    }
}
