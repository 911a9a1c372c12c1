using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class GraphAPI
    {
        public async Task<UserContactsCollectionResponse> GetContactsForUser(String urlParameters, String url = null)
        {
            HttpResponseMessage _webAPIResponse = null;

            // Create the base endpoint
            if (string.IsNullOrWhiteSpace(url))
                url = string.Concat(GetEndPointURL(this.graphAPIEndpoint_Contacts, true), urlParameters);

            ResponseHandler responseHandler = new ResponseHandler(new Microsoft.Graph.Serializer());

            // Get data from endpoint with token
            _webAPIResponse = await GetHttpResponseWithToken(url, false, false);

            if (!_webAPIResponse.IsSuccessStatusCode)
            {
                await _webAPIResponse.Content.ReadAsStringAsync();
                return null;
            }

            await _webAPIResponse.Content.ReadAsStringAsync();

            // Turn the response into a Graph object
            UserContactsCollectionResponse result = await responseHandler.HandleResponse<UserContactsCollectionResponse>(_webAPIResponse);
            return result;
        }

        public async Task<List<Microsoft.Graph.Drive>> GetDrivesForSite(String siteId)
        {
            HttpResponseMessage _webAPIResponse = null;
            List<Microsoft.Graph.Drive> oList;

            oList = new List<Microsoft.Graph.Drive>();
            Logging.Write("Getting all Drives for Site.", null, false, false);

            string requestURL = GetEndPointURL(string.Format(this.graphAPIEndpoint_Drives, siteId), false);
            ResponseHandler responseHandler = new ResponseHandler(new Microsoft.Graph.Serializer());

            while (true)
            {
                // Get data from endpoint with token
                _webAPIResponse = await GetHttpResponseWithToken(requestURL, false, false);

                await _webAPIResponse.Content.ReadAsStringAsync();

                // Turn the response into a Graph object
                SiteDrivesCollectionResponse result = await responseHandler.HandleResponse<SiteDrivesCollectionResponse>(_webAPIResponse);

                if (result?.Value != null && result.Value.Count > 0)
                {
                    oList.AddRange(result.Value);
                }

                // Check if we go a next Link
                if (string.IsNullOrEmpty(result.NextLink))
                    break;
                else
                    requestURL = result.NextLink;
            }

            Logging.WriteLine(string.Format("{0} drive{1} found.", oList.Count, oList.Count == 1 ? "" : "s"), null, true, false, false, null);
            return oList;
        }


        public async Task<MailFolder> GetMailFolder_Inbox(String folderName)
        {
            HttpResponseMessage _webAPIResponse = null;
            ResponseHandler responseHandler = null;

            try
            {
                Logging.Write(string.Format("Retrieving Inbox Mail folder: {0}", folderName));
                string requestURL = GetEndPointURL(this.graphAPIEndpoint_MailFolders, false);

                responseHandler = new ResponseHandler(new Microsoft.Graph.Serializer());

                while (!string.IsNullOrEmpty(requestURL))
                {
                    // Get data from endpoint with token
                    _webAPIResponse = await GetHttpResponseWithToken(requestURL);

                    // Turn the response into a Graph object
                    MailFolderChildFoldersCollectionResponse result = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(_webAPIResponse);

                    if ((result != null) && (result.Value != null) && (result.Value.Count > 0))
                    {
                        Logging.WriteLine(string.Format("{0} folder{1}.", result.Value.Count, result.Value.Count == 1 ? "" : "s"));
                        MailFolder foundFolder = result.Value.FirstOrDefault(e => e.DisplayName == folderName);

                        return foundFolder;
                    }

                    // Check if we go a next Link
                    if (string.IsNullOrEmpty(result.NextLink)) break;
                    else requestURL = result.NextLink;

                }

                return null;

            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
