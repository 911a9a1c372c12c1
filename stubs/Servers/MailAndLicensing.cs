// Stand-in for two outside servers: the mail API that IxviVex.EmailApi posts to (each mail is saved as a
// file) and the licensing server of both Registrations classes (it always refuses).
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class StandInServers
    {
        /// <summary>POST {"To","Subject","BodyText"} with "Authorization: Token ..."; the mail is saved as
        /// &lt;state&gt;/mail/0001.json, 0002.json, ... (the body as it came).</summary>
        [Route("/mail/api/SendMail")]
        private void SendMail(HttpListenerContext context, string path)
        {
            var auth = context.Request.Headers["Authorization"] ?? "";
            if (context.Request.HttpMethod != "POST" || path != "")
                Error(context, 404, "notFound", "Only POST api/SendMail is served");
            else if (!auth.StartsWith("Token ", StringComparison.OrdinalIgnoreCase) || auth.Substring(6).Trim() == "")
                Error(context, 401, "unauthorized", "Authorization: Token is missing");
            else
            {
                var body = ReadBody(context);
                JObject.Parse(body);
                Reply(context, 200, new { id = Path.GetFileNameWithoutExtension(SaveNumbered("mail", body)) });
            }
        }

        private static readonly string[] licensingCalls = { "api/Registration", "api/Trial", "api/register", "api/starttrial" };

        /// <summary>The 001 Registrations (base .../licensing/api/: Registration, Trial) and the 002 one
        /// (base .../licensing/: api/register, api/starttrial). Each request is kept in &lt;state&gt;/licensing/;
        /// the answer is a Models.Registration that is not active and whose "error" says why: always a refusal.</summary>
        [Route("/licensing/")]
        private void Licensing(HttpListenerContext context, string path)
        {
            var call = licensingCalls.FirstOrDefault(c => c == path.Trim('/'));
            if (context.Request.HttpMethod != "POST" || call == null)
            {
                Error(context, 404, "notFound", "Only POST " + string.Join(", ", licensingCalls) + " are served");
                return;
            }
            var body = ReadBody(context);
            SaveNumbered("licensing", new JObject { ["call"] = call, ["body"] = body }.ToString());
            JObject request = null;
            try { request = JObject.Parse(body); } catch (Exception) { }
            bool trial = call == "api/Trial" || call == "api/starttrial";
            Reply(context, 200, new
            {
                emailAddress = (string)request?["emailAddress"],
                serialNumber = (string)request?["serialNumber"],
                isActive = false,
                error = trial
                    ? "No trial can be started for this address."
                    : "This serial number can't be registered."
            });
        }
    }
}
