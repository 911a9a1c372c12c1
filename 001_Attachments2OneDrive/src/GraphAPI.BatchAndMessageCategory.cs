/*
 * Sends two kinds of Microsoft Graph request through the class's token-bearing HTTP helpers. One
 * posts a serialized batch to the $batch endpoint and parses the reply. The other rebuilds a
 * message's category list and PATCHes it back. Both return null when the HTTP status is not
 * successful.
 */
using Act.Framework;
using Act.Framework.OutlookObjects;

using Microsoft.Graph;

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using Message = Microsoft.Graph.Message;

namespace IxviVex
{
    public partial class GraphAPI
    {
        public async Task<BatchResponse> BatchRequest(BatchRequest batchRequest)
        {
            var responseHandler = new ResponseHandler(new Serializer());

            // Null properties are left out of the JSON, and dates are written as UTC ISO strings
            // with milliseconds.
            var response = await PostHttpResponseWithToken(graphAPIEndpoint + "/$batch",
            Newtonsoft.Json.JsonConvert.SerializeObject(batchRequest, Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                            DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
                            DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
                            DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ"
                        })
                    );

            // Stays null on a failed status, so callers must check before use.
            BatchResponse batchResponse = null;

            if (response.IsSuccessStatusCode)
            {
                batchResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                var responseError = await response.Content.ReadAsStringAsync();
            }

            return batchResponse;
        }

        public async Task<Message> UpdateMessageCategory(Message message, string removeCategory, string newCategory)
        {
            var responseHandler = new ResponseHandler(new Serializer());

            var s = new StringBuilder();

            s.Append("{\"categories\": [");

            // Matching is case-insensitive under the current culture, and a blank removeCategory
            // keeps every entry. For example, ["Red","Done"] with removeCategory "done" and
            // newCategory "Filed" gives {"categories": ["Red","Filed"]}.
            for (var i = 0; i < message.Categories.Count(); i++)
            {
                if (!string.IsNullOrWhiteSpace(removeCategory) && string.Equals(message.Categories.ElementAt(i), removeCategory, StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                s.Append("\"" + message.Categories.ElementAt(i) + "\",");
            }

            // Each kept entry already ends with a comma, so newCategory is always added last with
            // no trailing comma.
            s.Append("\"" + newCategory + "\"");

            s.Append("]}");

            // The {id} placeholder in the message URL template is replaced with the message id.
            // The PATCH body replaces the whole categories array.
            HttpResponseMessage response = await PatchHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_SingleMessage, true).Replace("{id}", message.Id), s.ToString());

            if (response.IsSuccessStatusCode)
            {
                return await responseHandler.HandleResponse<Message>(response);
            }
            else
            {
                var responseError = await response.Content.ReadAsStringAsync();
            }

            // Reached only on a failed status.
            return null;
        }
    }
}
