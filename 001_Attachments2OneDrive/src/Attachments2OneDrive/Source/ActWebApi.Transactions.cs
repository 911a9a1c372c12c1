/*
 * Reads quotation transactions as arrays of TransJournalEx: the whole list filtered by flags, the
 * quotations for one contact, and those for one nominal. Each call builds its URL from BaseUrl,
 * BaseEndPoint and TransactionEndPoint plus a quotations path. It sends the JSON Accept header,
 * ActDatabaseName and the BearerToken stored by Authorise, and logs the raw JSON of every response
 * before checking its status. A success body is deserialized as is, and a failure status gives a
 * one-element array with RowsReturned 0. Transport and parsing errors are rethrown as new
 * Exceptions.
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
        /// <summary>
        /// Every flag is sent as a query parameter whatever its value. Because bool text is "True"
        /// or "False", the defaults give
        /// "?onlyDetails=False&amp;onlyOpen=False&amp;onlyPostedThisPeriod=False&amp;onlyArchived=False&amp;onlyBroughtForward=False&amp;useRegEx=False".
        /// </summary>
        public async Task<TransJournalEx[]> GetListQuotationsCall(bool onlyDetails = false, bool onlyOpen = false, bool onlyPostedThisPeriod = false, bool onlyArchived = false, bool onlyBroughtForward = false, bool useRegEx = false)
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
                    // "/quotations" is joined directly to TransactionEndPoint, so
                    // TransactionEndPoint "tr" gives "b/e/tr/quotations".
                    url += TransactionEndPoint + @"/quotations";
                    url += @"?onlyDetails=" + onlyDetails;
                    url += @"&onlyOpen=" + onlyOpen;
                    url += @"&onlyPostedThisPeriod=" + onlyPostedThisPeriod;
                    url += @"&onlyArchived=" + onlyArchived;
                    url += @"&onlyBroughtForward=" + onlyBroughtForward;
                    url += @"&useRegEx=" + useRegEx;
                    Logging.WriteLine($"{url}");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    client.DefaultRequestHeaders.Add(@"ActDatabaseName", ActDatabaseName);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", BearerToken);
                    var response = await client.GetAsync(url);
                    var tk = await response.Content.ReadAsStringAsync();
                    Logging.WriteLine($"{url}");
                    // The body is logged before the status test, so both successful and failed
                    // responses appear in full in the log. A failure is logged a second time below
                    // with its status code.
                    Logging.WriteLine($"Result from call JSON<{tk}>");
                    await Task.Delay(1);
                    if (response.IsSuccessStatusCode)
                    {
                        // An empty JSON array comes back as an empty array here. The contact-type
                        // and nominal-type calls instead replace an empty result with a
                        // RowsReturned 0 element.
                        TransJournalEx[] transJournals = JsonConvert.DeserializeObject<TransJournalEx[]>(tk);
                        return transJournals;
                    }
                    Logging.WriteLine($"Result from call = failure<{response.StatusCode}> JSON<{tk}>");
                }
            }
            catch (Exception exception)
            {
                // The URL is declared outside the try so this message can name it. It is null if
                // the failure happened before the URL was assigned.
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
            return new[] { new TransJournalEx { RowsReturned = 0 } };
        }

        /// <summary>
        /// accCode becomes the last path segment after "/currency/contact/", so "C1" gives
        /// "b/e/tr/quotations/currency/contact/C1".
        /// </summary>
        public async Task<TransJournalEx[]> RetrieveQuotationByContactCall(string accCode)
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
                    url += TransactionEndPoint + @"/quotations";
                    url += @"/currency/contact/" + accCode;
                    Logging.WriteLine($"{url}");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    client.DefaultRequestHeaders.Add(@"ActDatabaseName", ActDatabaseName);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", BearerToken);
                    var response = await client.GetAsync(url);
                    var tk = await response.Content.ReadAsStringAsync();
                    Logging.WriteLine($"{url}");
                    Logging.WriteLine($"Result from call JSON<{tk}>");
                    await Task.Delay(1);
                    if (response.IsSuccessStatusCode)
                    {
                        TransJournalEx[] transJournals = JsonConvert.DeserializeObject<TransJournalEx[]>(tk);
                        return transJournals;
                    }
                    Logging.WriteLine($"Result from call = failure<{response.StatusCode}> JSON<{tk}>");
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
            return new[] { new TransJournalEx { RowsReturned = 0 } };
        }

        /// <summary>
        /// Resolves nomCode through GetNominalCall before creating its own client, then puts the
        /// returned Nominal's Code into the path "/currency/nominal/{Code}".
        /// </summary>
        public async Task<TransJournalEx[]> RetrieveQuotationByNominalCodeCall(string nomCode)
        {
            string url = null;
            try
            {
                // The lookup runs inside this try, so an Exception it throws is caught again
                // below. It is rewrapped by the last branch unless its message starts with the
                // connection text.
                var nominalCode = await GetNominalCall(nomCode);
                using (var client = new HttpClient())
                {
                    if (!BaseUrl.EndsWith(@"/"))
                        BaseUrl += @"/";
                    url = BaseUrl + BaseEndPoint;
                    if (!url.EndsWith(@"/"))
                        url += @"/";
                    url += TransactionEndPoint + @"/quotations";
                    url += @"/currency/nominal/" + nominalCode.Code;
                    Logging.WriteLine($"{url}");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    client.DefaultRequestHeaders.Add(@"ActDatabaseName", ActDatabaseName);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", BearerToken);
                    var response = await client.GetAsync(url);
                    var tk = await response.Content.ReadAsStringAsync();
                    Logging.WriteLine($"{url}");
                    Logging.WriteLine($"Result from call JSON<{tk}>");
                    await Task.Delay(1);
                    if (response.IsSuccessStatusCode)
                    {
                        TransJournalEx[] transJournals = JsonConvert.DeserializeObject<TransJournalEx[]>(tk);
                        return transJournals;
                    }
                    // A failure status is logged here, and control leaves the using block to reach
                    // the RowsReturned 0 fallback.
                    Logging.WriteLine($"Result from call = failure<{response.StatusCode}> JSON<{tk}>");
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
            return new[] { new TransJournalEx { RowsReturned = 0 } };
        }
    }
}
