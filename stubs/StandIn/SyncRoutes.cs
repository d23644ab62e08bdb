// Part of the stand-in server (see Program.cs): the sync routes, over sync-data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public partial class StandInServer
    {
        private readonly object _SyncLock = new object();
        private readonly Dictionary<string, (JToken Data, DateTime Changed)> _Tables = new Dictionary<string, (JToken, DateTime)>();
        private readonly List<JObject> _Actions = new List<JObject>();
        private string[] _ImageNames;
        private DateTime _ImagesChanged;
        private Version _LatestAppVersion;

        private void LoadSyncData()
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "sync-data.json")));
            _ImagesChanged = DateTime.UtcNow;
            foreach (var table in (JObject)data["Tables"])
                _Tables[table.Key] = (table.Value, _ImagesChanged);
            _ImageNames = data["Images"].ToObject<string[]>();
            _LatestAppVersion = Version.Parse((string)data["LatestAppVersion"]);
        }

        /// <summary>
        /// POST api/Sync, POST api/Sync/Table/{name} and GET api/Sync/Actions; each needs Basic
        /// credentials with a user and a password.
        /// </summary>
        private void Sync(Exchange x)
        {
            string[] credentials = x.BasicCredentials();
            if (credentials == null || credentials[0].Length == 0 || credentials[1].Length == 0)
            {
                x.Reply(401, new { Value = 401, Message = "Sync credentials required." });
                return;
            }
            lock (_SyncLock)
            {
                if (x.Is("POST", "api/Sync"))
                    x.Reply(200, SyncReply(x.Json<JObject>()));
                else if (x.Method == "POST" && x.Path.StartsWith("api/Sync/Table/", StringComparison.OrdinalIgnoreCase))
                {
                    string name = x.Path.Substring("api/Sync/Table/".Length);
                    _Tables[name] = (JToken.Parse(x.Body), DateTime.UtcNow);
                    x.Reply(200, new { Message = "Table " + name + " replaced." });
                }
                else if (x.Is("GET", "api/Sync/Actions"))
                    x.Reply(200, _Actions);
                else
                    x.Reply(404, new { Message = "No route for " + x.Method + " " + x.Path });
            }
        }

        /// <summary>
        /// Keeps the actions sent; answers the tables changed after Since (all at first), the
        /// images likewise, and whether AppVersion is older than the latest. It never sends
        /// licences.
        /// </summary>
        private object SyncReply(JObject request)
        {
            DateTime? since = (DateTime?)request["Since"];
            foreach (JObject action in request["LocalActions"] ?? new JArray())
            {
                action["RegistrationId"] = request["RegistrationId"];
                _Actions.Add(action);
            }
            Version appVersion;
            return new
            {
                Tables = _Tables.Where(t => since == null || t.Value.Changed > since)
                                .ToDictionary(t => t.Key, t => t.Value.Data),
                Licenses = new object[0],
                Images = since == null || _ImagesChanged > since
                            ? _ImageNames.Select(name => "images/" + name + ".png").ToArray() : new string[0],
                NewUpdate = Version.TryParse((string)request["AppVersion"], out appVersion) && appVersion < _LatestAppVersion
            };
        }
    }
}
