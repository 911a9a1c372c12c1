using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxviVex.WebApi;

namespace IxviVex
{
    /// <summary>
    /// Provides access to the Act! API for accessing contacts.
    /// </summary>
    public partial class ActWebApi
    {
        /// <summary>
        /// Gets the contacts in the current group
        /// </summary>
        /// <param name="groupId">The GUID of the group</param>
        /// <param name="editedSince">Restrict to Contacts edited since this date and time</param>
        /// <returns>A Task that results in the list of contacts matching the filters</returns>
        public async Task<List<Contact>> GetGroupContactsAsync(string groupId, DateTime? editedSince = null)
        {
            string filter = "";
            if (editedSince != null)
            {
                filter = Uri.EscapeDataString(string.Format(this.EditSinceFilter, editedSince.Value.ToString("yyyy-MM-ddTHH:mm:ss")));
            }
            return await GetGroupContactsAsync(groupId, filter, "");
        }

        /// <summary>
        /// Gets the contacts in the current group specified by the GUID of the group (and other optional filter and select formulas)
        /// </summary>
        /// <param name="groupId">The GUID of the group (Required)</param>
        /// <param name="filter">Ad Hoc filter formula (e.g. LastName eq 'Smith') (Optional)</param>
        /// <param name="select">Ad Hoc select/field list (e.g LastName, FirstName) (Optional)</param>
        /// <returns>A Task that results in a list of contacts</returns>
        public async Task<List<Contact>> GetGroupContactsAsync(string groupId, string filter, string select)
        {
            await AuthoriseAsync(false);
            HttpClient client = new HttpClient();
            try
            {
                int pageSize = PAGE_SIZE;
                int startIndex = 0;
                string url = "";
                List<Contact> queryResults = null;
                List<Contact> results = new List<Contact>();
                string getUrl = "";
                // now we need pagination
                do
                {
                    url = this.BaseUrl + this.BaseEndPoint + this.GroupEndPoint + "('" + groupId + "')" + this.AssociatedContactsEndPoint;
                    string paging = string.Format("$first={0}&$skip={1}", pageSize, startIndex);
                    getUrl = "";
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        getUrl += "$filter=" + filter + "&";
                    }
                    if (!string.IsNullOrWhiteSpace(select))
                    {
                        getUrl += "$select=" + select + "&";
                    }
                    getUrl += paging;
                    url += "?" + getUrl.TrimEnd(new char[] { '&' });
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Remove("x-api-req-actDatabaseName");
                    client.DefaultRequestHeaders.Add("x-api-req-actDatabaseName", this.ActDatabaseName);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.BearerToken);
                    var getResponse = client.GetAsync(url).Result;
                    var getResult = await getResponse.Content.ReadAsStringAsync();
                    if (getResponse.IsSuccessStatusCode)
                    {
                        queryResults = JsonConvert.DeserializeObject<List<Contact>>(getResult);
                        if (queryResults != null && queryResults.Count > 0)
                        {
                            results.AddRange(queryResults);
                        }
                        startIndex += pageSize;
                    }
                    else
                    {
                        throw new Exception(string.Format("Error retrieving contacts for group. The API returned a status code of: {0}. {1}", getResponse.StatusCode, getResult));
                    }
                    getResponse = null;
                } while (queryResults != null && queryResults.Count > 0);
                return results;
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }
        }
    }
}
