/*
 * Delegate with the same by-ref Credentials signature as ClientSyncEvents.OnNewCredentialsRequest.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void EventReturnClientSyncDataVB(ref string Credentials, int rowsReadyToSend = 0);
}
