/*
 * Callback signature matching HttpHelperEvents.OnPredatorApiSearchCompleted: a search response
 * plus an error message.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void PredatorApiSearchCompleted(PredatorResponseSearch response, string ErrorMessage);
}
