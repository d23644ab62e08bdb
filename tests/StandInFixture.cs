using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using StandIn;
using Xunit;

namespace HttpHelper.Tests
{
    /// <summary>
    /// One stand-in server on a free local port for a test class.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public StandInServer Server { get; } = new StandInServer();
        public string Address { get; }

        public StandInFixture()
        {
            Address = "http://localhost:" + FreePort() + "/";
            Server.Start(Address);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A local server on a free port that answers each request with the text that reply gives
        /// (reply may also set the status or content type); stopped by disposing it.
        /// </summary>
        public static HttpListener Serve(Func<HttpListenerContext, string> reply, out string address)
        {
            var server = new HttpListener();
            address = "http://localhost:" + FreePort() + "/";
            server.Prefixes.Add(address);
            server.Start();
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = server.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(reply(context));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return server;
        }

        /// <summary>
        /// A new empty folder, with a ClientSync.json that points at address.
        /// </summary>
        public static string NewDataFolder(string address)
        {
            string folder = Path.Combine(Path.GetTempPath(), "HttpHelperTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ClientSync.json"),
                "{\"SyncBaseAddress\": \"" + address + "\", \"SyncIntervalSeconds\": 3600}");
            return folder;
        }

        /// <summary>
        /// The result that an event delivered within ten seconds.
        /// </summary>
        public static T Await<T>(TaskCompletionSource<T> result)
        {
            Assert.True(result.Task.Wait(10000), "The event was not raised in time.");
            return result.Task.Result;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
