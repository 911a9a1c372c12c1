/*
 * Downloads HTTP content with one HttpClient per instance, either saving the body under the file
 * name from the Content-Disposition header or decoding it as an Image or Bitmap. Each method
 * recreates the client if it is null, Dispose releases it, and the static Download wraps a single
 * SaveFile call in a using block.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Drawing;

namespace IxviVex
{
    public class DownloadFile : IDisposable
    {
        private HttpClient httpClient;

        public DownloadFile()
        {
            httpClient = new HttpClient();
        }

        public void Dispose()
        {
            if (httpClient != null)
            {
                // Release the connection
                httpClient.Dispose();
            }
        }

        /// <param name="Uri">HTTP path to the file</param>
        /// <param name="saveToFolder">Destination folder</param>
        public string SaveFile(string Uri, string saveToFolder)
        {
            if (httpClient == null)
                httpClient = new HttpClient();

            // The trailing backslash lets the file name be joined by plain concatenation. It also
            // makes the prefix check below match only the folder itself, so C:\data does not
            // accept a path in a sibling such as C:\database.
            if (!saveToFolder.EndsWith("\\"))
            {
                saveToFolder = saveToFolder + "\\";
            }

            if (!Directory.Exists(saveToFolder))
            {
                Directory.CreateDirectory(saveToFolder);
            }
            HttpResponseMessage Response = httpClient.GetAsync(Uri).Result;
            Response.EnsureSuccessStatusCode();

            // Quotes are stripped and only the last path segment is kept, so "a/b.txt" becomes
            // "b.txt". Without the header the name is null.
            var fileName = Path.GetFileName(Response.Content.Headers.ContentDisposition?.FileName?.Replace("\"", ""));
            var saveToFile = saveToFolder + fileName;
            // Rejects a missing name, "." or "..", and any name whose full path resolves outside
            // the target folder.
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." ||
                !Path.GetFullPath(saveToFile).StartsWith(Path.GetFullPath(saveToFolder), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The file name supplied by the server is not a valid file name.");
            }
            var theContent = Response.Content.ReadAsByteArrayAsync().Result;
            File.WriteAllBytes(saveToFile, theContent);
            return saveToFile;
        }
        public Image GetImage(string Uri)
        {
            if (httpClient == null)
                httpClient = new HttpClient();

            var ms = new MemoryStream(httpClient.GetAsync(Uri).Result.Content.ReadAsByteArrayAsync().Result);
            {
                return Image.FromStream(ms);
            }
        }
        public Bitmap GetBitmap(string Uri)
        {
            if (httpClient == null)
                httpClient = new HttpClient();

            var ms = new MemoryStream(httpClient.GetAsync(Uri).Result.Content.ReadAsByteArrayAsync().Result);
            {
                return new Bitmap(ms);
            }
        }
        /// <summary>
        /// Saves one file, disposes the client and returns the saved path.
        /// </summary>
        public static string Download(string Uri, string saveToFolder)
        {
            using (DownloadFile df = new DownloadFile())
            {
                return df.SaveFile(Uri, saveToFolder);
            }
        }
    }
}
