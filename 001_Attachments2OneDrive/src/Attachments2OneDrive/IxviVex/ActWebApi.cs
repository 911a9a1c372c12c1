/*
 * Sends a partial update of a History record to the Act! web API as a JSON PATCH and returns true
 * on success. It authorises first, builds the record URL from the base URL and endpoint
 * properties, and serialises the changes with null fields left out, so only values that are set
 * are sent. Dates are written with a trailing Z only when datesUTC is true. On a 401 response it
 * forces a new token and retries once; any other failure becomes an exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IxviVex.WebApi;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// Patch (merge update) the History entity in Act!Today
        /// </summary>
        /// <param name="historyChanges"></param>
        /// <param name="datesUTC"></param>
        /// <returns></returns>
        public async Task<bool> PatchHistoryAsync(History historyChanges, bool datesUTC=false)
        {
            string message = "";
            await this.AuthoriseAsync(false);

            // Adds a trailing slash so the URL joins correctly; this changes BaseUrl for later
            // calls as well.
            if (!this.BaseUrl.EndsWith("/"))
            {
                this.BaseUrl = this.BaseUrl + "/";
            }
            Logging.WriteLine("BaseUrl: " + this.BaseUrl, null, true, false, false, null);
            Logging.WriteLine("BaseEndPoint: " + this.BaseEndPoint, null, true, false, false, null);
            Logging.WriteLine("HistoryEndPoint: " + this.HistoryEndPoint, null, true, false, false, null);

            // For an id of 42 the URL ends with HistoryEndPoint followed by "/42".
            string url = this.BaseUrl + this.BaseEndPoint + this.HistoryEndPoint + "/" + historyChanges.id;

            // Do the patch
            string content = JsonConvert.SerializeObject(historyChanges, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateFormatString = "yyyy-MM-ddTHH:mm:ss" + (datesUTC ? "Z" : "")
            });
            HttpResponseMessage response = await RestAPI.PatchHttpResponseWithBearerToken(url, this.BearerToken, content, "application/json", null, null);

            // Decipher the http response
            string s = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // Passing true makes AuthoriseAsync refresh the token, and the same content is sent
            // once more.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Unauthorized (e.g. token has expired?)
                // Refresh the Act WebApi token
                await this.AuthoriseAsync(true);
                response = await RestAPI.PatchHttpResponseWithBearerToken(url, this.BearerToken, content, "application/json", null, null);
                s = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }

            // The body parsed here comes from whichever attempt ran last.
            var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(s);
            message = "";

            // The message becomes "Invalid relations" only when that exact relationship error text
            // is present; otherwise the exception has an empty message.
            if (errorResponse != null && errorResponse.message == "The request is invalid.")
            {
                // The ModelState consists of a number of Relationship View Error Messages.
                if (errorResponse.modelState != null
                    && errorResponse.modelState.relationships != null
                    && errorResponse.modelState.relationships.Length > 0)
                {
                    foreach (var errorText in errorResponse.modelState.relationships)
                    {
                        if (errorText == "The relationship to the contact, company, group or opportunity could not be saved.")
                        {
                            message = "Invalid relations";
                        }
                    }
                }
                throw new Exception(message);
            }

            // For any other failure, a 404 gives "History not found" and every other status gives
            // an empty message.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                message = "History not found";
            }
            throw new Exception(message);
        }
    }
}
