/*
 * Fetches history records from a web API page by page, either for all contacts or for one contact,
 * and returns them joined in one list. Each pass of a single loop builds the request URL with
 * ordering, page size and skip offset, sets JSON, database-name and bearer headers, and appends
 * any non-empty page. An unauthorised reply leads to one reauthorisation and a retry of the same
 * page. Not found returns null, and any other failure throws.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class ActWebApi
    {
        public async Task<List<WebApi.History>> GetAllTaskHistoriesAsync(string contactId, int pageSize, string filter) {
            using (var httpClient = new HttpClient())
            {
                var requestPage = 0;
                var reauthorised = false;
                var retry = 0;
                var allPages = new List<WebApi.History>();
                List<WebApi.History> page = null;

                do
                {
                    reauthorised = false;

                    var requestUrl = string.IsNullOrWhiteSpace(contactId)
                        ? string.Concat(BaseUrl, BaseEndPoint, HistoryEndPoint)
                        : string.Concat(BaseUrl, BaseEndPoint, ContactEndPoint, "/", contactId, "/history");
                    // The skip offset counts the records already requested, so a pageSize of 50
                    // gives skips of 0, 50 and 100 over the first three pages, with results
                    // ordered by sequence descending.
                    var paging = string.Format("$orderBy=sequence%20desc&$top={0}&$skip={1}", pageSize, requestPage);

                    if (string.IsNullOrWhiteSpace(filter))
                        requestUrl = string.Concat(requestUrl, "?", paging);
                    else
                        requestUrl = string.Concat(requestUrl, "?$filter=", filter, "&", paging);

                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Default headers persist on the client across passes, so the old value is
                    // removed before adding, which keeps the header from collecting duplicate
                    // values.
                    httpClient.DefaultRequestHeaders.Remove("Act-Database-Name");
                    httpClient.DefaultRequestHeaders.Add("Act-Database-Name", ActDatabaseName);
                    // The token is read again on every pass, so the retry after reauthorisation
                    // sends the current value.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

                    var response = await httpClient.GetAsync(requestUrl);

                    var responseBody = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        page = JsonConvert.DeserializeObject<List<WebApi.History>>(responseBody);
                        if (page != null && page.Count > 0) allPages.AddRange(page);
                        // The offset moves only on success, so a retry after reauthorisation asks
                        // for the same page again.
                        requestPage += pageSize;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    else if (response.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        throw new Exception(
                            string.Format("Error {0} received accessing URL:\r\n{1}", response.StatusCode, responseBody));
                    }
                    else
                    {
                        // The retry counter is never reset, so only one reauthorisation is allowed
                        // per call, and a second 401 on any later page throws.
                        if (retry != 0)
                        {
                            throw new Exception(
                                string.Format("Authorisation failed with {0}:\r\n{1}", response.StatusCode, responseBody));
                        }
                        retry++;
                        await AuthoriseAsync(true);
                        // This keeps the loop running even before any page has been read, when
                        // page is still null.
                        reauthorised = true;
                    }
                } while ((page != null && page.Count > 0) | reauthorised);

                return allPages;
            }
        }
    }
}
