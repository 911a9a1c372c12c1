/*
 * Obtains the bearer token that the other web API calls send, by calling the authorise endpoint
 * with Basic credentials built from ActUsername and ActPassword. The token is kept in BearerToken
 * and reused until forceNew is passed. Unlike the data calls, Authorise reports request failures
 * by returning a message string instead of throwing. It returns null on success or when a token is
 * already held, so callers test the result for null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IxviVex.WebApi;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class ActWebApi
    {
        public async Task<string> Authorise(bool forceNew = false)
        {
            // When a token is already held, the method returns null (success) without making a
            // request, unless forceNew is true.
            if (BearerToken != null && !forceNew)
                return null;

            using (var client = new HttpClient())
            {
                if (!BaseUrl.EndsWith(@"/"))
                    BaseUrl += @"/";
                var url = BaseUrl + BaseEndPoint;
                if (!url.EndsWith(@"/"))
                    url += @"/";
                url += AuthoriseEndPoint;
                Logging.WriteLine($"{url}");
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                client.DefaultRequestHeaders.Add(@"ActDatabaseName", ActDatabaseName);
                // Uses the Basic scheme with the value Base64.Encode gives for
                // "username:password". No bearer token is sent on this request.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Basic",
                    Base64.Encode(ActUsername + @":" + ActPassword));
                string taskResult;
                try
                {
                    // .Result blocks on the request, so a transport failure arrives wrapped in an
                    // AggregateException, which the catch below unwraps.
                    var response = client.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The whole response body is stored as the token, exactly as received.
                        BearerToken = await response.Content.ReadAsStringAsync();
                        return null;
                    }

                    taskResult = await response.Content.ReadAsStringAsync();
                    // A 404 whose reason phrase is exactly "Not Found" is logged and reported as a
                    // configuration problem naming BaseUrl and ActDatabaseName. A 404 with any
                    // other reason gives just "Not Found!".
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        if (response.ReasonPhrase == @"Not Found")
                        {
                            Logging.WriteLine(string.Format(@"Web API call failed with {0}: {1}.", response.StatusCode, response.ReasonPhrase));
                            Logging.WriteLine($"{url}");
                            Logging.WriteLine(taskResult);
                            return $"There may be a problem related to the Custom Web Services configuration. <{BaseUrl}:{ActDatabaseName}>";
                        }
                        return @"Not Found!";
                    }

                    // Other failures are parsed as an AuthoriseException. A body that is not JSON
                    // throws here and ends at the catch's final return.
                    AuthoriseException exception = JsonConvert.DeserializeObject<AuthoriseException>(taskResult);
                    if (exception == null)
                    {
                        if (response.ReasonPhrase == @"Unauthorized")
                            return @"Authorisation call unauthorised";
                        return @"Authorisation call failed";
                    }

                    Logging.WriteLine(string.Format(@"Web API call failed with {0}: {1}.", response.StatusCode, response.ReasonPhrase));
                    Logging.WriteLine(@"ActDatabaseName: " + ActDatabaseName);
                    Logging.WriteLine($"{url}");
                    Logging.WriteLine(taskResult);
                    string err = exception.message + @": " + exception.exceptionMessage;
                    Logging.WriteLine(err, showDateTime: false);
                    return @"Exception from call to Sage Accounts ACT!";
                }
                catch (Exception exception)
                {
                    // Only an HttpRequestException wrapping a WebException is unpacked. A message
                    // starting with the connection text becomes a configuration message naming
                    // BaseUrl, and any other WebException returns its own message. Everything
                    // else, including a WebException-free chain, falls through to
                    // Logging.InnerExceptionMessage.
                    if (exception is AggregateException)
                    {
                        AggregateException AggEx = (AggregateException)exception;
                        if (AggEx.InnerException != null && AggEx.InnerException is HttpRequestException)
                        {
                            HttpRequestException ex = (HttpRequestException)AggEx.InnerException;
                            if (ex.InnerException != null && ex.InnerException is System.Net.WebException)
                                if (((System.Net.WebException)ex.InnerException).Message.StartsWith(@"Could not connect to host"))
                                    return $"There may be a problem related to the Custom Web Services configuration. <{BaseUrl}>";
                                else
                                    return ((System.Net.WebException)ex.InnerException).Message;
                        }
                    }
                    return Logging.InnerExceptionMessage(exception, true);
                }
            }
        }
    }
}
