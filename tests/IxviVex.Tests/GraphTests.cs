using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxviVex.DocArchive;
using Xunit;
using static IxviVex.Tests.GraphServer;

namespace IxviVex.Tests
{
    /// <summary>The Graph jobs (GraphAPI, DocumentArchive, DocumentArchiveMSGraph) against a local Graph listener.</summary>
    [Collection("Logging")]
    public class GraphTests
    {
        private static string Session(int number) => $@"{{""uploadUrl"":""{Root}/upload/{number}"",""nextExpectedRanges"":[""0-""]}}";
        private const string Item = @"{""id"":""item-1"",""name"":""report 1.pdf"",""webUrl"":""https://contoso.sharepoint.com/Attachments/report%201.pdf""}";

        public GraphTests() => SignIn();

        private static string NewFile(string name, int length, out byte[] content)
        {
            var path = Path.Combine(TestFiles.NewFolder(), name);
            content = new byte[length];
            new Random(length).NextBytes(content);
            File.WriteAllBytes(path, content);
            return path;
        }

        private static long Append(MemoryStream received, byte[] slice)
        {
            received.Write(slice, 0, slice.Length);
            return received.Length;
        }

        [Fact]
        public async Task SiteIsFoundByItsUrlAndItsDrivesListed()
        {
            using (var graph = new GraphServer(r =>
                r.Path == "/graph/v1.0/sites/contoso.sharepoint.com:/sites/Team" ? Reply(200, @"{""id"":""site-1"",""name"":""Team""}")
                : r.Path == "/graph/v1.0/sites/site-1/drives" ? Reply(200, @"{""value"":[{""id"":""d1"",""name"":""Documents"",""description"":""Team files""}]}")
                : Reply(404)))
            {
                var drives = await new DocumentArchiveMSGraph(User, "saved-token").GetMyDrives("contoso.sharepoint.com/sites/Team");

                Assert.Equal(new[] { "Documents (Team files)" }, drives);
                Assert.Equal(2, graph.Requests.Count);
            }
        }

        [Fact]
        public async Task FileIsUploadedInSlicesWithConflictRenameAndCheckedIn()
        {
            var source = NewFile("report.pdf", 320 * 1024 * 50 + 1000, out var content);
            var received = new MemoryStream();
            using (var graph = new GraphServer(r =>
                r.Path.EndsWith(":/microsoft.graph.createUploadSession") ? Reply(200, Session(1))
                : r.Method == "PUT" ? (Append(received, r.Body) < content.Length
                    ? Reply(202, $@"{{""nextExpectedRanges"":[""{received.Length}-""]}}") : Reply(201, Item))
                : Reply(r.Path.EndsWith("/microsoft.graph.checkin") ? 204 : 404)))
            {
                var item = await new DocumentArchive(User, "saved-token", true).UploadFile(source, "Attachments/report.pdf", "site-1", "Archived");

                Assert.Equal("report 1.pdf", item.Name);
                Assert.True(content.SequenceEqual(received.ToArray()));
                Assert.Equal(new[] {
                    "POST /graph/v1.0/sites/site-1/drive/root:/Attachments/report.pdf:/microsoft.graph.createUploadSession Bearer cached-access-token bytes",
                    "PUT /upload/1  bytes 0-16383999/16385000", "PUT /upload/1  bytes 16384000-16384999/16385000",
                    "POST /graph/v1.0/sites/site-1/drive/items/item-1/microsoft.graph.checkin Bearer cached-access-token bytes" },
                    graph.Requests.Select(r => $"{r.Method} {r.Path} {r.Authorization} bytes{r.ContentRange?.Substring(5)}"));
                Assert.Contains(@"""@microsoft.graph.conflictBehavior"":""rename""", graph.Requests[0].Text);
                Assert.Equal(@"{""comment"":""Archived""}", graph.Requests[3].Text);
            }
        }

        [Fact]
        public async Task SavedTokenIsRenewedFromTheSignedInAccount()
        {
            using (var graph = new GraphServer(r => Reply(200, @"{""id"":""site-1""}")))
            {
                var api = new GraphAPI();
                Assert.True(await api.Authenticate(User, "saved-token", false, false));
                await api.Get_Site("contoso.sharepoint.com/sites/Team");
                // an account that MSAL holds no token for keeps the token it was given
                var other = new GraphAPI();
                Assert.True(await other.Authenticate("nobody@contoso.example", "saved-token", false, false));
                await other.Get_Site("contoso.sharepoint.com/sites/Team");

                Assert.Equal(new[] { "Bearer " + CachedToken, "Bearer saved-token" }, graph.Requests.Select(r => r.Authorization));
                Assert.True(await api.GetTokenSilent(User, true, null));
                Assert.Equal(Path.GetDirectoryName(typeof(GraphAPI).Assembly.Location), Path.GetDirectoryName(TokenCacheHelper.CacheFilePath));
            }
        }

        [Fact]
        public async Task SiteAddressIsHostColonPath()
        {
            using (var graph = new GraphServer(r => Reply(200, @"{""id"":""site-1""}")))
            {
                var api = new GraphAPI();
                await api.Authenticate(User, "saved-token", false, false);

                Assert.Equal("site-1", (await api.Get_Site("contoso.sharepoint.com/sites/Team/Projects")).Id);
                await Assert.ThrowsAsync<Exception>(() => api.Get_Site("contoso.sharepoint.com"));
                Assert.Equal("/graph/v1.0/sites/contoso.sharepoint.com:/sites/Team/Projects", graph.Requests.Single().Path);
            }
        }

        [Fact]
        public async Task FailedSliceIsResumedFromTheRangesTheSessionStillExpects()
        {
            var source = NewFile("report.pdf", 320 * 1024 * 50 + 1000, out var content);
            var received = new MemoryStream();
            bool failed = false;
            using (var graph = new GraphServer(r =>
                r.Method == "POST" ? Reply(200, Session(1))
                : r.Method == "GET" ? Reply(200, $@"{{""nextExpectedRanges"":[""{received.Length}-""]}}")
                : received.Length > 0 && !failed && (failed = true) ? Reply(500, @"{""error"":{""code"":""serviceNotAvailable"",""message"":""Try later""}}")
                : Append(received, r.Body) < content.Length ? Reply(202, "{}") : Reply(201, Item)))
            {
                var item = await new DocumentArchive(User, "saved-token", false).UploadFile(source, "report.pdf", "site-1", null);

                Assert.Equal("item-1", item.Id);
                Assert.True(content.SequenceEqual(received.ToArray()));
                Assert.Equal(new[] { "POST", "PUT", "PUT", "GET", "PUT" }, graph.Requests.Select(r => r.Method));
            }
        }

        [Fact]
        public async Task InvalidNameIsUploadedUnderATimeStampAndAMissingCheckoutIsTolerated()
        {
            var source = NewFile("notes.txt", 10, out _);
            int sessions = 0;
            using (var graph = new GraphServer(r =>
                r.Path.EndsWith("createUploadSession") ? Reply(200, Session(++sessions))
                : r.Path == "/upload/1" ? Reply(400, @"{""error"":{""code"":""invalidRequest"",""message"":""The resource name not valid""}}")
                : r.Path == "/upload/2" ? Reply(201, Item)
                : Reply(400, @"{""error"":{""code"":""activeCheckoutNotFound"",""message"":""The file is not checked out""}}")))
            {
                var item = await new DocumentArchive(User, "saved-token", true).UploadFile(source, "Attachments/notes.txt", "site-1", "Archived");

                Assert.Equal("item-1", item.Id);
                Assert.Matches(@"^/graph/v1.0/sites/site-1/drive/root:/Attachments/notes_\d{6}_\d{6}.txt:/microsoft.graph.createUploadSession$", graph.Requests[2].Path);
                Assert.EndsWith("/microsoft.graph.checkin", graph.Requests.Last().Path);
            }
        }
    }
}
