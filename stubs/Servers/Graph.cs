// Stand-in for Microsoft Graph v1.0: the site, drive and upload endpoints that GraphAPI, DocumentArchive
// and the Graph client stand-in call. A drive is the folder <state>/graph/<drive id> ("me" for me/drive,
// "<host>,<site path with , for />" for a site's drive); uploads pass through <state>/uploads/.
using System;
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
        private string GraphFolder => Path.Combine(StateFolder, "graph");
        private string UploadsFolder => Path.Combine(StateFolder, "uploads");

        /// <summary>me, users/{id}, sites (list), sites/{host}:{path}[:], sites/{id}, .../drives, .../drive/...,
        /// drives/{id}/...; "me/" and "users/{id}/" before "sites" are passed over. Needs a bearer token (any).</summary>
        [Route("/graph/v1.0/")]
        private void Graph(HttpListenerContext context, string path)
        {
            var auth = context.Request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || auth.Substring(7).Trim() == "")
            {
                Error(context, 401, "InvalidAuthenticationToken", "Access token is empty.");
                return;
            }
            path = path.TrimStart('/');
            string user = null;
            var m = Regex.Match(path, "^(me|users/[^/]+)(/|$)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                user = m.Groups[1].Value.ToLowerInvariant() == "me" ? "me" : m.Groups[1].Value.Substring(6);
                path = path.Substring(m.Length);
            }
            var segments = path.Split(new[] { '/' }, 2);
            string first = segments[0].ToLowerInvariant(), rest = segments.Length > 1 ? segments[1] : "";
            if (first == "sites")
                Sites(context, path.Substring(5).TrimStart('/'));
            else if (user != null && path == "")
                Reply(context, 200, new { id = user, displayName = user, mail = user == "me" ? null : user, userPrincipalName = user == "me" ? null : user });
            else if (user != null && first == "drives" && rest == "")
                Reply(context, 200, new { value = new[] { DriveJson(user) } });
            else if (user != null && first == "drive")
                DriveItems(context, user, rest);
            else if (user != null && MailboxSegments.Contains(first))
                Mailbox(context);   // Mailbox.cs
            else if (first == "drives" && rest != "")
                DriveItems(context, rest.Split('/')[0], rest.Contains("/") ? rest.Substring(rest.IndexOf('/') + 1) : "");
            else
                Error(context, 400, "BadRequest", $"Resource not found for the segment '{segments[0]}'.");
        }

        private void Sites(HttpListenerContext context, string path)
        {
            if (path == "")
            {
                var sites = Directory.Exists(GraphFolder) ? Directory.GetDirectories(GraphFolder).Select(Path.GetFileName).Where(d => d.Contains(",")) : new string[0];
                Reply(context, 200, new { value = sites.Select(SiteJson).ToArray() });
                return;
            }
            // sites/{host}:{path}[:][/rest] or sites/{id}[/rest]
            string siteId, rest;
            int colon = path.IndexOf(':'), slash = path.IndexOf('/');
            if (colon >= 0 && (slash < 0 || colon < slash))
            {
                var sitePath = path.Substring(colon + 1);
                int end = sitePath.IndexOf(':');
                rest = end < 0 ? "" : sitePath.Substring(end + 1).Trim('/');
                sitePath = (end < 0 ? sitePath : sitePath.Substring(0, end)).Trim('/');
                siteId = path.Substring(0, colon) + (sitePath == "" ? "" : "," + sitePath.Replace('/', ','));
            }
            else
            {
                siteId = slash < 0 ? path : path.Substring(0, slash);
                rest = slash < 0 ? "" : path.Substring(slash + 1);
            }
            Directory.CreateDirectory(Path.Combine(GraphFolder, siteId));   // a site is there once asked for
            if (rest == "")
                Reply(context, 200, SiteJson(siteId));
            else if (rest.ToLowerInvariant() == "drives")
                Reply(context, 200, new { value = new[] { DriveJson(siteId) } });
            else if (rest.ToLowerInvariant() == "drive" || rest.StartsWith("drive/", StringComparison.OrdinalIgnoreCase))
                DriveItems(context, siteId, rest.Substring(5).TrimStart('/'));
            else
                Error(context, 400, "BadRequest", $"Resource not found for the segment '{rest.Split('/')[0]}'.");
        }

        /// <summary>"" (the drive), root, root:/{path}[:], items/{id}, each optionally followed by
        /// /createUploadSession or /checkin (with or without "microsoft.graph.").</summary>
        private void DriveItems(HttpListenerContext context, string drive, string path)
        {
            string itemPath, action;
            if (path == "")
            {
                Reply(context, 200, DriveJson(drive));
                return;
            }
            if (path.StartsWith("root:", StringComparison.OrdinalIgnoreCase))
            {
                var rest = path.Substring(5);
                int end = rest.IndexOf(':');
                itemPath = end < 0 ? rest : rest.Substring(0, end);
                action = end < 0 ? "" : rest.Substring(end + 1);
            }
            else if (path.Equals("root", StringComparison.OrdinalIgnoreCase) || path.StartsWith("root/", StringComparison.OrdinalIgnoreCase))
            {
                itemPath = "";
                action = path.Substring(4);
            }
            else if (path.StartsWith("items/", StringComparison.OrdinalIgnoreCase))
            {
                var parts = path.Split(new[] { '/' }, 3);
                itemPath = ItemPath(parts[1]);
                action = parts.Length > 2 ? parts[2] : "";
            }
            else
            {
                Error(context, 400, "BadRequest", $"Resource not found for the segment '{path.Split('/')[0]}'.");
                return;
            }
            itemPath = itemPath?.Trim('/');
            action = Regex.Replace(action.Trim('/'), "^microsoft\\.graph\\.", "", RegexOptions.IgnoreCase).ToLowerInvariant();
            if (itemPath == null || itemPath.Split('/').Contains(".."))
                Error(context, 400, "invalidRequest", "Invalid item id or path.");
            else if (action == "" && context.Request.HttpMethod == "GET")
            {
                if (ItemExists(drive, itemPath)) Reply(context, 200, ItemJson(drive, itemPath));
                else Error(context, 404, "itemNotFound", "The resource could not be found.");
            }
            else if (action == "createuploadsession" && context.Request.HttpMethod == "POST")
                CreateUploadSession(context, drive, itemPath);
            else if (action == "checkin" && context.Request.HttpMethod == "POST")
            {
                if (!ItemExists(drive, itemPath))
                {
                    Error(context, 404, "itemNotFound", "The resource could not be found.");
                    return;
                }
                var comment = (string)JObject.Parse(ReadBody(context) is var b && b != "" ? b : "{}")["comment"];
                File.AppendAllText(Path.Combine(StateFolder, "graph-checkins.log"), $"{drive}/{itemPath}\t{comment}\n");
                Reply(context, 204, null);
            }
            else
                Error(context, 400, "BadRequest", $"{context.Request.HttpMethod} {action} is not served.");
        }

        private class UploadState
        {
            public string Drive, Path, ConflictBehavior;
            public DateTime Expiration;
        }

        private void CreateUploadSession(HttpListenerContext context, string drive, string itemPath)
        {
            var body = ReadBody(context);
            var behavior = ((string)(body == "" ? null : JObject.Parse(body)["item"]?["@microsoft.graph.conflictBehavior"]) ?? "replace").ToLowerInvariant();
            if (itemPath == "")
                Error(context, 400, "invalidRequest", "An upload needs an item path.");
            else if (Directory.Exists(LocalPath(drive, itemPath)) || (behavior == "fail" && File.Exists(LocalPath(drive, itemPath))))
                Error(context, 409, "nameAlreadyExists", "The specified item name already exists.");
            else
            {
                var id = Guid.NewGuid().ToString("N");
                var state = new UploadState { Drive = drive, Path = itemPath, ConflictBehavior = behavior, Expiration = DateTime.UtcNow.AddDays(1) };
                Directory.CreateDirectory(UploadsFolder);
                File.WriteAllText(Path.Combine(UploadsFolder, id + ".json"), JsonConvert.SerializeObject(state));
                File.WriteAllBytes(Path.Combine(UploadsFolder, id + ".part"), new byte[0]);
                Reply(context, 200, new { uploadUrl = BaseUrl + "graph-upload/" + id, expirationDateTime = state.Expiration, nextExpectedRanges = new[] { "0-" } });
            }
        }

        /// <summary>An upload session's URL (no token needed): PUT a slice with Content-Range "bytes a-b/total"
        /// (202 with nextExpectedRanges, then 201/200 with the DriveItem once complete), GET its status, DELETE it.</summary>
        [Route("/graph-upload/")]
        private void Upload(HttpListenerContext context, string id)
        {
            string stateFile = Path.Combine(UploadsFolder, id + ".json"), part = Path.Combine(UploadsFolder, id + ".part");
            if (id.Contains("/") || id.Contains("..") || !File.Exists(stateFile))
            {
                Error(context, 404, "itemNotFound", "The upload session was not found.");
                return;
            }
            var state = JsonConvert.DeserializeObject<UploadState>(File.ReadAllText(stateFile));
            long received = new FileInfo(part).Length;
            var status = new { expirationDateTime = state.Expiration, nextExpectedRanges = new[] { received + "-" } };
            if (context.Request.HttpMethod == "GET")
            {
                Reply(context, 200, status);
                return;
            }
            if (context.Request.HttpMethod == "DELETE")
            {
                File.Delete(stateFile);
                File.Delete(part);
                Reply(context, 204, null);
                return;
            }
            var range = Regex.Match(context.Request.Headers["Content-Range"] ?? "", @"^bytes (\d+)-(\d+)/(\d+)$");
            if (context.Request.HttpMethod != "PUT" || !range.Success)
            {
                Error(context, 400, "invalidRequest", "PUT a slice with Content-Range: bytes a-b/total.");
                return;
            }
            long from = long.Parse(range.Groups[1].Value), to = long.Parse(range.Groups[2].Value), total = long.Parse(range.Groups[3].Value);
            if (from != received || to < from || to >= total)
            {
                Error(context, 416, "invalidRange", $"The fragment {from}-{to}/{total} does not start at the next expected byte {received}.");
                return;
            }
            var slice = new MemoryStream();
            context.Request.InputStream.CopyTo(slice);
            if (slice.Length != to - from + 1)
            {
                Error(context, 400, "invalidRange", $"The fragment holds {slice.Length} bytes, its Content-Range says {to - from + 1}.");
                return;
            }
            using (var file = new FileStream(part, FileMode.Append)) slice.WriteTo(file);
            if (to + 1 < total)
            {
                Reply(context, 202, new { expirationDateTime = state.Expiration, nextExpectedRanges = new[] { (to + 1) + "-" } });
                return;
            }
            var itemPath = state.Path;
            bool exists = File.Exists(LocalPath(state.Drive, itemPath));
            if (exists && state.ConflictBehavior == "fail")
            {
                Error(context, 409, "nameAlreadyExists", "The specified item name already exists.");
                return;
            }
            if (exists && state.ConflictBehavior == "rename")
            {
                string folder = Path.GetDirectoryName(itemPath), name = Path.GetFileNameWithoutExtension(itemPath), ext = Path.GetExtension(itemPath);
                for (int n = 1; File.Exists(LocalPath(state.Drive, itemPath)); n++)
                    itemPath = (folder == "" ? "" : folder + "/") + $"{name} {n}{ext}";
                exists = false;
            }
            var local = LocalPath(state.Drive, itemPath);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            if (exists) File.Delete(local);
            File.Move(part, local);
            File.Delete(stateFile);
            Reply(context, exists ? 200 : 201, ItemJson(state.Drive, itemPath));
        }

        /// <summary>The webUrl of an item: its file (GET or HEAD), no token needed.</summary>
        [Route("/graph-files/")]
        private void GraphFiles(HttpListenerContext context, string path)
        {
            var local = Path.Combine(GraphFolder, path);
            if (path.Split('/').Contains("..") || !File.Exists(local))
            {
                Reply(context, Directory.Exists(local) ? 200 : 404, null);
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = new FileInfo(local).Length;
            if (context.Request.HttpMethod != "HEAD")
                using (var file = File.OpenRead(local)) file.CopyTo(context.Response.OutputStream);
        }

        // Drives, sites and items as Graph's JSON.

        private string LocalPath(string drive, string itemPath) => Path.Combine(GraphFolder, drive, itemPath);

        private bool ItemExists(string drive, string itemPath)
            => File.Exists(LocalPath(drive, itemPath)) || Directory.Exists(LocalPath(drive, itemPath)) || itemPath == "";

        private static string ItemId(string itemPath)
            => itemPath == "" ? "root" : Convert.ToBase64String(Encoding.UTF8.GetBytes(itemPath)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static string ItemPath(string itemId)
        {
            if (itemId.Equals("root", StringComparison.OrdinalIgnoreCase)) return "";
            var b64 = itemId.Replace('-', '+').Replace('_', '/');
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '='))); }
            catch (FormatException) { return null; }
        }

        private string FilesUrl(string drive, string itemPath)
            => BaseUrl + "graph-files/" + string.Join("/", new[] { drive }.Concat(itemPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).Select(Uri.EscapeDataString));

        private object SiteJson(string siteId)
        {
            var name = siteId.Split(',').Last();
            return new { id = siteId, name, displayName = name, webUrl = FilesUrl(siteId, ""), siteCollection = new { hostname = siteId.Split(',')[0] } };
        }

        private object DriveJson(string drive)
        {
            bool site = drive != "me" && !drive.Contains("@");
            return new { id = drive, name = site ? "Documents" : "OneDrive", description = "", driveType = site ? "documentLibrary" : "business", webUrl = FilesUrl(drive, "") };
        }

        private object ItemJson(string drive, string itemPath)
        {
            var local = LocalPath(drive, itemPath);
            bool isFile = File.Exists(local);
            FileSystemInfo info = isFile ? new FileInfo(local) : new DirectoryInfo(local);
            var parent = itemPath.Contains("/") ? itemPath.Substring(0, itemPath.LastIndexOf('/')) : "";
            return new
            {
                id = ItemId(itemPath),
                name = itemPath == "" ? "root" : itemPath.Split('/').Last(),
                webUrl = FilesUrl(drive, itemPath),
                size = isFile ? ((FileInfo)info).Length : 0,
                createdDateTime = info.Exists ? info.CreationTimeUtc : DateTime.UtcNow,
                lastModifiedDateTime = info.Exists ? info.LastWriteTimeUtc : DateTime.UtcNow,
                parentReference = itemPath == "" ? null : new { driveId = drive, id = ItemId(parent), path = "/drive/root:" + (parent == "" ? "" : "/" + parent) },
                file = isFile ? new { } : null,
                folder = isFile ? null : new { childCount = info.Exists ? ((DirectoryInfo)info).GetFileSystemInfos().Length : 0 }
            };
        }
    }
}
