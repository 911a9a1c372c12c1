/*
 * Sends an edited contact to the web API as an HTTP PUT and returns the contact the server sends
 * back. It first calls AuthoriseAsync(false) to have a bearer token, serializes the contact and
 * sends it to a URL ending in the contact's id. On a 401 it calls AuthoriseAsync(true), resends
 * the same JSON once with the new token, and throws if that also fails; any other failure status
 * throws at once with the status and response body.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxviVex.WebApi;

namespace IxviVex
{
    public partial class ActWebApi
    {
        public async Task<Contact> UpdateContactAsync(Contact EditedContact)
        {
            Contact result = null;

            // Reads the base parts and id when called, so for id 42 the URL ends in
            // ContactEndPoint + "/42".
            string UrlAction()
            {
                return BaseUrl + BaseEndPoint + ContactEndPoint + "/" + EditedContact.id;
            }

            // Must have valid token
            await AuthoriseAsync(false);

            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Accept.Clear();

                // Web API requirement
                http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(Defines.contentTypeApplicationJson));
                http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(Defines.authenticationSchemeBearer, BearerToken);

                // put is PUT !
                string contactJson = JsonConvert.SerializeObject
                (
                    value: EditedContact,
                    formatting: Newtonsoft.Json.Formatting.Indented,
                    settings: new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }
                );
                // Properties left null on EditedContact are omitted from the JSON, so they are not
                // sent in the PUT.
                var req = new HttpRequestMessage(new HttpMethod("PUT"), UrlAction()) { Content = new StringContent(contactJson, Encoding.UTF8, Defines.contentTypeApplicationJson) };
                var response = http.SendAsync(req).Result;
                string json = response.Content.ReadAsStringAsync().Result;

                if (response.IsSuccessStatusCode)
                {
                    // Returns the server's copy of the contact, not EditedContact.
                    result = JsonConvert.DeserializeObject<Contact>(json);
                    return result;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Session expiry, try again with fresh session Bearer Token.
                    await AuthoriseAsync(true);
                    // The default headers still hold the old token, so they are replaced; a new
                    // request message is built because HttpClient refuses to send one message
                    // twice.
                    http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(Defines.authenticationSchemeBearer, BearerToken);
                    var retryReq = new HttpRequestMessage(new HttpMethod("PUT"), UrlAction()) { Content = new StringContent(contactJson, Encoding.UTF8, Defines.contentTypeApplicationJson) };
                    response = await http.SendAsync(retryReq);
                    json = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        result = JsonConvert.DeserializeObject<Contact>(json);
                        return result;
                    }
                }
                // Reached on any non-401 failure or a failed retry; json holds the body of the
                // last response read.
                throw new Exception(string.Format("UpdateContactAsync: Unexpected status '{0}', errors '{1}'", response.StatusCode, json));
            }
        }
    }
}
