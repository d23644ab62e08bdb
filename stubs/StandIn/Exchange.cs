// Part of the stand-in server (see Program.cs): one request and its answer.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace StandIn
{
    public class Exchange
    {
        private readonly HttpListenerContext _Context;
        private string _Body;

        public Exchange(HttpListenerContext context)
        {
            _Context = context;
            Path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
        }

        public string Method { get { return _Context.Request.HttpMethod; } }
        /// <summary>The path without its leading slash and query, as "api/Sync".</summary>
        public string Path { get; }
        public NameValueCollection Query { get { return _Context.Request.QueryString; } }
        public HttpListenerRequest Request { get { return _Context.Request; } }
        public string BaseUrl { get { return _Context.Request.Url.GetLeftPart(UriPartial.Authority) + "/"; } }

        public bool Is(string method, string path)
        {
            return Method == method && string.Equals(Path, path, StringComparison.OrdinalIgnoreCase);
        }

        public string Body
        {
            get
            {
                if (_Body == null)
                    using (var reader = new StreamReader(_Context.Request.InputStream, Encoding.UTF8))
                        _Body = reader.ReadToEnd();
                return _Body;
            }
        }

        public T Json<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }

        /// <summary>The user and password of a Basic Authorization header, or null.</summary>
        public string[] BasicCredentials()
        {
            string header = _Context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            return colon < 0 ? null : new[] { pair.Substring(0, colon), pair.Substring(colon + 1) };
        }

        public void Reply(int status, object value)
        {
            ReplyBytes(status, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), "application/json; charset=utf-8");
        }

        public void ReplyBytes(int status, byte[] data, string contentType)
        {
            _Context.Response.StatusCode = status;
            _Context.Response.ContentType = contentType;
            _Context.Response.ContentLength64 = data.Length;
            _Context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
