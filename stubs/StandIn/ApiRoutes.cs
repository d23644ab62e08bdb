// Part of the stand-in server (see Program.cs): the driver licence, registration and account
// routes of the web API.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZXing;

namespace StandIn
{
    public partial class StandInServer
    {
        private bool ApiRoute(Exchange x)
        {
            if (x.Is("POST", "api/DriverLicense/RawData"))
                x.Reply(200, DriverLicenseReply((string)x.Json<JObject>()["BarCodeRawData"]));
            else if (x.Is("POST", "api/DriverLicense/Picture"))
                x.Reply(200, DriverLicenseReply(DecodePdf417(x)));
            else if (x.Is("GET", "api/Registration/Token"))
                x.Reply(200, new { RegistrationTokenID = Guid.NewGuid().ToString("N").ToUpperInvariant() });
            else if (x.Method == "GET" && x.Path.StartsWith("api/Registration/DataBase/", StringComparison.OrdinalIgnoreCase))
                RegisteredDataBase(x, x.Path.Substring("api/Registration/DataBase/".Length));
            else if (x.Is("POST", "api/Registration/PostUpgrade"))
                PostUpgrade(x, x.Json<JObject>());
            else if (x.Is("POST", "api/Account/Info"))
                AccountInfo(x, new[] { "AccountNumber", x.Query["accountNumber"] },
                    new[] { "EregUser", (string)x.Json<JObject>()["UserName"] ?? "" });
            else if (x.Method == "GET" && x.Path.StartsWith("api/Account/Installation/", StringComparison.OrdinalIgnoreCase))
                AccountInfo(x, new[] { "InstallationID", x.Path.Substring("api/Account/Installation/".Length) });
            else
                return false;
            return true;
        }

        /// <summary>
        /// Reads the AAMVA elements of a driver licence barcode's text; anything else is errorcode 1.
        /// </summary>
        private static object DriverLicenseReply(string barcode)
        {
            if (string.IsNullOrEmpty(barcode) || !barcode.Contains("ANSI "))
                return new { errorcode = 1, errmsg = "The barcode is not an AAMVA driver licence." };
            var fields = new Dictionary<string, string>();
            foreach (string line in barcode.Split('\n', '\r', '\x1e'))
            {
                string element = line.StartsWith("DL") && line.Length > 5 ? line.Substring(2) : line;
                if (element.Length > 3 && element[0] == 'D' && !fields.ContainsKey(element.Substring(0, 3)))
                    fields[element.Substring(0, 3)] = element.Substring(3).Trim();
            }
            Func<string, string> field = id => fields.TryGetValue(id, out string value) ? value : null;
            DateTime dob;
            string birth = field("DBB");
            if (birth != null && (DateTime.TryParseExact(birth, "MMddyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dob)
                               || DateTime.TryParseExact(birth, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dob)))
                birth = dob.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            string sex = field("DBC");
            return new
            {
                errorcode = 0,
                errmsg = (string)null,
                licensedata = new
                {
                    LastName = field("DCS"),
                    FirstName = field("DAC"),
                    MiddleName = field("DAD"),
                    DOB = birth,
                    Sex = sex == "1" ? "M" : sex == "2" ? "F" : sex,
                    City = field("DAI"),
                    State = field("DAJ"),
                    ZipCode = field("DAK")
                }
            };
        }

        private static string DecodePdf417(Exchange x)
        {
            using (var stream = new MemoryStream())
            {
                x.Request.InputStream.CopyTo(stream);
                stream.Position = 0;
                using (var picture = new Bitmap(stream))
                {
                    var reader = new BarcodeReader();
                    reader.Options.PossibleFormats = new[] { BarcodeFormat.PDF_417 };
                    reader.Options.TryHarder = true;
                    Result result = reader.Decode(picture);
                    return result == null ? null : result.Text;
                }
            }
        }

        /// <summary>
        /// Installation ids come padded to eight digits; other ids are refused as the API does.
        /// </summary>
        private static bool PaddedId(Exchange x, string id)
        {
            if (id.Length == 8 && id.All(char.IsDigit))
                return true;
            x.Reply(400, new { Message = "Invalid installation id: " + id, Value = 0x1002 });
            return false;
        }

        private void RegisteredDataBase(Exchange x, string id)
        {
            if (!PaddedId(x, id))
                return;
            string[] credentials = x.BasicCredentials();
            x.Reply(200, new
            {
                LabelsDBName = "Labels_" + id,
                DBUserName = credentials != null ? credentials[0] : "install_" + id,
                ServiceURL = x.BaseUrl + "db/" + id,
                BucketName = "bucket-" + id
            });
        }

        private void PostUpgrade(Exchange x, JObject importInfo)
        {
            if (string.IsNullOrEmpty((string)importInfo["UpgradeToken"]))
            {
                x.Reply(400, new { Message = "An upgrade token is required.", Value = 0x1001 });
                return;
            }
            x.Reply(200, new
            {
                ResponseString = string.Format("{0} done for installation {1:00000000} at location {2}.",
                    (string)importInfo["RequestedAction"], (int)importInfo["InstallationID"], (string)importInfo["LocationID"])
            });
        }

        /// <summary>
        /// Account and installation info: the ids asked for and who asked, as Description/Value rows.
        /// </summary>
        private void AccountInfo(Exchange x, params string[][] rows)
        {
            string[] credentials = x.BasicCredentials();
            if (credentials == null)
            {
                x.Reply(401, new { Message = "Credentials required." });
                return;
            }
            if (rows[0][0] == "InstallationID" && !PaddedId(x, rows[0][1]))
                return;
            x.Reply(200, rows.Concat(new[] { new[] { "UserName", credentials[0] } })
                             .Select(row => new { Description = row[0], Value = row[1] }));
        }
    }
}
