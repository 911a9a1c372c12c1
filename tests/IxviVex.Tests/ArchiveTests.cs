using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using IxviVex.DocArchive;
using Newtonsoft.Json.Linq;
using Servers;
using Xunit;

// Archive's Main, GraphTests' listener and the stand-in servers share the log, the working folder and port 18091.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviVex.Tests
{
    /// <summary>Archive.exe's start (LeadCaptureScheduledTask.Main) on a settings file, against the stand-in servers,
    /// signed in through the sign-in stand-in. Unregistered, so each run is a trial run: the user's own records.</summary>
    [Collection("Servers")]
    public class ArchiveTests
    {
        private readonly string state = TestFiles.NewFolder(), run = TestFiles.NewFolder();
        private string Drive(string path) => Path.Combine(state, "graph", "contoso.example,sites,Team", "Act Attachments", path);

        public ArchiveTests() => GraphServer.SignIn();

        private Settings NewSettings() => new Settings
        {
            useSQL = false, sharepointUrl = "contoso.example/sites/Team", destinationFolder = "Act Attachments", supportEmail = "support@example.com",
            userAccount = new UserCredentials { emailAddress = GraphServer.User, accessToken = GraphServer.CachedToken },
        };

        /// <summary>Runs Main on the settings in the folder <see cref="run"/> (its log and last-date files), with the servers up.</summary>
        private void Archive(Settings settings)
        {
            string file = Path.Combine(run, "settings.json"), cwd = Environment.CurrentDirectory;
            settings.Save(file);
            Environment.CurrentDirectory = run;
            try
            {
                using (new StandInServers(state, StandInServersTests.Port).Start())
                    ((Task)Type.GetType("IxviVex.LeadCaptureScheduledTask, Archive").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                        .Invoke(null, new object[] { new[] { file } })).Wait();
            }
            finally { Environment.CurrentDirectory = cwd; }
        }

        [Fact]
        public void SdkBackendMovesTheUsersAttachmentsIntoYearFolders()
        {
            var database = ActTestDatabase.Create();
            var db = JObject.Parse(File.ReadAllText(database));
            ((JArray)db["Histories"][0]["Links"]["Contact"]).Add(ActTestDatabase.ChrisContact.ToString());   // the quote is the user's own record too
            File.WriteAllText(database, db.ToString());
            var settings = NewSettings();
            (settings.actDatabase, settings.actUsername, settings.actPassword) = (database, "Chris", Settings.SavePassword("secret"));

            Archive(settings);

            Assert.Equal("%PDF quote", File.ReadAllText(Drive("2024/quote.pdf")));
            var quote = JObject.Parse(File.ReadAllText(database))["Histories"][0];
            Assert.EndsWith("/Act%20Attachments/2024/quote.pdf", (string)quote["Details"]);
            Assert.False(quote["Attachment"]?.HasValues ?? false);
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(database), "Attachments", "quote.pdf")));
        }

        /// <summary>The Act! Web API database "Demo" (user Chris, contact c-1) with these records, and settings for it.</summary>
        private Settings WebApi(string histories, string activities = "")
        {
            Directory.CreateDirectory(Path.Combine(state, "actapi"));
            File.WriteAllText(Path.Combine(state, "contract.pdf"), "%PDF contract");
            File.WriteAllText(Path.Combine(state, "agenda.txt"), "agenda");
            File.WriteAllText(Path.Combine(state, "actapi", "Demo.json"), $@"{{ ""users"": [ {{ ""username"": ""Chris"", ""password"": ""secret"", ""contactId"": ""c-1"" }} ],
                ""contacts"": [ {{ ""id"": ""c-1"" }} ], ""histories"": [ {histories} ], ""activities"": [ {activities} ] }}");
            var settings = NewSettings();
            (settings.useActWebApi, settings.actWebApiUrl, settings.actDatabase, settings.actUsername, settings.actPassword)
                = (true, $"http://127.0.0.1:{StandInServersTests.Port}/actapi/api/", "Demo", "Chris", Settings.SavePassword("secret"));
            return settings;
        }

        private JToken WebApiRecords(string type) => JObject.Parse(File.ReadAllText(Path.Combine(state, "actapi", "Demo.json")))[type];

        [Fact]
        public void WebApiBackendMovesTheUsersAttachmentsAndKeepsTheDateOfTheLastOneMoved()
        {
            // h-2 has no start time: the history pass stops there, and keeps h-1's create date for the next run;
            // h-3 is another contact's record, which a trial run leaves alone
            Archive(WebApi(@"{ ""id"": ""h-1"", ""details"": ""Signed"", ""startTime"": ""2024-02-01T10:00:00"", ""created"": ""2024-02-01T10:05:00"", ""contacts"": [ { ""id"": ""c-1"" } ], ""attachment"": { ""fileName"": ""contract.pdf"" } },
                { ""id"": ""h-2"", ""created"": ""2024-02-02T10:00:00"", ""contacts"": [ { ""id"": ""c-1"" } ], ""attachment"": { ""fileName"": ""missing.pdf"" } },
                { ""id"": ""h-3"", ""startTime"": ""2024-02-01T10:00:00"", ""contacts"": [ { ""id"": ""c-2"" } ], ""attachment"": { ""fileName"": ""contract.pdf"" } }",
                @"{ ""id"": ""a-1"", ""seriesID"": ""s-1"", ""startTime"": ""2023-03-01T09:00:00"", ""contacts"": [ { ""id"": ""c-1"" } ], ""attachment"": { ""fileName"": ""agenda.txt"" } }"));

            Assert.Equal("%PDF contract", File.ReadAllText(Drive("2024/contract.pdf")));
            Assert.Equal("agenda", File.ReadAllText(Drive("2023/agenda.txt")));
            JToken histories = WebApiRecords("histories"), activity = WebApiRecords("activities")[0];
            Assert.Matches("^<p><a href=\"[^\"]*/Act%20Attachments/2024/contract.pdf\".*</p>Signed$", (string)histories[0]["details"]);
            Assert.Contains("/Act%20Attachments/2023/agenda.txt", (string)activity["details"]);
            Assert.Null(histories[0]["attachment"] ?? activity["attachment"]);
            Assert.NotNull(histories[2]["attachment"]);
            Assert.Equal(new DateTime(2024, 2, 1, 10, 5, 0), DateTime.Parse(File.ReadAllText(Path.Combine(run, "history-lastRecordCreateTime.txt"))));
        }

        [Fact]
        public void FirstRunMovesOnlyAttachmentsOlderThanTheCutOff()
        {
            var settings = WebApi($@"{{ ""id"": ""h-1"", ""startTime"": ""2024-02-01T10:00:00"", ""created"": ""2024-02-01T10:05:00"", ""contacts"": [ {{ ""id"": ""c-1"" }} ], ""attachment"": {{ ""fileName"": ""contract.pdf"" }} }},
                {{ ""id"": ""h-2"", ""startTime"": ""{DateTime.Today:s}"", ""created"": ""{DateTime.Today:s}"", ""contacts"": [ {{ ""id"": ""c-1"" }} ], ""attachment"": {{ ""fileName"": ""agenda.txt"" }} }}");
            settings.processAfter = "1 month";

            Archive(settings);

            var histories = WebApiRecords("histories");
            Assert.Null(histories[0]["attachment"]);
            Assert.NotNull(histories[1]["attachment"]);
        }

        [Fact]
        public void EmptyWebApiUrlStopsTheRunAndMailsTheLog()
        {
            var settings = NewSettings();
            settings.useActWebApi = true;

            Archive(settings);

            var mail = JObject.Parse(File.ReadAllText(Path.Combine(state, "mail", "0001.json")));
            Assert.Equal("support@example.com", (string)mail["To"]);
            Assert.Contains("Error: Missing Act! Web API Url in the Settings File.", (string)mail["BodyText"]);
            Assert.DoesNotContain("Runtime:", (string)mail["BodyText"]);
        }
    }
}
