/*
 * Single-field reply that holds a notification message ID string.
 */
using System;
using System.Reflection;

namespace GalroRia.CcssVm.HttpHelper
{
    [Obfuscation(Exclude = true)]
    struct NotificationMessageReply
    {
        public String messageUId;
    }
}
