using System.IO;
using Newtonsoft.Json;
using Servers;
using Xunit;

namespace IxviVex.Tests
{
    /// <summary>Jobs of the product's code that reach the stand-in servers through the addresses in App.config.
    /// Tests that start the servers on <see cref="Port"/> belong to the collection "Servers".</summary>
    [Collection("Servers")]
    public class StandInServersTests
    {
        public const int Port = 18091;

        [Fact]
        public void EmailApiSendsTheMailToTheMailApi()
        {
            var state = TestFiles.NewFolder();
            using (new StandInServers(state, Port).Start())
                Assert.Equal("", EmailApi.SendEmail_ViaApi("support@example.com", "Archive failed", "the log", null).Result);

            var mail = JsonConvert.DeserializeObject<EmailObject>(File.ReadAllText(Path.Combine(state, "mail", "0001.json")));
            Assert.Equal(("support@example.com", "Archive failed", "the log"), (mail.To, mail.Subject, mail.BodyText));
        }
    }
}
