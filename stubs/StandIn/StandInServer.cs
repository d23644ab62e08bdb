// Part of the stand-in server (see Program.cs): the listener, the Date check and the routes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace StandIn
{
    public partial class StandInServer
    {
        private const int TimeDiffErrorValue = 365425;
        private readonly HttpListener _Listener = new HttpListener();

        public string Prefix { get; private set; }
        /// <summary>
        /// How far this server's clock is from the machine's; a test sets it to make a clock skew.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }
        public static string DataFolder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        public StandInServer()
        {
            LoadSyncData();
        }

        public void Start(string prefix)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _Listener.Prefixes.Add(Prefix);
            _Listener.Start();
            Task.Run(async () =>
            {
                while (_Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _Listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var _ = Task.Run(() => Handle(new Exchange(context), context));
                }
            });
        }

        public void Stop()
        {
            _Listener.Close();
        }

        private void Handle(Exchange x, HttpListenerContext context)
        {
            try
            {
                if (ClockInSync(x))
                    Route(x);
            }
            catch (Exception ex)
            {
                x.Reply(500, new { Message = ex.GetBaseException().Message });
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>
        /// A Date header more than 5 minutes from this server's clock is refused with a 401 that
        /// carries the difference in minutes.
        /// </summary>
        private bool ClockInSync(Exchange x)
        {
            string header = x.Request.Headers["Date"];
            DateTime sent;
            if (header == null || !DateTime.TryParse(header, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out sent))
                return true;
            double minutes = (sent - DateTime.UtcNow.Add(ClockOffset)).TotalMinutes;
            if (Math.Abs(minutes) <= 5)
                return true;
            x.Reply(401, new { Value = TimeDiffErrorValue, Message = "TimeDiff:" + Math.Round(minutes) });
            return false;
        }

        private void Route(Exchange x)
        {
            if (x.Path.StartsWith("api/Sync", StringComparison.OrdinalIgnoreCase))
                Sync(x);
            else if (x.Method == "GET" && x.Path.StartsWith("images/", StringComparison.OrdinalIgnoreCase))
                DrawImage(x);
            else if (!ApiRoute(x) && !SearchRoute(x) && !NotificationRoute(x))
                x.Reply(404, new { Message = "No route for " + x.Method + " " + x.Path });
        }

        /// <summary>
        /// images/{id}.png: a PNG drawn now, its size and colour taken from the id.
        /// </summary>
        private void DrawImage(Exchange x)
        {
            int id;
            if (!int.TryParse(Path.GetFileNameWithoutExtension(x.Path), out id) || id < 0)
            {
                x.Reply(404, new { Message = "No image " + x.Path });
                return;
            }
            int width = 40 + id % 89, height = width * 5 / 4;
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(255, id * 37 % 256, id * 61 % 256, id * 97 % 256));
                graphics.FillEllipse(Brushes.White, width / 4, height / 8, width / 2, height / 2);
                bitmap.Save(stream, ImageFormat.Png);
                x.ReplyBytes(200, stream.ToArray(), "image/png");
            }
        }
    }
}
