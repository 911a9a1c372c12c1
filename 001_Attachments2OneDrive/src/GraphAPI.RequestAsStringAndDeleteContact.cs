/*
 * Sends authenticated requests to a Graph endpoint: a GET whose body comes back as text, and a
 * contact deletion reduced to a true or false result.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Graph;
using Microsoft.Graph.Extensions;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Act.Shared;


using Act.Shared.Collections;
using Microsoft.Graph.Auth;
using Act.Framework;

namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Makes a HTTP asynchronous GET request, with the authtoken, and returns the response as a string
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        async Task<string> MakeRequestWithTokenAsyncAsString(string url)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage responseMessage = null;

                {
                    //add the token in Authorization header
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    // The access token comes from the shared authResult field, so it must be set
                    // before the call; if it is still null, the exception is caught below and its
                    // text is returned instead.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                    responseMessage = await httpClient.SendAsync(request);
                }

                // The body is returned whatever the status code, so an error response from the
                // server comes back as ordinary text.
                return await responseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex) { return ex.ToString(); }
        }



        /// <summary>
        /// Deletes an Email contact
        /// </summary>
        /// <param name="emailContactId"></param>
        /// <returns></returns>
        async Task<bool> DeleteEmailContactAsync(string emailContactId)
        {
            // The middle argument is empty, so the URL is the endpoint, a slash and the id; for
            // example, an endpoint ending in /contacts and id 42 gives /contacts/42.
            var serviceUrl = String.Format("{0}/{1}{2}",
                GetEndPointURL(graphAPIEndpoint_Contacts, true),
                "",
                emailContactId);

            HttpResponseMessage responseMessage = await DeleteHttpResponseWithToken(serviceUrl);
            var responseHandler = new ResponseHandler(new Serializer());

            // A null response is treated as a failed deletion rather than dereferenced.
            if (responseMessage == null)
                return false;

            // Any status outside 200 to 299, such as 404 for an unknown id, makes the deletion
            // report false.
            if (!responseMessage.IsSuccessStatusCode)
            {
                string contents = await responseMessage.Content.ReadAsStringAsync();
                return false;
            }
            return true;
        }
    }
}
