/*
 * Archives documents through Microsoft Graph. The constructor authenticates a shared GraphAPI
 * object for the account, blocking until authentication finishes, and throws if the account name
 * is blank or authentication fails, so the site and drive lookups can rely on that object. The
 * lookups let any exception propagate to the caller. UploadFile does not use that object: it
 * builds its own GraphServiceClient, opens an upload session on a site drive or the signed-in
 * user's drive, and sends the local file in chunks. It returns the new item's web URL on success
 * and an empty string on failure.
 */
using IxviVex.DocArchive;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxviVex.DocArchive
{
    class DocumentArchiveMSGraph
    {
        /// <summary>
        /// Null until the constructor succeeds, so every lookup method depends on successful
        /// construction.
        /// </summary>
        GraphAPI api = null;

        public DocumentArchiveMSGraph(string accountName, string accessToken)
        {
            if (string.IsNullOrWhiteSpace(accountName))
            {
                Logging.WriteLine("Account name not set, cannot authenticate Office365 APIs.");
                throw new Exception("Account name not set, cannot authenticate Office365 APIs.");
            }
            else
            {
                api = new GraphAPI(null);
                // Task.Run executes the asynchronous authentication on a pool thread, and .Result
                // blocks the constructor until it reports success or failure.
                if (!Task.Run(() => api.Authenticate(accountName, accessToken, false, false)).Result)
                {
                    Logging.WriteLine("Authenticating Microsoft Office365 services for " + accountName);
                    throw new Exception("Failed to authenticate Office365 for " + accountName);
                }
            }
        }

        /// <summary>
        /// Only the first returned site has its drives fetched, and that drive list is discarded.
        /// The method returns true even when no sites come back, so only a thrown exception signals
        /// failure.
        /// </summary>
        public async Task<bool> GetMySites()
        {
            try
            {
                var sites = await api.Get_Sites();
                if (sites != null && sites.Count > 0)
                {
                    await api.Get_Drives(sites[0].Id);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns null rather than throwing when no site matches serverPath.
        /// </summary>
        public async Task<string> GetMySiteId(string serverPath)
        {
            try
            {
                var site = await api.Get_Site(serverPath);
                if (site != null)
                {
                    return site.Id;
                }
                else
                    return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds display strings such as "Documents (Shared)". A null description yields
        /// "Documents ()", and a missing site or empty drive list yields an empty list.
        /// </summary>
        public async Task<List<string>> GetMyDrives(string serverPath)
        {
            List<string> result = new List<string>();
            try
            {
                var site = await api.Get_Site(serverPath);
                if (site != null)
                {
                    var drives = await api.Get_Drives(site.Id);
                    if (drives != null && drives.Count > 0)
                    {
                        foreach (var drive in drives)
                        {
                            result.Add(drive.Name + " (" + drive.Description + ")");
                        }
                    }
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> UploadFile(string sourcePath, string destinationPath, string siteId)
        {
            string result;

            // This client is built from GraphApp.PublicClientApp and is independent of the api
            // field authenticated in the constructor.
            GraphServiceClient graphClient = new GraphServiceClient(new Microsoft.Graph.Auth.UsernamePasswordProvider(GraphApp.PublicClientApp), null);

            try
            {
                // Use the fileStream for your upload session

                using (var fileStream = System.IO.File.OpenRead(sourcePath))
                {

                    // Replace means an existing item at destinationPath is overwritten rather than
                    // kept alongside a renamed copy.
                    Microsoft.Graph.DriveItemUploadableProperties driveUploadable = new DriveItemUploadableProperties
                    {
                        AdditionalData = new Dictionary<string, object> {
                            { "@microsoft.graph.conflictBehavior", "replace" }
                        }
                    };   // this is used to customize conflict resolution. Default value is rename.

                    UploadSession uploadSession;
                    // A blank siteId selects the signed-in user's own drive instead of a site
                    // drive.
                    if (!string.IsNullOrWhiteSpace(siteId))
                    {
                        uploadSession = await graphClient.Sites[siteId].Drive.Root.ItemWithPath(destinationPath).CreateUploadSession(driveUploadable)
                          .Request()
                          .PostAsync();
                    }
                    else
                    {
                        // graphClient.Me.Drive.Root.ItemWithPath with its subsequent calls ties into delegate authentication (UsernamePasswordProvider)

                        uploadSession = await graphClient.Me.Drive.Root.ItemWithPath(destinationPath).CreateUploadSession(driveUploadable)
                          .Request()
                          .PostAsync();
                    }

                    // Graph upload slices are expected in multiples of 320 KiB. For example, a
                    // 1,000,000-byte file goes up as three 327,680-byte slices plus a final
                    // 16,960-byte slice.
                    int maxChunkSize = 320 * 1024; // 320 KB
                    LargeFileUploadTask<Microsoft.Graph.DriveItem> fileUploadTask = new LargeFileUploadTask<Microsoft.Graph.DriveItem>(uploadSession, fileStream, maxChunkSize);
                    // Captured once so each progress message can report the total alongside the
                    // bytes sent so far.
                    long totalLength = fileStream.Length;
                    // Create a callback that is invoked after each slice is uploaded
                    IProgress<long> progress = new Progress<long>(prog =>
                    {
                        Logging.WriteLine(string.Format("Uploaded {0} bytes of {1} total bytes", prog, totalLength));
                    });

                    try
                    {
                        // Upload the file
                        var uploadResult = await fileUploadTask.UploadAsync(progress);

                        // Logs an empty line when the upload did not succeed.
                        Logging.WriteLine(uploadResult.UploadSucceeded
                            ? "Document uploaded OK as Office365 ID " + uploadResult.ItemResponse.Id + ", web url " + uploadResult.ItemResponse.WebUrl
                            : "");

                        // An unsuccessful result falls through to the empty-string return below.
                        if (uploadResult.UploadSucceeded)
                        {
                            result = uploadResult.ItemResponse.WebUrl;
                            return result;
                        }

                    }
                    catch (Microsoft.Graph.ServiceException ex)
                    {
                        // A ServiceException during the chunked upload is logged and swallowed, so
                        // the caller sees an empty string. Errors opening the file or creating the
                        // session still propagate through the outer rethrow.
                        Logging.WriteLine(" Document upload exception: " + ex.ToString());
                    }
                }

            } catch (Exception)
            {
                throw;
            }

            // An empty string is the failure signal callers receive instead of an exception.
            result = "";

            return result;
        }
    }
}
