/*
 * Left-pads an ID with zeros to eight characters: "4821" becomes "00004821".
 */
using System.Dynamic;

namespace GalroRia.CcssVm.HttpHelper
{
    internal static class StringIDPadding
    {
        public static string MyPadd(this string value)
        {
            return value.PadLeft(8, '0');
        }
    }
}
