/*
 * Partial class methods that call a web API over HTTP to delete attachment and contact records,
 * and to fetch an attachment record and write its data under a local folder. Each method builds
 * its URL by joining BaseUrl, BaseEndPoint, an entity endpoint and ids in parentheses. Each
 * creates its own HttpClient with a JSON Accept header and a Bearer header taken from BearerToken.
 * DeleteAttachmentAsync and SaveAttachmentAsync first await AuthoriseAsync(false);
 * DeleteContactAsync does not. SaveAttachmentAsync also uses the shared members Folder and
 * destFolder.
 */
using System;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Converters;
using System.Threading;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxviVex
{
    using System;
    using Newtonsoft.Json;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Newtonsoft.Json.Converters;
    using System.Threading;
    using System.IO;
    using System.Text.Json;
    using System.Threading.Tasks;

    public partial class ActWebApi
    {

        public async Task<bool> DeleteAttachmentAsync(string parentRecordType, string recordId, int retryCount)
        {
            string accessToken = await AuthoriseAsync(false);     // Wait asynchronously for access token to be returned
            string requestUrl;

            using (var _client = new HttpClient())
            {
                // Both keys go in their own parentheses after the endpoint, so type "a" and id "7"
                // end the URL with "(a)(7)".
                requestUrl = BaseUrl + BaseEndPoint + AttachmentEndPoint + "(" + parentRecordType + ")" + "(" + recordId + ")";
                _client.DefaultRequestHeaders.Accept.Clear();
                _client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", BearerToken);
                HttpResponseMessage response = await _client.DeleteAsync(requestUrl);
                string strResponse = "";

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // A 401 response triggers a retry: the method waits 1000 ms times the new
                        // attempt number, re-authorises with true, and calls itself with the count
                        // raised by one. Starting from 0 this gives up to five retries with waits
                        // of 1 to 5 seconds; a 401 when retryCount is already 5 throws instead.
                        if (retryCount < 5)
                        {
                            int retryAttempts = retryCount + 1;
                            Thread.Sleep(1000 * retryAttempts);
                            await AuthoriseAsync(true);
                            return await DeleteAttachmentAsync(parentRecordType, recordId, retryCount: retryAttempts);
                        }
                        else
                            throw new Exception(string.Format("Request to delete failed  {0}", response.StatusCode));
                    }
                    else {
                        // Any failure other than 401 does not throw: the response body is logged
                        // in verbose mode and the method returns false.
                        strResponse = await response.Content.ReadAsStringAsync();
                        if (strResponse != null)
                        {
                            Logging.WriteLine(strResponse, verbose: true);
                        }
                    }
                    return false;
                }
            }
        }

        public async Task<bool> DeleteContactAsync(string contactId)
        {
            // A null or empty id is rejected before any request is sent.
            if (string.IsNullOrEmpty(contactId))
                throw new Exception(string.Format("Contact Id is required  {0}", contactId));

            string requestUrl;

            using (var _client = new HttpClient())
            {
                requestUrl = BaseUrl + BaseEndPoint + ContactEndPoint + "(" + contactId + ")";
                _client.DefaultRequestHeaders.Accept.Clear();
                _client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                // The MSCRMCallerID header carries ActDatabaseName with the delete request.
                _client.DefaultRequestHeaders.Add("MSCRMCallerID", ActDatabaseName);

                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", BearerToken);
                // The delete is awaited by blocking on Result, and the body is then read whatever
                // the status.
                HttpResponseMessage response = _client.DeleteAsync(requestUrl).Result;
                string strResponse = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // A success status returns true only when the body is empty or whitespace; a
                    // success with content returns false. Any failure status throws with the
                    // status code and body.
                    return string.IsNullOrWhiteSpace(strResponse);
                }
                else
                    throw new Exception(string.Format("Request to delete failed  {0}  {1}", response.StatusCode, strResponse));
            }
        }

        private async Task<string> SaveAttachmentAsync(string parentRecordType, string recordId, string fileName)
        {

            string accessToken = await AuthoriseAsync(false);     // Wait asynchronously for access token to be returned
            string requestUrl;
            // The query asks only for the field named by parentRecordType plus createdon on the
            // record given by recordId.
            requestUrl = BaseUrl + BaseEndPoint + AttachmentEndPoint + "(" + recordId + ")" + "?$select=" + parentRecordType + ",createdon";


            try
            {
                using (var _client = new HttpClient())
                {
                    _client.DefaultRequestHeaders.Accept.Clear();
                    _client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", BearerToken);
                    var response = await _client.GetAsync(requestUrl);
                    string strResponse = await response.Content.ReadAsStringAsync();

                    // Both a success status and a non-blank body are required; anything else
                    // throws naming the record id.
                    if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(strResponse))
                    {
                        var obj = JsonConvert.DeserializeObject<dynamic>(strResponse);
                        var createdon = obj["createdon"];


                        // The target folder is created on first use so the later file write has a
                        // directory to land in.
                        if (!System.IO.Directory.Exists(Folder))
                        {
                            System.IO.Directory.CreateDirectory(Folder);
                        }
                        // destFolder is a shared member; it is set here to Folder joined with
                        // fileName and then used as the save target.
                        destFolder = Path.Combine(Folder, fileName);


                        await SaveDataToFile(requestUrl, destFolder, fileName);
                        // The caller receives this fixed message, not the saved file path.
                        string filePath = "Yes, Download Complete!";

                        return filePath;
                    }
                    else
                    {
                        throw new Exception(string.Format("Request to get attachment failed {0}", recordId));
                    }
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so callers keep the original stack trace.
                throw;
            }
        }

    }
}
