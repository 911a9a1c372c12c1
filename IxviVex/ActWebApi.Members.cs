using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxviVex
{
    /// <summary>
    /// Members of ActWebApi that its pieces use and that no piece declares.
    /// </summary>
    public partial class ActWebApi
    {
        /// <summary>Path from a contact to its histories (Work - Client history piece).</summary>
        private string HistoriesExpand => "/histories";

        /// <summary>Records per page when a search is not given a page size (notes piece).</summary>
        private const int PAGE_SIZE = 50;

        /// <summary>Folder that SaveAttachmentAsync downloads into, and the file it last wrote there.</summary>
        private string Folder => Path.Combine(Path.GetTempPath(), "Attachments2OneDrive");
        private string destFolder;

        private static DateTime LocalDateToUtc(DateTime date) => date.ToUniversalTime();

        /// <summary>Downloads the content at url into filePath, with the current bearer token.</summary>
        private async Task SaveDataToFile(string url, string filePath, string fileName)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
                File.WriteAllBytes(filePath, await client.GetByteArrayAsync(url));
            }
        }
    }
}
