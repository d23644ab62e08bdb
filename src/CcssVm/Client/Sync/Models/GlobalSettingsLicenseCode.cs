/*
 * One licence code and its type id, as received in the Licenses list of a sync reply.
 */
namespace GalroRia.CcssVm.Client.Sync.Models
{
    public class GlobalSettingsLicenseCode
    {
        public string LicenseCode { get; set; }
        public short LicenseTypeID { get; set; }
    }
}
