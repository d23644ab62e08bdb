/*
 * COM collection of AccountInfoData description/value pairs; a 16-bit index selects an entry,
 * which is returned to COM as a VARIANT.
 */
using System;
using System.Runtime.InteropServices;
using GalroRia.CcssVm.HttpHelper;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("A08E16CC-E9A9-4C29-BFA2-CD8B8EC681E7")]
    public interface IComAccountInfoData
    {
        AccountInfoData this[Int16 index]
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        Int16 Count
        {
            get;
        }
    }
}
