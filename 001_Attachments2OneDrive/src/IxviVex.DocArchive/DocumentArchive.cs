using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
namespace IxviVex.DocArchive
{
    class DocumentArchive
    {
        private GraphAPI api { get; set; }
        private bool successfullSliceUpload;
        private bool checkInRequired;

        /// <summary>
        /// Builds the archive for one account. It signs in against Graph as soon as it is created
        /// and throws if that fails. A null checkInFiles leaves checkInRequired at its default of
        /// false. The slice flag starts true, so a first failed upload attempt is never treated as
        /// a repeat failure.
        /// </summary>
        public DocumentArchive(string accountName, string accessToken, bool? checkInFiles)
        {
            successfullSliceUpload = true;
            if (checkInFiles != null)
            {
                checkInRequired = checkInFiles.Value;
            }
            if (accountName != null && !String.IsNullOrWhiteSpace(accountName))
            {
                api = new GraphAPI(null);
                // Task.Run(...).Result blocks the constructor until Authenticate finishes, so a
                // constructed object always holds a signed-in api. A false result is logged and
                // then thrown.
                var username = Task.Run(() => api.Authenticate(accountName, accessToken, false, false));
                var result = username.Result;
                if (!result)
                {
                    Logging.WriteLine($"Archive to OneDrive: Could not to authenticate as the account {accountName}" , null, true, false);
                    throw new Exception($"Archive to OneDrive: Could not to authenticate as the account {accountName}");
                }
            }
            else
            {
                Logging.WriteLine($"Archive to OneDrive: Account name not found in query string", null, true, false);
                throw new Exception("Account name not found in query string");
            }


        }

        /// <summary>
        /// Lists the sites visible to the signed-in account and, when at least one exists, asks for
        /// the drives of the first one. It returns true whether or not any sites were found.
        /// </summary>
        public async Task<bool> GetMySites()
        {
            var sites = await api.Get_Sites();

            if (sites != null && sites.Count > 0)
            {
                var drives = await api.Get_Drives(sites[0].Id);       // the Personal (My) OneDrive Site should be listed first
            }

            return true;
        }
        /// <summary>
        /// Returns null when Get_Site finds nothing for serverPath; otherwise it returns the site's
        /// Id, which UploadFile accepts as its siteId.
        /// </summary>
        public async Task<string> GetMySiteId(string serverPath)
        {
            var site = await api.Get_Site(serverPath);

            if (site == null)
                return null;

            return site.Id;
        }

        /// <summary>
        /// Resolves serverPath to a site and returns one display string per drive on it. The list
        /// is empty, not null, when the site or its drives are missing.
        /// </summary>
        public async Task<List<string>> GetMyDrives(string serverPath)
        {
            var drives = new List<string>();

            var list = await api.Get_Site(serverPath);
            if (list != null)
            {
                var items = await api.Get_Drives(list.Id);
                if (items != null && items.Count > 0)
                {
                    foreach (var drive in items)
                    {
                        // Each entry has the form "Name     :     Description     :     ", even
                        // when the description is empty.
                        drives.Add(drive.Name +  "     :     " + drive.Description + "     :     ");
                    }
                }
            }
            return drives;
        }
        /// <summary>
        /// Uploads sourcePath through a resumable upload session and returns the created DriveItem,
        /// or null on failure. When checkInRequired is set, it also checks the item in. A blank
        /// siteId targets the signed-in user's own drive; any other value targets that site's
        /// default drive.
        /// </summary>
        public async Task<DriveItem> UploadFile(string sourcePath, string destinationPath, string siteId, string checkInComment)
        {
            long totalLength;
            var normalUrl = $"{Logging.TIME_STAMP}: Uploading from:  {sourcePath}";

            Logging.Write(normalUrl, null, false, false);

            //giving token to lib usage providing your client id (auth)
            var authenticationProvider = new Microsoft.Graph.Auth.UsernamePasswordProvider(GraphApp.PublicClientApp);
            //initializing the client instance
            var graphClient = new GraphServiceClient(authenticationProvider, null);

            //opening a stream to our file
            var fileStream = File.OpenRead(sourcePath);

            // "rename" tells the service to give the new item a different name, rather than fail,
            // when destinationPath already exists.
            var properties = new DriveItemUploadableProperties
            {
            AdditionalData = new Dictionary<string, object>
            {
                { "@microsoft.graph.conflictBehavior", "rename" }
            }
        };

            try
            {
                UploadSession uploadSession = null;
                if (String.IsNullOrWhiteSpace(siteId) == false)
                {
                    uploadSession = await graphClient.Sites[siteId].Drive.Root.ItemWithPath(destinationPath).CreateUploadSession(properties).Request().PostAsync();
                }
                else
                {
                    uploadSession = await graphClient.Me.Drive.Root.ItemWithPath(destinationPath).CreateUploadSession(properties).Request().PostAsync();
                }

                // 320 * 1024 * 50 = 16,384,000 bytes per slice, which is fifty 320 KiB blocks.
                int maxSliceSize = 320 * 1024 * 50;

                // giving our stream and session to our FileUploadTask
                var fileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, fileStream, maxSliceSize);
                totalLength = fileStream.Length;
                // Each progress report sets successfullSliceUpload back to true. This is how the
                // catch blocks tell a failure that followed some progress from a repeat failure
                // with none.
                IProgress<long> progress = new Progress<long>(prog => {
                    Logging.WriteLine($"uploaded {prog} bytes of {totalLength} bytes");
                    successfullSliceUpload = true;  
                });

                UploadResult<DriveItem> response = null;
                bool retry = false;

                // when retrying, not all slices will be retries, which produces upload errors
                while (true)
                {
                    try
                    {
                        // After any caught exception, retry is true, so later passes call
                        // ResumeAsync and continue the same session instead of starting over.
                        if(retry)
                            response = await fileUploadTask.ResumeAsync(progress);
                        else
                            response = await fileUploadTask.UploadAsync(progress);

                        // The log line is empty when the upload did not succeed.
                        string hyperlink = response.UploadSucceeded ? $"{Logging.TIME_STAMP}: Uploaded:  {response.ItemResponse.Id}" + "      :      " + response.ItemResponse.WebUrl : "";

                        Logging.WriteLine(hyperlink, null, true, false, false, null);

                        if (response.UploadSucceeded )
                        {
                            Logging.Successful();
                            if (checkInRequired)
                            {
                                try
                                {
                                    // Check-in uses the same drive that received the upload: the
                                    // user's drive when siteId is blank, otherwise the site's
                                    // drive.
                                    if (String.IsNullOrWhiteSpace(siteId))
                                    {
                                        await graphClient.Me.Drive.Items[response.ItemResponse.Id].Checkin(null, checkInComment).Request().PostAsync();                                        
                                    }
                                    else
                                    {
                                        await graphClient.Sites[siteId].Drive.Items[response.ItemResponse.Id].Checkin(null, checkInComment).Request().PostAsync();
                                    }
                                } 
                                catch(ServiceException ex)
                                {
                                    // A ServiceException whose message mentions
                                    // activeCheckoutNotFound is swallowed, and the uploaded item
                                    // is still returned. Any other check-in error, including one
                                    // with a blank message, is logged and makes the method return
                                    // null.
                                    if (String.IsNullOrWhiteSpace(ex.Message) || (ex.Message.Contains("activeCheckoutNotFound") == false))
                                    {
                                        Logging.WriteLine("Exception: " + Logging.InnerExceptionMessage(ex, true), false, true, true, false);
                                        return null;
                                    }    
                                }

                            }
                            return response.ItemResponse;
                        }
                        else
                        {
                            // The loop runs again with retry unchanged, so a session that reports
                            // no success without throwing is uploaded again, not resumed.
                            response = null;        // try uploading again
                        }
                    } 
                    catch (ServiceException serviceEx)
                    {
                        string message = Logging.InnerExceptionMessage(serviceEx, true);
                        string messageText = $"ServiceException: {message}";
                        Logging.WriteLine(messageText, false, true, true, false);

                        if (String.IsNullOrEmpty(message) == false)
                        {
                            // For these two messages, the upload restarts in a recursive call with
                            // a timestamped destination name. That call opens its own stream and
                            // session, while this call's finally disposes the original stream.
                            if ((message.Contains("The resource name not valid") == true) || (message.Contains("ItemNotFound") == true))
                            {
                                var destinationFileUpdatedPath = DocumentArchive.AppendTimeStamp(destinationPath);
                                return await UploadFile(sourcePath, destinationFileUpdatedPath, siteId, checkInComment);
                            }
                        }

                        // The loop stops after a second failure that had no progress report since
                        // the previous one. Control then falls through to return null.
                        if ((retry) && (successfullSliceUpload == false))
                        {
                            break;
                        }
                        retry = true;
                        successfullSliceUpload = false;
                    }
                    catch (Exception ex)
                    {
                        // Same exit rule as for ServiceException: two failures in a row with no
                        // slice progress between them end the loop.
                        if ((retry) && (successfullSliceUpload == false))
                        {
                            break;
                        }
                        retry = true;
                        successfullSliceUpload = false;

                        string message = Logging.InnerExceptionMessage(ex, true);
                        string messageText = String.Format("Exception {0}: {1}", ex.GetType(), message);
                        Logging.WriteLine(messageText, false, true, true, false);

                        // Unlike the ServiceException path, this path never renames the
                        // destination; it only retries.
                        continue;
                    }


                }
            }
            catch (Exception ex)
            {
                // Errors from creating the upload session land here, are logged, and lead to a
                // null return.
                var messageText = "Exception: " + Logging.InnerExceptionMessage(ex, true);
                Logging.WriteLine(messageText, false, true, true, false);
            }
            finally
            {
                // Runs on every exit, including the early returns inside the loop, so the source
                // file is released whether the upload succeeded or not.
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts the local time as "_yyMMdd_HHmmss" before the extension. For example,
        /// "Docs/report.pdf" becomes "Docs/report_yyMMdd_HHmmss.pdf" with the time digits filled
        /// in. A name without an extension simply gets the suffix.
        /// </summary>
        public static string AppendTimeStamp(string originalFileName)
        {
            var timeStamp = DateTime.Now.ToString("yyMMdd_HHmmss");
            var justFileName = Path.GetFileName(originalFileName);
            var newFileName = $"{Path.GetFileNameWithoutExtension(originalFileName)}_{timeStamp}{Path.GetExtension(originalFileName)}";
            // String.Replace swaps every occurrence of the bare file name in the path, not only
            // the last path segment.
            return originalFileName.Replace(justFileName, newFileName);
        }



    }
}
