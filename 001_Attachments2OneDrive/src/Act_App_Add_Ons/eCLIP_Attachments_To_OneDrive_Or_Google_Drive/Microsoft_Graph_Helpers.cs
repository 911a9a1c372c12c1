/*
 * Creates a contact through Graph by serialising the given Contact to JSON and posting it to the
 * contacts endpoint with the stored token. Returns the created contact parsed from a successful
 * reply, or null otherwise.
 */
using Microsoft.Graph;

using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxviVex
{
    public partial class GraphAPI
    {
        public async Task<Contact> CreateEmailContact(Contact emailContact)
        {
            var url = GetEndPointURL(graphAPIEndpoint_Contacts, true);
            var responseHandler = new Microsoft.Graph.ResponseHandler(new Microsoft.Graph.Serializer());
            // Clears ODataType on the caller's object; since nulls are ignored below, the property
            // is left out of the JSON body.
            emailContact.ODataType = null;
            // Dates are written in UTC with milliseconds and an offset, for example
            // 2020-01-01T10:00:00.000+00:00.
            var request = await PostHttpResponseWithToken(url, JsonConvert.SerializeObject(emailContact, Formatting.None,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore,
                        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffzzz"
                    }));
            Contact returnContact = null;
            if (request.IsSuccessStatusCode)
            {
                returnContact = await responseHandler.HandleResponse<Microsoft.Graph.Contact>(request);
                return returnContact;
            }
            else
            {
                // The error body is read but neither returned nor logged, so a failed request
                // yields null.
                string responseString = await request.Content.ReadAsStringAsync();
                return returnContact;
            }
        }
    }
}
