// Stand-in for the Act! Web API that IxviVex.ActWebApi calls (actWebApiUrl = http://127.0.0.1:<port>/actapi/api/):
// authorise, my record, users, contact and history lists, document/activity/note searches, new contacts and
// histories, contact deletion, groups and their contacts, history types, attachment download, upload and delete,
// fields, pick lists, custom tables, record GET/PATCH/PUT. A database is the file <state>/actapi/<database name>.json,
// read on each request and written back after each change; a record's attachment is a real file named by its
// attachment.fileName.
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
        private string ActFolder => Path.Combine(StateFolder, "actapi");

        /// <summary>Bearer tokens handed out by authorise, and the database and user each opens (kept while the server runs).</summary>
        private readonly Dictionary<string, (string Database, string User)> actTokens = new Dictionary<string, (string, string)>();

        /// <summary>The record type in a path or attachment filter, and the database's collection that holds it
        /// (documents are histories that have an attachment).</summary>
        private static readonly Dictionary<string, string> actCollections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "history", "histories" }, { "documents", "histories" }, { "activities", "activities" }, { "notes", "notes" }, { "contacts", "contacts" }
        };

        /// <summary>A contact's searches, and the collection each searches.</summary>
        private static readonly Dictionary<string, string> actSearches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "documentsearch", "histories" }, { "activitysearch", "activities" }, { "notesearch", "notes" }
        };

        /// <summary>POST authorise (no token), then with "Authorization: Bearer {token}": GET myrecord, users,
        /// contacts, history, contacts/{id}/history, contacts/{id}/documentsearch|activitysearch|notesearch (an empty
        /// id: all contacts), notes/ and contacts/{id}/notes/ (paged by nextpage.fetchrows and nextpage.skip),
        /// attachments/?$filter=((objecttypecode eq '{type}') and (objectid eq '{id}')),
        /// DELETE attachments/({type})({id}), GET/PATCH/PUT {type}/{id}; POST contacts and history (a new record),
        /// DELETE contacts({id}); POST groups/search/advanced and historytypes/search/advanced, GET historytypes,
        /// groups('{id}')/contacts ($first, $skip) and groups/{id}/contacts/selected (pageSize, startIndex, filter,
        /// select); POST attachments/CreateHistoryAttachment?HistoryId={id}; GET fields/{display name}/{record type},
        /// picklists/{id}, customtables/{name}[/{filter}].</summary>
        [Route("/actapi/")]
        private void ActApi(HttpListenerContext context, string path)
        {
            path = Regex.Replace(path.TrimStart('/'), "^api/", "", RegexOptions.IgnoreCase);
            string method = context.Request.HttpMethod, auth = context.Request.Headers["Authorization"] ?? "";
            if (method == "POST" && path.Equals("authorise", StringComparison.OrdinalIgnoreCase))
            {
                ActAuthorise(context);
                return;
            }
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !actTokens.TryGetValue(auth.Substring(7).Trim(), out var logon))
            {
                Reply(context, 401, new { message = "Authorization has been denied for this request." });
                return;
            }
            var database = logon.Database;
            var db = JObject.Parse(File.ReadAllText(ActDatabaseFile(database)));
            var query = context.Request.QueryString;
            var parts = path.Split('/');
            try
            {
                if (method == "GET" && path.Equals("myrecord", StringComparison.OrdinalIgnoreCase))
                {
                    var contactId = (string)ActRecords(db, "users").FirstOrDefault(u => string.Equals((string)u["username"], logon.User, StringComparison.OrdinalIgnoreCase))?["contactId"];
                    var contact = ActFind(db, "contacts", contactId);
                    if (contact == null) Reply(context, 404, new { message = $"No contact {contactId} for this user." });
                    else Reply(context, 200, contact);
                }
                else if (method == "GET" && path.Equals("users", StringComparison.OrdinalIgnoreCase))
                    Reply(context, 200, ActRecords(db, "users").Select(u => new JObject(u.Properties().Where(p => p.Name != "password"))).ToList());
                else if (method == "GET" && (path.Equals("history", StringComparison.OrdinalIgnoreCase) || path.Equals("contacts", StringComparison.OrdinalIgnoreCase)
                    || (parts.Length == 3 && parts[0].Equals("contacts", StringComparison.OrdinalIgnoreCase) && parts[2].Equals("history", StringComparison.OrdinalIgnoreCase))))
                {
                    var found = ActSearch(db, actCollections[parts[parts.Length - 1]], parts.Length == 3 ? parts[1] : "", query);
                    Reply(context, 200, ActPage(found, query, int.Parse(query["$skip"] ?? "0")));
                }
                else if (method == "POST" && Regex.IsMatch(path, "^(contacts|history)$", RegexOptions.IgnoreCase))
                {
                    var record = JObject.Parse(ReadBody(context));
                    record["id"] = Guid.NewGuid().ToString();
                    (db[actCollections[path]] as JArray ?? (JArray)(db[actCollections[path]] = new JArray())).Add(record);
                    ActSave(database, db);
                    Reply(context, 201, record);
                }
                else if (method == "DELETE" && Regex.Match(path, @"^contacts\(([^)]*)\)$", RegexOptions.IgnoreCase) is var deleted && deleted.Success)
                {
                    var contact = ActFind(db, "contacts", deleted.Groups[1].Value);
                    if (contact == null)
                        Reply(context, 404, new { message = $"No contact {deleted.Groups[1].Value}." });
                    else
                    {
                        contact.Remove();
                        ActSave(database, db);
                        Reply(context, 204, null);
                    }
                }
                else if (method == "POST" && Regex.IsMatch(path, "^(groups|historytypes)/search/advanced$", RegexOptions.IgnoreCase))
                {
                    var found = ActAdvancedSearch(db, parts[0].Equals("groups", StringComparison.OrdinalIgnoreCase) ? "groups" : "historyTypes", ReadBody(context));
                    Reply(context, 200, new JObject { ["_embedded"] = new JObject { ["items"] = new JArray(found) } });
                }
                else if (method == "GET" && path.Equals("historytypes", StringComparison.OrdinalIgnoreCase))
                    Reply(context, 200, new JObject { ["historyTypes"] = new JArray(ActRecords(db, "historyTypes")) });
                else if (method == "GET" && Regex.Match(path, @"^groups(\('([^']*)'\)/contacts|/([^/]*)/contacts/selected)$", RegexOptions.IgnoreCase) is var inGroup && inGroup.Success)
                    ActGroupContacts(context, db, inGroup.Groups[3].Success, inGroup.Groups[3].Success ? inGroup.Groups[3].Value : inGroup.Groups[2].Value);
                else if (method == "POST" && path.Equals("attachments/CreateHistoryAttachment", StringComparison.OrdinalIgnoreCase))
                    ActUpload(context, db, database, query["HistoryId"]);
                else if (method == "GET" && Regex.IsMatch(path, "^(contacts/[^/]*/)?notes/?$", RegexOptions.IgnoreCase))
                {
                    var found = ActSearch(db, "notes", parts.Length > 2 ? parts[1] : "", query);
                    int rows = int.Parse(query["nextpage.fetchrows"] ?? "0");
                    Reply(context, 200, ActPage(found, query, int.Parse(query["nextpage.skip"] ?? "0")).Take(rows > 0 ? rows : int.MaxValue).ToList());
                }
                else if (method == "GET" && parts.Length == 3 && parts[0].Equals("contacts", StringComparison.OrdinalIgnoreCase) && actSearches.ContainsKey(parts[2]))
                {
                    var found = ActSearch(db, actSearches[parts[2]], parts[1], query);
                    if (parts[2].Equals("documentsearch", StringComparison.OrdinalIgnoreCase)) found = found.Where(h => h["attachment"] is JObject).ToList();
                    int top = int.Parse(query["$top"] ?? "0"), skip = top * int.Parse(query["page"] ?? "0");
                    Reply(context, 200, new JObject { ["_embedded"] = new JObject { ["items"] = new JArray(ActPage(found, query, skip)) } });
                }
                else if (parts[0].Equals("attachments", StringComparison.OrdinalIgnoreCase))
                    ActAttachment(context, db, database, method, parts.Length > 1 ? parts[1] : "");
                else if (method == "GET" && parts.Length == 3 && parts[0].Equals("fields", StringComparison.OrdinalIgnoreCase))
                    Reply(context, 200, ActRecords(db, "fields").Where(f => string.Equals((string)f["displayName"], parts[1], StringComparison.OrdinalIgnoreCase)
                        && string.Equals((string)f["recordType"], parts[2], StringComparison.OrdinalIgnoreCase)).ToList());
                else if (method == "GET" && parts.Length == 2 && parts[0].Equals("picklists", StringComparison.OrdinalIgnoreCase))
                {
                    var pickList = ActFind(db, "picklists", parts[1]);
                    Reply(context, pickList == null ? 404 : 200, pickList ?? (object)new { message = $"No pick list {parts[1]}." });
                }
                else if (method == "GET" && Regex.Match(path, "^customtables/([^/]+)/?(.*)$", RegexOptions.IgnoreCase) is var table && table.Success)
                {
                    var rows = ActRecords(db, "customtables").FirstOrDefault(t => string.Equals((string)t["name"], table.Groups[1].Value, StringComparison.OrdinalIgnoreCase))?["rows"] as JArray;
                    if (rows == null) Reply(context, 404, new { message = $"No custom table {table.Groups[1].Value}." });
                    else Reply(context, 200, rows.OfType<JObject>().Where(r => ActMatches(r, table.Groups[2].Value)).ToList());
                }
                else if (parts.Length == 2 && actCollections.ContainsKey(parts[0]) && (method == "GET" || method == "PATCH" || method == "PUT"))
                {
                    var record = ActFind(db, actCollections[parts[0]], parts[1]);
                    if (record == null)
                        Reply(context, 404, new { message = $"No {parts[0]} record {parts[1]}." });
                    else
                    {
                        if (method != "GET")
                        {
                            var changes = JObject.Parse(ReadBody(context));
                            changes.Remove("id");
                            record.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                            ActSave(database, db);
                        }
                        Reply(context, 200, record);
                    }
                }
                else
                    Reply(context, 404, new { message = $"No stand-in serves {method} {path}." });
            }
            catch (FormatException ex)
            {
                Reply(context, 400, new { message = "The query specified in the URI is not valid. " + ex.Message });
            }
        }

        /// <summary>{"ActDatabaseName","ActUserName","ActPassword"}: the database file must exist and hold the user
        /// (login case-insensitive) with that password; the answer is {"token": ...}.</summary>
        private void ActAuthorise(HttpListenerContext context)
        {
            var login = JObject.Parse(ReadBody(context));
            string database = (string)login["ActDatabaseName"] ?? "", user = (string)login["ActUserName"] ?? "", password = (string)login["ActPassword"] ?? "";
            var file = database.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && database.Trim('.') != "" ? ActDatabaseFile(database) : null;
            var db = file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
            var account = db == null ? null : ActRecords(db, "users")
                .FirstOrDefault(u => string.Equals((string)u["username"], user, StringComparison.OrdinalIgnoreCase) && ((string)u["password"] ?? "") == password);
            if (account == null)
            {
                Reply(context, 401, new { message = "The database name, user name or password is not valid." });
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            actTokens[token] = (database, user);
            Reply(context, 200, new { token });
        }

        /// <summary>GET ?$filter=((objecttypecode eq '{type}') and (objectid eq '{id}')): the bytes of the record's
        /// attachment file; DELETE ({type})({id}): the record loses its attachment (the file stays on disk).
        /// An activity is found by its id or its seriesID.</summary>
        private void ActAttachment(HttpListenerContext context, JObject db, string database, string method, string rest)
        {
            var m = method == "GET" ? Regex.Match(context.Request.QueryString["$filter"] ?? "", @"objecttypecode eq '([^']*)'\)? and \(?objectid eq '([^']*)'")
                : method == "DELETE" ? Regex.Match(rest, @"^\(([^)]*)\)\(([^)]*)\)$") : Match.Empty;
            string type = m.Groups[1].Value, id = m.Groups[2].Value;
            var record = m.Success && actCollections.TryGetValue(type, out var collection) ? ActFind(db, collection, id) : null;
            var attachment = record?["attachment"] as JObject;
            var file = attachment == null ? null : Path.Combine(StateFolder, (string)attachment["fileName"] ?? "");
            if (attachment == null || (method == "GET" && !File.Exists(file)))
                Reply(context, 404, new { message = $"No attachment for {type} {id}." });
            else if (method == "GET")
            {
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = new FileInfo(file).Length;
                using (var stream = File.OpenRead(file)) stream.CopyTo(context.Response.OutputStream);
            }
            else
            {
                record.Remove("attachment");
                ActSave(database, db);
                Reply(context, 204, null);
            }
        }

        /// <summary>POST attachments/CreateHistoryAttachment?HistoryId={id}, multipart with the file: keeps it as
        /// attachments/{id}/{file name} in the state folder, makes it the history's attachment and answers
        /// {"id","attachment"}.</summary>
        private void ActUpload(HttpListenerContext context, JObject db, string database, string historyId)
        {
            var latin1 = Encoding.GetEncoding(28591);   // one character per byte: the file's bytes survive the text search
            string body, boundary = Regex.Match(context.Request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            using (var reader = new StreamReader(context.Request.InputStream, latin1)) body = reader.ReadToEnd();
            var part = Regex.Match(body, "filename=\"?([^\";\r\n]+)[^\r\n]*\r\n(?:[^\r\n]+\r\n)*\r\n(.*?)\r\n--" + Regex.Escape(boundary), RegexOptions.Singleline);
            var history = ActFind(db, "histories", historyId);
            if (history == null || !part.Success)
            {
                Reply(context, 404, new { message = $"No history {historyId}, or no file." });
                return;
            }
            string name = part.Groups[1].Value.Split('/', '\\').Last(), fileName = $"attachments/{historyId}/{name}";
            var bytes = latin1.GetBytes(part.Groups[2].Value);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(StateFolder, fileName)));
            File.WriteAllBytes(Path.Combine(StateFolder, fileName), bytes);
            history["attachment"] = new JObject { ["fileName"] = fileName, ["displayName"] = name, ["fileSize"] = bytes.Length };
            ActSave(database, db);
            Reply(context, 201, new JObject { ["id"] = historyId, ["attachment"] = history["attachment"] });
        }

        /// <summary>GET groups('{id}')/contacts ($filter, $select, $first, $skip: a JSON array) or
        /// groups/{id}/contacts/selected (filter, select, pageSize, startIndex: {"items":[...]}): the group's contacts,
        /// those listed in its "contacts".</summary>
        private static void ActGroupContacts(HttpListenerContext context, JObject db, bool selected, string groupId)
        {
            var query = context.Request.QueryString;
            var paging = new NameValueCollection { ["$filter"] = query[selected ? "filter" : "$filter"], ["$select"] = query[selected ? "select" : "$select"], ["$top"] = query[selected ? "pageSize" : "$first"] };
            var group = ActFind(db, "groups", groupId);
            if (group == null)
            {
                Reply(context, 404, new { message = $"No group {groupId}." });
                return;
            }
            var page = ActPage(ActSearch(db, "contacts", "", paging).Where(c => ActLinks(group, (string)c["id"])).ToList(), paging, int.Parse(query[selected ? "startIndex" : "$skip"] ?? "0"));
            Reply(context, 200, selected ? new JObject { ["items"] = new JArray(page) } : (object)page);
        }

        /// <summary>The records that meet every criterion of a search/advanced body: a list of objects whose properties
        /// are "field": value (equal) or "field op {0}": value; "sortBy" is not a criterion.</summary>
        private static List<JObject> ActAdvancedSearch(JObject db, string collection, string body)
        {
            var clauses = JArray.Parse(body).OfType<JObject>().SelectMany(c => c.Properties()).Where(p => p.Name != "sortBy").Select(p =>
                string.Format(p.Name.Contains("{0}") ? p.Name : p.Name + " eq {0}", p.Value.Type == JTokenType.Date ? ((DateTime)p.Value).ToString("s") : (string)p.Value));
            return ActRecords(db, collection).Where(r => ActMatches(r, string.Join(" and ", clauses))).ToList();
        }

        private string ActDatabaseFile(string database) => Path.Combine(ActFolder, database + ".json");

        private void ActSave(string database, JObject db) => File.WriteAllText(ActDatabaseFile(database), db.ToString(Formatting.Indented));

        private static IEnumerable<JObject> ActRecords(JObject db, string collection) => (db[collection] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        private static JObject ActFind(JObject db, string collection, string id) => id == null ? null : ActRecords(db, collection).FirstOrDefault(r =>
            string.Equals((string)r["id"], id, StringComparison.OrdinalIgnoreCase) || (collection == "activities" && string.Equals((string)r["seriesID"], id, StringComparison.OrdinalIgnoreCase)));

        /// <summary>The records linked to the contact (all when <paramref name="contactId"/> is empty) that match $filter, as stored.</summary>
        private static List<JObject> ActSearch(JObject db, string collection, string contactId, NameValueCollection query)
        {
            return ActRecords(db, collection)
                .Where(r => contactId == "" || ActLinks(r, contactId))
                .Where(r => ActMatches(r, query["$filter"])).ToList();
        }

        /// <summary>Whether the record's "contacts" ([{"id":...}]) list the contact.</summary>
        private static bool ActLinks(JObject record, string contactId) =>
            (record["contacts"] as JArray)?.Any(c => string.Equals((string)c["id"], contactId, StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>$top records from <paramref name="skip"/> on (all when there is no $top), with the $select fields only.</summary>
        private static List<JObject> ActPage(List<JObject> found, NameValueCollection query, int skip)
        {
            int top = int.Parse(query["$top"] ?? "0");
            var select = (query["$select"] ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
            return found.Skip(skip).Take(top > 0 ? top : int.MaxValue)
                .Select(r => select.Count == 0 ? r : new JObject(r.Properties().Where(p => select.Contains(p.Name, StringComparer.OrdinalIgnoreCase))))
                .ToList();
        }

        /// <summary>$filter (<see cref="FilterMatches"/>); a date is written as the client's DateTime.ToString()
        /// (current culture, or the invariant one).</summary>
        private static bool ActMatches(JObject record, string filter)
            => FilterMatches(filter, (field, literal) => ActCompare(record.GetValue(field, StringComparison.OrdinalIgnoreCase), literal));

        /// <summary>The field's value against a literal: as dates when the field is a date, as numbers when it is
        /// a number, else as text (case-insensitive); null when the field is missing or null.</summary>
        private static int? ActCompare(JToken value, string literal)
        {
            if (value == null || value.Type == JTokenType.Null) return null;
            if (value.Type == JTokenType.Date)
            {
                if (!DateTime.TryParse(literal, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date)
                    && !DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    throw new FormatException($"'{literal}' is not a date.");
                return ((DateTime)value).CompareTo(date);
            }
            if ((value.Type == JTokenType.Integer || value.Type == JTokenType.Float) && decimal.TryParse(literal, NumberStyles.Any, CultureInfo.InvariantCulture, out var number))
                return ((decimal)value).CompareTo(number);
            return string.Compare(value.ToString(), literal, StringComparison.OrdinalIgnoreCase);
        }
    }
}
