using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Contact = Microsoft.Graph.Contact;
using Message = Microsoft.Graph.Message;
using Newtonsoft.Json.Linq;
using Servers;
using Xunit;
using static IxviVex.Tests.GraphServer;

namespace IxviVex.Tests
{
    /// <summary>GraphAPI's Outlook calls (mail folders, messages, categories, contacts, batches), signed in through the
    /// sign-in stand-in, against the stand-in servers' mailbox file of <see cref="GraphServer.User"/>.</summary>
    [Collection("Servers")]
    public class GraphMailTests : IDisposable
    {
        private readonly string file = Path.Combine(TestFiles.NewFolder(), "mailbox", User + ".json");
        private readonly StandInServers servers;
        private JObject Mailbox => JObject.Parse(File.ReadAllText(file));

        public GraphMailTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, @"{
              ""mailFolders"": [ { ""id"": ""f-inbox"", ""displayName"": ""Inbox"", ""childFolders"": [
                                   { ""id"": ""f-projects"", ""displayName"": ""Projects"", ""childFolders"": [ { ""id"": ""f-acme"", ""displayName"": ""Acme"" } ] } ] },
                                 { ""id"": ""f-archive"", ""displayName"": ""Archive"" } ],
              ""messages"": [ { ""id"": ""m-3"", ""parentFolderId"": ""f-inbox"", ""receivedDateTime"": ""2024-01-15T08:00:00Z"" },
                              { ""id"": ""m-1"", ""parentFolderId"": ""f-inbox"", ""subject"": ""Order"", ""categories"": [ ""Red"" ],
                                ""receivedDateTime"": ""2024-03-01T09:00:00Z"", ""mime"": ""Subject: Order\r\n\r\nPlease ship"" },
                              { ""id"": ""m-old"", ""parentFolderId"": ""f-inbox"", ""receivedDateTime"": ""2023-12-01T08:00:00Z"" },
                              { ""id"": ""m-2"", ""parentFolderId"": ""f-inbox"", ""receivedDateTime"": ""2024-02-01T08:00:00Z"" },
                              { ""id"": ""m-4"", ""parentFolderId"": ""f-archive"", ""receivedDateTime"": ""2024-04-01T08:00:00Z"" } ],
              ""masterCategories"": [ { ""id"": ""cat-1"", ""displayName"": ""Act"", ""color"": ""preset7"" } ],
              ""contacts"": [ { ""id"": ""c-1"", ""displayName"": ""Ann"", ""lastModifiedDateTime"": ""2024-01-01T00:00:00Z"" },
                              { ""id"": ""c-2"", ""displayName"": ""Bob"", ""lastModifiedDateTime"": ""2024-02-01T00:00:00Z"" },
                              { ""id"": ""c-3"", ""displayName"": ""Cy"", ""lastModifiedDateTime"": ""2023-06-01T00:00:00Z"" } ] }");
            IxviVexConfiguration.MaxInboxRequests = 2;
            SignIn();
            servers = new StandInServers(Path.GetDirectoryName(Path.GetDirectoryName(file)), StandInServersTests.Port).Start();
        }

        public void Dispose()
        {
            servers.Dispose();
            IxviVexConfiguration.MaxInboxRequests = 25;
        }

        private static async Task<GraphAPI> SignedIn()
        {
            var api = new GraphAPI();
            Assert.True(await api.Authenticate(User));
            return api;
        }

        private static Contact NewContact(string name) => new Contact { AdditionalData = new Dictionary<string, object> { ["displayName"] = name } };

        [Fact]
        public async Task MailFoldersAreListedAndFoundByNameAndPath()
        {
            var api = await SignedIn();

            Assert.Equal(new[] { "Inbox", "Archive" }, (await api.Get_MailFolders()).Select(f => f.DisplayName));
            Assert.Equal("f-archive", (await api.Get_MailFolder("archive")).Id);
            Assert.Equal("f-acme", (await api.Get_MailSubFolder("Inbox/Projects/Acme")).Id);
        }

        [Fact]
        public async Task FolderMessagesArePagedNewestFirstSinceADateReadAsMimeRecategorisedAndMoved()
        {
            var api = await SignedIn();

            var first = await api.Get_MailMessages("f-inbox", receivedSince: new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero));
            var next = await api.Get_MailMessages("f-inbox", url: first.NextLink);
            Assert.Equal(new[] { "m-1", "m-2", "m-3" }, first.Value.Concat(next.Value).Select(m => m.Id));
            Assert.Null(next.NextLink);
            Assert.Equal("Subject: Order\r\n\r\nPlease ship", await api.Get_MailMessage_MIME("m-1"));
            await api.Update_MessagesCategory(new Message { Id = "m-1", Categories = new[] { "Red" } }, "Act", "Red");
            await api.Move_Message(new Message { Id = "m-1" }, "f-archive");

            var moved = Mailbox["messages"].Single(m => (string)m["id"] == "m-1");
            Assert.Equal(("f-archive", "Act"), ((string)moved["parentFolderId"], string.Join(",", moved["categories"])));
        }

        [Fact]
        public async Task OutlookCategoriesAreAddedOnlyWhenMissing()
        {
            var api = await SignedIn();

            Assert.True(await api.CheckOffice365Category("Archived", "preset4"));
            Assert.True(await api.AddActOutlookCategory("Act", "preset1"));
            Assert.True(await api.Add_OutlookCategory("Follow up", "Blue Category"));
            Assert.False(await api.Add_OutlookCategory("act", "Red Category"));

            Assert.Equal(new[] { "Act preset7", "Archived preset4", "Follow up preset7" }, Mailbox["masterCategories"].Select(c => $"{c["displayName"]} {c["color"]}"));
        }

        [Fact]
        public async Task OutlookCategoriesOfAnEmptyMailboxAreNotFound()
        {
            File.Delete(file);
            var api = await SignedIn();

            Assert.False(await api.CheckOffice365Category("Archived", "preset4"));
            Assert.False(await api.AddActOutlookCategory("Act", "preset1"));
        }

        [Fact]
        public async Task ContactsArePagedCreatedAndRemoved()
        {
            var api = await SignedIn();

            var first = await api.Get_Contacts();
            var next = await api.Get_Contacts(url: first.NextLink);
            Assert.Equal(new[] { "c-2", "c-1", "c-3" }, first.Value.Concat(next.Value).Select(c => c.Id));
            var created = await api.Create_Contact(NewContact("Dee"));
            Assert.True(await api.RemoveIndividualContactWithToken("c-1"));

            Assert.Equal(new[] { "c-2 Bob", "c-3 Cy", created.Id + " Dee" }, Mailbox["contacts"].Select(c => $"{c["id"]} {c["displayName"]}"));
        }

        [Fact]
        public async Task BatchRunsItsStepsAfterThoseTheyDependOn()
        {
            var api = await SignedIn();

            var batch = await api.SendBatchRequests(new BatchRequest { requests = new List<BatchStep> {
                api.NewBatchStep_CreateContact("1", NewContact("Dee"), dependsOn: "2"), api.NewBatchStep_DeleteContact("2", new Contact { Id = "c-1" }) } });

            Assert.Equal(new[] { "2 204", "1 201" }, batch.responses.Select(r => r.id + " " + r.status));
            Assert.Equal(new[] { "c-2", "c-3", batch.responses[1].body.Id }, Mailbox["contacts"].Select(c => (string)c["id"]));
        }

        [Fact]
        public async Task MailSubFolderThatDoesNotExistIsNull()
        {
            Assert.Null(await (await SignedIn()).Get_MailSubFolder("Inbox/Projects/Globex"));
        }
    }
}
