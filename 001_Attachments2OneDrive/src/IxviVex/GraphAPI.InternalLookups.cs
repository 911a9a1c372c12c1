/*
 * Reads SharePoint drives of a site and Outlook mail folders through Microsoft Graph, following
 * each response's NextLink until no page remains. Every method builds its URL from an endpoint
 * template field via GetEndPointURL, fetches it with GetHttpResponseWithToken, and deserializes
 * the body with the Graph SDK ResponseHandler. Drive lookups pass isMe false, while both mail
 * folder lookups pass isMe true.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Formats siteId into the drives template and gathers drives from all pages, returning an
        /// empty list rather than null when none are found.
        /// </summary>
        private async Task<List<Drive>> GetGraphAPIDrivesByFQDNInternal(string siteId)
        {
            Logging.Write("<============= Reading SharePoint drives =============>", writeToFile: false);

            List<Drive> returnVal = new List<Drive>();
            string uriAccessMode = this.GetEndPointURL(string.Format(this.graphAPIEndpoint_Drives, siteId), false);

            // The do-while issues the first request unconditionally; a null deserialized page
            // yields a null NextLink, which ends the loop.
            do
            {
                ResponseHandler responseHandler = new ResponseHandler(new Serializer());

                HttpResponseMessage httpResponse = await this.GetHttpResponseWithToken(uriAccessMode);

                await httpResponse.Content.ReadAsStringAsync();

                SiteDrivesCollectionResponse theSiteDrivesCollectionResponse = await responseHandler.HandleResponse<SiteDrivesCollectionResponse>(httpResponse);
                // Pages with a null or empty Value are skipped instead of failing the whole read.
                if (theSiteDrivesCollectionResponse != null && theSiteDrivesCollectionResponse.Value != null && theSiteDrivesCollectionResponse.Value.Count > 0)
                {
                    returnVal.AddRange(theSiteDrivesCollectionResponse.Value);
                }

                uriAccessMode = theSiteDrivesCollectionResponse?.NextLink;
            }
            while (String.IsNullOrEmpty(uriAccessMode) == false);

            // The suffix pluralizes the count, so 1 logs "1 drive found." and 3 logs "3 drives
            // found."
            Logging.WriteLine(string.Format("====> SharePointDrives: {0} drive{1} found.", returnVal.Count, returnVal.Count == 1 ? "" : "s"));

            return returnVal;
        }
        /// <summary>
        /// Gathers every page of top-level mail folders and returns the first whose DisplayName
        /// equals folderName, or null. The log text says "Inbox" whatever name is searched.
        /// </summary>
        private async Task<MailFolder> GetMailFolderByNameInternal(string folderName)
        {
            string folderPathURL = this.graphAPIEndpoint_MailFolders;

            Logging.Write($"<============= Entering Outlook Folder: {folderName} =============>", writeToFile: false);

            ResponseHandler responseHandler = new ResponseHandler(new Serializer());

            HttpResponseMessage httpResponse = await this.GetHttpResponseWithToken(this.GetEndPointURL(folderPathURL, isMe: true));

            await httpResponse.Content.ReadAsStringAsync();

            MailFolderChildFoldersCollectionResponse directoryResult = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResponse);

            // A null first page or Value seeds an empty list, so the paging loop and the count
            // check still work.
            List<MailFolder> allFolders = directoryResult?.Value != null ? new List<MailFolder>(directoryResult.Value) : new List<MailFolder>();
            string nextLink = directoryResult?.NextLink;
            while (string.IsNullOrEmpty(nextLink) == false)
            {
                httpResponse = await this.GetHttpResponseWithToken(nextLink);

                await httpResponse.Content.ReadAsStringAsync();

                MailFolderChildFoldersCollectionResponse pageResult = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResponse);
                if (pageResult?.Value != null)
                {
                    allFolders.AddRange(pageResult.Value);
                }
                nextLink = pageResult?.NextLink;
            }

            if (allFolders.Count > 0)
            {

                // The == comparison is exact and case-sensitive, and with duplicate names the
                // first in page order wins.
                MailFolder inboxFolder = allFolders.FirstOrDefault(m => m.DisplayName == folderName);

                if (inboxFolder != null)
                {
                    Logging.WriteLine("Found the Inbox!!!", false);
                }
                else
                {
                    // On a miss, every received folder name is logged so the expected name can be
                    // compared by hand.
                    Logging.WriteLine("Didn't find the Inbox!!!", false);
                    Logging.WriteLine(string.Format("Received {0} folder{1}", allFolders.Count, allFolders.Count == 1 ? "" : "s"));

                    foreach (var aRow in allFolders)
                    {
                        Logging.WriteLine($"=====> From Outlook: {aRow.DisplayName}");
                    }
                }

                return inboxFolder;
            }
            else
            {
                Logging.WriteLine("No inbox found!", false);

                return null;
            }
        }
        /// <summary>
        /// Lists the child folders of baseFolderPath, or top-level folders when it is null or
        /// empty; for example "X" appends "/X/childFolders" to the mail folders template. Returns
        /// null if the first page deserializes to null.
        /// </summary>
        private async Task<List<MailFolder>> GetMailFoldersForBaseFolderInternal(string baseFolderPath)
        {
            List<MailFolder> returnVal = null;
            string folderPathURL = this.graphAPIEndpoint_MailFolders;
            if (string.IsNullOrEmpty(baseFolderPath) == false)
            {
                folderPathURL += $"/{baseFolderPath}/childFolders";
            }
            ResponseHandler responseHandler = new ResponseHandler(new Serializer());

            HttpResponseMessage httpResponse = await this.GetHttpResponseWithToken(this.GetEndPointURL(folderPathURL, isMe: true));

            // Declared outside the try so the catch can log the raw body of the last page read.
            string result = null;
            try
            {
                result = await httpResponse.Content.ReadAsStringAsync();

                MailFolderChildFoldersCollectionResponse directoryResult = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResponse);

                if (directoryResult != null)
                {
                    returnVal = new List<MailFolder>(directoryResult.Value);
                    folderPathURL = directoryResult.NextLink;

                    while (string.IsNullOrEmpty(folderPathURL) == false)
                    {
                        // Logs the running total before each further page is fetched.
                        Logging.WriteLine($"====> Archived {returnVal.Count} cases so far.");

                        httpResponse = await GetHttpResponseWithToken(folderPathURL);

                        result = await httpResponse.Content.ReadAsStringAsync();

                        directoryResult = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResponse);
                        if (directoryResult != null)
                        {
                            returnVal.AddRange(directoryResult.Value);
                            folderPathURL = directoryResult.NextLink;
                        }
                        else
                        {
                            // A null page stops paging but keeps the folders already gathered.
                            folderPathURL = null;
                        }
                    }
                }

            }
            catch (ServiceException ex)
            {
                // folderPathURL holds the path or NextLink being fetched when the error occurred,
                // so the log names the failing page; throw then rethrows with the original stack
                // trace.
                Logging.WriteLine(string.Concat(this.GetEndPointURL(folderPathURL, isMe: true), "\r\n", ex.ResponseHeaders, "\r\n\r\n", ex.Message, "\r\n\r\n", result));
                if (httpResponse != null)
                    Logging.WriteLine("Route: " + httpResponse.RequestMessage.RequestUri);
                throw;

            }
            catch (Exception ex)
            {
                // Any other exception is logged and rethrown unchanged, so callers still see the
                // failure.
                Logging.WriteLine(ex);
                throw;
            }

            return returnVal;
        }
    }
}
