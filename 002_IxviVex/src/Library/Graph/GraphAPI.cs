/*
 * Sends Microsoft Graph requests over HTTP and turns the replies into Graph SDK objects: JSON
 * batch posts, updates to a mail message's categories, and a silent token refresh. Requests go
 * through the shared token-carrying POST and PATCH helpers, using the endpoint fields held by this
 * class. Each request method returns the parsed object on a success status and null otherwise. The
 * refresh step reads the stored authentication result and renews it shortly before it expires.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using Microsoft.Graph.Auth;

using Newtonsoft.Json;
using System.Linq;
using System.Text;

namespace IxviVex {
    /// <summary>
    /// Class to encapsulate methods to access and update files via microsoft graph API
    /// 
    /// Note that each AAD account is tied to a single oneDrive tenant
    /// </summary>
    public partial class GraphAPI {

        #region auth and base http methods
        public async Task<BatchResponse> PostBatchHttpResponseWithToken(BatchRequest batchRequest) {
            try {
                string requestURL = graphAPIEndpoint + "/$batch";
                // Null properties are left out of the JSON, and dates are converted to UTC and
                // written with second precision and a trailing Z.
                string requestBody = JsonConvert.SerializeObject(batchRequest, Formatting.None,
                new JsonSerializerSettings {
                    NullValueHandling = NullValueHandling.Ignore,
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateFormatString = "yyyy-MM-ddTHH:mm:ssZ"
                });

                var responseHandler = new ResponseHandler(new Serializer());
                var response = await PostHttpResponseWithToken(requestURL, requestBody);
                BatchResponse batchResponse = null;
                // A failed status does not throw; the body is read and discarded, so callers must
                // check for a null result.
                if (response.IsSuccessStatusCode) {
                    string content = await response.Content.ReadAsStringAsync();
                    batchResponse = JsonConvert.DeserializeObject<BatchResponse>(content);
                }
                else {
                    await response.Content.ReadAsStringAsync();
                }
                return batchResponse;
            } catch {
                throw;
            }
        }
        #endregion

        #region message http methods
        /// <summary>
        /// add category to the given message
        /// </summary>
        public async Task<Message> AddCategoryToMessage(string removeCategory, string newCategory, Message message) {
            // The request body replaces the message's whole category list, so it is rebuilt from
            // the message's current categories.
            try {
                HttpResponseMessage response;
                StringBuilder nestedRequestBody = new StringBuilder();
                nestedRequestBody.Append(@"{""categories"": [");

                // Every entry equal to removeCategory, ignoring case under the current culture, is
                // dropped, and a blank removeCategory keeps them all. For example, categories Red
                // and Blue, with remove "red" and new "Green", give {"categories": ["Blue",
                // "Green"]}.
                for(int i=0;i<message.Categories.Count(); i++) {
                    if (!string.IsNullOrWhiteSpace(removeCategory) && message.Categories.ElementAt(i).Equals(removeCategory, StringComparison.CurrentCultureIgnoreCase)) {
                        continue; //remove the category for all cases
                    } else {
                        nestedRequestBody.Append(string.Format(@"""{0}"",", message.Categories.ElementAt(i)));
                    }
                }
                // The loop leaves a trailing comma after each kept entry, and newCategory always
                // closes the list. If every entry was removed, the body is {"categories": [
                // "Green"]}.
                nestedRequestBody.Append($@" ""{newCategory}""");
                nestedRequestBody.Append("]}");
                 
                ResponseHandler responseHandler = new ResponseHandler(new Serializer());
                //PATCH /me/messages/{message_ID}
                response = await PatchHttpResponseWithToken(string.Format(GetEndPointURL(graphAPIEndpoint_SingleMessage, true), message.Id), nestedRequestBody.ToString());
                // Only a success status is parsed into a Message; any other status yields null.
                if (response.IsSuccessStatusCode) {
                    return await responseHandler.HandleResponse<Message>(response);
                }
                await response.Content.ReadAsStringAsync();
                return null;
            } catch {
                throw;
            }
        }
        #endregion

        #region private helper methods
        /// <summary>
        /// check if user authentication is about to expire. Try to refresh silently. 
        /// </summary>
        private async Task<bool> RefreshUserTokenSilentlyAsync() {
            // Renews the token once the time is within one minute of ExpiresOn. When authResult is
            // null, the lifted comparison is false and no refresh runs.
            if (DateTimeOffset.Now >= authResult?.ExpiresOn.AddMinutes(-1))
            {
                //interactive is set to false, indicating silent refresh is required
                if (await this.Authenticate(authResult!.Account.Username, authResult!.AccessToken, false, false))
                    Logging.WriteLine($"RefreshUserTokenSilentlyAsync start");
            }
            // Callers get true whether or not a refresh ran or succeeded.
            return true;
        }
        #endregion
    }
}
