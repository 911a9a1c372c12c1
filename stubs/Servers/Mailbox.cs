// Stand-in for Microsoft Graph v1.0's Outlook mailbox, for me/ and users/{id}/: the mail folders, messages, master
// categories and contacts that GraphAPI calls, and $batch over them. A user's mailbox is the file
// <state>/mailbox/<user>.json ("me" for me/), read on each request and written back after each change:
// {"mailFolders":[{"id","displayName","childFolders":[...]}], "messages":[{"id","parentFolderId","subject",
// "categories","receivedDateTime","mime"}], "masterCategories":[{"id","displayName","color"}], "contacts":[{"id",...}]}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class StandInServers
    {
        /// <summary>The first segments, after me/ or users/{id}/, that <see cref="Mailbox"/> serves.</summary>
        private static readonly string[] MailboxSegments = { "mailfolders", "messages", "outlook", "contacts", "$batch" };

        /// <summary>GET mailFolders, mailFolders/{id}/childFolders, mailFolders/{id}/messages[/delta] ($filter,
        /// $orderby, $top, $skip, $select; paged by @odata.nextLink), messages/{id}/$value (the MIME text);
        /// PATCH messages/{id} (its categories); POST messages/{id}/move; GET/POST outlook/masterCategories
        /// (409 for a name that exists); GET/POST contacts, DELETE contacts/{id}; POST $batch.</summary>
        private void Mailbox(HttpListenerContext context)
        {
            var (status, body) = MailboxCall(context.Request.HttpMethod, context.Request.Url, ReadBody(context));
            if (!(body is string mime))
            {
                Reply(context, status, body);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(mime);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>One request to a mailbox route (a request of its own or a step of a batch): its status and body
        /// (JSON, or the MIME text as a string).</summary>
        private (int Status, object Body) MailboxCall(string method, Uri url, string body)
        {
            var m = Regex.Match(Uri.UnescapeDataString(url.AbsolutePath), @"^/graph/v1\.0/(?:me|users/([^/]+))/(.+?)/?$", RegexOptions.IgnoreCase);
            if (!m.Success) return GraphFault(400, "BadRequest", "Invalid request URL " + url);
            string user = m.Groups[1].Success ? m.Groups[1].Value : "me", path = m.Groups[2].Value;
            var query = new NameValueCollection();
            foreach (var pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2)))
                query.Add(Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
            bool Is(string verb, string pattern) => method == verb && Regex.IsMatch(path, "^" + pattern + "$", RegexOptions.IgnoreCase);
            if (Is("POST", @"\$batch"))
                return MailboxBatch(url, body);

            var file = Path.Combine(StateFolder, "mailbox", user + ".json");
            var box = File.Exists(file) ? ParseMailJson(File.ReadAllText(file)) : new JObject();
            (int, object) Saved(int status, object result)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, box.ToString());
                return (status, result);
            }
            var id = Regex.Match(path, "^(?:mailFolders|messages|contacts)/([^/]+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var folder = AllFolders(box["mailFolders"]).FirstOrDefault(f => (string)f["id"] == id);
            var message = MailItems(box, "messages").FirstOrDefault(x => (string)x["id"] == id);
            var notFound = GraphFault(404, "ErrorItemNotFound", "The specified object was not found in the store.");

            if (Is("GET", "mailFolders"))
                return (200, MailPage(Folders(box["mailFolders"]).Select(FolderJson), query, url));
            if (Is("GET", "mailFolders/[^/]+/childFolders"))
                return folder == null ? notFound : (200, MailPage(Folders(folder["childFolders"]).Select(FolderJson), query, url));
            if (Is("GET", "mailFolders/[^/]+/messages(/delta)?"))
                return folder == null ? notFound : (200, MailPage(MailItems(box, "messages").Where(x => (string)x["parentFolderId"] == (string)folder["id"]).Select(MessageJson), query, url));
            if (Is("GET", @"messages/[^/]+/\$value"))
                return message == null ? notFound : (200, (string)message["mime"] ?? "");
            if (Is("PATCH", "messages/[^/]+"))
            {
                if (message == null) return notFound;
                if (ParseMailJson(body)["categories"] is JArray categories) message["categories"] = categories;
                return Saved(200, MessageJson(message));
            }
            if (Is("POST", "messages/[^/]+/move"))
            {
                var destination = (string)ParseMailJson(body).GetValue("destinationId", StringComparison.OrdinalIgnoreCase);
                if (message == null || !AllFolders(box["mailFolders"]).Any(f => (string)f["id"] == destination)) return notFound;
                message["parentFolderId"] = destination;
                return Saved(201, MessageJson(message));
            }
            if (Is("GET", "outlook/masterCategories"))
                return (200, MailPage(MailItems(box, "masterCategories"), query, url));
            if (Is("POST", "outlook/masterCategories"))
            {
                var category = ParseMailJson(body);
                if (MailItems(box, "masterCategories").Any(c => string.Equals((string)c["displayName"], (string)category["displayName"], StringComparison.OrdinalIgnoreCase)))
                    return GraphFault(409, "Conflict", $"A category named '{category["displayName"]}' already exists.");
                return Saved(201, MailAdd(box, "masterCategories", category));
            }
            if (Is("GET", "contacts"))
                return (200, MailPage(MailItems(box, "contacts"), query, url));
            if (Is("POST", "contacts"))
            {
                var contact = ParseMailJson(body);
                contact["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                return Saved(201, MailAdd(box, "contacts", contact));
            }
            if (Is("DELETE", "contacts/[^/]+"))
            {
                var contact = MailItems(box, "contacts").FirstOrDefault(c => (string)c["id"] == id);
                if (contact == null) return notFound;
                contact.Remove();
                return Saved(204, null);
            }
            return GraphFault(400, "BadRequest", $"{method} {path} is not served.");
        }

        /// <summary>Runs each step of the batch through <see cref="MailboxCall"/>, a step after those it dependsOn
        /// (424 when one of them failed), its url taken relative to the batch's address.</summary>
        private (int, object) MailboxBatch(Uri url, string body)
        {
            var pending = ParseMailJson(body)["requests"]?.OfType<JObject>().ToList() ?? new List<JObject>();
            var statuses = new Dictionary<string, int>();
            var responses = new List<object>();
            while (pending.Count > 0)
            {
                var step = pending.FirstOrDefault(s => (s["dependsOn"] as JArray ?? new JArray()).All(d => statuses.ContainsKey((string)d)));
                if (step == null) return GraphFault(400, "BadRequest", "A step depends on a step that is not in the batch.");
                pending.Remove(step);
                var (status, result) = (step["dependsOn"] as JArray ?? new JArray()).Any(d => statuses[(string)d] >= 400)
                    ? GraphFault(424, "FailedDependency", "A step that this one depends on failed.")
                    : MailboxCall((string)step["method"], new Uri(url, (string)step["url"]), step["body"] is JObject stepBody ? stepBody.ToString() : "");
                statuses[(string)step["id"]] = status;
                responses.Add(new { id = (string)step["id"], status, body = result });
            }
            return (200, new { responses });
        }

        /// <summary>Items that match $filter, ordered by $orderby ("field [asc|desc]"), $top of them from $skip on,
        /// with the $select fields (and id), "@odata.context" (the base address, $metadata#, the path asked for) as
        /// Graph's lists carry it, and "@odata.nextLink" while more follow.</summary>
        private static JObject MailPage(IEnumerable<JObject> items, NameValueCollection query, Uri url)
        {
            var found = items.Where(i => FilterMatches(query["$filter"], (field, value) => MailCompare((string)i.GetValue(field, StringComparison.OrdinalIgnoreCase), value))).ToList();
            var order = (query["$orderby"] ?? "").Split(' ');
            if (order[0] != "")
                found.Sort((a, b) => MailCompare((string)a.GetValue(order[0], StringComparison.OrdinalIgnoreCase), (string)b.GetValue(order[0], StringComparison.OrdinalIgnoreCase))
                    * (order.Last().Equals("desc", StringComparison.OrdinalIgnoreCase) ? -1 : 1));
            int skip = int.Parse(query["$skip"] ?? "0"), top = int.Parse(query["$top"] ?? "0");
            var select = query["$select"]?.Split(',');
            var asked = url.GetLeftPart(UriPartial.Path);
            int graphBase = asked.IndexOf("/v1.0/", StringComparison.OrdinalIgnoreCase) + "/v1.0/".Length;
            var page = new JObject
            {
                ["@odata.context"] = asked.Substring(0, graphBase) + "$metadata#" + asked.Substring(graphBase),
                ["value"] = new JArray(found.Skip(skip).Take(top > 0 ? top : int.MaxValue)
                    .Select(i => select == null ? i : new JObject(i.Properties().Where(p => p.Name == "id" || select.Contains(p.Name, StringComparer.OrdinalIgnoreCase)))))
            };
            if (top > 0 && skip + top < found.Count)
            {
                var rest = Regex.Replace(url.Query.TrimStart('?'), @"(^|&)\$skip=\d+", "").TrimStart('&');
                page["@odata.nextLink"] = url.GetLeftPart(UriPartial.Path) + "?" + rest + (rest == "" ? "" : "&") + "$skip=" + (skip + top);
            }
            return page;
        }

        /// <summary>Two values as points in time when both are dates (UTC unless they say otherwise), else as text (case-insensitive).</summary>
        private static int MailCompare(string a, string b)
            => DateTimeOffset.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var x)
                && DateTimeOffset.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var y)
                ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);

        // The mailbox's JSON: dates stay the text they are written as.

        private static JObject ParseMailJson(string json)
            => string.IsNullOrWhiteSpace(json) ? new JObject() : JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        private static JArray MailArray(JObject box, string name) => box[name] as JArray ?? (JArray)(box[name] = new JArray());

        private static IEnumerable<JObject> MailItems(JObject box, string name) => MailArray(box, name).OfType<JObject>();

        /// <summary>Adds the item under a new id, without its null fields or an id it came with.</summary>
        private static JObject MailAdd(JObject box, string name, JObject item)
        {
            foreach (var empty in item.Properties().Where(p => p.Value.Type == JTokenType.Null || p.Name == "id").ToList()) empty.Remove();
            item.AddFirst(new JProperty("id", Guid.NewGuid().ToString("N")));
            MailArray(box, name).Add(item);
            return item;
        }

        private static IEnumerable<JObject> Folders(JToken folders) => (folders as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        private static IEnumerable<JObject> AllFolders(JToken folders) => Folders(folders).SelectMany(f => new[] { f }.Concat(AllFolders(f["childFolders"])));

        private static JObject FolderJson(JObject folder)
        {
            var json = (JObject)folder.DeepClone();
            json.Remove("childFolders");
            json["childFolderCount"] = Folders(folder["childFolders"]).Count();
            return json;
        }

        private static JObject MessageJson(JObject message)
        {
            var json = (JObject)message.DeepClone();
            json.Remove("mime");
            return json;
        }

        private static (int, object) GraphFault(int status, string code, string message) => (status, new { error = new { code, message } });
    }
}
