using System;
using System.IO;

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
