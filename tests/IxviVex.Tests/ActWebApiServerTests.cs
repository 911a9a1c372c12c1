using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxviVex.WebApi;
using Newtonsoft.Json.Linq;
using Servers;
using Xunit;

#pragma warning disable xUnit1031 // the client is called with .Result, as the archiver does

namespace IxviVex.Tests
{
    /// <summary>The jobs of ActWebApi beyond the archiver's, against the stand-in servers' Act! Web API on a free port:
    /// each answer is what the database file holds, and each change shows in the file afterwards.</summary>
    [Collection("Servers")]
    public sealed class ActWebApiServerTests : IDisposable
    {
        private readonly string state = TestFiles.NewFolder();
        private readonly StandInServers servers;
        private readonly ActWebApi api;

        /// <summary>The database "Demo": user Chris, contacts c-1 (Chris) to c-52 (Smith, edited in March from c-3 on).</summary>
        public ActWebApiServerTests()
        {
            Logging.SetFilename(Path.Combine(TestFiles.NewFolder(), "log.txt"));
            Logging.StartLogging();
            var contacts = Enumerable.Range(1, 52).Select(i => new JObject { ["id"] = "c-" + i, ["lastName"] = i == 1 ? "Huffman" : "Smith", ["edited"] = i < 3 ? "2024-01-10T10:00:00" : "2024-03-10T10:00:00" });
            Directory.CreateDirectory(Path.Combine(state, "actapi"));
            File.WriteAllText(Path.Combine(state, "actapi", "Demo.json"), new JObject
            {
                ["users"] = JArray.Parse("[ { 'username': 'Chris', 'password': 'secret', 'contactId': 'c-1' } ]"), ["contacts"] = new JArray(contacts),
                ["histories"] = JArray.Parse("[ { 'id': 'h-1', 'contacts': [ { 'id': 'c-1' } ] }, { 'id': 'h-2', 'contacts': [ { 'id': 'c-1' } ] }, { 'id': 'h-3', 'contacts': [ { 'id': 'c-2' } ] } ]"),
                ["groups"] = JArray.Parse("[ { 'id': 'g-1', 'name': 'VIP', 'edited': '2024-05-01T00:00:00', 'contacts': [ { 'id': 'c-1' }, { 'id': 'c-2' }, { 'id': 'c-3' } ] }, { 'id': 'g-2', 'name': 'Old', 'edited': '2023-05-01T00:00:00' } ]"),
                ["historyTypes"] = JArray.Parse("[ { 'id': 1, 'name': 'Library Document' }, { 'id': 2, 'name': 'Call Completed' } ]"),
                ["fields"] = JArray.Parse("[ { 'recordType': 'contacts', 'displayName': 'Status', 'picklist': { 'id': 'pl-1' } } ]"),
                ["picklists"] = JArray.Parse("[ { 'id': 'pl-1', 'name': 'Status', 'items': [ { 'value': 'Customer' }, { 'value': 'Prospect' } ] } ]"),
                ["customtables"] = JArray.Parse("[ { 'name': 'Orders', 'rows': [ { 'id': 'o-1', 'total': 50 }, { 'id': 'o-2', 'total': 150 } ] } ]"),
            }.ToString());
            servers = new StandInServers(state).Start();
            api = new ActWebApi(servers.BaseUrl + "actapi/api/", "Demo", "Chris", "secret");
            api.AuthoriseAsync().Wait();
        }

        public void Dispose() => servers.Dispose();

        private JObject Database => JObject.Parse(File.ReadAllText(Path.Combine(state, "actapi", "Demo.json")));

        private static List<string> Ids<T>(IEnumerable<T> records) => records.Select(r => (string)JObject.FromObject(r)["id"]).ToList();

        [Fact]
        public void ContactsAreListedByFilterAndPageCreatedAndDeleted()
        {
            Assert.Equal(52, api.GetContactsAsync("").Result.Count);
            Assert.Equal(Ids(Database["contacts"].Skip(2)), Ids(api.GetContactsAsync(new DateTime(2024, 3, 1)).Result));
            Assert.Equal(new[] { "c-1" }, Ids(api.GetContactsAsync("lastName eq 'Huffman'").Result));

            var ann = api.CreateContactAsync(new Contact { firstName = "Ann", lastName = "Lee" }).Result;
            Assert.Equal("Ann", (string)Database["contacts"].Single(c => (string)c["id"] == ann.id)["firstName"]);
            Assert.True(api.DeleteContactAsync("c-2").Result);
            Assert.DoesNotContain("c-2", Ids(Database["contacts"]));
        }

        [Fact]
        public void GroupsAreSearchedAndListTheirContactsPaged()
        {
            Assert.Equal(new[] { "g-1", "g-2" }, Ids(api.GetGroupsAsync((DateTime?)null).Result));
            Assert.Equal(new[] { "g-1" }, Ids(api.GetGroupsAsync(new DateTime(2024, 1, 1)).Result));
            Assert.Equal(new[] { "c-2" }, Ids(api.GetGroupContactsAsync("g-1", "lastName eq 'Smith'", "id", 0, 1).Result));
            Assert.Equal(new[] { "c-3" }, Ids(api.GetGroupContactsAsync("g-1", new DateTime(2024, 3, 1)).Result));
            Assert.Equal(new[] { "c-1", "c-2", "c-3" }, Ids(api.GetGroupContactsAsync("g-1", null, "id").Result));
        }

        [Fact]
        public void HistoriesAreCreatedWithTheirTypeAndGetAnUploadedAttachment()
        {
            Assert.Equal(new[] { "Library Document", "Call Completed" }, api.GetHistoryTypesAsync().Result.Select(t => t.name));
            var call = api.GetHistoryTypeAsync("Call Completed").Result;
            var history = api.CreateHistoryAsync(new History { regarding = "Quote", historyTypeID = call.id, contacts = new List<LinkedRecord> { new LinkedRecord { id = "c-1" } } }, true).Result;
            var file = Path.Combine(TestFiles.NewFolder(), "quote.pdf");
            File.WriteAllBytes(file, new byte[] { 0x25, 0x50, 0x44, 0x46, 0, 0xff, 13, 10, 0x2d, 0x2d });

            Assert.Equal("quote.pdf", api.CreateHistoryAttachmentAsync(history, file).Result.displayName);
            var saved = Database["histories"].Single(h => (string)h["id"] == history.id);
            Assert.Equal(("Quote", 2), ((string)saved["regarding"], (int)saved["historyTypeID"]));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(state, (string)saved["attachment"]["fileName"])));
        }

        [Fact]
        public void FieldsGiveTheirDropDownAndCustomTablesTheirRows()
        {
            Assert.Equal("pl-1", api.GetFieldAsync("contacts", "Status").Result.picklist.id);
            Assert.Equal(new[] { "Customer", "Prospect" }, api.GetDropDownAsync("contacts", "Status").Result.items.Select(i => i.value));
            Assert.Equal(new[] { "o-1", "o-2" }, Ids(api.GetEntityAsync<JObject>("Orders", null).Result));
            Assert.Equal(new[] { "o-2" }, Ids(api.GetEntityAsync<JObject>("Orders", "total gt 100").Result));
            Assert.StartsWith("Entity name cannot be null", Assert.Throws<AggregateException>(() => api.GetEntityAsync<JObject>(" ", null).Result).InnerException.Message);
        }

        [Fact]
        public void AllOfAContactsHistoriesArriveOnePageAtATime()
        {
            Assert.Equal(new[] { "h-1", "h-2" }, Ids(api.GetContactHistoriesAsync("c-1", "", 1).Result));
            Assert.Equal(new[] { "h-1", "h-2" }, Ids(api.GetAllTaskHistoriesAsync("c-1", 1, null).Result));
        }
    }
}
