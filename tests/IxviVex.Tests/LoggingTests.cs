using System;
using System.IO;
using Xunit;

namespace IxviVex.Tests
{
    [Collection("Logging")]
    public class LoggingTests
    {
        [Fact]
        public void DailyLogIsWrittenAndOldLogsAreRemoved()
        {
            var folder = TestFiles.NewFolder();
            var old = Path.Combine(folder, "LeadCapture_log_20200101.txt");
            File.WriteAllText(old, "old");
            File.SetCreationTimeUtc(old, DateTime.UtcNow.AddDays(-20));
            File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-20));
            var recent = Path.Combine(folder, "LeadCapture_log_20261201.txt");
            File.WriteAllText(recent, "recent");

            Logging.SetFilename(Path.Combine(folder, "LeadCapture_log.txt"), true, true);
            Logging.StartLogging();
            Logging.WriteLine("archive run", showDate: true);
            Logging.WriteLine("first error", isFailMsg: true);
            Logging.EndLogging(14);
            Logging.StartLogging();
            Logging.WriteLine("second error", isFailMsg: true);
            Logging.EndLogging(14);

            var today = Path.Combine(folder, "LeadCapture_log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.Equal(today, Logging.Filename);
            Assert.Contains("archive run", File.ReadAllText(today));
            Assert.Matches("first error(.|\n)*second error", File.ReadAllText(Path.ChangeExtension(today, null) + "_Errors.txt"));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void BareFileNameLogsInTheWorkingFolder()
        {
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestFiles.NewFolder();
            try
            {
                Logging.SetFilename("LeadCapture_log.txt", true, true);
                Logging.StartLogging();
                Logging.WriteLine("started");
                Logging.EndLogging();
                Assert.Contains("started", File.ReadAllText(Logging.Filename));
            }
            finally { Environment.CurrentDirectory = cwd; }
        }
    }
}
