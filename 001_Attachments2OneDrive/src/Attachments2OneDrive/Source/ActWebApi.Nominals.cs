/*
 * Wraps the nominal endpoints: POSTing a new nominal as JSON, reading one nominal by id, and
 * looking up a nominal before fetching its transactions. Requests are set up as in the contact
 * calls, using NominalsEndPoint and the BearerToken that Authorise stores. GetNominalCall differs
 * in that the success body is a NominalCode wrapper, and the method returns that wrapper's Nominal
 * property. On a failure status AddNewNominalCall gives null and GetNominalCall gives a Nominal
 * with RowsReturned 0. Transport and parsing errors are thrown as new Exceptions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IxviVex.WebApi;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// The JSON is built once and used for both the log line and the UTF-8 request body. The
        /// server's reply is returned, not NewNominal.
        /// </summary>
        public async Task<Nominal> AddNewNominalCall(Nominal NewNominal)
        {
            string url = null;
            try
            {
                using (var client = new HttpClient())
                {
                    if (!BaseUrl.EndsWith(@"/"))
                        BaseUrl += @"/";
                    url = BaseUrl + BaseEndPoint;
                    if (!url.EndsWith(@"/"))
                        url += @"/";
                    url += NominalsEndPoint;
                    var jsonString = JsonConvert.SerializeObject(NewNominal);
                    Logging.WriteLine($"{url}");
                    Logging.WriteLine($"Url: {url}, sending JSON: {jsonString}");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    client.DefaultRequestHeaders.Add(@"ActDatabaseName", ActDatabaseName);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", BearerToken);
                    var response = await client.PostAsync(url, new StringContent(jsonString, System.Text.Encoding.UTF8, @"application/json"));
                    var result = await response.Content.ReadAsStringAsync();
                    await Task.Delay(1);
                    if (response.IsSuccessStatusCode)
                    {
                        var returnedNominal = JsonConvert.DeserializeObject<Nominal>(result);
                        return returnedNominal;
                    }
                    Logging.WriteLine($"Result from call = failure<{response.StatusCode}> JSON<{result}>");
                }
            }
            catch (Exception exception)
            {
                if (exception is HttpRequestException)
                {
                    string err = $"Exception from call to ***{url}***: " + exception.Message;
                    if (exception.InnerException != null)
                        err += @"<" + exception.InnerException?.Message + @">";
                    Logging.WriteLine(err, showDateTime: false);
                    throw new Exception($"{err}\r\n{exception.StackTrace}");
                }

                if (exception.Message.StartsWith(@"Could not connect to host"))
                    throw new Exception(
                        $"There may be a problem related to the Custom Web Services configuration. <{BaseUrl}:{ActDatabaseName}>");
                throw new Exception(Logging.InnerExceptionMessage(exception));
            }
            return null;
        }

        /// <summary>
        /// A non-null id adds a path segment, so "4000" gives ".../NominalsEndPoint/4000". A null
        /// id requests the bare path.
        /// </summary>
        public async Task<Nominal> GetNominalCall(string id = null)
        {
            string url = null;
            try
            {
                using (var client = new HttpClient())
                {
                    if (!BaseUrl.EndsWith(@"/"))
                        BaseUrl += @"/";
                    url = BaseUrl + BaseEndPoint;
                    if (!url.EndsWith(@"/"))
                        url += @"/";
                    url += NominalsEndPoint;
                    if (id != null)
                        url += @"/" + id;
                    Logging.WriteLine($"{url}");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    client.DefaultRequestHeaders.Add(@"ActDatabaseName", ActDatabaseName);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", BearerToken);
                    var response = await client.GetAsync(url);
                    var result = await response.Content.ReadAsStringAsync();
                    await Task.Delay(1);
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a NominalCode and unwrapped. If the wrapper has no
                        // Nominal, the caller gets null here rather than the RowsReturned 0
                        // fallback.
                        var nomCode = JsonConvert.DeserializeObject<NominalCode>(result);
                        return nomCode.Nominal;
                    }
                    Logging.WriteLine($"Result from call = failure<{response.StatusCode}> JSON<{result}>");
                }
            }
            catch (Exception exception)
            {
                // The original stack trace is copied into the message text because the new
                // Exception starts a fresh trace of its own.
                if (exception is HttpRequestException)
                {
                    string err = $"Exception from call to ***{url}***: " + exception.Message;
                    if (exception.InnerException != null)
                        err += @"<" + exception.InnerException?.Message + @">";
                    Logging.WriteLine(err, showDateTime: false);
                    throw new Exception($"{err}\r\n{exception.StackTrace}");
                }

                if (exception.Message.StartsWith(@"Could not connect to host"))
                    throw new Exception(
                        $"There may be a problem related to the Custom Web Services configuration. <{BaseUrl}:{ActDatabaseName}>");
                throw new Exception(Logging.InnerExceptionMessage(exception));
            }
            return new Nominal { RowsReturned = 0 };
        }

        /// <summary>
        /// Looks up the nominal first and passes its Code, not the caller's nomCode, to
        /// RetrieveNominalCodeTransactionsCall. After a failure status, the Code passed on is the
        /// one from the RowsReturned 0 Nominal.
        /// </summary>
        public async Task<TransJournalEx[]> RetrieveNominalCodeTransactionsCall(string nomCode)
        {
            var nominal = await GetNominalCall(nomCode);
            return await RetrieveNominalCodeTransactionsCall(nominal.Code);
        }
    }
}
