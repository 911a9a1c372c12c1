using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class GraphAPI
    {
        #region /**/BODY -> Microsoft Graph REST API v1.0 endpoint
        #region /**/internal async Task<string> GetHttpResponseString(string url)
        /// <summary>
        /// Returns the body whatever the status code, and on an exception returns the exception
        /// text in its place, so callers cannot tell a body from a failure.
        /// </summary>
        internal async Task<string> GetHttpResponseString(string url)
        {
            string result;
            var client = new HttpClient();
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                HttpResponseMessage response = await client.SendAsync(request);
                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }
            return result;
        }
        #endregion

        #region /**/internal async Task<HttpResponseMessage> GetHttpResponse(string url, bool preferPlainTextBody = false, bool preferImmutableId = false)
        internal async Task<HttpResponseMessage> GetHttpResponse(string url, bool preferPlainTextBody = false, bool preferImmutableId = false)
        {
            HttpResponseMessage result;
            // Runs before the header is built so the token read from authResult is the one just
            // checked.
            await ValidateAccessToken();
            var client = new HttpClient();
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                // Only one Prefer header is sent: ImmutableId wins when both flags are set.
                if (preferImmutableId) request.Headers.Add("Prefer", "IdType=\"ImmutableId\"");
                else if (preferPlainTextBody) request.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
                result = await client.SendAsync(request);
            }
            catch (Exception)
            {
                // A failed send gives null rather than throwing, so callers must check for null.
                result = null;
            }
            return result;
        }
        #endregion

        #region /**/internal async Task<List<MailFolder>> GetMailFolderChildFoldersAsync(string parentFolderId)
        internal async Task<List<MailFolder>> GetMailFolderChildFoldersAsync(string parentFolderId)
        {
            List<MailFolder> result = new List<MailFolder>();
            ResponseHandler responseHandler = new ResponseHandler(new Serializer());

            string url = GetEndPointURL(graphAPIEndpoint_ChildFolders, true);
            // The endpoint template takes the parent folder id as its {0} placeholder.
            string urlParameters = string.Format(url, parentFolderId);
            do
            {
                HttpResponseMessage response = await GetHttpResponseWithToken(urlParameters, false, false);
                // Read before the status check so the error body can be logged on failure.
                string str = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    MailFolderChildFoldersCollectionResponse childFolderCollectionResponse = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(response);
                    if (childFolderCollectionResponse != null)
                    {
                        if (childFolderCollectionResponse.Value != null && childFolderCollectionResponse.Value.Count > 0)
                        {
                            result.AddRange(childFolderCollectionResponse.Value);
                        }
                        // A missing next-page link yields an empty URL, which ends the loop.
                        urlParameters = GetNextPageUrl(childFolderCollectionResponse.AdditionalData);
                    }
                    else
                    {
                        urlParameters = null;
                    }
                }
                else
                {
                    Logging.WriteLine($"JSON: {str}", null, true, false, false, null);
                    // Stops paging, but folders from earlier pages stay in the result.
                    break;
                }
            }
            while (!string.IsNullOrWhiteSpace(urlParameters));
            return result;
        }
        #endregion

        #region /**/internal async Task<Microsoft.Graph.UserContactsCollectionResponse> GetUserContactResponse(string url, string urlParameters)
        internal async Task<Microsoft.Graph.UserContactsCollectionResponse> GetUserContactResponse(string url, string urlParameters)
        {
            Microsoft.Graph.UserContactsCollectionResponse result = new Microsoft.Graph.UserContactsCollectionResponse();
            try
            {
                ResponseHandler responseHandler = new ResponseHandler(new Serializer());
                var httpClient = new HttpClient();
                // Parameters are joined to the URL as given, so they must carry their own '?' or
                // '&'.
                var request = new HttpRequestMessage(HttpMethod.Get, url + urlParameters);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                var response = await httpClient.SendAsync(request);
                // SendAsync buffers the content by default, so reading it here still leaves it
                // readable for HandleResponse.
                string str = await response.Content.ReadAsStringAsync();
                Logging.WriteLine($"JSON: {str}");
                result = await responseHandler.HandleResponse<Microsoft.Graph.UserContactsCollectionResponse>(response);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"GetUserContactResponse, url: {url}, urlParameters: {urlParameters}");
                Debug.WriteLine($"GetUserContactResponse, str:\r\n");
                Debug.WriteLine(ex.Message);
            }
            // On an exception this is the empty response built above, never null.
            return result;
        }
        #endregion
        #endregion
    }
}
