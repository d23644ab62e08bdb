using Newtonsoft.Json;
using System;
namespace GalroRia.CcssVm.HttpHelper
{
    // NotificationSocMessage structure must be converted
    // into JSON in order to be used with the encode function
    // This will produce an object like 
    //  {
    //      "acctNumber":98,
    //      "app" : { "appVersion":"Beta9", "installationId" : 102307, "location":"Test", "locationId":"", "localIpAddress":"..."},
    //      "socOffenders":[{"name":"Single, Joe", "imagesUrl":["..."], "dateOfBirth":"08/28/1990", "status":"Current", 
    //                      "recordUrl":"..."}, 
    //                     {"name":"Single, Joe", "imagesUrl":["..."], "dateOfBirth":"08/28/1990", "status":"Current",
    //                      "recordUrl":"..."}], 
    //      "checkIn":{    "firstName":"First",  "lastName":"JohnD",  "middleName":"Middle",     "info1":"Info1",
    //                      "info2" :"Info2",      "info3":"Info3",          "info4" :"Info4",    "checkInMethod":"Manual Entry",    
    //                      "hasImage":false,      "labelTitle":"",          "imageUrl" :"",      "dateOfBirth":"08/12/1935"   },
    //      "createdAt" : "2018-09-19T17:29:37.3196536Z"
    //  }
    // if no SOC result received, then set NotificationSocOffender.status = "match_not_found"

    // This is a private structure class used to communicate with the API Service
    struct NotificationSocMessage
    {
        /// <summary>
        /// JsonProperty fixes each key shown in the example above, so renaming a field does not
        /// change the payload.
        /// </summary>
        [JsonProperty(
            PropertyName = "acctNumber")]
        public Int32 acctNumber;

        [JsonProperty(
            PropertyName = "app")]
        public NotificationAppInfo app;

        /// <summary>
        /// Serialized as a JSON list. Per the note above, no SOC result is still sent as an entry
        /// with status "match_not_found". A null array is written as null, not [].
        /// </summary>
        [JsonProperty(
            PropertyName = "socOffenders")]
        public NotificationSocOffender[] socOffenders;

        [JsonProperty(
            PropertyName = "checkIn")]
        public NotificationCheckIn checkIn;

        /// <summary>
        /// With a UTC DateTime, Newtonsoft.Json writes the trailing Z shown in the example.
        /// </summary>
        [JsonProperty(
            PropertyName = "createdAt")]
        public DateTime createdAt;
    }
}
