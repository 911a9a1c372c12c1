/*
 * Fetches mail child folders, contacts and site drives from Microsoft Graph through token-bearing
 * HTTP requests. The folder and drive methods loop over result pages. Each page is deserialized
 * with a ResponseHandler and added to a list, and the loop follows the next-page link taken from
 * AdditionalData until none is left. The contacts method fetches a single page, either from a URL
 * the caller passes in or from the contacts endpoint plus query parameters.
 * GetHttpResponseWithToken, GetEndPointURL and GetNextPageUrl come from elsewhere in the partial
 * class.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net.Http;
using Microsoft.Graph;
using System.Security.Cryptography;
using System.Text.Json;

namespace IxviVex
{
    public partial class GraphAPI
    {
        #region CallAPI
        /// <summary>
        /// On a failed status the error body is logged and the loop stops, so the folders gathered
        /// from earlier pages are still returned instead of an exception.
        /// </summary>
        private async Task<List<MailFolder>> GetChildFoldersFromGraphAPIRecursively(string parentFolderId)
        {
            List<MailFolder> childFolders = new List<MailFolder>();
            ResponseHandler responseHandler = new ResponseHandler(new Serializer());
            // The endpoint template's placeholder is filled with the parent folder id.
            string url = string.Format(GetEndPointURL(graphAPIEndpoint_ChildFolders, true), parentFolderId);

            HttpResponseMessage httpResponse = null;
            while (true)
            {
                httpResponse = await GetHttpResponseWithToken(url, false);
                string message = await httpResponse.Content.ReadAsStringAsync();
                if (httpResponse.IsSuccessStatusCode == false)
                {
                    Logging.WriteLine("".CustomizeMessage(61772) + message, null, true, false, false, null);
                    break;
                }

                var rvalue = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResponse);
                if (rvalue != null && rvalue.Value != null && rvalue.Value.Count > 0)
                {
                    childFolders.AddRange(rvalue.Value);
                }
                // A null deserialized page gives a null URL, which ends the loop below.
                url = rvalue != null ? GetNextPageUrl(rvalue.AdditionalData) : null;
                httpResponse = null;

                if (string.IsNullOrWhiteSpace(url) == true)
                    break;
            }

            return childFolders;
        }
        /// <summary>
        /// Despite its name this sends one request; a caller pages by passing the next-page URL
        /// back in as url. It returns null when the status is not successful.
        /// </summary>
        private async Task<UserContactsCollectionResponse> GetContactsFromGraphAPIRecursively(string url, string urlParameters)
        {
            UserContactsCollectionResponse rvalue = null;
            ResponseHandler responseHandler = null;
            HttpResponseMessage httpResponse = null;

            // urlParameters is used only when no url is given.
            if (string.IsNullOrWhiteSpace(url) == true)
                url = GetEndPointURL(graphAPIEndpoint_Contacts, true) + urlParameters;

            responseHandler = new ResponseHandler(new Serializer());
            httpResponse = await GetHttpResponseWithToken(url, false);
            await httpResponse.Content.ReadAsStringAsync();
            if (httpResponse.IsSuccessStatusCode == false)
                return rvalue;
            rvalue = await responseHandler.HandleResponse<UserContactsCollectionResponse>(httpResponse);

            return rvalue;
        }
        /// <summary>
        /// A failed status ends paging without logging, and any exception from the request or
        /// deserialization propagates to the caller.
        /// </summary>
        private async Task<List<Drive>> GetSiteDrivesFromGraphAPIRecursively(string siteId)
        {
            List<Drive> drives = new List<Drive>();
            // Formats the raw endpoint template with the site id directly, without going through
            // GetEndPointURL.
            string url = string.Format(graphAPIEndpoint_Drives, siteId);

            ResponseHandler responseHandler = null;
            HttpResponseMessage httpResponse = null;
            while (true)
            {
                httpResponse = null;
                responseHandler = null;

                try
                {
                    responseHandler = new ResponseHandler(new Serializer());
                    httpResponse = await GetHttpResponseWithToken(url, false);
                    if (httpResponse.IsSuccessStatusCode == false)
                        break;

                    var rvalue = await responseHandler.HandleResponse<SiteDrivesCollectionResponse>(httpResponse);
                    if (rvalue != null && rvalue.Value != null && rvalue.Value.Count > 0)
                    {
                        drives.AddRange(rvalue.Value);
                    }
                    url = GetNextPageUrl(rvalue.AdditionalData);
                    responseHandler = null;
                }
                catch (Exception exc)
                {
                    responseHandler = null;
                    throw exc;
                }

                if (string.IsNullOrWhiteSpace(url) == true)
                    break;
            }

            return drives;
        }
        #endregion
    }
}
