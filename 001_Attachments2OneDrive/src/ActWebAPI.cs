/*
 * Sends a partial update of one record to a REST endpoint as a JSON PATCH and returns true when
 * the server accepts it. Before each request AuthoriseAsync runs, and the shared BaseUrl,
 * BaseEndPoint and BearerToken build the call. A 401 response makes the method wait, force
 * re-authorisation and call itself with a raised retry count. Any other failure throws an
 * exception whose message comes from the error body or the status code.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

using Newtonsoft.Json;

using Act.Data;
using Act.Framework.RestAPI;

using IxviVex.WebApi;

namespace IxviVex
{
    public partial class ActWebApi
    {
        #region Get Record Methods
        public async Task<bool> PatchRecordAsync(string recordType, string recordId, object recordChanges, bool datesUTC, int? retryCount = null)
        {
            bool result;

            await AuthoriseAsync();

            // BaseUrl itself is rewritten, so the trailing slash stays for later calls and the URL
            // built below always has a separator before BaseEndPoint.
            if (!BaseUrl.EndsWith("/"))
            {
                BaseUrl = BaseUrl + "/";
            }

            try
            {
                string url = BaseUrl + BaseEndPoint + recordType + "/" + recordId;
                // Null properties are left out, so only the fields that were set get patched.
                // Dates are sent to the second, with "Z" appended only when datesUTC is true.
                string jsonString = JsonConvert.SerializeObject(recordChanges, Formatting.Indented, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateFormatString = "yyyy-MM-ddTHH:mm:ss" + (datesUTC ? "Z" : "")
                });

                HttpResponseMessage response = await RestAPI.PatchHttpResponseWithBearerToken(url, BearerToken, jsonString, "application/json");

                string jsonResult = await response.Content.ReadAsStringAsync();

                if (! response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // The count goes from null to 1, then up to 5, with waits of 1 to 5
                        // seconds (15 in total). A sixth 401 arrives with count 5 and throws.
                        // Thread.Sleep blocks the calling thread during each wait.
                        if (retryCount.HasValue && retryCount.Value >= 5)
                        {
                            throw new Exception(string.Format("The request was not authorised ({0}): {1}", response.StatusCode, jsonResult));
                        }

                        retryCount = retryCount.HasValue ? retryCount + 1 : 1;
                        Thread.Sleep(1000 * retryCount.Value);

                        await AuthoriseAsync(true);
                        result = await PatchRecordAsync(recordType, recordId, recordChanges, datesUTC, retryCount);

                        return result;
                    }

                    // A validation failure that lists "Resource DELETED." gives the deleted
                    // message and a 404 gives the not-found message. Any other error throws with
                    // an empty message.
                    string errorMessage = "";

                    ErrorResponse errorResult = JsonConvert.DeserializeObject<ErrorResponse>(jsonResult);

                    if (errorResult != null && errorResult.message == "Validation Failed")
                    {
                        if (errorResult.modelState != null && errorResult.modelState.relationships != null && errorResult.modelState.relationships.Length > 0)
                        {
                            string[] parts = errorResult.modelState.relationships;

                            for (int i = 0; i < parts.Length; i++)
                            {
                                if (parts[i] == @"Resource DELETED.")
                                {
                                    errorMessage = @"The record has been deleted.";
                                }
                            }
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        errorMessage = @"The record was not found (it has been deleted).";
                    }

                    throw new Exception(errorMessage);
                }

                result = true;
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }
        #endregion
    }
}
