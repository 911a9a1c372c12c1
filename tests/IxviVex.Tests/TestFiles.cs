using System;
using System.IO;
using Xunit;

// Mono runs the test classes one at a time: in parallel it sometimes fails to load methods, and the
// stand-in servers share one port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviVex.Tests
{
    internal static class TestFiles
    {
        /// <summary>The checkout's root folder (the one holding Attachments2OneDrive.sln).</summary>
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Attachments2OneDrive.sln"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "ixvivex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
