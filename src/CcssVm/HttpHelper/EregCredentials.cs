/*
 * Internal pair of user name and password strings.
 */
namespace GalroRia.CcssVm.HttpHelper
{
    internal struct EregCredentials
    {
        public string UserName;
        public string Password;
    }
}
