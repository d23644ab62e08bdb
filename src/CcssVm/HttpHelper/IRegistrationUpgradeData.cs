/*
 * Dual COM interface that names the settings files and migration path for an upgrade and holds a
 * DBDownloadData object.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("B9B7F77E-C724-4621-A777-EF820FEFE3C4")]
     public interface IRegistrationUpgradeData
    {
        String SettingsFileName { get; set; }
        String PrintSettingsFileName { get; set; }
        String RFIDUsersFileName { get; set; }
        String SettingsToMigratePath { get; set; }
        DBDownloadData DBDownldDatObj { get; set; }
    }
}
