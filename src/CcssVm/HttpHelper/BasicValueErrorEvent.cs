/*
 * Callback signature that carries a response string and an error message.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    public delegate void BasicValueErrorEventHandler(string ResponseValue, string ErrorMessage);
}
