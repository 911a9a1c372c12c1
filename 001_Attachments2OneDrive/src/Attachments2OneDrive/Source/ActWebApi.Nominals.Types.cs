/*
 * Fetches nominal types from the web API and copies each item's typeNumber and description into a
 * NominalType. It follows the same request steps as GetContactTypesCall: URL from BaseUrl,
 * BaseEndPoint and NominalTypesEndPoint, a JSON Accept header, the ActDatabaseName header and the
 * BearerToken from Authorise. An empty list and a failure status both produce a one-element array
 * with RowsReturned 0. Transport and parsing errors are rethrown as new Exceptions.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Threading.Tasks;
using IxviVex.WebApi;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// A non-null nominalType is appended as a path segment. For example, "7" turns "b/e/t"
        /// into "b/e/t/7"; null requests every type.
        /// </summary>
        public async Task<NominalType[]> GetNominalTypesCall(string nominalType = null)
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
                    url += NominalTypesEndPoint;
                    if (nominalType != null)
                        url += @"/" + nominalType;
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
                        // Items arrive as NominalTypeResult and are copied field by field into
                        // NominalType, so any other field they carry is dropped.
                        var nominalTypes = JsonConvert.DeserializeObject<NominalTypeResult[]>(result);
                        if (nominalTypes.Length == 0)
                            return new[] {new NominalType {RowsReturned = 0}};
                        var returnType = new NominalType[nominalTypes.Length];
                        var count = 0;
                        foreach (var nt in nominalTypes)
                        {
                            returnType[count++] = new NominalType
                                                  {
                                                      typeNumber = nt.typeNumber,
                                                      description = nt.description
                                                  };
                        }
                        return returnType;
                    }
                    Logging.WriteLine($"Result from call = failure<{response.StatusCode}> JSON<{result}>");
                }
            }
            catch (Exception exception)
            {
                // The URL is declared outside the try so this message can include it. It is still
                // null if the failure happened before the URL was built.
                if (exception is HttpRequestException)
                {
                    string err = $"Exception from call to ***{url}***: " + exception.Message;
                    if (exception.InnerException != null)
                        err += @"<" + exception.InnerException?.Message + @">";
                    Logging.WriteLine(err, showDateTime: false);
                    throw new Exception($"{err}\r\n{exception.StackTrace}");
                }

                // The connection text is matched only as a prefix of the message. Any other
                // exception is rewrapped with the text from Logging.InnerExceptionMessage.
                if (exception.Message.StartsWith(@"Could not connect to host"))
                    throw new Exception(
                        $"There may be a problem related to the Custom Web Services configuration. <{BaseUrl}:{ActDatabaseName}>");
                throw new Exception(Logging.InnerExceptionMessage(exception));
            }
            return new[] { new NominalType { RowsReturned = 0 } };
        }
    }
}
