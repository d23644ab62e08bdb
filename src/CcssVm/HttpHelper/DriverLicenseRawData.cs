/*
 * Wraps one raw barcode text string in a struct.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public struct DriverLicenseRawData 
    {
        public string BarCodeRawData;
    }
}
