/*
 * Reads SharePoint site records from Microsoft Graph and turns the JSON replies into
 * Microsoft.Graph.Site objects. GetSites runs a wildcard search and follows the paging links until
 * none remain. GetSite fetches one site by its server path. Both methods build the request URL
 * with GetEndPointURL, send it through GetHttpResponseWithToken and decode the reply with the
 * Graph SDK's ResponseHandler.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace IxviVex
{
    public partial class GraphAPI
    {
        public async Task<List<Microsoft.Graph.Site>> GetSites() // This does support paging: https://learn.microsoft.com/en-us/graph/query-parameters#call-with-paging
        {
            Logging.Write("GraphAPI.GetSites: Entering function...");

            List<Microsoft.Graph.Site> rVal = new List<Microsoft.Graph.Site>();

            // The search=* query matches every site the token can see, so the first page starts
            // with the full result set.
            var url = GetEndPointURL(graphAPIEndpoint_Sites) + "?search=*";

            do
            {
                ResponseHandler handler = new ResponseHandler(new Serializer());

                HttpResponseMessage response = await GetHttpResponseWithToken(url, false, false);

                var messages = await response.Content.ReadAsStringAsync();

                // If the reply cannot be decoded, sitesViewPage is null, so no sites are added and
                // NextLink is null.
                var sitesViewPage = await handler.HandleResponse<Microsoft.Graph.SiteSitesCollectionResponse>(response);
                if (sitesViewPage?.Value?.Count > 0)
                {
                    rVal.AddRange(sitesViewPage.Value);
                }

                // Graph sends NextLink only while more pages remain. A null or empty link on the
                // last page, or after a failed decode, ends the loop.
                url = sitesViewPage?.NextLink;

            } while (!string.IsNullOrEmpty(url));

            Logging.WriteLine($"GraphAPI.GetSites: Found {rVal.Count} site{((rVal.Count == 1) ? "" : "s")}!");

            return rVal;
        } // End function GetSites

        /// <summary>
        /// Returns null when the decoded reply is null, and logs that the site was not found.
        /// </summary>
        public async Task<Microsoft.Graph.Site> GetSite(string serverPath)
        {
            Logging.Write("GraphAPI.GetSite: Entering function...");

            Microsoft.Graph.Site rVal = null;

            // FormatServerURL turns serverPath into the segment appended after the sites endpoint.
            var url = GetEndPointURL(graphAPIEndpoint_Sites) + FormatServerURL(serverPath);

            do
            {
                Logging.Write($"GraphAPI.GetSite: Requesting '{url}'...", false);

                ResponseHandler handler = new ResponseHandler(new Serializer());

                HttpResponseMessage response = await GetHttpResponseWithToken(url);

                await response.Content.ReadAsStringAsync();

                rVal = await handler.HandleResponse<Microsoft.Graph.Site>(response);

                Logging.WriteLine($"GraphAPI.GetSite: Found site '{rVal?.DisplayName}', {rVal?.Name}, at {rVal?.WebUrl}", false, true);

                // Clearing url makes the loop run only once, because a single site has no pages to
                // follow.
                url = null;

            } while (!string.IsNullOrEmpty(url));

            if (rVal != null)
            {
                Logging.WriteLine($" with ID={rVal.Id}!", false, true);
            }
            else
            {
                Logging.WriteLine("GraphAPI.GetSite: Site was not found.", false, true);
            }

            return rVal;
        } // End function GetSite
    } // End class GraphAPI
} // End namespace IxviVex
