using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using IxviVex.WebApi;

namespace IxviVex
{
    /// <summary>
    /// Class to hold generic ACT! Web API access helpers.
    /// </summary>
    public partial class ActWebApi
    {
        /// <summary>
        /// Method to get histories asynchronously based on the History ID.
        /// </summary>
        /// <param name="historyId">History ID</param>
        /// <returns>History object</returns>
        public async Task<History> GetHistoryAsync(Guid historyId)
        {
            ActWebApi webApi = this;

            // Guid.Empty is rejected before any request is sent, and the exception message shows
            // the ID it got.
            if(historyId != Guid.Empty)
            {
                // Each call builds and disposes its own client, so headers set here apply only to
                // this one request.
                using (HttpClient client = new HttpClient())
                {
                    // Build the GET URL
                    string url = $"{webApi.BaseUrl}{webApi.BaseEndPoint}{webApi.HistoryEndPoint}/{historyId}";

                    // The Accept list is cleared first so that JSON is the only media type
                    // requested, which is the format JsonConvert parses below.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every request sends the database name in this header, alongside the bearer
                    // token.
                    client.DefaultRequestHeaders.Add("X-Database-Name", webApi.ActDatabaseName);

                    // Add Token to Headers
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", webApi.BearerToken);

                    // Execute the request.
                    HttpResponseMessage response = client.GetAsync(url).Result;

                    // The body is read before the status check so that a failed request can put
                    // the server's response text into the exception message.
                    string result = await response.Content.ReadAsStringAsync();

                    // Process the returned data.
                    if (response.IsSuccessStatusCode)
                    {
                        // Parse as JSON for return.
                        History history = JsonConvert.DeserializeObject<History>(result);

                        return history;
                    }
                    else
                    {
                        // Raise Error
                        throw new Exception(string.Format("Error HTTP Response '{0}' getting History: '{1}'", response.StatusCode, result));
                    }
                }
            }
            else
            {
                throw new Exception(string.Format("History ID invalid '{0}'", historyId));
            }
        }

        /// <summary>
        /// Method to get history types asynchronously based on the History type name.
        /// </summary>
        /// <param name="historyTypeName">History type name to search on</param>
        /// <returns>History type object</returns>
        public async Task<HistoryType> GetHistoryTypeAsync(string historyTypeName)
        {
            // Authorisation has to finish before the headers are built, because the bearer token
            // is read from this instance afterwards.
            ActWebApi webApi = this;

            // Perform authentication
            await webApi.AuthoriseAsync(false);

            using (HttpClient client = new HttpClient())
            {
                // Build the GET URL
                string url = $"{webApi.BaseUrl}{webApi.BaseEndPoint}{webApi.HistoryTypeEndPoint}?name=" + historyTypeName;

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("X-Database-Name", webApi.ActDatabaseName);

                // Add Token to Headers
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", webApi.BearerToken);

                // Execute the request asynchronusly.
                HttpResponseMessage response = await client.GetAsync(url);

                // Process the returned data.
                string result = await response.Content.ReadAsStringAsync();

                // Any non-success status throws with the status code and body, so callers get an
                // exception rather than an empty result.
                if (!response.IsSuccessStatusCode)
                {
                    // Raise Error
                    throw new Exception(string.Format("Error HTTP Response '{0}' getting History Type: '{1}'", response.StatusCode, result));
                }

                // Parse as JSON for return.
                HistoryType historyType = JsonConvert.DeserializeObject<HistoryType>(result);

                return historyType;
            }
        }

        /// <summary>
        /// Method to get a list of history types asynchronously.
        /// </summary>
        /// <returns>List of history type objects</returns>
        public async Task<List<HistoryType>> GetHistoryTypesAsync()
        {
            // Authorisation has to finish before the headers are built, because the bearer token
            // is read from this instance afterwards.
            ActWebApi webApi = this;

            // Perform authentication
            await webApi.AuthoriseAsync(false);

            using (HttpClient client = new HttpClient())
            {
                // Build the GET URL
                string url = $"{webApi.BaseUrl}{webApi.BaseEndPoint}{webApi.HistoryTypeEndPoint}";

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("X-Database-Name", webApi.ActDatabaseName);

                // Add Token to Headers
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", webApi.BearerToken);

                // Execute the request asynchronusly.
                HttpResponseMessage response = await client.GetAsync(url);

                // Process the returned data.
                string result = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    // Raise Error
                    throw new Exception(string.Format("Error HTTP Response '{0}' getting History Types: '{1}'", response.StatusCode, result));
                }

                // Parse as JSON for return.
                List<HistoryType> historyTypes = JsonConvert.DeserializeObject<List<HistoryType>>(result);

                return historyTypes;
            }
        }
    }
}
