/*
 * Dual COM interface for starting, stopping and forcing client synchronization from VB.
 * EnableTLS12Support is write-only, so VB can set it but never read it back.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GalroRia.CcssVm.HttpHelper
{
    [Guid("04E5429A-E89E-4A8A-B995-C7CD887478DC")]
    public interface IClientSyncDataVB
    {
        String RegistrationId { get; set; }
        String AppDataPath { get; set; }
        String AppVersion { get; set; }
        String LogFileName { get; set; }
        DateTime UtcNow { get; }
        bool EnableTLS12Support { set; }
        void Start();
        void Stop();
        void ForceStart();
        void AddLocalAction(String Code, String Action);
    }
}
