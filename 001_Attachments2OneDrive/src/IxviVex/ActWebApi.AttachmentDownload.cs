/*
 * Downloads the attachment data for one parent record into a local file and returns the file's
 * path, or null on failure. The method authorises first, then sends a bearer-token GET whose OData
 * filter picks attachments by the record's type code and id. A success writes the raw response
 * bytes to fileName. A 401 triggers re-authorisation and a single retry, and any other status
 * returns null.
 */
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
        public async Task<string> GetAttachmentAsync(string parentRecordType, string recordId, string fileName)
        {
            // Passing false here; the true variant is called only after the server rejects the
            // token.
            await AuthoriseAsync(false);
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
                string url = BaseUrl + BaseEndPoint + AttachmentEndPoint + "?$select=bodylength&$filter=((objecttypecode eq '" + parentRecordType + "') and (objectid eq '" + recordId + "'))";
                HttpResponseMessage response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    byte[] byteArray = await response.Content.ReadAsByteArrayAsync();
                    if (byteArray == null)
                        return null;
                    // WriteAllBytes creates the file or overwrites an existing one at fileName.
                    File.WriteAllBytes(fileName, byteArray);

                    return fileName;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    await AuthoriseAsync(true);
                    // The client still holds the old header, so it must be replaced with the
                    // refreshed BearerToken before retrying.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
                    // Only one retry is made: a second failure, including another 401, returns
                    // null.
                    response = await httpClient.GetAsync(url);
                    if (!response.IsSuccessStatusCode)
                        return null;
                    byte[] retryByteArray = await response.Content.ReadAsByteArrayAsync();
                    if (retryByteArray == null)
                        return null;
                    File.WriteAllBytes(fileName, retryByteArray);

                    return fileName;
                }
                else
                    return null;

            }
        }
    }
}
