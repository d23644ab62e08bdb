// Part of the stand-in server (see Program.cs): the offender search over offenders.xml, and the
// licence routes, which always refuse.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StandIn
{
    public partial class StandInServer
    {
        private static readonly XDocument Offenders = XDocument.Load(Path.Combine(DataFolder, "offenders.xml"));

        private bool SearchRoute(Exchange x)
        {
            if (x.Is("GET", "api/Predator/Search"))
                x.ReplyBytes(200, Encoding.UTF8.GetBytes(Search(x).ToString()), "application/xml; charset=utf-8");
            else if (x.Path.StartsWith("api/Registration/Client", StringComparison.OrdinalIgnoreCase)
                  || x.Path.StartsWith("api/Registration/Upgrade", StringComparison.OrdinalIgnoreCase)
                  || x.Path.StartsWith("api/Device/", StringComparison.OrdinalIgnoreCase)
                  || x.Path.StartsWith("api/License/", StringComparison.OrdinalIgnoreCase))
                x.Reply(403, new { Message = "Licence refused.", Value = 4097 });
            else
                return false;
            return true;
        }

        /// <summary>
        /// The offenders whose last name (required) and first name start with the ones asked for;
        /// each gets its first image's URL, and url keeps all its image ids.
        /// </summary>
        private static XElement Search(Exchange x)
        {
            string lastName = x.Query["lastName"] ?? "", firstName = x.Query["firstName"] ?? "";
            if (lastName.Length == 0)
                return new XElement("response", new XElement("error_code", 1),
                    new XElement("error_message", "A last name is required."), new XElement("total_count", 0), new XElement("count", 0));
            var found = Offenders.Root.Elements("offender").Where(offender =>
            {
                string[] names = ((string)offender.Element("name")).Split(',');
                return names[0].Trim().StartsWith(lastName, StringComparison.OrdinalIgnoreCase)
                    && names.Last().Trim().StartsWith(firstName, StringComparison.OrdinalIgnoreCase);
            }).Select(offender =>
            {
                var copy = new XElement(offender);
                copy.Element("url").AddAfterSelf(new XElement("image",
                    x.BaseUrl + "images/" + ((string)offender.Element("url")).Split(',')[0] + ".png"));
                return copy;
            }).ToList();
            return new XElement("response", new XElement("error_code", 0), new XElement("error_message", ""),
                new XElement("total_count", found.Count), new XElement("count", found.Count),
                new XElement("empty_image_url", x.BaseUrl + "images/0.png"), found);
        }
    }
}
