using System;
using System.IO;
using System.Security.Cryptography;
using IxviVex.DocArchive;
using Xunit;

namespace IxviVex.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveThenLoadKeepsTheSettingsAndThePasswordsStayEncrypted()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            var settings = new Settings { actDatabase = "ActDemo", actWebApiUrl = "http://127.0.0.1:5000/", useActWebApi = true, processAfter = "6 months" };
            settings.actPassword = Settings.SavePassword("s3cret");
            settings.userAccount = new UserCredentials { emailAddress = "a@b.example" };
            settings.Save(file);

            Assert.DoesNotContain("s3cret", File.ReadAllText(file));
            var loaded = Settings.Load(file);
            Assert.Equal("ActDemo", loaded.actDatabase);
            Assert.Equal(true, loaded.useActWebApi);
            Assert.Equal("6 months", loaded.processAfter);
            Assert.Equal("a@b.example", loaded.userAccount.emailAddress);
            Assert.Equal("s3cret", Settings.LoadPassword(loaded.actPassword));
        }

        [Theory]
        [InlineData("6 months", 0, -6, 0)]
        [InlineData("1 year", -1, 0, 0)]
        [InlineData("30days", 0, 0, -30)]
        public void ProcessOffsetDateCountsBackFromToday(string processAfter, int years, int months, int days)
        {
            var settings = new Settings { processAfter = processAfter };
            Assert.Equal(DateTime.Today.AddYears(years).AddMonths(months).AddDays(days), settings.GetProcessOffsetDate());
        }

        [Fact]
        public void NoProcessAfterMeansNoCutOff()
        {
            Assert.Null(new Settings { processAfter = "" }.GetProcessOffsetDate());
        }

        [Fact]
        public void RegistrationStatusWithoutAWorkingTokenIsNotRegistered()
        {
            var settings = new Settings { userAccount = new UserCredentials { emailAddress = "me@b.example" } };
            Assert.Equal("Not Registered", settings.registrationStatus());

            // The key the product decrypts with doesn't load, so no token can be read, let alone pass.
            settings.userAccount.registrationToken = Convert.ToBase64String(new byte[512]);
            Assert.ThrowsAny<CryptographicException>(() => settings.registrationStatus());
        }
    }
}
