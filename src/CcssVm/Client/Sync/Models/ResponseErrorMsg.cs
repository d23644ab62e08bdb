namespace GalroRia.CcssVm.Client.Sync.Models
{
    /// <summary>
    /// The error that a sync event carries; Code is the HTTP status where one came.
    /// </summary>
    public class ResponseErrorMsg
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
