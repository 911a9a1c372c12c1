/*
 * Fetches one page of history records from a web API, either for all contacts or for one contact.
 * It builds the query string ($top, $skip and optional $filter, $select, $orderby), sets the JSON,
 * DatabaseName and bearer headers, and sends a GET. A 401 triggers reauthorisation and a recursive
 * retry with a growing delay, a 404 yields null, other failures throw, and success deserialises
 * the body into a list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxviVex
{
    public partial class ActWebApi
    {
        #region Contact Histories
        /// <summary>
        /// Returns a single page of histories for the given contact, or for
        /// all contacts when no contact ID is given.
        /// </summary>
        /// <returns>List of histories, or null when nothing was found.</returns>
        public async Task<List<WebApi.History>> 
            GetContactHistoriesSinglePageAsync(
            string contactId, string filter, string orderBy, string select,
            int pageSize, int requestPage, int? retryCount)
        {
            // Blocks until authorisation finishes so that BearerToken is set before the
            // Authorization header is built below.
            AuthoriseAsync(false).Wait();

            var results = new List<WebApi.History>();
            using (var client = new HttpClient())
            {
                // requestPage is zero-based, so page 2 with pageSize 50 gives skip 100 and returns
                // items 101 to 150.
                var skip = requestPage * pageSize;

                string getListUrl;
                // A blank contactId selects the all-histories endpoint; otherwise the history
                // endpoint is nested under that contact's path.
                if (string.IsNullOrWhiteSpace(contactId))
                    getListUrl = $"{BaseUrl}{BaseEndPoint}{HistoryEndPoint}?";
                else
                    getListUrl = $"{BaseUrl}{BaseEndPoint}{ContactEndPoint}/" +
                                 $"{contactId}/{HistoryEndPoint}?";

                var paging = string.Format("$top={0}&$skip={1}", pageSize, skip);

                var requestUri = getListUrl;

                // Build out the request filter
                if (!string.IsNullOrWhiteSpace(filter))
                    requestUri += $"$filter={filter}&{paging}";
                else
                    requestUri += paging;

                if (!string.IsNullOrWhiteSpace(select))
                    requestUri += $"&$select={select}";

                if (!string.IsNullOrWhiteSpace(orderBy))
                    requestUri += $"&$orderby={orderBy}";

                requestUri = requestUri.TrimEnd(new[] { '?' });

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Add("DatabaseName",
                    ActDatabaseName);

                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", BearerToken);

                Logging.WriteLine(requestUri, null, true, false, false, null);

                HttpResponseMessage response = await client.GetAsync(requestUri);

                var content = response.Content;
                var jsonString = await content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // Trace: a first call passes null, and successive 401s retry with counts 1
                        // to 5, sleeping 1 to 5 seconds (15 seconds in all); a 401 on the call
                        // with count 5 throws.
                        if (retryCount.HasValue && retryCount.Value >= 5)
                            throw new Exception($"Unauthorized: {response.StatusCode}  " +
                                                $"{jsonString}");

                        if (retryCount == null)
                            retryCount = 1;
                        else
                            retryCount = retryCount + 1;

                        System.Threading.Thread.Sleep(1000 * retryCount.Value);

                        // Reauthorises with true before the recursive call repeats the whole
                        // request using the incremented count.
                        await AuthoriseAsync(true);

                        return await GetContactHistoriesSinglePageAsync(contactId,
                            filter, orderBy, select, pageSize, requestPage,
                            retryCount);
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // A 404 gives null, unlike a successful empty page, which gives an empty
                        // list.
                        return null;
                    }
                    else
                    {
                        throw new Exception($"Error: {response.StatusCode}  " +
                                            $"{jsonString}");
                    }
                }
                else
                {
                    var responses =
                        Newtonsoft.Json.JsonConvert
                            .DeserializeObject<List<WebApi.History>>(
                                jsonString);

                    // A null or empty deserialised body leaves results empty rather than null.
                    if (responses != null && responses.Count > 0)
                    {
                        results.AddRange(responses);
                    }
                }
            }

            return results;
        }
        #endregion
    }
}
