using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxviVex.WebApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

#pragma warning disable xUnit1031 // the archiver calls the client with .Result, as these tests do

namespace IxviVex.Tests
{
    /// <summary>The jobs of ActWebApi that the archiver's Web API backend (ActApi) uses, against a local listener.</summary>
    public class ActWebApiTests
    {
        // The archiver logs from its start; so do these tests.
        public ActWebApiTests()
        {
            Logging.SetFilename(System.IO.Path.Combine(TestFiles.NewFolder(), "log.txt"));
            Logging.StartLogging();
        }

        /// <summary>A small Act! Web API on a free port of 127.0.0.1 (paths without the "/api/" root).</summary>
        private sealed class Listener : TestListener
        {
            public readonly string Url;

            public Listener(Func<Request, (int, string)> handler) : base(Root(out var url), "/api/", handler) { Url = url; }

            private static string Root(out string url)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
                probe.Stop();
                url = root + "/api/";
                return root;
            }
        }

        /// <summary>The token service: each authorisation hands out the next token.</summary>
        private static (int, string) Token(TestListener.Request call, ref int issued) =>
            (200, new JObject { { "token", "token" + ++issued } }.ToString());

        private static ActWebApi Client(Listener server) => new ActWebApi(server.Url, "ActDemo", "Chris", "s3cret");

        private static string Page<T>(IEnumerable<T> records, TestListener.Request call, int page) =>
            JsonConvert.SerializeObject(records.Skip(page * int.Parse(call.Query["$top"])).Take(int.Parse(call.Query["$top"])));

        [Fact]
        public void AuthoriseOnceAndReuseTheTokenUntilItExpires()
        {
            var issued = 0;
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued) : (404, "")))
            {
                var api = Client(server);
                Assert.Equal("token1", api.AuthoriseAsync().Result);
                Assert.Equal("token1", api.AuthoriseAsync().Result);
                var login = JObject.Parse(server.Made("POST").Single().Text);
                Assert.Equal(("ActDemo", "Chris", "s3cret"), ((string)login["ActDatabaseName"], (string)login["ActUserName"], (string)login["ActPassword"]));

                api.BearerTokenExpiry = DateTime.Now;
                Assert.Equal("token2", api.AuthoriseAsync().Result);
                Assert.Equal(2, server.Made("POST").Count);
            }
        }

        [Fact]
        public void AuthoriseGivesNoTokenWhenTheLogonIsRefused()
        {
            using (var server = new Listener(c => (401, "Authorization has been denied for this request.")))
                Assert.Equal("", Client(server).AuthoriseAsync().Result);
        }

        [Fact]
        public void TrialModeReadsTheCurrentUsersContact()
        {
            var issued = 0;
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued)
                : c.Path == "myrecord" && c.Authorization == "Bearer token1" ? (200, "{\"id\":\"C-me\",\"fullName\":\"Chris Huffman\"}") : (401, "")))
            {
                var api = Client(server);
                api.AuthoriseAsync().Wait();
                Assert.Equal("C-me", api.GetMyRecordAsync().Result.id);
            }
        }

        [Fact]
        public void PageThroughAContactsHistoriesDocumentsAndActivities()
        {
            var issued = 0;
            var attachment = new Attachment { fileName = "quote.pdf" };
            var histories = Enumerable.Range(1, 3).Select(i => new History { id = "H" + i, attachment = attachment }).ToList();
            var activities = Enumerable.Range(1, 3).Select(i => new Activity { id = "A" + i, seriesID = "S" + i, attachment = attachment }).ToList();
            string Search<T>(List<T> records, TestListener.Request c) => $"{{\"_embedded\":{{\"items\":{Page(records, c, int.Parse(c.Query["page"]))}}}}}";
            using (var server = new Listener(c =>
                c.Path == "authorise" ? Token(c, ref issued)
                : c.Path == "contacts/C-me/history" ? (200, Page(histories, c, int.Parse(c.Query["$skip"]) / int.Parse(c.Query["$top"])))
                : c.Path == "contacts/C-me/documentsearch" ? (200, Search(histories, c))
                : c.Path == "contacts/C-me/activitysearch" ? (200, Search(activities, c)) : (404, "")))
            {
                var api = Client(server);
                const string filter = "created gt 01/02/2024 10:00:00 and startTime lt 01/08/2024 09:00:00";
                List<string> All<T>(Func<int, List<T>> page, Func<T, string> id)
                {
                    var all = new List<string>();
                    List<T> records;
                    var pageNo = 0;
                    do { records = page(pageNo++); all.AddRange(records.Select(id)); } while (records.Count == 2);
                    return all;
                }

                Assert.Equal(new[] { "H1", "H2", "H3" }, All(p => api.GetContactHistoriesSinglePageAsync("C-me", filter, orderBy: null, select: null, pageSize: 2, requestPage: p, retryCount: null).Result, h => h.id));
                Assert.Equal(new[] { "H1", "H2", "H3" }, All(p => api.GetContactDocumentSinglePageAsync("C-me", filter, orderBy: null, select: null, pageSize: 2, requestPage: p).Result, h => h.id));
                Assert.Equal(new[] { "S1", "S2", "S3" }, All(p => api.GetContactActivitiesSinglePageAsync("C-me", filter, orderBy: null, select: null, pageSize: 2, requestPage: p).Result, a => a.seriesID));

                var gets = server.Made("GET");
                Assert.Equal(6, gets.Count);
                Assert.All(gets, g => Assert.Equal((filter, "Bearer token1"), (g.Query["$filter"], g.Authorization)));
                Assert.All(gets.Where(g => g.Path.EndsWith("search")), g => Assert.Equal("attachment", g.Query["$expand"]));
                Assert.Single(server.Made("POST"));
            }
        }

        [Fact]
        public void DownloadAnAttachmentToAFile()
        {
            var issued = 0;
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued)
                : c.Path == "attachments/" && c.Query["$filter"] == "((objecttypecode eq 'history') and (objectid eq 'H1'))" ? (200, "%PDF quote") : (404, "")))
            {
                var file = Path.Combine(TestFiles.NewFolder(), "quote.pdf");
                Assert.Equal(file, Client(server).GetAttachmentAsync("history", "H1", file).Result);
                Assert.Equal("%PDF quote", File.ReadAllText(file));
            }

            // A logon that the server keeps refusing ends the download after one renewal.
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued) : (401, "")))
            {
                var download = Client(server).GetAttachmentAsync("history", "H1", Path.Combine(TestFiles.NewFolder(), "quote.pdf"));
                Assert.True(download.Wait(TimeSpan.FromSeconds(30)));
                Assert.Null(download.Result);
            }
        }

        [Fact]
        public void PatchARecordAndPutADocument()
        {
            var issued = 0;
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued) : (c.Path.StartsWith("history/") ? 200 : 404, "")))
            {
                var api = Client(server);
                var link = "<a href=\"https://drive.example/quote.pdf\">quote.pdf</a>";
                Assert.True(api.PatchRecordAsync("history", "H1", new History { id = "H1", details = link, historyTypeID = 5 }, true).Result);
                Assert.True(api.PutRecordAsync("history", "H2", new History { id = "H2", details = "https://drive.example/a.doc", regarding = "a.doc" }, true).Result);
                Assert.False(api.PutRecordAsync("documents", "D9", new History { id = "D9" }, true).Result);

                var patch = server.Made("PATCH").Single();
                Assert.Equal(("history/H1", "Bearer token1"), (patch.Path, patch.Authorization));
                Assert.Equal(new JObject { { "id", "H1" }, { "details", link }, { "historyTypeID", 5 } }.ToString(), JObject.Parse(patch.Text).ToString());
                Assert.Equal("a.doc", (string)JObject.Parse(server.Made("PUT").First().Text)["regarding"]);
            }
        }

        [Fact]
        public void DeleteAnAttachment()
        {
            var issued = 0;
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued) : (c.Path == "attachments/(history)(H1)" ? 204 : 404, "")))
            {
                var api = Client(server);
                Assert.True(api.DeleteAttachmentAsync("history", "H1", 0).Result);
                Assert.False(api.DeleteAttachmentAsync("history", "H2", 0).Result);
                Assert.Equal("Bearer token1", server.Made("DELETE").First().Authorization);
            }
        }

        [Fact]
        public void AnExpiredTokenIsRenewedAndTheCallRetried()
        {
            var issued = 0;
            var refused = new HashSet<string>();
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued)
                : refused.Add(c.Path) ? (401, "")
                : c.Path == "history" ? (200, "[{\"id\":\"H1\"}]") : (204, "")))
            {
                var api = Client(server);
                Assert.Equal("H1", api.GetContactHistoriesSinglePageAsync(null, null, null, null, 250, 0, null).Result.Single().id);
                Assert.True(api.DeleteAttachmentAsync("history", "H1", 0).Result);
                Assert.Equal(3, server.Made("POST").Count);
                Assert.Equal("0", server.Made("GET").Last().Query["$skip"]);
            }
        }

        [Fact]
        public void HistoriesEndWithNothingFoundAndAFailedSearchGivesAnEmptyPage()
        {
            var issued = 0;
            using (var server = new Listener(c => c.Path == "authorise" ? Token(c, ref issued) : (c.Path == "history" ? 404 : 500, "{\"message\":\"failed\"}")))
            {
                var api = Client(server);
                Assert.Null(api.GetContactHistoriesSinglePageAsync(null, null, null, null, 250, 1, null).Result);
                Assert.Empty(api.GetContactDocumentSinglePageAsync(null, null, null, null, 250, 0).Result);
                Assert.Equal("250", server.Made("GET").First().Query["$skip"]);
                Assert.Equal("contacts//documentsearch", server.Made("GET").Last().Path);
            }
        }
    }
}
