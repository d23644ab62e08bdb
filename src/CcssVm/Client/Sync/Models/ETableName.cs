namespace GalroRia.CcssVm.Client.Sync.Models
{
    /// <summary>
    /// The tables that the sync server sends; each is kept as AppDataPath + name + ".json".
    /// </summary>
    public enum ETableName
    {
        Labels,
        Globals,
        GlobalSettingsLicense
    }
}
