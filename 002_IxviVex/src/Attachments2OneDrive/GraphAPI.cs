using System.Net.Http.Headers;
using Act.Shared.Diagnostics;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Linq;
using System.IO;

namespace IxviVex
{
    public partial class GraphAPI
    {
        private string _accountName;
        public string accountName { get { return this._accountName; } set { this._accountName = value; } }

        private readonly string graphAPIEndpoint = "https://graph.microsoft.com/v1.0/";
        private readonly string graphAPIEndpoint_Categories = $"/me/outlook/masterCategories";
        private readonly string graphAPIEndpoint_MailFolders = $"/mailFolders";
        private readonly string graphAPIEndpoint_Sites = "/sites";
        private readonly string graphAPIEndpoint_Drives = "/drives";
        private readonly string graphAPIEndpoint_Contacts = $"/contacts";
        private readonly string graphAPIEndpoint_ChildFolders = $"/childFolders";
        private readonly string graphAPIEndpoint_Messages = "/messages";
        private readonly string graphAPIEndpoint_SingleMessage = "/messages/{message-id}";
        private readonly string graphAPIEndpoint_SingleMessageValue = "/messages('{message-id}')";
        /// <summary>
        /// The doubled braces inside the interpolated string produce literal braces, so this holds
        /// the same "{message-id}" placeholder text as the non-interpolated constants above it.
        /// </summary>
        private readonly string graphAPIEndpoint_MoveMessageValue = $"/messages('{{message-id}}')/move";

        private string[] scopes;
        private AuthenticationResult authResult;
        /// <summary>
        /// Generates a URL that can be used for API call endpoints
        /// </summary>
        /// <param name="endPoint">The endpoint URL</param>
        /// <param name="isMe"> Indicates whether we are targeting the specified account</param>
        /// <returns></returns>
        string GetEndPointURL(string endPoint, bool isMe = true)
        {
            string fullEndpoint = null;

            if (string.IsNullOrEmpty(this.accountName))
            {
                // With no account name, the URL is the base plus "me" plus endPoint, for example
                // "/outlook" gives ".../v1.0/me/outlook". With isMe false it is the base plus
                // endPoint directly.
                fullEndpoint = this.graphAPIEndpoint + (isMe ? "me" : "") + endPoint;
            }
            else
            {
                // Once an account name is set, isMe is ignored and every call targets that user,
                // for example ".../v1.0/users/" + accountName + "/outlook". Authenticate sets the
                // name after acquiring a new token, so all later calls take this branch.
                fullEndpoint = this.graphAPIEndpoint + "users/" + this.accountName + endPoint;
            }
            return fullEndpoint;
        }

        /// <summary>
        /// Graph constructor
        /// </summary>
        /// <param name="apiScopes">The scopes indicating access the GRAPH API will have. Defaults to Read/Write mail and contacts and files on SharePoint Sites if NULL</param>
        public GraphAPI(string[] apiScopes = null)
        {
            //Delegated API access scopes when we prompt the user. You will want to change this array for your particular application.
            //By not hard-coding the API scopes, we allow you to utilize dynamic scopes. For instance, if you are uploading documents via
            //an add-in in Outlook, you may want the user to approve Mail.Send and Sites.Read.All scopes.
            if (apiScopes != null)
            {
                scopes = apiScopes;
            }
            else
            {
                // Used when no scopes are passed. These are delegated scopes requested for every
                // silent and interactive acquisition.
                scopes = new string[] { "User.Read", "Mail.ReadWrite", "Contacts.Read.Shared", "Sites.Read.All" };
            }
        }

        /// <summary>
        /// Authenticates with Azure AD using MSAL and sets up the Graph service object for future API calls
        /// </summary>
        /// <param name="userAccount">The email account for which we are attempting to authenticate (must be valid, but doesn't have to match
        /// the user/account that is actually authentication)</param>
        /// <param name="currentToken">Current access token held by our service</param>
        /// <param name="prompt">Indicates whether or not the user should be prompted for consent</param>
        /// <param name="sendScope"> Indicates whether scopes should be sent, otherwise default client scopes will be used (for authority/directory delegations)</param>
        /// <returns>A boolean indicating whether the authentication was successful</returns>
        public async Task<bool> Authenticate(string userAccount, string currentToken = null, bool prompt = false, bool sendScope = true)
        {
            string result = null;
            ActDiagnostic oDiag = new ActDiagnostic("GraphAPI.Authenticate");

            try
            {
                //Before requesting a consent prompt, let's see if we already have adequate access via our current token
                if (string.IsNullOrEmpty(currentToken) == false)
                {
                    result = currentToken;
                    bool isValid = await ValidateAccessToken();

                    if (isValid)
                    {
                        oDiag.WriteLine(String.Format("Using current token for {0}", userAccount));
                        return true;
                    }
                }

                IPublicClientApplication client = AppDelegationPlugin.GetClientApplication(oDiag);
                this.authResult = await AppDelegationPlugin.AcquireTokenSilentAsync(this.scopes, userAccount, client);
                if (this.authResult == null)
                {
                    oDiag.WriteLine(String.Format("Current token was invalid, trying patched scope for {0}.", userAccount));
                    result = null;
                    bool success = await AppDelegationPlugin.AcquireTokenInteractive(client, this.scopes, sendScope, userAccount, (r) => result = r);
                    if (success)
                        this.authResult = authResult = await client.AcquireTokenInteractive(this.scopes).ExecuteAsync();
                }

                if (this.authResult != null)
                {
                    oDiag.WriteLine(String.Format("Using new token retrieved from silent delegation for {0}", userAccount));
                    // accountName is set only on this path. Returning early with a still-valid
                    // current token leaves it as it was, so endpoint targeting (me or users/...)
                    // stays unchanged in that case.
                    this.accountName = userAccount;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every exception ends here and Authenticate returns false, so callers cannot tell
                // a network failure from a refused consent.
                oDiag.WriteLine(ex);
            }

            return false;
        }

        /// <summary>
        /// Validates our access token by making a GET request to GRAPH API and evaluating the response
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ValidateAccessToken()
        {
            try
            {
                //Validate our access token by making a GET request to GRAPH API and evaluating the response
                HttpRequestMessage validateRequest = new HttpRequestMessage(HttpMethod.Get, GetEndPointURL("/outlook"));
                // If no token has been acquired yet, reading AccessToken throws. The exception is
                // caught below and the method reports false.
                validateRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                var httpClient = new HttpClient();
                HttpResponseMessage validateResponse = await httpClient.SendAsync(validateRequest);
                // Any non-success status counts as an invalid token, including throttling or
                // server errors that have nothing to do with the token.
                if (validateResponse.IsSuccessStatusCode == true)
                {
                    //SUCCESS: Our request was valid, meaning we have correct access
                    return true;
                }
            }
            catch (Exception ex)
            {
                ActDiagnostic oDiag = new ActDiagnostic("GraphAPI.ValidateSiteRootDriveInformation");
                oDiag.WriteLine(ex);
            }
            return false;
        }

        /// <summary>
        /// Makes an HTTP GET call to the passed in URL with the previously established Access Token.
        /// </summary>
        /// <param name="url">The URL we are going to request information from</param>
        /// <returns></returns>
        public async Task<string> GetHttpContentWithToken(string url)
        {
            HttpResponseMessage response = await GetHttpResponseWithToken(url, false);
            // Only 200 counts as success here. Any other status, including other 2xx codes,
            // returns null and the body is discarded.
            if (response.StatusCode == HttpStatusCode.OK)
                return await response.Content.ReadAsStringAsync();
            else
                return null;
        }

        /// <summary>
        /// Makes an HTTP GET call to the passed in URL with the previously established Access Token.
        /// </summary>
        /// <param name="url">The URL we are going to request information from</param>
        /// <param name="preferPlainTextBody">If true, the message body will be returned as plain text, otherwise will be HTML formatted by default</param>
        /// <param name="preferImmutableId">If true, the message will be identified using an immutable ID that does not change whereas a normal ID touches if the folder is moved</param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetHttpResponseWithToken(string url, bool preferPlainTextBody = false, bool preferImmutableId = false)
        {
            // Create the request
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

            // Add the token in the Authorization header
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);

            if (preferPlainTextBody == true)
            {
                httpRequestMessage.Headers.Add("Prefer", @"outlook.body-content-type=""text""");
            }

            // When both preferences are requested, both Prefer values are added and sent on the
            // same request.
            if (preferImmutableId == true)
            {
                httpRequestMessage.Headers.Add("Prefer", @"outlook.immutable-id");
            }

            var httpClient = new HttpClient();
            var response = await httpClient.SendAsync(httpRequestMessage);

            return response;
        }

        /// <summary>
        /// Makes an HTTP POST call to the passed in URL with the previously established Access Token.
        /// </summary>
        /// <param name="url">The URL we are going to post information to</param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostHttpResponseWithToken(string url, string json)
        {
            // Create the request
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);
            httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json"); ;

            // Add the token in the Authorization header
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);

            var httpClient = new HttpClient();
            var response = await httpClient.SendAsync(httpRequestMessage);

            return response;
        }

        /// <summary>
        /// Makes an HTTP PATCH call to the passed in URL with the previously established Access Token.
        /// </summary>
        /// <param name="url">The URL we are going to post information to</param>
        /// <param name="json">JSON content to post</param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PatchHttpResponseWithToken(string url, string json)
        {
            // Create the request
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), url);
            httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json"); ;

            // Add the token in the Authorization header
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);

            var httpClient = new HttpClient();
            var response = await httpClient.SendAsync(httpRequestMessage);

            return response;
        }

        /// <summary>
        /// Makes an HTTP DELETE call to the passed in URL with the previously established Access Token.
        /// </summary>
        /// <param name="url">The URL we are going to delete information from</param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> DeleteHttpResponseWithToken(string url)
        {
            // Create the request
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, url);

            // Add the token in the Authorization header
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);

            var httpClient = new HttpClient();
            var response = await httpClient.SendAsync(httpRequestMessage);

            return response;
        }

        /// <summary>
        /// Returns content from GRAPH API, which includes the 'next' URL needed to pull the next page of resultsets for any query
        /// </summary>
        /// <param name="AdditionalData"></param>
        /// <returns></returns>
        public string GetNextPageUrl(IDictionary<string, object> AdditionalData)
        {
            // Returns null both for a missing dictionary and for a missing nextLink key. Paging
            // loops treat null as the last page.
            if (AdditionalData == null)
                return null;
            else if (AdditionalData != null && AdditionalData.ContainsKey("@odata.nextLink") == true)
                return AdditionalData["@odata.nextLink"].ToString();
            else
                return null;
        }

        #region Categories
        /// <summary>
        /// Creates a new category at the account level for Outlook
        /// </summary>
        /// <param name="displayName">The Display Name of the category</param>
        /// <param name="colourPreset">The colour preset that will be associated with the category</param>
        /// <returns></returns>
        public async Task<bool> Add_OutlookCategory(string displayName, string colourPreset)
        {
            //Allowed Presets: https://docs.microsoft.com/en-us/graph/api/resources/outlookcategory?view=graph-rest-1.0#category-color-presets
            string json = $"{{\"displayName\":\"{displayName}\",\"color\":\"{colourPreset}\"}}";
            HttpResponseMessage response = await PostHttpResponseWithToken(GetEndPointURL("/outlook/masterCategories"), json);
            // Only the success flag is returned. The created category from the response body is
            // not read.
            return response.IsSuccessStatusCode;
        }

        #endregion

        #region MailFolders
        /// <summary>
        /// Returns a mail folder matching the folder name passed in
        /// </summary>
        /// <param name="folderName">The name of the folder we want to find (case insensitive)</param>
        /// <returns></returns>
        public async Task<MailFolder> Get_MailFolder(string folderName)
        {
            // Only top-level folders are requested, up to 999 in one response, and nextLink is not
            // followed. A folder beyond that page or below the top level is not found.
            HttpResponseMessage response = await GetHttpResponseWithToken(GetEndPointURL("/outlook/mailFolders?$top=999"));

            if (response.StatusCode == HttpStatusCode.OK)
            {
                MailFolderCollectionResponse folderResponse = JsonConvert.DeserializeObject<MailFolderCollectionResponse>(await response.Content.ReadAsStringAsync());
                List<MailFolder> listFolders = folderResponse.Value;

                if (listFolders != null)
                {
                    foreach (MailFolder existingFolder in listFolders)
                    {
                        // The first folder whose name matches without regard to case is returned.
                        // Later folders with the same name are never reached.
                        if (existingFolder.DisplayName.Equals(folderName, StringComparison.OrdinalIgnoreCase))
                        {
                            return existingFolder;
                        }
                    }
                }
                else
                {
                    ActDiagnostic oDiag = new ActDiagnostic("GraphAPI.Get_MailFolder");
                    oDiag.WriteLine("Could not retrieve List Folders from HttpResponse");
                    oDiag.WriteLine(response);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all mail folders for the folder name passed in
        /// </summary>
        /// <returns></returns>
        public async Task<List<MailFolder>> Get_MailFolders()
        {
            HttpResponseMessage response = await GetHttpResponseWithToken(GetEndPointURL("/outlook/mailFolders?$top=999"));

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var read = await response.Content.ReadAsStringAsync();

                MailFolderCollectionResponse folderResponse = JsonConvert.DeserializeObject<MailFolderCollectionResponse>(read);
                List<MailFolder> listFolders = folderResponse.Value;

                if (listFolders != null)
                {
                    return listFolders;
                }
                else
                {
                    ActDiagnostic oDiag = new ActDiagnostic("GraphAPI.Get_MailFolders");
                    oDiag.WriteLine("Could not retrieve List Folders from HttpResponse");
                    oDiag.WriteLine(response);
                }
            }
            return null;
        }
        #endregion

        #region Sites
        /// <summary>
        /// Returns all of the sites to which we have access
        /// </summary>
        /// <returns></returns>
        public async Task<List<Site>> Get_Sites()
        {
            HttpResponseMessage response = await GetHttpResponseWithToken(graphAPIEndpoint + graphAPIEndpoint_Sites);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                string jsonValue = await response.Content.ReadAsStringAsync();

                SiteCollectionResponse sites = JsonConvert.DeserializeObject<SiteCollectionResponse>(jsonValue);
                return sites.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the root Site for the path passed in
        /// </summary>
        /// <param name="serverPath">The URL path from which we will retrieve the SharePointSite's key information</param>
        public async Task<Site> Get_Site(string serverPath = null)
        {
            if (serverPath == null)
                serverPath = "";

            //1. Format the server URL so we can call the GRAPH API for specific site information
            serverPath = FormatServerURL(serverPath);

            //2. Call GRAPH API URL of SharePoint sites to get the previously appended HostName and Relative Path information for this server URL path
            string graphUrl = $"{graphAPIEndpoint.TrimEnd('/')}{graphAPIEndpoint_Sites}/{serverPath}";
            HttpResponseMessage response = await GetHttpResponseWithToken(graphUrl);

            //3. Validates the GRAPH API response and returns a site with Id, Name and webURL property if successful
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jsonValue = await response.Content.ReadAsStringAsync();
                Site site = JsonConvert.DeserializeObject<Site>(jsonValue);
                return site;
            }
            else
                return null;
        }

        /// <summary>
        /// Extracts the host and relative path from a SharePoint URL
        /// </summary>
        /// <param name="serverPath">The URL path from which we will extract the host and relative path from</param>
        private string FormatServerURL(string serverPath)
        {
            if (string.IsNullOrEmpty(serverPath) == false)
            {
                // Only the first '/' splits the host from the path, and the loop body returns on
                // its first pass. For example, "hostname/sites/Team" becomes
                // "hostname:/sites/Team:".
                int position = serverPath.IndexOf('/');
                while (position > -1)
                {
                    string host = serverPath.Substring(0, position);
                    string relativePath = serverPath.Substring(position + 1);
                    return $"{host}:/{relativePath}:";
                }
            }
            // An empty path, or one with no '/', yields "", so Get_Site then requests the sites
            // collection root with nothing after the trailing slash.
            return "";
        }
        #endregion

        #region Drives
        /// <summary>
        /// Returns all of the Drives/Document Libraries on a given Site, including all Channel Drives (Drive for each Teams Channels' SharePoint Files)
        /// </summary>
        /// <param name="siteId">The site Id for which we will return all drives, including both root site and children drives</param>
        public async Task<List<Drive>> Get_Drives(string siteId)
        {
            //Call GRAPH API URL of SharePoint site you are working with and append to siteId to the base endpoint
            Site site = null;
            string graphUrl = $"{graphAPIEndpoint}{graphAPIEndpoint_Sites}/{siteId}{graphAPIEndpoint_Drives}";
            
            // Pages are followed through @odata.nextLink until none is returned. Drives from later
            // pages are appended to the first page's collection, so the result is one flat list
            // across all pages.
            while (true)
            {
                HttpResponseMessage response = await GetHttpResponseWithToken(graphUrl);
                Site innerSite = await ProcessDriveResponse(response);

                if (site == null)
                    site = innerSite;
                else
                {
                    foreach (Drive drive in innerSite.Drives.CurrentPage)
                        site.Drives.CurrentPage.Add(drive);
                }

                //Process Drive response to retrieve any nextLink urls (containing additional resultsets)
                string nextUrl = GetNextPageUrl(innerSite.Drives.AdditionalData);
                if (string.IsNullOrEmpty(nextUrl) == true)
                {
                    break;
                }
                else
                {
                    graphUrl = nextUrl;
                }
            }
            return site.Drives.CurrentPage.ToList();
        }
        #endregion

        #region ChildMailFolders
        /// <summary>
        /// Gets a list of all of the match folders under the root node
        /// </summary>
        /// <param name="parentFolderId">The Parent Folder ID for which we are going to retrieve all child folders</param>
        /// <returns></returns>
        public async Task<List<MailFolder>> Get_ChildMailFolders(string parentFolderId)
        {
            string graphUrl = GetEndPointURL($"{graphAPIEndpoint_MailFolders}/{parentFolderId}{graphAPIEndpoint_ChildFolders}");
            HttpResponseMessage response = await GetHttpResponseWithToken(graphUrl);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jsonValue = await response.Content.ReadAsStringAsync();
                MailFolderCollectionResponse folderResponse = JsonConvert.DeserializeObject<MailFolderCollectionResponse>(jsonValue);
                return folderResponse.Value;
            }
            return null;
        }

        #endregion

        #region SubMailFolders
        /// <summary>
        /// Returns the single mail folder matching the '/' delimited string to specify a child folder
        /// </summary>
        /// <param name="folderPath">The folder path delimited by /'s for which we will find a single, matching sub folder</param>
        /// <returns></returns>
        public async Task<MailFolder> Get_MailSubFolder(string folderPath)
        {
            string[] sFolders = folderPath.Split('/');
            int lastIndex = folderPath.LastIndexOf('/');

            //Remove the first element, which is the main parent, and looping through in reverse order to find the last child (eg. Matters/Smith/Shane)
            if (sFolders.Length > 1)
            {
                //Create a new enumerable list of strings without the last element, which is our child target (eg. Inbox/Matters/Smith)
                string[] sFoldersReversed = folderPath.ToString().Split('/').Where((_, i) => i != sFolders.Length - 1).ToArray();

                //Iterate the sub folder list until the LAST child is found
                string parentFolderPath = String.Join("/", sFoldersReversed);
                // Passes the parent path and the last segment (the text after the final '/') to
                // the two-argument overload.
                return await Get_MailSubFolder(parentFolderPath, folderPath.Substring(lastIndex + 1));
            }
            else
            {
                //Iterate the child folders to determine if folder name matches what we are looking for in case sensitive manner
                List<MailFolder> oChildFolders = await Get_MailFolders();
                foreach (MailFolder oChildFolder in oChildFolders)
                {
                    // A single-segment path is matched against top-level folders with an exact,
                    // case-sensitive comparison, unlike Get_MailFolder, which ignores case.
                    if (oChildFolder.DisplayName == folderPath)
                    {
                        return oChildFolder;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Messages
        /// <summary>
        /// Returns messages from the Inbox folder as a collection reponse, including messages and the next result set URL to retrieve additional records
        /// </summary>
        /// <param name="folderId">The folder for which we are going to return results</param>
        /// <param name="inActCategory">An optional filter parameter which will only pull emails in a category that the user defines (defaults to Pending)</param>
        /// <param name="receivedSince">Optional parameter to filter on a minimum RECEIVED date (sorted descending)</param>
        /// <param name="url">Pass into this method to get the next result set</param>
        /// <param name="isReceived">A Boolean indicating whether we should filter in the newer DateTimeReceived field or the older
        /// DateTimeCreated field (which returns all drafts)</param>
        /// <param name="plainTextBody">If true, the message body will be returned as plain text, otherwise will be HTML formatted by default</param>
        /// <param name="includeAttachments">If true, attachments will also be returned with the message (default false to pull attachments as a batch later)</param>
        public async Task<MailFolderMessagesCollectionResponse> Get_MailMessages(string folderId, string inActCategory = null, DateTimeOffset? receivedSince = null, string url = null, bool isReceived = true, bool plainTextBody = false, bool includeAttachments = false)
        {
            string graphUrl;
            // A non-null url, typically a previous page's nextLink, is used as is, and folderId,
            // the category, date and attachment arguments are all ignored.
            if (url == null)
            {
                if (includeAttachments == true)
                {
                    // With attachments expanded, only read messages are listed, 25 per page, with
                    // each attachment limited to Id, Name and IsInline.
                    graphUrl = GetEndPointURL($"{graphAPIEndpoint_MailFolders}/{folderId}{graphAPIEndpoint_Messages}?$filter=isRead eq true&$top=25&$expand=attachments($select=Id,Name,IsInline)");
                }
                else
                {
                    // Without attachments, messages are filtered on a single-value extended
                    // property having a non-empty value, 125 per page, newest first.
                    graphUrl = GetEndPointURL($"{graphAPIEndpoint_MailFolders}/{folderId}{graphAPIEndpoint_Messages}?$filter=singleValueExtendedProperties/Any(ep: ep/id eq 'String 0x007D' and ep/value ne '')&$top=125&$orderby=receivedDateTime desc");
                }

                //If user wants to filter on what they'll find in the RECEIVED folder, then we need more specific information
                //than just which categories might be attached to a message. This will pull messages that have any categories
                //in their categories array and received since the specified date
                if ((isReceived == true) && (receivedSince != null))
                {
                    // The filter date is converted to UTC and written with a literal Z suffix, so
                    // the offset of receivedSince never reaches the query; only the instant it
                    // denotes does.
                    string strDateFilter = ((DateTimeOffset)receivedSince).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    // This replaces whichever URL was built above, so once a receivedSince date is
                    // given with isReceived true, includeAttachments no longer changes the query.
                    // The page size is 25, ordered oldest first.
                    graphUrl = GetEndPointURL($"{graphAPIEndpoint_MailFolders}/{folderId}{graphAPIEndpoint_Messages}?$filter=categories/$count ne 0 and isRead eq true and receivedDateTime gt {strDateFilter}&$expand=singleValueExtendedProperties($filter=id eq 'String 0x007D')&$top=25&$orderby=receivedDateTime asc");
                }
            }
            else
            {
                //On occasionm, GRAPH API will return a NULL for the categories array when using a filter on categories, so a consuming app
                //has to check whether or not the user has a specified category and for whatever returns NULL, need to retrieve the actual
                //category array separately to validate it wasn't actually NULL and if the category was there
                graphUrl = url;
            }

            HttpResponseMessage response = await GetHttpResponseWithToken(graphUrl, preferPlainTextBody: plainTextBody);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                MailFolderMessagesCollectionResponse folderResponse = new MailFolderMessagesCollectionResponse();
                var jsonValue = await response.Content.ReadAsStringAsync();
                // If deserialization throws, the empty response object created above is returned
                // instead of null. Null therefore means only a non-200 status, while an empty
                // object means the body could not be read.
                try
                {
                    folderResponse = JsonConvert.DeserializeObject<MailFolderMessagesCollectionResponse>(jsonValue);
                }
                catch (Exception ex)
                {
                    ActCOM.Diagnostics.WriteLine(ex);
                }
                return folderResponse;
            }
            return null;
        }

        /// <summary>
        /// Returns a MIME encoded non-draft email message
        /// </summary>
        /// <param name="messageId">The message Id for which we will return the MIME encoded message body</param>
        /// <returns></returns>
        public async Task<string> Get_MailMessage_MIME(string messageId)
        {
            string graphUrl = GetEndPointURL($"{graphAPIEndpoint_Messages}/{messageId}/$value");
            HttpResponseMessage response = await GetHttpResponseWithToken(graphUrl);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var mimeContent = await response.Content.ReadAsStringAsync();
                // The raw MIME text of the message is returned as a string, and null covers every
                // non-200 status.
                return mimeContent;
            }
            return null;
        }

        /// <summary>
        /// Removes categories via a PATCH call.
        /// </summary>
        /// <param name="message">Message containing the current array of categories</param>
        /// <param name="newCategory">The new category that we are going to add</param>
        /// <param name="removeCategory">If set, this category will be removed from the array</param>
        public async Task<Message> Update_MessagesCategory(Message message, string newCategory, string removeCategory = null)
        {
            string jsonValue;
            List<string> categories = message.Categories == null ? new List<string>() : message.Categories.ToList();

            // With no current categories, the body sets the list to newCategory alone, and
            // removeCategory is not looked at.
            if (categories.Count == 0)
            {
                // The category text is concatenated directly into the JSON string.
                jsonValue = "{\"categories\": [\"" + newCategory + "\"] }";
            }
            else
            {
                if (categories.Contains(newCategory))
                {
                    if (string.IsNullOrEmpty(removeCategory))
                    {
                        //Category exists, nothing to update since we don't have a category to remove either
                        return message;
                    }
                    else
                    {
                        // This runs only when newCategory is already present. A PATCH is sent only
                        // if removeCategory was actually found and removed; otherwise the message
                        // is returned unchanged and no request is made.
                        if (categories.Remove(removeCategory) == false)
                        {
                            //Category exists, nothing to update since we couldn't remove the category anyways
                            return message;
                        }
                        else
                        {
                            jsonValue = "{\"categories\": " + JsonConvert.SerializeObject(categories.ToArray()) + "}";
                        }
                    }
                }
                else
                {
                    // The new category is added before removeCategory is taken out. For example,
                    // ["A","B"] with new "C" and remove "A" becomes ["A","B","C"] and then
                    // ["B","C"]. If removeCategory is not in the list, the update still goes out
                    // with only the addition.
                    categories.Add(newCategory);
                    if (string.IsNullOrEmpty(removeCategory) == false)
                    {
                        categories.Remove(removeCategory);
                    }
                    jsonValue = "{\"categories\": " + JsonConvert.SerializeObject(categories.ToArray()) + "}";
                }
            }
            // The caller's message gets the new category list before the PATCH is sent, so when
            // the request fails and null is returned, the passed-in object still holds the changed
            // list.
            message.Categories = categories;

            string graphUrl = GetEndPointURL(graphAPIEndpoint_Messages + "/" + message.Id);
            HttpResponseMessage response = await PatchHttpResponseWithToken(graphUrl, jsonValue);

            if (response.IsSuccessStatusCode == true)
            {
                return message;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Move the specified message to the agreed upon folder
        /// </summary>
        /// <param name="message">The GRAPH Message we will be moving to a new folder</param>
        /// <param name="destinationFolderId">The destination folder to which we will move the message</param>
        public async Task<Message> Move_Message(Message message, string destinationFolderId)
        {
            //Remotely move existing message to destination folder
            string json = $"{{\"destinationId\":\"{destinationFolderId}\"}}";
            HttpResponseMessage response = null;
            string graphUrl = "";

            try
            {
                graphUrl = GetEndPointURL(graphAPIEndpoint_Messages + "/" + message.Id + "/move");
                response = await PostHttpResponseWithToken(graphUrl, json);

                // On success the moved message is parsed from the response, and callers should use
                // it rather than the input message. A non-success status falls through and returns
                // null.
                if (response.IsSuccessStatusCode == true)
                {
                    var jsonValue = await response.Content.ReadAsStringAsync();
                    Message movedMessage = JsonConvert.DeserializeObject<Message>(jsonValue);
                    return movedMessage;
                }
            }
            catch( Exception ex )
            {
                ActDiagnostic oDiag = new ActDiagnostic("any");
                oDiag.WriteLine(ex);
                // The response is logged only if the request completed before the exception, for
                // example when parsing the body failed.
                if (response != null )
                {
                    oDiag.WriteLine($"Response: {response.StatusCode} - {response.Content.ReadAsStringAsync().Result}");
                }
            }

            return null;
        }
        #endregion

        #region Contacts
        /// <summary>
        /// Returns contacts as a collection reponse, including messages and the next result set URL to retrieve additional records
        /// </summary>
        /// <param name="url">Pass into this method to get the next result set</param>
        /// <param name="urlParameters">Pass in custom URL parameters if different behaviors are needed to be an initial request (ignored if 'url' parameter is specified)</param>
        public async Task<UserContactsCollectionResponse> Get_Contacts(DateTimeOffset? modifiedSince = null, string url = null, string urlParameters = null)
        {
            string graphUrl;

            if (url == null)
            {
                if( string.IsNullOrEmpty(urlParameters) == true)
                {
                    // Doubled braces here give literal braces around the property-set GUID in the
                    // query. By default, contacts are filtered on the named property's value and
                    // its value is expanded, 250 per page, ordered by last modification, oldest
                    // first.
                    graphUrl = GetEndPointURL($"{graphAPIEndpoint_Contacts}?$filter=singleValueExtendedProperties/Any(ep: ep/id eq 'String {{00020329-0000-0000-C000-000000000046}} Name ActRxType' and ep/value eq 'P')&$expand=singleValueExtendedProperties($filter=id eq 'String {{00020329-0000-0000-C000-000000000046}} Name ActRxType')&$orderby=lastModifiedDateTime asc&$top=250");
                }
                else
                {
                    // Caller-supplied parameters replace the whole default query and are appended
                    // after '?' as given.
                    graphUrl = GetEndPointURL($"{graphAPIEndpoint_Contacts}?{urlParameters}");
                }
            }
            else
            {
                // A nextLink from a previous page is used as is, and urlParameters is ignored.
                graphUrl = url;
            }

            HttpResponseMessage response = await GetHttpResponseWithToken(graphUrl);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jsonValue = await response.Content.ReadAsStringAsync();
                UserContactsCollectionResponse contactResponse = JsonConvert.DeserializeObject<UserContactsCollectionResponse>(jsonValue);
                return contactResponse;
            }
            return null;
        }

        /// <summary>
        /// Creates a new contact
        /// </summary>
        /// <param name="emailContact">The contact we are going to create</param>
        public async Task<Contact> Create_Contact( Contact emailContact)
        {
            string graphUrl = GetEndPointURL(graphAPIEndpoint_Contacts);

            var json = new Microsoft.Graph.Serializer().SerializeObject(emailContact);
            HttpResponseMessage response = await PostHttpResponseWithToken(graphUrl, json);
            // Only 201 Created is treated as success. Any other status, including other 2xx codes,
            // returns null.
            if (response.StatusCode == HttpStatusCode.Created)
            {
                var jsonValue = await response.Content.ReadAsStringAsync();
                Contact contactResult = JsonConvert.DeserializeObject<Contact>(jsonValue);
                return contactResult;
            }
            return null;
        }
        #endregion

        #region Batching
        /// <summary>
        /// Submits batch requests to the API and evaluates the response
        /// </summary>
        public async Task<BatchResponse> SendBatchRequests(BatchRequest batchRequest)
        {
            string json = batchRequest.GetJSON();
            HttpResponseMessage response = await PostHttpResponseWithToken(graphAPIEndpoint + "/$batch", json);

            // Success here refers only to the batch envelope. Failed individual steps are logged
            // below, but the response is still returned so callers can inspect each step.
            if (response.IsSuccessStatusCode)
            {
                string responseString = await response.Content.ReadAsStringAsync();
                JObject responseJSON = JObject.Parse(responseString);

                ActDiagnostic oDiag = new ActDiagnostic("GraphAPI.SendBatchRequests");
                oDiag.WriteLine($"Successfully created a batch request. HTTP Response was {response.StatusCode}");
                BatchResponse batchResponse = SaldoHelper.BatchResponseHelpers.GetBatchResponse(responseJSON);
                List<BatchStepResponse> errors = batchResponse.GetBatchStepResponsesWithErrors();
                if (errors.Count > 0)
                {
                    oDiag.WriteLine($"Found {errors.Count} errors while processing GRAPH API Batch Response:");
                    foreach (BatchStepResponse error in errors)
                    {
                        oDiag.WriteLine($"- Error found in batch step #{error.id} {error.Error.GetDetails()}");
                    }
                }

                return batchResponse;
            }
            else
            {
                ActDiagnostic oDiag = new ActDiagnostic("GraphAPI.SendBatchRequests");
                oDiag.WriteLine("Unexpected HTTP Response from GRAPH API when attempting to process batch response request");
                oDiag.WriteLine(response);
                // Null means the batch request itself was rejected, not that some of its steps
                // failed.
                return null;
            }
        }

        /// <summary>
        /// Creates batch steps for a contact creation
        /// </summary>
        /// <param name="batchId">The batch id </param>
        /// <param name="emailContact">The contact emal</param>
        /// <param name="dependsOn">An optional batch ID that we depend on</param>
        /// <param name="emailContactId">If not null, the emailContactId is used for an update operation, otherwise a create opreation is executed</param>
        /// <returns>A BatchStep object</returns>
        public BatchStep NewBatchStep_CreateContact(string batchId, 
            Contact emailContact, 
            string dependsOn = null, 
            string emailContactId = null)
        {
            //Serialize the contact without its OData type, ignoring null values
            //Complies with https://stackoverflow.com/questions/20144079/serializing-json-through-a-newtonsoft-json-jsonserializersettings-ignores-the-nu/20147744#20147744
            Contact oContactToSend = emailContact;
            // This writes to the caller's Contact, because oContactToSend is the same reference as
            // emailContact, so the caller's object has a null ODataType after this call returns.
            oContactToSend.ODataType = null;
            string serializedJson = JsonConvert.SerializeObject(oContactToSend,
                Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore, //This will null out strings properly
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateFormatString = "yyyy-MM-ddTHH:mm:ssZ"
                });

            // The step method is PATCH when an id is given and POST otherwise.
            bool bIsUpdate = false;
            string messageURL = graphAPIEndpoint + graphAPIEndpoint_Contacts;

            // A contact id switches the step to an update on that contact's URL; without one the
            // step creates a new contact.
            if (string.IsNullOrEmpty(emailContactId) == false)
            {
                messageURL = $"{messageURL}/{emailContactId}";
                bIsUpdate = true;
            }

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            //Set the streaming contents of the batch
            HttpRequestMessage streamedHttpRequest = new HttpRequestMessage(HttpMethod.Post, messageURL);

            streamedHttpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);
            streamedHttpRequest.Headers.Add("Host", "graph.microsoft.com");
            streamedHttpRequest.Content = new StringContent(serializedJson, Encoding.UTF8, "application/json");

            //Create a new batch step containing the API request
            BatchStep oStep = new BatchStep();
            oStep.id = batchId;
            oStep.method = bIsUpdate == true ? "PATCH" : "POST";
            oStep.url = messageURL;

            if (bIsUpdate == false)
            {
                // The If-Match header is added only for the create (POST) step.
                headers.Add("If-Match", "*");
            }

            oStep.headers = headers;
            oStep.body = emailContact;
            // dependsOn becomes a one-element array, or null when empty so the step has no
            // dependency.
            oStep.dependsOn = string.IsNullOrEmpty(dependsOn) == false ? new string[] { dependsOn } : null;

            return oStep;
        }

        #endregion
    }
}
