/*
 * Holds a registration id, serial number and integer device type as settable properties;
 * ClassInterfaceType.None means COM clients reach these members only through IDeviceRegRequest.
 */
using System;
using System.Runtime.InteropServices;

namespace MineVan
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8CCDDB01-70FA-46D7-8696-F095FF499C66")]
    public class DeviceRegRequest : IDeviceRegRequest
    {
        public DeviceRegRequest() { }

        public string RegistrationId { get; set; }

        public string SerialNo { get; set; }

        public int DeviceType { get; set; }
    }
}
