/*
 * Sends new contacts and histories to a web API as indented JSON POST requests, each through its
 * own HttpClient carrying a JSON Accept header and a bearer token. Both methods build the address
 * from BaseUrl, BaseEndPoint and a per-resource end point, and deserialise the reply into the same
 * type they sent. On an unauthorised reply, each method calls AuthoriseAsync(true) while the
 * shared RetryCount is under 3 and then calls itself again. Other failures become exceptions whose
 * text is built from the response.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using IxviVex.WebApi;

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// Posts the contact and returns the server's version of it. Failures arrive as
        /// HttpRequestException from EnsureSuccessStatusCode and are sorted by the text of the
        /// exception's message.
        /// </summary>
        public async Task<Contact> CreateContactAsync(Contact NewContact)
        {
            String                  Url, Json = "", ResponseContent = "";
            using (HttpClient       HttpClient = new HttpClient())
            {
                try
                {
                    HttpResponseMessage HttpResponse;

                    Url = BaseUrl + BaseEndPoint + ContactEndPoint;

                    HttpClient.DefaultRequestHeaders.Accept.Clear();
                    HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

                    // Null properties are left out of the body, so unset fields are not sent at
                    // all.
                    Json = JsonConvert.SerializeObject(NewContact, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                    HttpResponse = await HttpClient.PostAsync(Url, new StringContent(Json, Encoding.UTF8, "application/json"));

                    // The body is read before the status check so that the error text built in the
                    // catch block can include the server's reply.
                    ResponseContent = await HttpResponse.Content.ReadAsStringAsync();

                    HttpResponse.EnsureSuccessStatusCode();
                    RetryCount = 0;

                    return HttpResponse.IsSuccessStatusCode ? JsonConvert.DeserializeObject<Contact>(ResponseContent) : null;
                }
                catch (HttpRequestException ex)
                {
                    // The message from EnsureSuccessStatusCode includes the numeric status code,
                    // so any message without "401" is treated as a non-authorisation failure. It
                    // is rethrown with the request JSON and the response body.
                    if (String.IsNullOrWhiteSpace(ex.Message) || ex.Message.Contains("401") == false)
                    {
                        StringBuilder           Text = new StringBuilder();
                        
                        Text.AppendLine(ex.Message);
                        Text.AppendLine($"JSON: {Json}");
                        Text.AppendLine($"Response: {ResponseContent}");

                        throw new Exception(Text.ToString());
                    }
                    else if (RetryCount < 3)
                    {
                        RetryCount++;

                        // The request is repeated only when re-authorisation returns a non-blank
                        // value. A blank result falls through to rethrow the original exception.
                        if (String.IsNullOrWhiteSpace(await AuthoriseAsync(true)) == false)
                        {
                            Contact Result = await CreateContactAsync(NewContact);

                            return Result;
                        }
                    }

                    throw ex;
                }
                finally
                {
                    RetryCount = 0;
                }
            }
        }

        /// <summary>
        /// Posts a history entry. Failures are read from the status code and from an ErrorResponse
        /// body rather than from an exception, so each failing path ends in an explicit throw.
        /// </summary>
        public async Task<History> CreateHistoryAsync(History NewHistory, Boolean datesUTC)
        {
            String                  Url, Json = null, ResponseContent = null;
            using (HttpClient       HttpClient = new HttpClient())
            {
                HttpResponseMessage HttpResponse = null;

                if (BaseUrl.StartsWith("http") == false)
                    BaseUrl = $"https://{BaseUrl}";

                Logging.WriteLine($"BaseUrl: {BaseUrl}");
                Logging.WriteLine($"{nameof(CreateHistoryAsync)}: {BaseEndPoint}");
                Logging.WriteLine($"HistoryEndPoint: {HistoryEndPoint}");

                Url = BaseUrl + BaseEndPoint + HistoryEndPoint;

                HttpClient.DefaultRequestHeaders.Accept.Clear();
                HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

                // Dates are written as yyyy-MM-ddTHH:mm:ss. When datesUTC is true, a literal Z is
                // appended, so 14:05:09 ends in T14:05:09Z. When it is false, the date carries no
                // zone marker.
                Json = JsonConvert.SerializeObject(NewHistory, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DateFormatHandling = DateFormatHandling.IsoDateFormat, DateFormatString = $"yyyy-MM-ddTHH:mm:ss{(datesUTC ? "Z" : "")}" });
                HttpResponse = await HttpClient.PostAsync(Url, new StringContent(Json, Encoding.UTF8, "application/json"));

                ResponseContent = await HttpResponse.Content.ReadAsStringAsync();

                if (HttpResponse.IsSuccessStatusCode == false)
                {
                    ErrorResponse ErrorResponse = JsonConvert.DeserializeObject<ErrorResponse>(ResponseContent);
                    String ResponseText = "";
       
                    // The currency message is recognised only when the server reports this exact
                    // null-reference text and a relationships entry matches the CR01 string word
                    // for word.
                    if (ErrorResponse != null && ErrorResponse.message == "Object reference not set to an instance of an object.")
                    {
                        if (ErrorResponse.modelState != null && ErrorResponse.modelState.relationships.Count() > 0)
                        {
                            String[] Errors = (String[])ErrorResponse.modelState.relationships;

                            for (Int32 I = 0; I < Errors.Length; I++)
                            {
                                if (Errors[I] == "CR01:Currency doesn't exist. Ex:{0}")
                                    ResponseText = "The currency does not exist.";
                            }
                        }
                    }
                    else if (HttpResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        ResponseText = "The history end point was not found.";
                    }
                    else if (HttpResponse.StatusCode == HttpStatusCode.Unauthorized && RetryCount < 3)
                    {
                        // In this branch the unauthorised status is checked directly, and the
                        // result of AuthoriseAsync is ignored before the request is repeated.
                        RetryCount++;

                        try
                        {
                            await AuthoriseAsync(true);

                            History Result = await CreateHistoryAsync(NewHistory, datesUTC);

                            return Result;
                        }
                        finally
                        {
                            RetryCount = 0;
                        }
                    }

                    // Statuses other than the currency case and not found reach this line with an
                    // empty message, as does an unauthorised reply once RetryCount has reached 3.
                    throw new Exception(ResponseText);
                }
                else
                {
                    // A success status is taken to mean the body holds the created history as
                    // JSON.
                    History History = JsonConvert.DeserializeObject<History>(ResponseContent);

                    return History;
                }
            }
        }
    }
}
