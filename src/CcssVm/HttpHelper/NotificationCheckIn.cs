/*
 * Check-in fields sent with SOC and no-go notification requests. The BStr and VariantBool
 * attributes shape the struct for COM, and Json.NET writes it under the field names shown in the
 * "checkIn" samples.
 */
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    public struct NotificationCheckIn
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string firstName;

        [MarshalAs(UnmanagedType.BStr)]
        public string lastName;

        [MarshalAs(UnmanagedType.BStr)]
        public string middleName;

        [MarshalAs(UnmanagedType.BStr)]
        public string info1;

        [MarshalAs(UnmanagedType.BStr)]
        public string info2;

        [MarshalAs(UnmanagedType.BStr)]
        public string info3;

        [MarshalAs(UnmanagedType.BStr)]
        public string info4;

        /// <summary>
        /// VariantBool marshals hasImage as a 2-byte COM VARIANT_BOOL, where true is -1, the form
        /// that VB booleans use.
        /// </summary>
        [MarshalAs(UnmanagedType.VariantBool)]
        public bool hasImage;

        [MarshalAs(UnmanagedType.BStr)]
        public string labelTitle;

        [MarshalAs(UnmanagedType.BStr)]
        public string imageUrl;

        [MarshalAs(UnmanagedType.BStr)]
        public string dateOfBirth;

        [MarshalAs(UnmanagedType.BStr)]
        public string checkInMethod;
    }
}
