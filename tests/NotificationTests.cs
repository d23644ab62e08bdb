using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GalroRia.CcssVm.HttpHelper;
using Newtonsoft.Json.Linq;
using Xunit;
using static HttpHelper.Tests.StandInFixture;

namespace HttpHelper.Tests
{
    public class NotificationTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture _StandIn;

        public NotificationTests(StandInFixture standIn)
        {
            _StandIn = standIn;
        }

        private IDKHttpClient NewClient(int maxSecondsToWaitForResponse = 10)
        {
            var client = new IDKHttpClient { ClientBaseAddress = _StandIn.Address };
            var app = new NotificationAppInfo { appVersion = "Beta9", installationId = 102307, location = "Test", localIpAddress = "127.0.0.1" };
            // The account (98) and the app info set here must appear in every message body.
            // maxSecondsToWaitForResponse bounds polling; PollingEndsAfterTheTimeLimit passes 1.
            client.SetNotificationSettings(_StandIn.Address, 98, ref app, maxSecondsToWaitForResponse);
            return client;
        }

        /// <summary>
        /// Taking the subscribe step as an argument lets one helper hook any event of this handler
        /// type. Only the first raise completes the task.
        /// </summary>
        private static TaskCompletionSource<Tuple<string, string>> Result(Action<BasicValueErrorEventHandler> subscribe)
        {
            var result = new TaskCompletionSource<Tuple<string, string>>();
            subscribe((value, error) => result.TrySetResult(Tuple.Create(value, error)));
            return result;
        }

        private static string Token(IDKHttpClient client)
        {
            var token = Result(handler => client.OnNotificationAuthTokenReady += handler);
            client.GetNotificationAuthenticationToken("oauth/token", "desk-app", "app-secret", "frontdesk", "pw", "password");
            // The value of the token event is the token text itself; its error is not checked
            // here.
            return Await(token).Item1;
        }

        private static string SendSoc(IDKHttpClient client, string token, PredatorResponseSearch socResponse)
        {
            var sent = Result(handler => client.OnNotificationMessageResponse += handler);
            var checkIn = new NotificationCheckIn { firstName = "John", lastName = "Smith", dateOfBirth = "01/31/1970", checkInMethod = "Manual Entry" };
            // The check-in goes by ref. A null socResponse stands for "no search was made", as the
            // no-match test relies on.
            client.SendSocNotificationRequest("api/notification/soc", ref checkIn, socResponse, token, "bearer");
            var result = Await(sent);
            // No error is allowed here, so every caller gets back a real message uid.
            Assert.Null(result.Item2);
            return result.Item1;
        }

        [Fact]
        public void AuthenticationTokenIsIssued()
        {
            var client = NewClient();

            Assert.Equal(64, Token(client).Length);
            Assert.Equal("bearer", client.NotificationAccessTokenType);
            // The expiration must fall within an hour from now, with ten seconds of slack for the
            // time the call took.
            Assert.InRange(client.NotificationAccessTokenExpiration, DateTime.UtcNow.AddSeconds(3590), DateTime.UtcNow.AddSeconds(3600));
            Assert.True(client.NotificationSettingsSet);
        }

        [Fact]
        public void SocMessageCarriesTheAccountAppCheckInAndOffenders()
        {
            var client = NewClient();
            string token = Token(client);
            var found = new TaskCompletionSource<PredatorResponseSearch>();
            client.OnPredatorApiSearchCompleted += (response, error) => found.TrySetResult(response);
            client.SearchPredatorApi("Joe", "Single", "", "CA", DateTime.Today, null, null, null, 98);

            string messageUid = SendSoc(client, token, Await(found));

            Assert.Equal(messageUid, client.NotificationMessageID);
            JObject body = _StandIn.Server.Messages[messageUid].Body;
            Assert.Equal(98, (int)body["acctNumber"]);
            Assert.Equal("Beta9", (string)body["app"]["appVersion"]);
            Assert.Equal(102307, (int)body["app"]["installationId"]);
            Assert.Equal("Smith", (string)body["checkIn"]["lastName"]);
            Assert.Equal("Manual Entry", (string)body["checkIn"]["checkInMethod"]);
            JToken offender = body["socOffenders"].Single();
            Assert.Equal("Single, Joe", (string)offender["name"]);
            Assert.Equal("Current", (string)offender["status"]);
            Assert.Equal(new[] { "310401", "310402", "310403" }.Select(id => _StandIn.Address + "images/" + id + ".png"),
                offender["imagesUrl"].Select(url => (string)url));
        }

        [Fact]
        public void SocMessageWithoutASearchSaysNoMatchWasFound()
        {
            var client = NewClient();

            string messageUid = SendSoc(client, Token(client), null);

            // With no search response, the message still carries one offender entry, whose status
            // is match_not_found.
            Assert.Equal("match_not_found", (string)_StandIn.Server.Messages[messageUid].Body["socOffenders"].Single()["status"]);
        }

        [Fact]
        public void NoGoMessageCarriesTheName()
        {
            var client = NewClient();
            var sent = Result(handler => client.OnNotificationMessageResponse += handler);
            var checkIn = new NotificationCheckIn { lastName = "Doe" };

            // Token(client) is called while the arguments are built, so the token exists before
            // the message is sent. It uses a different event from the one hooked above.
            client.SendNoGoNotificationRequest("api/notification/nogo", ref checkIn, "SSAN", Token(client), "bearer");

            JObject body = _StandIn.Server.Messages[Await(sent).Item1].Body;
            Assert.Equal("SSAN", (string)body["nogo"]["name"]);
            Assert.Equal("Doe", (string)body["checkIn"]["lastName"]);
        }

        [Fact]
        public void UploadedImageIsServedBackAndATextFileIsRefused()
        {
            var client = NewClient();
            string token = Token(client);
            string messageUid = SendSoc(client, token, null);
            string folder = NewDataFolder(_StandIn.Address);
            string png = Path.Combine(folder, "photo.png");
            using (var http = new HttpClient())
                File.WriteAllBytes(png, http.GetByteArrayAsync(_StandIn.Address + "images/310101.png").Result);
            // A file that is not an image, for the upload that must be refused.
            string text = Path.Combine(folder, "ClientSync.json");

            var uploaded = Result(handler => client.OnNotificationImageUploadResponse += handler);
            client.UploadNotificationImage("api/notification/image", messageUid, png, token, "bearer");
            string imageUrl = Await(uploaded).Item1;
            // The first handler stays subscribed, but its task is already complete, so its
            // TrySetResult ignores the second raise. Only this new task sees the refusal.
            var refused = Result(handler => client.OnNotificationImageUploadResponse += handler);
            client.UploadNotificationImage("api/notification/image", messageUid, text, token, "bearer");

            Assert.StartsWith("Could not recognise image format.", Await(refused).Item2);
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token);
                // The uploaded image is fetched back with the bearer token and must match the
                // uploaded file byte for byte, with type image/png.
                HttpResponseMessage image = http.GetAsync(imageUrl).Result;
                Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
                Assert.Equal(File.ReadAllBytes(png), image.Content.ReadAsByteArrayAsync().Result);
            }
        }

        [Fact]
        public void PostedResponseIsPolledBackAndHandedToTheFullResponse()
        {
            var client = NewClient();
            string token = Token(client);
            string messageUid = SendSoc(client, token, null);
            var polled = Result(handler => client.OnNotificationGetActionResponse += handler);

            // Polling starts before any response exists. It must keep polling until the response
            // posted below is found. "full" and the full-response route are passed as the extra
            // arguments.
            client.GetResponseToNotificationMessage("api/notification/response", "messageUid=" + messageUid, token, "bearer",
                "full", "api/notification/fullresponse");
            var answered = Result(handler => client.OnNotificationSendActionResponse += handler);
            client.SendResponseToNotificationMessage("api/notification/response", messageUid, "full", "JD", "Escort to office", token, "bearer");

            Assert.Equal(messageUid, Await(answered).Item1);
            // The polled value is the posted response text, and the error is null.
            Assert.Equal(Tuple.Create("Escort to office", (string)null), Await(polled));
            Assert.Equal(messageUid, client.NotificationActionResponseMessageID);
            Assert.Equal("JD", client.NotificationActionResponseHandledBy);
            // The since timestamp kept by the client must lie within the last minute.
            Assert.True(DateTime.Parse(client.NotificationSinceTimeStamp) > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void PostedStatusIsPolledBack()
        {
            var client = NewClient();
            string token = Token(client);
            string messageUid = SendSoc(client, token, null);
            var answered = Result(handler => client.OnNotificationSendActionResponse += handler);
            client.SendResponseToNotificationMessage("api/notification/response", messageUid, "acknowledged", "JD", "", token, "bearer");
            // The status is awaited before polling starts, so the first poll can already find it.
            Await(answered);
            var polled = Result(handler => client.OnNotificationGetActionResponse += handler);

            client.GetResponseToNotificationMessage("api/notification/response", "messageUid=" + messageUid, token, "bearer", "full");

            Assert.Equal(Tuple.Create("acknowledged", (string)null), Await(polled));
        }

        [Fact]
        public void PollingEndsAfterTheTimeLimit()
        {
            // A one-second limit, and no response is ever posted, so the poll must end with the
            // time-limit error.
            var client = NewClient(1);
            string token = Token(client);
            var polled = Result(handler => client.OnNotificationGetActionResponse += handler);

            client.GetResponseToNotificationMessage("api/notification/response", "messageUid=" + SendSoc(client, token, null), token, "bearer");

            Assert.Equal(Tuple.Create((string)null, "No response received in 1 seconds."), Await(polled));
        }

        [Fact]
        public void CancelNotificationPollingEndsThePolling()
        {
            var client = NewClient();
            string token = Token(client);
            var polled = Result(handler => client.OnNotificationGetActionResponse += handler);
            client.GetResponseToNotificationMessage("api/notification/response", "messageUid=" + SendSoc(client, token, null), token, "bearer");

            // Command 3 cancels polling, as the test name says. It must end a poll that would
            // otherwise run for the full ten seconds.
            client.ExecuteCommand(3);

            Assert.Equal(Tuple.Create((string)null, "Polling cancelled."), Await(polled));
        }

        [Fact]
        public void CallsWithoutATokenAreRefused()
        {
            var client = NewClient();
            var sent = Result(handler => client.OnNotificationMessageResponse += handler);
            var checkIn = new NotificationCheckIn();

            client.SendNoGoNotificationRequest("api/notification/nogo", ref checkIn, "SSAN", "made-up", "bearer");

            Assert.Equal(Tuple.Create((string)null, "A bearer token that this server issued is required."), Await(sent));
        }
    }
}
