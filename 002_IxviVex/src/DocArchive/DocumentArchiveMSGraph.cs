/*
 * Lists SharePoint sites and drives and uploads a local file into a OneDrive or site drive through
 * Microsoft Graph. The lookup methods go through the GraphAPI held in the api field. UploadFile
 * instead builds its own GraphServiceClient from the shared public client app and sends the file
 * in slices through an upload session.
 */
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace IxviVex.DocArchive
{
    internal class DocumentArchiveMSGraph
    {
        GraphAPI api;
        /// <summary>
        /// Only the first returned site has its drives requested, and that result is discarded. The
        /// method returns true whenever the calls finish without throwing.
        /// </summary>
        public async Task<bool> GetMySites()
        {
            var sites = await api.Get_Sites();
            if (sites != null && sites.Count > 0)
                await api.Get_Drives(sites[0].Id);
            return true;
        }
        public async Task<string> GetMySiteId(string serverPath)
        {
            var site = await api.Get_Site(serverPath);
            // Returns null when no site matches serverPath.
            return site?.Id;
        }
        public async Task<List<string>> GetMyDrives(string serverPath)
        {
            List<string> drives = new List<string>();

            var site = await api.Get_Site(serverPath);
            if (site != null)
            {
                var res = await api.Get_Drives(site.Id);
                if (res != null && res.Count > 0)
                {
                    foreach (Drive d in res)
                    {
                        // Produces entries like "Documents (Team files)". The list stays empty
                        // when the site or its drives are not found.
                        drives.Add(d.Name + " (" + d.Description + ")");
                    }
                }
            }
            return drives;
        }

        public async Task<string> UploadFile(string sourcePath, string destinationPath, string siteId)
        {
            var msGraphClient = new GraphServiceClient(new UsernamePasswordProvider(GraphApp.PublicClientApp));
            using (var fileStream = System.IO.File.OpenRead(sourcePath))
            {
                UploadSession uploadSession = null;
                var uploadProps = new DriveItemUploadableProperties
                {
                    AdditionalData = new Dictionary<string, object> {{ "@microsoft.graph.conflictBehavior", "replace" }},
                };
                // A blank siteId targets the signed-in user's own drive; otherwise the default
                // drive of that site is used.
                if (string.IsNullOrWhiteSpace(siteId))
                    uploadSession = await msGraphClient.Me.Drive.Root.ItemWithPath(destinationPath).CreateUploadSession(uploadProps).Request().PostAsync();
                else
                    uploadSession = await msGraphClient.Sites[siteId].Drive.Root.ItemWithPath(destinationPath).CreateUploadSession(uploadProps).Request().PostAsync();


                // Graph expects slice sizes in multiples of 320 KiB. A 1,000,000 byte file goes as
                // three 327,680 byte slices plus one of 16,960 bytes.
                int maxChunkSize = 320 * 1024; // 320 KB
                var largeFileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, fileStream, maxChunkSize);
                var totalLength = fileStream.Length;
                // Create a callback that is invoked after each slice is uploaded
                IProgress<long> progress = new Progress<long>(prog => {
                    Logging.WriteLine(String.Format("OD4 Uploaded {0} bytes of {1} total bytes", prog, totalLength), section: true);
                });

                try
                {
                    // Upload the file
                    var uploadResult = await largeFileUploadTask.UploadAsync(progress, 3);
                    string res = uploadResult.UploadSucceeded ?
                        "OD4 Upload complete, item ID: " + uploadResult.ItemResponse.Id + " - " + uploadResult.ItemResponse.WebUrl
                        : "OD4 Upload failed";
                    Logging.WriteLine(res, section: true);
                    if (uploadResult.UploadSucceeded)
                        return uploadResult.ItemResponse.WebUrl;
                }
                catch (ServiceException ex)
                {
                    Logging.WriteLine("OD4 Error uploading: " + ex.ToString(), section: true);
                }
            }
            // An empty string means a failed upload or a logged ServiceException. Other
            // exceptions, such as a missing source file, propagate.
            return "";
        }
    }
}
