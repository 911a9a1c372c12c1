using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using IxviVex.DocArchive;
using IxviVex.UI;
using Servers;
using Xunit;

namespace IxviVex.Tests
{
    /// <summary>The jobs of the settings program (Setup) whose logic lives outside its windows.</summary>
    public class SetupTests
    {
        [Fact]
        public void SettingsWindowModelSavesWhatItLoadedWithThePasswordsEncrypted()
        {
            var file = Path.Combine(TestFiles.NewFolder(), "Documentarchive.ini");
            var loaded = new Settings { actDatabase = "ActDemo", actHost = "act-host", actWebApiUrl = "http://127.0.0.1:5000/", useActWebApi = true, useSQL = false, useWindowsAuthenication = false, processAfter = "1 year", processNoteAttachments = false };
            loaded.userAccount = new DocArchive.UserCredentials { emailAddress = "a@b.example", accessToken = "at", registrationToken = "rt" };

            var vm = new SettingsViewModel(loaded);
            Assert.Equal(true, vm.useSQLAuth);
            vm.sharepointUrl = "https://contoso.example/sites/Team";
            Assert.True(vm.hasChanges);
            vm.toDocArchiveSettings(new NetworkCredential("", "act-pw").SecurePassword, new NetworkCredential("", "sql-pw").SecurePassword).Save(file);

            Assert.DoesNotContain("act-pw", File.ReadAllText(file));
            var saved = Settings.Load(file);
            Assert.Equal(("ActDemo", "act-host", "http://127.0.0.1:5000/", true, false, false, "1 year", false), (saved.actDatabase, saved.actHost, saved.actWebApiUrl, saved.useActWebApi, saved.useSQL, saved.useWindowsAuthenication, saved.processAfter, saved.processNoteAttachments));
            Assert.Equal(("a@b.example", "at", "rt"), (saved.userAccount.emailAddress, saved.userAccount.accessToken, saved.userAccount.registrationToken));
            Assert.Equal("https://contoso.example/sites/Team", saved.sharepointUrl);
            Assert.Equal(("act-pw", "sql-pw"), (Settings.LoadPassword(saved.actPassword), Settings.LoadPassword(saved.sqlPassword)));
        }

        [Fact]
        public void RegistrationStatusIsEmptyWithoutATokenAndNoTokenIsReadAsRegistered()
        {
            var account = new UI.UserCredentials { emailAddress = "me@b.example" };
            Assert.Equal("", account.registrationStatus);

            account.registrationToken = Convert.ToBase64String(new byte[512]);
            Assert.ThrowsAny<CryptographicException>(() => account.registrationStatus);
        }

        [Fact]
        public void ScheduledTaskRunsArchiveBesideSetupOnTheSettingsFile()
        {
            var action = ScheduledTask.ArchiveAction("Documentarchive.ini");

            var folder = Path.GetDirectoryName(typeof(ScheduledTask).Assembly.Location);
            Assert.Equal(folder + @"\Archive.exe", action.Path);
            Assert.Equal("\"" + Path.GetFullPath("Documentarchive.ini") + "\"", action.Arguments);
            Assert.Equal(folder, action.WorkingDirectory);
        }
    }

    [Collection("Servers")]
    public class RegistrationTests
    {
        [Fact]
        public void LicensingServerRefusesRegistrationAndTrial()
        {
            var state = TestFiles.NewFolder();
            using (new StandInServers(state, StandInServersTests.Port).Start())
            {
                var registration = Registrations.RegisterSerialNumber("me@b.example", "SN-1", "Outlook Add-in for Document Archive").Result;
                var trial = Registrations.StartTrial("me@b.example", "Outlook Add-in for Document Archive").Result;

                Assert.False(string.IsNullOrWhiteSpace(registration.error));
                Assert.False(string.IsNullOrWhiteSpace(trial.error));
                Assert.Null(registration.token ?? trial.token);
            }
            Assert.Equal(2, Directory.GetFiles(Path.Combine(state, "licensing")).Length);
        }
    }
}
