namespace GalroRia.CcssVm.Client.Sync.Models
{
    /// <summary>
    /// One action done on this machine, sent to the sync server with the next sync.
    /// </summary>
    public class LocalAction
    {
        public string Code { get; set; }
        public string Action { get; set; }
    }
}
