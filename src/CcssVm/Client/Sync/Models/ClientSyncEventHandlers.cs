namespace GalroRia.CcssVm.Client.Sync.Models
{
    /// <summary>
    /// e is null on success; p holds the values that the event carries.
    /// </summary>
    public delegate void ClientSyncEventHandler(ResponseErrorMsg e, object[] p);

    /// <summary>
    /// Asks the host for credentials: p holds the number of local actions waiting, the answer is
    /// { user, password }, or null when there are none.
    /// </summary>
    public delegate object[] ClientSyncCredentialsHandler(object[] p);
}
