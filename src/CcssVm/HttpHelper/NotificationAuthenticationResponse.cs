/*
 * Fields named like the keys of an OAuth 2.0 token reply; expires_in counts seconds.
 */
using System;
using System.Reflection;

namespace GalroRia.CcssVm.HttpHelper
{
    [Obfuscation(Exclude = true)]
    struct NotificationAuthenticationResponse
    {
        public string access_token;
        public Int32 expires_in;
        public string refresh_token;
        public string scope;
        public string token_type;
    }

}
