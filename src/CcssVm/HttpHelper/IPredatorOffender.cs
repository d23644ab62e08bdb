/*
 * COM view of one offender in a search result. Every field is a string, birth included, except
 * AvailableImages, which is a read-only int.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("1E1E9412-F1BE-40ED-B5DF-DAEE1B867A78")]
    public interface IPredatorOffender
    {
        string id { get; set; }
        string name { get; set; }
        string url { get; set; }
        string image { get; set; }
        string status { get; set; }
        
        string birth { get; set; }
        string race { get; set; }
        string sex { get; set; }
        string hair { get; set; }

        string designation { get; set; }
        
        int AvailableImages { get; }
    }
}
