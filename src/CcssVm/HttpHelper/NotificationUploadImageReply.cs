/*
 * Single-field reply that carries the URL of an uploaded notification image.
 */
using System.Reflection;

namespace GalroRia.CcssVm.HttpHelper
{
    using stdole;

    [Obfuscation(Exclude = true)]
    struct NotificationUploadImageReply
    {
        public string imageUrl;
    }
}
