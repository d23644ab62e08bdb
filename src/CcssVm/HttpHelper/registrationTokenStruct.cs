using System.Reflection;

namespace GalroRia.CcssVm.HttpHelper
{
    /// <summary>
    /// Being a struct, a default RegistrationToken carries a null RegistrationTokenID rather than
    /// being null itself.
    /// </summary>
    public struct RegistrationToken { public string RegistrationTokenID { get; set; } }

    public class RegistrationObjects
    {
        public RegistrationData InstallationData { get; set; }
        public AccountRegistData AcctRegistrationData { get; set; }
    }

    /// <summary>
    /// The API uses this structure to give back a valid credential. This credential will be persisted locally to
    /// communicate with the VM Sync server to keep system data in sync with the VM.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal struct ValidRegistrationReponse
    {
        public string Message { get; set; }
        /// <summary>
        /// RegistrationConfirmation is a class, so a default ValidRegistrationReponse holds a null
        /// Value and must be checked before reading the credential.
        /// </summary>
        public RegistrationConfirmation Value { get; set; }
    }

    /// <summary>
    /// These values are the ones kept locally for later syncing.
    /// </summary>
    public class RegistrationConfirmation
    {
        public string DailyCommentServ      { get; set; }
        public string RegistrationID        { get; set; }
        public string DBLabelsObjKey        { get; set; }
    }

    /// <summary>
    /// Same message-and-value shape as ValidRegistrationReponse, but with a plain number in place
    /// of the confirmation.
    /// </summary>
    internal struct InternalResponse
    {
        public string Message { get; set; }
        public int    Value   { get; set; }
    }
}
