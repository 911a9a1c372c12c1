using Newtonsoft.Json;
using IxviVex.WebApi;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Net;

namespace IxviVex
{
    public partial class ActWebApi
    {
        private async Task<List<Activity>> GetContactActivitiesSinglePageAsync(string contactId, string filter, string orderBy, string select, int pageSize, int requestPage, int retryCount)
        {
            AuthoriseAsync(false).Wait();
            using (HttpClient httpClient = new HttpClient())
            {
                int skip = requestPage * pageSize;
                List<Activity> activities = new List<Activity>();
                List<Activity> page = null;

                string url = contactId.IsEmpty() ? BaseUrl + BaseEndPoint + TasksEndPoint + "$select=_regardingobjectid_value,regardingobjectid_contact&$expand=regardingobjectid_contact($select=fullname,emailaddress1,jobtitle),tas_CRM_Task_ActivityType($select=act_codevalue,tas_name),ownerid($select=fullname,tas_firstname,domainname)&$filter=_regardingobjectid_value eq '06ed2d57-de36-e411-846f-f04da24e8eaf' and activitytypecode eq 'task'" : BaseUrl + BaseEndPoint + ContactEndPoint + @"?$filter=contactid eq '" + contactId + "'&$select=firstname,lastname";
                string paging = string.Format("&$top={0}&$skip={1}", pageSize, skip);
                if (filter.IsEmpty())
                    url += paging;
                else
                    url += "and " + filter + "&" + paging;
                if (select.IsNotEmpty())
                    url += "?$select=" + select;
                if (orderBy.IsNotEmpty())
                    url += $"&$orderby={orderBy}";
                url = url.TrimEnd('?');

                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Add("Database", ActDatabaseName);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
                HttpResponseMessage response = await httpClient.GetAsync(url);

                string resp = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    page = JsonConvert.DeserializeObject<List<Activity>>(resp);
                    if (page != null && page.Count > 0)
                        activities.AddRange(page);

                    return activities;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    if (retryCount < 5)
                    {
                        retryCount++;
                        System.Threading.Thread.Sleep(1000 * retryCount);
                        await AuthoriseAsync(true);
                        return await GetContactActivitiesSinglePageAsync(contactId, filter, orderBy, select, pageSize, requestPage, retryCount);
                    }
                    throw new Exception("HttpClient error. " + response.StatusCode);
                }

                if (response.StatusCode == HttpStatusCode.NotFound)
                    return null;

                throw new Exception(string.Format("HttpClient error. {0} {1}", response.StatusCode, resp));
            }
        }
        public async Task<string> GetAttachmentAsync(string parentRecordType, string recordId, string fileName)
        {
            await AuthoriseAsync(false);
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
                string url = BaseUrl + BaseEndPoint + AttachmentEndPoint + "?$select=bodylength&$filter=((objecttypecode eq '" + parentRecordType + "') and (objectid eq '" + recordId;
                HttpResponseMessage response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    byte[] byteArray = await response.Content.ReadAsByteArrayAsync();
                    if (byteArray == null)
                        return null;
                    File.WriteAllBytes(fileName, byteArray);

                    return fileName;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    await AuthoriseAsync(true);
                    return await GetAttachmentAsync(parentRecordType, recordId, fileName);
                }
                else
                    return null;

            }
        }
    }
}
