// Part of the stand-in server (see Program.cs): the notification API. Tokens, messages and
// images live in memory only.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public partial class StandInServer
    {
        public class NotificationMessage
        {
            public JObject Body;
            public string Status = "";
            public string Comment;
            public string HandledBy;
        }

        private readonly ConcurrentDictionary<string, bool> _Tokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, Tuple<byte[], string>> _Images = new ConcurrentDictionary<string, Tuple<byte[], string>>();
        /// <summary>The messages received, by messageUid.</summary>
        public ConcurrentDictionary<string, NotificationMessage> Messages { get; } = new ConcurrentDictionary<string, NotificationMessage>();

        private bool NotificationRoute(Exchange x)
        {
            if (x.Is("POST", "oauth/token"))
                IssueToken(x);
            else if (!x.Path.StartsWith("api/notification/", StringComparison.OrdinalIgnoreCase))
                return false;
            else if (!TokenIssued(x))
                x.Reply(401, new { Message = "A bearer token that this server issued is required." });
            else if (x.Is("POST", "api/notification/soc") || x.Is("POST", "api/notification/nogo"))
            {
                string messageUid = Guid.NewGuid().ToString();
                Messages[messageUid] = new NotificationMessage { Body = x.Json<JObject>() };
                x.Reply(200, new { messageUid });
            }
            else if (x.Is("POST", "api/notification/image"))
                KeepImage(x);
            else if (x.Method == "GET" && x.Path.StartsWith("api/notification/image/", StringComparison.OrdinalIgnoreCase))
            {
                Tuple<byte[], string> image;
                if (_Images.TryGetValue(x.Path.Substring("api/notification/image/".Length), out image))
                    x.ReplyBytes(200, image.Item1, image.Item2);
                else
                    x.Reply(404, new { message = "No such image." });
            }
            else if (x.Is("GET", "api/notification/response") || x.Is("GET", "api/notification/fullresponse"))
                WithMessage(x, x.Query["messageUid"], message => x.Reply(200, new
                {
                    messageUid = x.Query["messageUid"],
                    status = message.Status,
                    comment = message.Comment,
                    handledBy = message.HandledBy
                }));
            else if (x.Is("POST", "api/notification/response"))
            {
                JObject response = x.Json<JObject>();
                WithMessage(x, (string)response["messageUid"], message =>
                {
                    message.Comment = (string)response["comment"];
                    message.HandledBy = (string)response["handledBy"];
                    message.Status = (string)response["status"] ?? "";
                    x.Reply(200, new { messageUid = (string)response["messageUid"] });
                });
            }
            else
                x.Reply(404, new { message = "No route for " + x.Method + " " + x.Path });
            return true;
        }

        private void IssueToken(Exchange x)
        {
            var form = System.Web.HttpUtility.ParseQueryString(x.Body);
            // Any non-empty user name, password and client id get a token in this stub, unlike an
            // OAuth password grant, which refuses credentials it cannot verify.
            if (new[] { "username", "password", "client_id" }.Any(name => string.IsNullOrEmpty(form[name])))
            {
                x.Reply(400, new { error = "invalid_grant", message = "A user name, password and client id are required." });
                return;
            }
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            // Tokens are kept for the life of the process and never expire in this stub, although
            // the reply gives an expires_in of 3600, which an OAuth client takes as the token's
            // lifetime in seconds.
            _Tokens[token] = true;
            x.Reply(200, new { access_token = token, token_type = "bearer", expires_in = 3600, scope = "notifications" });
        }

        private bool TokenIssued(Exchange x)
        {
            AuthenticationHeaderValue header;
            return AuthenticationHeaderValue.TryParse(x.Request.Headers["Authorization"], out header)
                && string.Equals(header.Scheme, "bearer", StringComparison.OrdinalIgnoreCase)
                && header.Parameter != null && _Tokens.ContainsKey(header.Parameter);
        }

        private void WithMessage(Exchange x, string messageUid, Action<NotificationMessage> action)
        {
            NotificationMessage message;
            if (messageUid != null && Messages.TryGetValue(messageUid, out message))
                lock (message)
                    action(message);
            else
                x.Reply(404, new { message = "No message " + messageUid });
        }

        /// <summary>
        /// Multipart: messageId and the picture as "image"; answers the URL it is served back at.
        /// </summary>
        private void KeepImage(Exchange x)
        {
            var content = new StreamContent(x.Request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(x.Request.ContentType);
            var parts = content.ReadAsMultipartAsync().Result.Contents;
            HttpContent image = parts.FirstOrDefault(part => part.Headers.ContentDisposition.Name.Trim('"') == "image");
            HttpContent messageId = parts.FirstOrDefault(part => part.Headers.ContentDisposition.Name.Trim('"') == "messageId");
            if (image == null || messageId == null || !Messages.ContainsKey(messageId.ReadAsStringAsync().Result))
            {
                x.Reply(400, new { message = "An image for a message that this server keeps is required." });
                return;
            }
            string id = Guid.NewGuid().ToString("N");
            _Images[id] = Tuple.Create(image.ReadAsByteArrayAsync().Result, image.Headers.ContentType.MediaType);
            x.Reply(200, new { imageUrl = x.BaseUrl + "api/notification/image/" + id });
        }
    }
}
