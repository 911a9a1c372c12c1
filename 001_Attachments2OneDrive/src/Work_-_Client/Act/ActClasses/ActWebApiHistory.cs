/* ================================================
 * Act! Web Api access classes
 * 
 * Module: Histories
 * Purpose: Handle Histories
* ================================================ */

using IxviVex.WebApi;
using Newtonsoft.Json;    // use NuGet to add Json package 
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable IDE0063, IDE0090, IDE1006, CS1591, CA2211, CA1303, CA1812, CA1822, CA1848

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// Get all histories from a specific contact with the associated history details
        /// </summary>
        /// <param name="p_ContactId">Contact Id</param>
        /// <param name="p_Filter">Extra filtering of the packages</param>
        /// <param name="p_PageSize">Maximum number of rows to retrieve</param>
        /// <returns>List of histories</returns>
        public async Task<List<History>> GetContactHistoriesAsync(string p_ContactId, string p_Filter = "", int p_PageSize = 100)
        {
            List<History> _Response; 
            int _RequestPage, _PageDataCount;

            _Response = new List<History>();

            // The loop ends only when a page comes back empty or null, so a full last page costs
            // one extra request. For example, 250 rows with page size 100 give pages of 100, 100,
            // 50 and then 0, which is four requests.
            for (_RequestPage = 0, _PageDataCount = p_PageSize; _PageDataCount > 0; _RequestPage++)
            {
                List<History> _PageData = await GetContactHistoriesSinglePageAsync(p_ContactId, p_Filter, "", "", p_PageSize, _RequestPage, retryCount: null);

                _PageDataCount = (_PageData != null) ? _PageData.Count : 0;

                if (_PageData != null) { _Response.AddRange(_PageData); }
            }

            return _Response; 
        }

        /// <summary>
        /// Get a list of histories from a specific contact with the associated history details
        /// </summary>
        /// <param name="contactId">Contact Id</param>
        /// <param name="filter">Extra filtering of the packages</param>
        /// <param name="orderBy">Sort order of the histories</param>
        /// <param name="select">Fields to retrieve</param>
        /// <param name="pageSize">Maximum number of rows to retrieve</param>
        /// <param name="requestPage">Page number to request from the data, first page is 0</param>
        /// <param name="retryCount">Number of retries already done after a refused login</param>
        /// <returns>List of histories, null when nothing was found</returns>
        public async Task<List<History>> GetContactHistoriesSinglePageAsync(string contactId, string filter = "", string orderBy = "", string select = "", int pageSize = 100, int requestPage = 0, int retryCount = 0)
        {
            List<History> _Response;

            string _Url, _Parm;

            // Authorisation completes before BearerToken is copied into the request header.
            AuthoriseAsync(false).Wait();

            using (HttpClient _Client = new HttpClient())
            {
                // A zero-based page number becomes a row offset, so page 2 with page size 100
                // skips 200 rows.
                int _From = requestPage * pageSize;

                _Response = new List<History>();

                // An empty contact id queries the documents endpoint instead of one contact's
                // histories.
                _Url = (string.IsNullOrWhiteSpace(contactId)) ? $"{BaseUrl}{BaseEndPoint}{DocumentsEndPoint}?"
                                                              : $"{BaseUrl}{BaseEndPoint}{ContactEndPoint}('{contactId}'){HistoriesExpand}?";

                _Parm = $"$top={pageSize}&$skip={_From}";

                // The filter is appended as given, so it must already be a complete query
                // fragment.
                _Url = (string.IsNullOrWhiteSpace(filter)) ? _Url + _Parm : _Url + $"&{filter}" + "&" + _Parm;

                if (!string.IsNullOrWhiteSpace(select)) { _Url += $"&$select={select}"; }

                if (!string.IsNullOrWhiteSpace(orderBy)) { _Url += $"&$orderby={orderBy}"; }

                _Url = _Url.TrimEnd(new char[] { '?' });

                _Client.DefaultRequestHeaders.Accept.Clear();
                _Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                _Client.DefaultRequestHeaders.Add("DbName", ActDatabaseName);
                _Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("CompanyLogon", BearerToken);

                HttpResponseMessage _Result = await _Client.GetAsync(_Url);

                // The body is read before the status check so that it can go into the exception
                // message.
                string _JsonString = await _Result.Content.ReadAsStringAsync();

                if (_Result.IsSuccessStatusCode) 
                {
                    var _PageData = JsonConvert.DeserializeObject<List<History>>(_JsonString);

                    if (_PageData != null)
                    {
                        if (_PageData.Count > 0)
                        {
                            _Response.AddRange(_PageData);
                        }
                    }

                    return _Response;
                }

                // On Unauthorized the call re-authorises and retries itself, waiting 1 s, 2 s and
                // so on up to 5 s. After five retries, about 15 s of waiting, the next refusal
                // throws.
                if (_Result.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    if (retryCount >= 5) { throw new Exception(string.Format("WebRequest async failed after 5 retries for: {0}", _Result.StatusCode)); }

                    retryCount++;

                    Thread.Sleep(1000 * retryCount);

                    await AuthoriseAsync(true);

                    return await GetContactHistoriesSinglePageAsync(contactId, filter, orderBy, select, pageSize, requestPage, retryCount);
                }

                // NotFound yields null rather than an empty list; the paging loop treats that as
                // the end of the data.
                if (_Result.StatusCode == System.Net.HttpStatusCode.NotFound) { return null; }

                throw new Exception($"{_Result.StatusCode}: {_JsonString}");
            }
        }
    }
}
