/*
 * Wraps a REST web API behind one class. Each public method gets a bearer token, sends one HTTP
 * request relative to BaseUrl, parses the JSON reply with Newtonsoft and maps it to model objects.
 * All calls share the token and expiry that AuthoriseAsync caches on the instance. Every other
 * method awaits AuthoriseAsync before setting the Authorization header, so a token is fetched on
 * first use and reused until shortly before it expires. Exceptions raised inside each request are
 * caught and logged, then turned into null, false, an empty string or an empty list, depending on
 * the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using IxviVex.WebApi;

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// Credentials and database name sent in the body of every authorisation request; private
        /// and set only by the constructor.
        /// </summary>
        private string ActUsername { get; set; }
        private string ActPassword { get; set; }
        private string ActDatabaseName { get; set; }

        /// <summary>
        /// Public, so a caller can read or seed the token. AuthoriseAsync returns BearerToken
        /// unchanged while BearerTokenExpiry is more than one minute ahead of the local clock, and
        /// a null expiry always forces a new request.
        /// </summary>
        public string BearerToken { get; set; }
        public DateTime? BearerTokenExpiry { get; set; }

        /// <summary>
        /// Absolute root for every HttpClient; endpoint paths are relative to it. A value that does
        /// not parse as an absolute Uri fails inside each method's try block, so the method returns
        /// its failure value.
        /// </summary>
        private string BaseUrl { get; set; }
        private string BaseEndPoint { get; set; }
        /// <summary>
        /// Expression-bodied, so each endpoint path is computed again on every access rather than
        /// stored; request paths join these with ids and suffixes such as /search/advanced.
        /// </summary>
        private string AttachmentEndPoint => r("ZhQzQiMTYiInnhxhV5K");
        private string AuthoriseEndPoint => r("ghqiVCMfeaEAVtUKiX3");
        private string TasksEndPoint => r("VT7dMiG3nmWoUW9aEfi");
        private string ContactEndPoint => r("qSgB5CMd8jJTgEue1Kr");
        private string NotesEndPoint => r("Xp9cQCMndG3vSocSpiV");
        private string DocumentsEndPoint => r("e7NXCCMvYjaWvWYGbqa");
        private string GroupEndPoint => r("FRkA6CMA0sCLgZRJFpj");
        private string CustomTableEndPoint => r("n3daXCMhFf988B9uL0C");
        private string AssociatedContactsEndPoint => r("mjoFuGMyJQTUx9BV0nG");
        private string DropDownEndPoint => r("a6B7WCMxBaPlisKWsFg");
        private string FieldEndPoint => r("Sg8QTCM8MOyMRRcLqgp");
        private string HistoryEndPoint => r("w7kxiCMFs4vhjhy2IQQ");
        private string HistoryTypeEndPoint => r("eZbuhCMcx7Haeeiz4gl");
        private string UserEndPoint => r("bzFhsCM5pPEFDDgp9Di");
        private string MyRecordEndPoint => r("LbAezCMMtNUyuU7BMin");

        /// <summary>
        /// Property names used in the filter object built by GetGroupsAsync(DateTime?).
        /// </summary>
        private string EditSinceFilter => r("TLX7lGMV2jyPnJ3lrDk");
        private string SortByName => r("M30dVGMKdktRftohgGh");

        private static int RetryCount;

        /// <summary>
        /// BaseEndPoint starts with a fixed prefix that only PutRecordAsync uses. A null baseUrl
        /// throws here because Contains is called on it, while a malformed one is found only later,
        /// when a request builds its Uri.
        /// </summary>
        public ActWebApi(string baseUrl, string actDatabasename, string actUsername, string actPassword)
        {
            BaseEndPoint = r("RvenTCMSGXAJ4mh0y3N");
            ActUsername = actUsername;
            ActPassword = actPassword;
            ActDatabaseName = actDatabasename;
            BaseUrl = baseUrl;
            // When baseUrl contains the marker string the prefix is dropped, and PutRecordAsync
            // then puts recordType directly after BaseUrl.
            if (baseUrl.Contains(r("pUYsYCM4U0N1GXVdrRx")))
            {
                BaseEndPoint = "";
            }
        }

        /// <summary>
        /// Returns the cached token while it is still valid; otherwise posts the credentials as
        /// JSON and caches the token field of the reply. forceNew skips the cache check. On failure
        /// it returns string.Empty and leaves the cached token and expiry as they were.
        /// </summary>
        public async Task<string> AuthoriseAsync(bool forceNew = false)
        {
            var Msg = $"AuthoriseAsync({forceNew})";
            var bearerToken = string.Empty;

            // Each request runs inside a CreateProcessScope block built from the user name and a
            // fixed second argument. The block is disposed when the method returns, including on
            // returns from inside the try or catch.
            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                // Logged on every call, including calls answered from the cache.
                Log.Write($"{Msg}...");

                // Example: with expiry 16:55 and now 16:50 the test is 16:55 > 16:51, so the
                // cached token is reused. At 16:54:30 it becomes 16:55 > 16:55:30, which is false,
                // and a new token is requested. A null expiry becomes ten hours ago and always
                // fails the test.
                if (!forceNew && (BearerTokenExpiry ?? DateTime.Now.AddHours(-10)) > DateTime.Now.AddMinutes(1))
                {
                    return BearerToken;
                }

                try
                {
                    // A new HttpClient for each call, disposed at the end of the try block.
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var data = new JObject
                    {
                        { "ActDatabaseName", ActDatabaseName },
                        { "ActUserName", ActUsername },
                        { "ActPassword", ActPassword }
                    }.ToString();
                    var content = new StringContent(data, System.Text.Encoding.UTF8, r("QeJqdmxHJbeVbPyvcTs"));

                    // The reply status is not checked; a reply body without a token field is
                    // handled by the lines below.
                    var response = await client.PostAsync($"{AuthoriseEndPoint}", content);
                    var authorisationResult = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(authorisationResult);
                    // If the reply has no token property, the indexer yields null and ToString
                    // throws. The catch then runs and the method returns string.Empty.
                    bearerToken = JResult["token"].ToString();
                    if (bearerToken != null)
                    {
                        Log.Write($"{Msg} Complete");
                        BearerToken = bearerToken;
                        // Example: a token obtained at 09:00 is stored with expiry 16:55. With the
                        // one-minute margin in the cache check, it is reused until about 16:54.
                        BearerTokenExpiry = DateTime.Now.AddHours(8).AddMinutes(-5); //an 8 hour expiry is set, so pretend expiry is 5 minutes ahead of 8 hrs to get a new token before expiry
                    }
                    else
                    {
                        Log.Write($"{Msg} Failed");
                    }
                }
                catch (Exception ex)
                {
                    // Errors.LoadFromJson receives the full exception text. When it reports
                    // success, the message of the first loaded error replaces that text in the log
                    // line. Every method below ends with the same pattern.
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                }
            }
            // string.Empty unless a token was read, in which case it equals the newly cached
            // BearerToken.
            return bearerToken;
        }

        /// <summary>
        /// Fetches one contact by id and maps the whole reply object to Contact; the Guid appears
        /// in its default hyphenated form in the path. Status is not checked, so any body that
        /// parses as a JSON object is mapped. A body that fails to parse ends in the catch and
        /// yields null.
        /// </summary>
        public async Task<Contact> GetContactAsync(Guid contactId)
        {
            var Msg = $"GetContactAsync({contactId})";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    var response = await client.GetAsync($"{ContactEndPoint}/{contactId}");
                    var updatedContact = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(updatedContact);

                    return JResult.ToObject<Contact>();
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends the same request as the Guid overload, with contactId inserted into the path
        /// exactly as given.
        /// </summary>
        public async Task<Contact> GetContactAsync(string contactId)
        {
            var Msg = $"GetContactAsync({contactId})";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    var response = await client.GetAsync($"{ContactEndPoint}/{contactId}");
                    var updatedContact = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(updatedContact);

                    return JResult.ToObject<Contact>();
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds the advanced-search body for groups. With no date it is the empty array []. With
        /// a date it holds one object that pairs EditSinceFilter with LocalDateToUtc of the date
        /// and SortByName with "dtEdited".
        /// </summary>
        public async Task<List<Group>> GetGroupsAsync(DateTime? editedSince = null)
        {
            var data = new JArray();
            if (editedSince.HasValue)
            {
                data.Add(new JObject()
                {
                    new JProperty(EditSinceFilter, LocalDateToUtc(editedSince.Value)),
                    new JProperty(SortByName, "dtEdited")
                });
            }
            // The JSON text goes to the string overload, which posts it unchanged.
            return await GetGroupsAsync(data.ToString());
        }

        /// <summary>
        /// Posts Filter as the JSON body to the group advanced-search path and maps each element
        /// under two nested keys of the reply to Group. Any failure, including a reply that lacks
        /// those keys, returns the empty Groups list. An empty result therefore stands for both no
        /// matches and a failed call.
        /// </summary>
        public async Task<List<Group>> GetGroupsAsync(string Filter)
        {
            var Msg = $"GetGroupsAsync({Filter})";
            var Groups = new List<Group>();

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    // Filter is sent verbatim, so it must already be JSON text.
                    var content = new StringContent(Filter, Encoding.UTF8, r("QeJqdmxHJbeVbPyvcTs"));
                    var response = await client.PostAsync($"{GroupEndPoint}/search/advanced", content);
                    var filteredGroups = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(filteredGroups);
                    return JResult[r("cx5jWCMAk3lpGCsF89W")][r("QziskCME5NWKuVgeaqJ")].Select(x => x.ToObject<Group>()).ToList();

                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return Groups;
                }
            }
        }
        
        /// <summary>
        /// Reads one page of a group's contacts; pageSize defaults to PAGE_SIZE. startIndex and
        /// pageSize are always sent. filter and select are appended only when non-null, exactly as
        /// given, so they must already be valid in a query string.
        /// </summary>
        public async Task<List<Contact>> GetGroupContactsAsync(string groupId, string filter = null, string select = null, int startIndex = 0, int pageSize = PAGE_SIZE)
        {
            var Msg = $"GetGroupContactsAsync({groupId})";
            var contacts = new List<Contact>();

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);
                    // Two-minute timeout for this call only; the other methods keep HttpClient's
                    // default.
                    client.Timeout = new TimeSpan(0,2,00);
                    
                    var startIndexQuery = $"{r("ZX3Fq3VJo")}{startIndex.ToString()}";
                    var pageSizeQuery = $"{r("Lq0904XjjaA")}{pageSize.ToString()}";

                    // Example: groupId g1, pageSize 50 and startIndex 100 give
                    // {GroupEndPoint}/g1/contacts/selected?, then the page-size part ending in 50,
                    // an ampersand, and the start-index part ending in 100.
                    var requestUrl = $"{GroupEndPoint}/{groupId}/contacts/selected?{pageSizeQuery}&{startIndexQuery}";

                    if (filter != null)
                        requestUrl = requestUrl + "&filter=" + filter;
                    if (select != null)
                        requestUrl = requestUrl + "&Select=" + select;

                    var response = await client.GetAsync(requestUrl);
                    var groupContacts = await response.Content.ReadAsStringAsync();

                    // Every top-level property of the reply object is enumerated. The child tokens
                    // of each property's value become Contacts, flattened into one list, so
                    // contacts under several properties are joined in property order.
                    return JObject.Parse(groupContacts)
                        .SelectMany<KeyValuePair<string, JToken>, Contact>(j => j.Value.Select(x => x.ToObject<Contact>())).ToList();

                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    // Empty list on any failure, including a timeout.
                    return contacts;
                }
            }
        }
        
        /// <summary>
        /// Fetches one page of documents for a contact and returns them typed as History. The query
        /// starts with DataFormat.Hateoas1, then carries filter, pageSize, requestPage and a fixed
        /// parameter; select is added only when non-empty. filter is always included, so a null
        /// filter produces that parameter with an empty value.
        /// </summary>
        public async Task<List<History>> GetContactDocumentSinglePageAsync(string contactId, string filter, string orderBy, string select, int pageSize, int requestPage, int retryCount = 0)
        {
            var Msg = $"GetContactDocumentSinglePageAsync({contactId},,,,{pageSize},{requestPage},{retryCount})";
            var histories = new List<History>();

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync(); // so we know how long the result lasts
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    var ActServ = $"{ContactEndPoint}/{contactId}/documentsearch?";
                    ActServ += $"{DataFormat.Hateoas1}";
                    ActServ += $"&{r("vZeLlOjmy5H")}{filter}";
                    ActServ += $"&{r("hZrB8AYxqGr")}{pageSize}";
                    ActServ += $"&{r("CbXvwhIpI9K")}{requestPage}";
                    ActServ += $"&{r("SsLC1j1hD0x")}";
                    if (!string.IsNullOrEmpty(select)) ActServ += $"&{r("odjTkD8Z6D7")}{select}";

                    var response = await client.GetAsync(ActServ);

                    var action = await response.Content.ReadAsStringAsync();
                    var allActions = JObject.Parse(action);
                    // Items sit under the same two nested keys that the group search uses. If the
                    // first key is missing the indexer returns null and the second index throws,
                    // which ends in the catch.
                    histories = allActions[r("cx5jWCMAk3lpGCsF89W")][r("QziskCME5NWKuVgeaqJ")].Select(x => x.ToObject<History>()).ToList();

                    if (histories == null)
                    {
                        throw new Exception(r("WE5xmtnJpWate6O"));
                    }

                    return histories;
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    // Still the empty list from the start, because the assignment above happens
                    // only after parsing and mapping succeed.
                    return histories;
                }
            }
        }

        /// <summary>
        /// Same query shape as GetContactDocumentSinglePageAsync but on the activitysearch path,
        /// with items mapped to Activity; any failure returns an empty list.
        /// </summary>
        public async Task<List<Activity>> GetContactActivitiesSinglePageAsync(string contactId, string filter, string orderBy, string select, int pageSize, int requestPage, int retryCount = 0)
        {
            var Msg = $"GetContactActivitiesSinglePageAsync({contactId},,,,{pageSize},{requestPage},{retryCount})";
            var activities = new List<Activity>();

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync(); // so we know how long the result lasts
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    var ActServ = $"{ContactEndPoint}/{contactId}/activitysearch?";
                    ActServ += $"{DataFormat.Hateoas1}";
                    ActServ += $"&{r("vZeLlOjmy5H")}{filter}";
                    ActServ += $"&{r("hZrB8AYxqGr")}{pageSize}";
                    ActServ += $"&{r("CbXvwhIpI9K")}{requestPage}";
                    ActServ += $"&{r("SsLC1j1hD0x")}";
                    if (!string.IsNullOrEmpty(select)) ActServ += $"&{r("odjTkD8Z6D7")}{select}";

                    var response = await client.GetAsync(ActServ);

                    var activitiesJson = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(activitiesJson
                    );
                    activities = JResult[r("cx5jWCMAk3lpGCsF89W")][r("QziskCME5NWKuVgeaqJ")].Select(x => x.ToObject<Activity>()).ToList();

                    if (activities == null)
                    {
                        throw new Exception(r("WE5xmtnJpWate6O"));
                    }

                    return activities;

                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return activities;
                }
            }
        }

        /// <summary>
        /// Writes an edited history back with a PUT to HistoryEndPoint/{id} and returns the version
        /// parsed from the reply.
        /// </summary>
        public async Task<History> UpdateHistoryAsync(History editedHistory)
        {
            var Msg = $"UpdateHistoryAsync({editedHistory?.id})";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    // DefaultValueHandling.Ignore drops properties that hold their type's default
                    // (null, 0, false), so those values are left out of the body;
                    // StringEnumConverter writes enums by name.
                    var payload = JsonConvert.SerializeObject(editedHistory, Formatting.None, new JsonSerializerSettings
                    {
                        DefaultValueHandling = DefaultValueHandling.Ignore,
                        Converters = { new StringEnumConverter() }
                    });
                    var content = new StringContent(payload, System.Text.Encoding.UTF8, r("QeJqdmxHJbeVbPyvcTs"));

                    // A null editedHistory throws here when id is read, and the method returns
                    // null; the log message above uses ?. so it was built safely before this line.
                    var response = await client.PutAsync($"{HistoryEndPoint}/{editedHistory.id}", content);
                    var updatedNote = await response.Content.ReadAsStringAsync();
                    // A non-success status becomes an exception carrying the reply body, so it
                    // follows the same logging path and the method returns null.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(updatedNote);
                    }
                    var JResult = JObject.Parse(updatedNote);

                    return JResult.ToObject<History>();
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks up one history type by name through advanced search. Returns the first match, or
        /// null when there is none or the call fails.
        /// </summary>
        public async Task<HistoryType> GetHistoryTypeAsync(string historyTypeName)
        {
            var Msg = $"GetFieldsAsync({historyTypeName})";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);
                    // The JSON body is formed by placing historyTypeName between two fixed
                    // strings, with no escaping of the name.
                    var filter = $"{r("UIJMuPja4mia9r9BRsH")}{historyTypeName}{r("w4VXGCPbx1J")}";
                    var content = new StringContent(filter, Encoding.UTF8, r("QeJqdmxHJbeVbPyvcTs"));
                    var response = await client.PostAsync($"{HistoryTypeEndPoint}/search/advanced", content);
                    var filteredHistoryTypes = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(filteredHistoryTypes);
                    return JResult[r("cx5jWCMAk3lpGCsF89W")][r("QziskCME5NWKuVgeaqJ")].Select(x => x.ToObject<HistoryType>()).FirstOrDefault();

                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists every history type with a plain GET, reading the list from one property of the
        /// reply. If that property is missing or is not an array, the cast or the mapping throws
        /// and null is returned.
        /// </summary>
        public async Task<List<HistoryType>> GetHistoryTypesAsync()
        {
            var Msg = $"GetHistoryTypesAsync()";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);
                    var response = await client.GetAsync($"{HistoryTypeEndPoint}");
                    var content = await response.Content.ReadAsStringAsync();
                    JObject jObject = JObject.Parse(content);
                    JToken token = jObject[r("pz8kGIbSkDA")];
                    JArray jarray = (JArray)token;
                    return jarray.ToObject<List<HistoryType>>();
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Fetches one history by id and maps the whole reply object. Status is not checked; a
        /// parse or mapping failure returns null.
        /// </summary>
        public async Task<History> GetHistoryAsync(Guid historyId)
        {
            var Msg = $"GetHistoryAsync({historyId})";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    var response = await client.GetAsync($"{HistoryEndPoint}/{historyId}");
                    var updatedHistory = await response.Content.ReadAsStringAsync();
                    var JResult = JObject.Parse(updatedHistory);

                    return JResult.ToObject<History>();
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Generic update: PUTs recordChanges to BaseEndPoint + recordType + / + recordId and
        /// reports only whether the status code was a success; the reply body is not read. Example:
        /// recordType contacts and recordId 42 give {BaseEndPoint}contacts/42, or contacts/42 alone
        /// when the constructor cleared BaseEndPoint.
        /// </summary>
        public async Task<bool> PutRecordAsync(string recordType, string recordId, object recordChanges, bool datesUTC = true)
        {
            var Msg = $"PutRecordAsync({recordType}, {recordId}, {recordChanges}, {datesUTC})";

            using (Act.Shared.Collections.ContextDictionary.CreateProcessScope(ActUsername, r("UKGut8MUjrWKbaKbrp7"), true))
            {
                try
                {
                    using var client = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
                    var accessToken = await AuthoriseAsync();
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(r("RJs4zBYg3"), accessToken);

                    // Same serializer settings as UpdateHistoryAsync. recordChanges can be any
                    // object, and only its members with non-default values are sent; enums go out
                    // as names.
                    var payload = JsonConvert.SerializeObject(recordChanges, Formatting.None, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, Converters = { new StringEnumConverter() } });

                    var content = new StringContent(payload, System.Text.Encoding.UTF8, r("QeJqdmxHJbeVbPyvcTs"));

                    var response = await client.PutAsync($"{BaseEndPoint}{recordType}/{recordId}", content);

                    return response.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    var JSONError = ex.ToString();
                    if (Errors.LoadFromJson(JSONError))
                    {
                        JSONError = Errors.All.FirstOrDefault().Message;
                    }
                    Log.Write($"ERROR: {Msg}: {ex.Message} : {JSONError}");
                    // False here means an exception, such as a bad BaseUrl or a network error.
                    // HTTP error statuses return false above without being logged.
                    return false;
                }
            }
        }
    }
}
