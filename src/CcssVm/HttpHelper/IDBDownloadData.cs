/*
 * Dual COM interface for the settings used to download the labels database: database name, user
 * name, service URL and bucket name.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("CE1D8C10-2573-479C-8E9C-75939B73C7E6")]
    public interface IDBDownloadData
    {
       String LabelsDBName { get; set; }
       String DBUserName { get; set; }
       String ServiceURL { get; set; }
       String BucketName { get; set; }
    }

}
