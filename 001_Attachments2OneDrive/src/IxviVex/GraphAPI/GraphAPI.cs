/*
 * Wraps Microsoft Graph REST calls for one mailbox: it holds an access token, builds endpoint
 * URLs, and reads or changes mail folders, messages, Outlook categories, SharePoint sites and
 * drives, contacts and JSON batches. Most actions build their URL through GetEndPointURL, which
 * targets users/{accountName} when an account name is set and me/ otherwise, then call one of the
 * Get, Post, Patch or Delete helpers. Each helper first runs ValidateAccessToken, which calls
 * Authenticate again when authResult is missing or within ten minutes of expiry, and then attaches
 * the bearer token. Authenticate therefore has to set accountName and authResult before requests
 * can succeed. Action methods catch any failure and rethrow a plain Exception whose message starts
 * with "Error in" and ends with an endpoint URL.
 */
using Act.Framework;
using Act.Framework.DevTools;
using Act.Shared.Collections;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

[assembly: System.Reflection.AssemblyVersion("1.0.0.15")]
namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Backing field for accountName. When it is non-empty, GetEndPointURL addresses
        /// users/{name}/ instead of me/.
        /// </summary>
        private string _accountName;
        #region Constant API Variables
        /// <summary>
        /// Base Graph URL, read from the graphApiUrl app setting or taken from the built-in
        /// default. Relative paths are appended to it directly, as in graphAPIEndpoint + "sites",
        /// so any configured value must end with a slash.
        /// </summary>
        private readonly string graphAPIEndpoint;
        private readonly string graphAPIEndpoint_Categories;
        private readonly string graphAPIEndpoint_MailFolders;
        private readonly string graphAPIEndpoint_Sites;
        private readonly string graphAPIEndpoint_Drives;
        private readonly string graphAPIEndpoint_Contacts;
        private readonly string graphAPIEndpoint_ChildFolders;
        private readonly string graphAPIEndpoint_Messages;
        /// <summary>
        /// Holds an {id} placeholder that Update_MessagesCategory fills with string.Replace.
        /// </summary>
        private readonly string graphAPIEndpoint_SingleMessage;
        /// <summary>
        /// Uses a {0} composite-format slot, so it is filled with string.Format rather than the
        /// Replace used for the {id} form.
        /// </summary>
        private readonly string graphAPIEndpoint_SingleMessageValue;
        private readonly string graphAPIEndpoint_MoveMessageValue;
        #endregion
        #region Private GraphAPI Variables
        /// <summary>
        /// Permission scope names set in the constructor, either the four defaults or the caller's
        /// array.
        /// </summary>
        private string[] scopes;
        /// <summary>
        /// Token result from the identity client, holding AccessToken and ExpiresOn. It is null
        /// until Authenticate stores a result, and every request helper and
        /// NewBatchStep_CreateContact read its AccessToken.
        /// </summary>
        private AuthenticationResult authResult;
        #endregion
        /// <summary>
        /// Plain wrapper over _accountName. Authenticate overwrites it with the account it is
        /// given.
        /// </summary>
        public string accountName
        {
            get { return _accountName; }
            set { _accountName = value; }
        }
        #region Private Functions
        private string GetEndPointURL(string endPoint, bool isMe = true)
        {
            string endPointURL;
            if (!string.IsNullOrEmpty(accountName))
            {
                endPointURL = graphAPIEndpoint + "users/" + accountName + "/" + endPoint;
            }
            else
            {
                endPointURL = graphAPIEndpoint + (isMe ? "me/" : "") + endPoint;
            }
            return endPointURL;
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Sets the fixed relative paths and the scope list. A null apiScopes keeps the four
        /// defaults. Any non-null array, even an empty one, replaces them entirely instead of being
        /// merged with them.
        /// </summary>
        public GraphAPI(string[] apiScopes = null)
        {
            graphAPIEndpoint = System.Configuration.ConfigurationManager.AppSettings["graphApiUrl"] ?? "https://graph.microsoft.com/v1.0/";
            graphAPIEndpoint_Categories = "outlook/masterCategories";
            graphAPIEndpoint_MailFolders = "mailFolders";
            graphAPIEndpoint_Sites = "sites";
            graphAPIEndpoint_Drives = "drives";
            graphAPIEndpoint_Contacts = "contacts";
            graphAPIEndpoint_ChildFolders = "childFolders";
            graphAPIEndpoint_Messages = "messages";
            graphAPIEndpoint_SingleMessage = "messages/{id}";
            graphAPIEndpoint_SingleMessageValue = "messages/{0}/$value";
            graphAPIEndpoint_MoveMessageValue = "messages/{0}/move";
            scopes = new string[]
            {
                "user.read",
                "mail.read",            
                "Mail.ReadBasic",
                "Files.Read.All"
            };
            if (apiScopes != null)
            {
                this.scopes = apiScopes;
            }
        }

        /// <summary>
        /// Obtains a token and stores it in authResult. The security identifier comes from the
        /// current Windows user on Win32NT and is the World SID on other platforms; its string form
        /// is passed to the token helpers. When currentToken is given, RefreshAccessToken is used.
        /// Otherwise a non-empty account is required and GetAccessToken receives the prompt and
        /// sendScope flags. Any exception shows a modal error box and returns false, so this can
        /// raise a dialog even when it is reached indirectly through a request helper.
        /// </summary>
        public async Task<bool> Authenticate(string userAccount, string currentToken = null, bool prompt = false, bool sendScope = true)
        {
            SecurityIdentifier sid;
            bool skipAzureConnect = false;
            try
            {
                sid = Environment.OSVersion.Platform == PlatformID.Win32NT ? WindowsIdentity.GetCurrent().User : new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // accountName is assigned before any token request, so the new account is used by
                // later URLs even if the token request throws.
                accountName = userAccount;
                if (!skipAzureConnect)
                {
                    if (currentToken != null)
                    {
                        // The refresh path does not require a non-empty account, unlike the
                        // GetAccessToken path below.
                        authResult = await this.RefreshAccessToken(sid.ToString(), userAccount, currentToken);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            authResult = await this.GetAccessToken(sid.ToString(), userAccount, prompt, sendScope);
                        }
                        else
                        {
                            // An empty account with no token returns false and leaves authResult
                            // as it was.
                            return false;
                        }
                    }
                }
                // True means only that the awaited helper finished without throwing; the value it
                // stored in authResult is not inspected here.
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Connection Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Decides whether a request may proceed. Example: a token that expires at 12:05 UTC,
        /// checked at 12:00 UTC, satisfies 12:05 &lt;= 12:10, so Authenticate is called with the
        /// current token. valid is then set to true whether or not that refresh reports success,
        /// because its return value is not read. With no authResult, the method runs an interactive
        /// Authenticate with prompt: true and returns its result.
        /// </summary>
        private async Task<bool> ValidateAccessToken()
        {
            bool valid = false;
            try
            {
                if (authResult != null)
                {
                    //If ExpiresOn (adjusted to user GMT, i.e. greenwhich mean time) is Before current user date plus 10 minutes
                    if (authResult.ExpiresOn <= DateTime.UtcNow.AddMinutes(10))
                    {
                        await this.Authenticate(accountName, authResult.AccessToken);
                    }
                    //Either we needed to refresh or we are valid anyway;
                    valid = true;
                }
                else
                {
                    //Authenticate explicitly
                    valid = await Authenticate(accountName, prompt: true);
                }
            }
            catch (Exception ex)
            {
                // Any exception clears LastPageAttemptedURL and leaves valid false, so the calling
                // helper throws "Please authenticate".
                this.LastPageAttemptedURL = "";
            }
            return valid;
        }
        /// <summary>
        /// Sends an authorised GET and returns the response body as text whatever the status code.
        /// A Graph error body is therefore returned like data, and callers that then look for a
        /// "value" property fail while parsing and rewrap that failure.
        /// </summary>
        public async Task<string> GetHttpContentWithToken(string url)
        {
            if (await ValidateAccessToken())
            {
                HttpClient httpClient = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                // Authorize the request to read from the Other User's OneDrive.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                HttpResponseMessage response = await httpClient.SendAsync(request);
                string responseString = await response.Content.ReadAsStringAsync();
                return responseString;
            }
            else
            {
                string errorMessage = "Please authenticate";
                // A plain Exception; the action methods catch it and wrap it in their own "Error
                // in" message.
                throw new Exception(errorMessage);
            }
        }
        #region "Private Prviate Functions"
        /// <summary>
        /// Like GetHttpContentWithToken, but returns the whole response so the caller can check the
        /// status and headers. When both flags are set, two separate Prefer values are added to the
        /// same request: one for a plain-text body and one for immutable ids.
        /// </summary>
        public async Task<HttpResponseMessage> GetHttpResponseWithToken(string url, bool preferPlainTextBody = false, bool preferImmutableId = false)
        {
            if (await ValidateAccessToken())
            {
                HttpClient httpClient = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                if (preferPlainTextBody)
                {
                    request.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
                }
                if (preferImmutableId)
                {
                    request.Headers.Add("Prefer", "IdType=\"ImmutableId\"");
                }
                // Authorize the request to read from the Other User's OneDrive.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                HttpResponseMessage response = await httpClient.SendAsync(request);
                return response;
            }
            else
            {
                string errorMessage = "Please authenticate";
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Sends an authorised POST with a UTF-8 JSON body. It always adds the plain-text body
        /// preference and returns the response without checking its status.
        /// </summary>
        public async Task<HttpResponseMessage> PostHttpResponseWithToken(string url, string json)
        {
            if (await ValidateAccessToken())
            {
                HttpClient httpClient = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                // Authorize the request to read from the Other User's OneDrive.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                request.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.SendAsync(request);
                return response;
            }
            else
            {
                string errorMessage = "Please authenticate";
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Sends an authorised PATCH with a UTF-8 JSON body. Of the request helpers, this is the
        /// only one that records its URL in LastPageAttemptedURL, and it does so before the request
        /// is sent.
        /// </summary>
        public async Task<HttpResponseMessage> PatchHttpResponseWithToken(string url, string json)
        {
            if (await ValidateAccessToken())
            {
                LastPageAttemptedURL = url;
                HttpClient httpClient = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url);
                // Authorize the request to read from the Other User's OneDrive.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                request.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.SendAsync(request);
                return response;
            }
            else
            {
                string errorMessage = "Please authenticate";
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Sends an authorised DELETE with no body and no Prefer header, and returns the response
        /// without checking its status.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteHttpResponseWithToken(string url)
        {
            if (await ValidateAccessToken())
            {
                HttpClient httpClient = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, url);
                // Authorize the request to read from the Other User's OneDrive.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                HttpResponseMessage response = await httpClient.SendAsync(request);
                return response;
            }
            else
            {
                string errorMessage = "Please authenticate";
                throw new Exception(errorMessage);
            }
        }
        #endregion
        #endregion
        #region Public Properties
        #region Microsoft Graph API Action Functions
        #region Category Functions
        /// <summary>
        /// Creates an Outlook master category. The colour name is matched to a Graph preset code
        /// using a case-insensitive, current-culture comparison; for example, "teal category"
        /// becomes preset5. A name that matches nothing keeps preset0, the same code as Red. A null
        /// colourPreset throws, and that exception is rewrapped.
        /// </summary>
        public async Task<bool> Add_OutlookCategory(string displayName, string colourPreset)
        {
            try
            {
                bool success = true;

                //Validate colour options
                string colour = "preset0";
                if (colourPreset.Equals("Red Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset0";
                }
                else if (colourPreset.Equals("Orange Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset1";
                }
                else if (colourPreset.Equals("Brown Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset2";
                }
                else if (colourPreset.Equals("Yellow Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset3";
                }
                else if (colourPreset.Equals("Green Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset4";
                }
                else if (colourPreset.Equals("Teal Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset5";
                }
                else if (colourPreset.Equals("Olive Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset6";
                }
                else if (colourPreset.Equals("Blue Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset7";
                }
                else if (colourPreset.Equals("Purple Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset8";
                }
                else if (colourPreset.Equals("Cranberry Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset9";
                }
                else if (colourPreset.Equals("Steel Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset10";
                }
                else if (colourPreset.Equals("Dark Steel Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset11";
                }
                else if (colourPreset.Equals("Gray Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset12";
                }
                else if (colourPreset.Equals("Dark Gray Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset13";
                }
                else if (colourPreset.Equals("Black Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset14";
                }
                else if (colourPreset.Equals("Dark Red Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset15";
                }
                else if (colourPreset.Equals("Dark Orange Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset16";
                }
                else if (colourPreset.Equals("Dark Brown Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset17";
                }
                else if (colourPreset.Equals("Dark Yellow Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset18";
                }
                else if (colourPreset.Equals("Dark Green Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset19";
                }
                else if (colourPreset.Equals("Dark Teal Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset20";
                }
                else if (colourPreset.Equals("Dark Olive Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset21";
                }
                else if (colourPreset.Equals("Dark Blue Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset22";
                }
                else if (colourPreset.Equals("Dark Purple Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset23";
                }
                else if (colourPreset.Equals("Dark Cranberry Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    colour = "preset24";
                }

                //Fields take a dynamic object, so need an anonymous type
                object data = new
                {
                    displayName,
                    color = colour
                };

                // Posts {"displayName":…,"color":"presetN"} to the categories endpoint. A
                // non-success status yields false rather than an exception.
                var response = await PostHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_Categories), JsonConvert.SerializeObject(data));
                success = response.IsSuccessStatusCode;
                return success;
            }
            catch (Exception ex)
            {
                // The message names the category endpoint for every failure, including a failed
                // colour lookup.
                string errorMessage = "Error in Add_OutlookCategory: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Categories);
                throw new Exception(errorMessage);
            }

        }
        #endregion
        #region Mailfolder Actions
        /// <summary>
        /// Returns the first top-level folder whose DisplayName equals folderName, ignoring case,
        /// or null when none matches. Nested folders are not searched; Get_MailSubFolder handles
        /// paths.
        /// </summary>
        public async Task<MailFolder> Get_MailFolder(string folderName)
        {
            // Get_MailFolders pages through the mail folders and reports a failure as "Error in Get_MailFolder"
            return (await Get_MailFolders()).FirstOrDefault(folder => folder.DisplayName.Equals(folderName, StringComparison.CurrentCultureIgnoreCase));
        }

        public async Task<List<MailFolder>> Get_MailFolders()
        {
            try
            {
                //Get the mail folders available
                List<MailFolder> folderList = new List<MailFolder>();
                string pageUrl = GetEndPointURL(graphAPIEndpoint_MailFolders);
                while (!string.IsNullOrEmpty(pageUrl))
                {
                    string responseString = await GetHttpContentWithToken(pageUrl);
                    System.Text.Json.JsonDocument jsonDocument = System.Text.Json.JsonDocument.Parse(responseString);
                    // GetProperty throws when the body has no "value" array, as with a Graph error
                    // response. The catch below rewraps that failure.
                    var list = jsonDocument.RootElement.GetProperty("value").EnumerateArray().Select(r => r);
                    MailFolder folder = null;
                    foreach (var folderJson in list)
                    {
                        string rawJSON = folderJson.ToString();
                        folder = JsonConvert.DeserializeObject<MailFolder>(rawJSON);
                        if (folder != null)
                        {
                            folderList.Add(folder);
                        }
                    }
                    // An absent nextLink sets pageUrl to null, which ends the loop.
                    pageUrl = jsonDocument.RootElement.TryGetProperty("@odata.nextLink", out System.Text.Json.JsonElement nextLink) ? nextLink.GetString() : null;
                }
                return folderList;
            }
            catch (Exception ex)
            {

                string errorMessage = "Error in Get_MailFolder: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_MailFolders);
                throw new Exception(errorMessage);
            }
        }
        #endregion
        #region Sites and Drives
        /// <summary>
        /// Reads a single page of the sites collection under the user or me prefix; no nextLink is
        /// followed. Each element is deserialized individually into a Site, and nulls are skipped.
        /// </summary>
        public async Task<List<Site>> Get_Sites()
        {
            try
            {
                string responseString = await GetHttpContentWithToken(GetEndPointURL(graphAPIEndpoint_Sites));
                List<Site> siteList = new List<Site>();
                System.Text.Json.JsonDocument jsonDocument = System.Text.Json.JsonDocument.Parse(responseString);
                var list = jsonDocument.RootElement.GetProperty("value").EnumerateArray().Select(r => r);
                Site site;
                foreach (var siteJSON in list)
                {
                    string rawJSON = siteJSON.ToString();
                    site = JsonConvert.DeserializeObject<Site>(rawJSON);
                    if (site != null)
                    {
                        siteList.Add(site);
                    }
                }
                return siteList;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Get_Sites: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Sites);
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Turns "hostname/path" into a site address that uses Graph's host-and-path form. For
        /// example, "hostname/sites/team" becomes base + "sites/hostname:/sites/team". The result
        /// skips the users/ and me/ prefix. A null or empty path, or one without a slash, returns
        /// an empty string.
        /// </summary>
        private string FormatServerURL(string serverPath)
        {
            if (!string.IsNullOrEmpty(serverPath))
            {
                int from = serverPath.IndexOf('/');
                if (from > -1)
                {
                    return graphAPIEndpoint + graphAPIEndpoint_Sites + "/" + serverPath.Substring(0, from) + ":/" + serverPath.Substring(from + 1);
                }
            }
            return "";
        }
        /// <summary>
        /// With a server path, it fetches that one site by host and path. Without one, it GETs the
        /// sites collection through GetEndPointURL. In both cases the whole body is deserialized as
        /// a single Site. A path with no slash yields an empty URL, and the request failure is
        /// rewrapped below.
        /// </summary>
        public async Task<Site> Get_Site(string serverPath = null)
        {
            try
            {
                string responseString;
                if (!string.IsNullOrEmpty(serverPath))
                {
                    //https://{hostname}.sharepoint.com/sites/{site-name}
                    //Sites with a human-readable ID: /{hostname}:/sites/{site-name}
                    responseString = await GetHttpContentWithToken(FormatServerURL(serverPath));
                }
                else
                {
                    responseString = await GetHttpContentWithToken(GetEndPointURL(graphAPIEndpoint_Sites));
                }
                Site site = JsonConvert.DeserializeObject<Site>(responseString);
                return site;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Get_Site: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Sites);
                throw new Exception(errorMessage);
            }
        }

        public async Task<List<Drive>> Get_Drives(string siteId)
        {
            try
            {
                //Get the Drives for this site
                string responseString = await GetHttpContentWithToken(graphAPIEndpoint + graphAPIEndpoint_Sites + "/" + siteId + "/" + graphAPIEndpoint_Drives);
                List<Drive> driveList = new List<Drive>();
                System.Text.Json.JsonDocument jsonDocument = System.Text.Json.JsonDocument.Parse(responseString);
                var outerList = jsonDocument.RootElement.EnumerateObject().Select(r => r);
                Drive drive;
                foreach (var driveJSON in outerList)
                {
                    if (driveJSON.NameEquals("value"))
                    {
                        var innerlist = driveJSON.Value.EnumerateArray().Select(r => r);
                        foreach (var innerJSONObject in innerlist)
                        {
                            string rawJSON = innerJSONObject.ToString();
                            drive = JsonConvert.DeserializeObject<Drive>(rawJSON);
                            if (drive != null)
                            {
                                driveList.Add(drive);
                            }
                        }
                    }
                }

                return driveList;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Get_Drives: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Sites + "/" + siteId + "/" + graphAPIEndpoint_Drives);
                throw new Exception(errorMessage);
            }
        }
        public string GetNextPageUrl(IDictionary<string, object> AdditionalData)
        {
            if (AdditionalData == null)
            {
                return null;
            }
            if (AdditionalData != null && AdditionalData.ContainsKey("@odata.nextLink"))
            {
                // The request has more pages
                return AdditionalData["@odata.nextLink"].ToString();
            }
            return null;
        }
        #endregion
        #region ChildMailFolders        
        /// <summary>
        /// Lists the direct children of one mail folder, from a single page only, using the same
        /// element-by-element deserialization as Get_MailFolders.
        /// </summary>
        public async Task<List<MailFolder>> Get_ChildMailFolders(string parentFolderId)
        {
            try
            {
                //Get the mail folders available
                List<MailFolder> folderList = new List<MailFolder>();
                string responseString = await GetHttpContentWithToken(GetEndPointURL(graphAPIEndpoint_MailFolders + "/" + parentFolderId + "/" + graphAPIEndpoint_ChildFolders));
                System.Text.Json.JsonDocument jsonDocument = System.Text.Json.JsonDocument.Parse(responseString);
                var list = jsonDocument.RootElement.GetProperty("value").EnumerateArray().Select(r => r);
                MailFolder folder = null;
                foreach (var folderJson in list)
                {
                    string rawJSON = folderJson.ToString();
                    folder = JsonConvert.DeserializeObject<MailFolder>(rawJSON);
                    if (folder != null)
                    {
                        folderList.Add(folder);
                    }
                }
                return folderList;
            }
            catch (Exception ex)
            {

                string errorMessage = "Error in Get_MailFolder: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_MailFolders + "/" + parentFolderId + "/" + graphAPIEndpoint_ChildFolders);
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Resolves a slash-separated path such as "Inbox/Clients/Acme" (three levels) by searching
        /// top-level folders for "Inbox" and then the children of each match in turn. Names are
        /// compared with the default ordinal, case-sensitive Equals. The folder is returned as soon
        /// as the last segment matches, and null is returned when the loop ends without that
        /// happening.
        /// </summary>
        public async Task<MailFolder> Get_MailSubFolder(string folderPath)
        {

            try
            {
                //Get the mail folders available
                MailFolder folder = null;
                List<MailFolder> folderList = null;
                // Split keeps empty segments, so "A//B" has three levels with an empty middle
                // name, and an empty path has one empty segment.
                string[] folderNames = folderPath.Split('/');
                int pathlevel = 0;
                int pathlevels = folderNames.Length;

                string folderId = null;

                // If a level has no match, folderId keeps its previous value and the next segment
                // is looked up in that same list. For example, with no top-level "Inbox",
                // "Clients" is then sought among the top-level folders.
                while (pathlevel < pathlevels)
                {
                    //get that level of folders to search through
                    if (folderId == null)
                    {
                        folderList = await this.Get_MailFolders();
                        string foldername;
                        foreach (MailFolder parent in folderList)
                        {
                            foldername = folderNames[pathlevel];
                            // The loop does not stop at a match on an intermediate level, so with
                            // duplicate names the last sibling matched decides which folder is
                            // searched next.
                            if (foldername.Equals(parent.DisplayName))
                            {
                                folderId = parent.Id;
                                folder = parent;

                                if (pathlevel + 1 == pathlevels)
                                {
                                    return folder;
                                }
                            }
                        }
                    }
                    else
                    {
                        folderList = await this.Get_ChildMailFolders(folderId);
                        string foldername;
                        foreach (MailFolder child in folderList)
                        {
                            foldername = folderNames[pathlevel];
                            if (foldername.Equals(child.DisplayName))
                            {
                                folderId = child.Id;
                                folder = child;

                                if (pathlevel + 1 == pathlevels)
                                {
                                    return folder;
                                }
                            }
                        }
                    }
                    pathlevel++;
                }
                return null;
            }
            catch (Exception ex)
            {

                string errorMessage = "Error in Get_MailSubFolder: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_MailFolders + "/", false);
                throw new Exception(errorMessage);
            }
        }
        #endregion
        #region Mailfolder Messages
        /// <summary>
        /// Fetches one page of a message delta query. When url is given, usually a next or delta
        /// link from an earlier response, it is requested as is. Otherwise a query is built that
        /// selects only id and parentFolderId, sets the configured page size and, when
        /// receivedSince is given, sets an open-ended lower time bound. The query is then sent
        /// through GetEndPointURL. The body is deserialized with System.Text.Json or Newtonsoft,
        /// following the application's serialization setting.
        /// </summary>
        public async Task<MailFolderMessagesCollectionResponse> Get_MailMessages(string folderId, string inActCategory = null, DateTimeOffset? receivedSince = null, string url = null, bool isReceived = true, bool plainTextBody = false, bool includeAttachments = false)
        {
            string responseString;

            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    responseString = await GetHttpContentWithToken(url);
                }
                else
                {
                    var outlookMessageQuery = new OutlookMessageQuery
                    {
                        SelectFields = new List<string>
                            {
                                "id",
                                "parentFolderId"
                            },
                        ShowMostRecentOnly = true,
                        PageSize = IxviVexConfiguration.MaxInboxRequests
                    };
                    if (receivedSince.HasValue)
                    {
                        outlookMessageQuery.ReceivedSinceTimeRange = new TimeRange
                        {
                            From = receivedSince.Value,
                            To = null
                        };
                    }
                    // Example: folderId "X" with isReceived false gives
                    // "X/sentitems/messages/delta"; with isReceived true it gives
                    // "X/messages/delta".
                    var folderId2 = folderId + (isReceived ? "/" : "/sentitems/") + "messages/delta"; // Hardcoded for this example, use https://graph.microsoft.com/v1.0/me/mailfolders/delta to check all folder for new emails 
                    string requestUrl = QueryHelpers.BuildOutlookRequestUrlMessagesFolderDelta(folderId2, outlookMessageQuery, IxviVexConfiguration.UseImmutableID, plainTextBody: plainTextBody, includeAttachments: includeAttachments);
                    responseString = await GetHttpContentWithToken(GetEndPointURL(requestUrl));
                }
                MailFolderMessagesCollectionResponse messages;
                // Both branches must produce the same MailFolderMessagesCollectionResponse shape.
                // The System.Text.Json branch depends on the options from the factory to bind
                // Graph's property names.
                if (Utilities.ActApplicationConfiguration.Framework_Serialization_Type == Act.Framework.Serialization.SerializationFramework.TextJSONSerialize)
                {
                    JsonSerializerOptions jsonSerializerOptions = Factories.AdvancedSerializationOptions.Create();
                    messages = System.Text.Json.JsonSerializer.Deserialize<MailFolderMessagesCollectionResponse>(responseString, jsonSerializerOptions);
                }
                else
                {
                    messages = JsonConvert.DeserializeObject<MailFolderMessagesCollectionResponse>(responseString);
                }
                return messages;
            }
            catch (Exception ex)
            {

                string errorMessage = "Error in Get_MailMessages: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_MailFolders + "/" + folderId + "/" + graphAPIEndpoint_Messages);
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Downloads the raw MIME content of one message from the messages/{id}/$value endpoint,
        /// asking for immutable ids when configured. The body is returned as text whatever the
        /// status code.
        /// </summary>
        public async Task<string> Get_MailMessage_MIME(string messageId)
        {
            try
            {
                HttpResponseMessage response = await GetHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_Messages + "/" + messageId + "/$value"), preferImmutableId: IxviVexConfiguration.UseImmutableID);
                string responseString = await response.Content.ReadAsStringAsync();
                return responseString;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Get_MailMessage_MIME: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Messages + "/" + messageId + "/$value");
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Appends newCategory to the message's categories, then removes every entry equal to
        /// removeCategory. For example, ["A","B"] with new "C" and remove "A" becomes ["B","C"]. An
        /// existing category is appended again as a duplicate, and newCategory is dropped when it
        /// equals removeCategory. A null Categories list throws, and that exception is rewrapped.
        /// </summary>
        public async Task<Message> Update_MessagesCategory(Message message, string newCategory, string removeCategory = null)
        {
            try
            {
                message.Categories = message.Categories.Append(newCategory).ToList();
                if (!string.IsNullOrEmpty(removeCategory))
                {
                    message.Categories = message.Categories.Where(c => c != removeCategory).ToList();
                }
                object data = new
                {
                    categories = message.Categories
                };
                // PATCHes {"categories":[…]} to messages/{id}. The response status is not checked,
                // so the method returns the locally changed message even if the server rejected
                // the update.
                var response = await PatchHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_SingleMessage.Replace("{id}", message.Id)), JsonConvert.SerializeObject(data));
                return message;
            }

            catch (Exception ex)
            {
                string errorMessage = "Error in Update_Messages: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_SingleMessage.Replace("{id}", message.Id));
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// POSTs {"DestinationId":…} to messages/{id}/move. The response is not read, so the caller
        /// gets back the same message object with its old Id and not the moved message returned by
        /// the server.
        /// </summary>
        public async Task<Message> Move_Message(Message message, string destinationFolderId)
        {
            try
            {
                //https://learn.microsoft.com/en-us/graph/api/message-move?view=graph-rest-1.0&tabs=http
                object data = new
                {
                    DestinationId = destinationFolderId
                };
                var response = await PostHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_Messages + "/" + message.Id + "/" + "move"), JsonConvert.SerializeObject(data));
                return message;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Move_Message: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Messages + "/" + message.Id + "/" + "move");
                throw new Exception(errorMessage);
            }
        }
        #endregion
        #region Contacts
        /// <summary>
        /// Fetches one page of contacts. A given url, such as a next link, is requested directly.
        /// Otherwise a query is built that selects seventeen contact fields with the configured
        /// page size and is sent through GetEndPointURL. The body is deserialized with whichever
        /// JSON library the application's serialization setting selects.
        /// </summary>
        public async Task<UserContactsCollectionResponse> Get_Contacts(DateTimeOffset? modifiedSince = null, string url = null, string urlParameters = null)
        {
            string responseString;
            string requestUrl;

            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    responseString = await GetHttpContentWithToken(url);
                }
                else
                {
                    var outlookContactQuery = new OutlookMessageQuery
                    {
                        SelectFields = new List<string>
                        {
                            "givenName",
                            "middleName",
                            "surname",
                            "displayName",
                            "emailAddresses",
                            "imAddresses",
                            "companyName",
                            "jobTitle",
                            "department",
                            "personalNotes",
                            "businessPhones",
                            "homePhones",
                            "mobilePhone",
                            "homeAddress",
                            "businessAddress",
                            "otherAddress",
                            "categories"
                        },
                        ShowMostRecentOnly = true,
                        PageSize = IxviVexConfiguration.MaxInboxRequests
                    };
                    requestUrl = QueryHelpers.BuildOutlookRequestUrlPeopleSearch(graphAPIEndpoint_Contacts, outlookContactQuery, IxviVexConfiguration.UseImmutableID, false);
                    responseString = await GetHttpContentWithToken(GetEndPointURL(requestUrl));
                }
                UserContactsCollectionResponse contacts;
                if (Utilities.ActApplicationConfiguration.Framework_Serialization_Type == Act.Framework.Serialization.SerializationFramework.TextJSONSerialize)
                {
                    JsonSerializerOptions jsonSerializerOptions = Factories.AdvancedSerializationOptions.Create();
                    contacts = System.Text.Json.JsonSerializer.Deserialize<UserContactsCollectionResponse>(responseString, jsonSerializerOptions);
                }
                else
                {
                    contacts = JsonConvert.DeserializeObject<UserContactsCollectionResponse>(responseString);
                }
                return contacts;
            }
            catch (Exception ex)
            {

                string errorMessage = "Error in Get_MailMessages: " + ex.Message + ". API: " + GetEndPointURL(GetEndPointURL(graphAPIEndpoint + "me/contacts"));
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Creates a contact by POSTing the serialized Contact. The response is passed through
        /// Utilities.ConvertGraphResponse, and its ResponseContent is deserialized into the Contact
        /// that is returned, so the caller receives the server's copy rather than the object it
        /// sent.
        /// </summary>
        public async Task<Contact> Create_Contact(Contact emailContact)
        {
            try
            {
                var response = await PostHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_Contacts), JsonConvert.SerializeObject(emailContact));
                UnprocessedMessageRequest request = Utilities.ConvertGraphResponse(response);
                emailContact = JsonConvert.DeserializeObject<Contact>(request.ResponseContent);
                return emailContact;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Create_Contact: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Contacts);
                throw new Exception(errorMessage);
            }
        }
        #endregion
        #region Batch Jobs
        /// <summary>
        /// POSTs a whole Graph JSON batch to $batch under the user or me prefix. The body is
        /// deserialized into a BatchResponse without checking the HTTP status, so the outcome of
        /// each step has to be read from that response.
        /// </summary>
        public async Task<BatchResponse> SendBatchRequests(BatchRequest batchRequest)
        {
            try
            {
                var response = await PostHttpResponseWithToken(GetEndPointURL("$batch"), JsonConvert.SerializeObject(batchRequest));
                string value = await response.Content.ReadAsStringAsync();
                var outlookBatchResponse = JsonConvert.DeserializeObject<BatchResponse>(value);
                return outlookBatchResponse;
            }
            catch (Exception ex)
            {
                string errorMessage = "Error in Add_OutlookCategory: " + ex.Message + ". API: " + GetEndPointURL(graphAPIEndpoint_Categories);
                throw new Exception(errorMessage);
            }

        }

        #region Batch Step Builders: Contacts
        /// <summary>
        /// Builds one batch step that creates a contact, or that PATCHes contacts/{emailContactId}
        /// when an id is given. It sets emailContact.Id to null on the caller's object so no id
        /// goes in the body. It reads authResult.AccessToken without ValidateAccessToken, so
        /// Authenticate must already have stored a token, or a NullReferenceException follows.
        /// </summary>
        public BatchStep NewBatchStep_CreateContact(string batchId, Contact emailContact, string dependsOn = null, string emailContactId = null)
        {
            bool isUpdate = !string.IsNullOrEmpty(emailContactId);
            emailContact.Id = null;
            string content = JsonConvert.SerializeObject(emailContact,
                         new JsonSerializerSettings
                         {
                             NullValueHandling = NullValueHandling.Ignore,
                             DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                             DateFormatHandling = DateFormatHandling.IsoDateFormat,
                             DateFormatString = "yyyy-MM-ddTHH:mm:ssZ",
                         });
            string url = GetEndPointURL(graphAPIEndpoint_Contacts);
            if (isUpdate)
            {
                url = url + "/" + emailContactId;
            }
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            // Authorize the request to execute in the Other User's account context.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
            request.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            // Per-step headers carried inside the batch. Content-Type is required on steps that
            // have a body for Graph to read that body as JSON.
            Dictionary<string, string> headers = null;
            headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            headers.Add("Prefer", "outlook.body-content-type=\"text\"");
            // body holds the Contact object itself, so it is serialized later as part of the batch
            // by SendBatchRequests with default Newtonsoft settings. dependsOn becomes a
            // one-element array, or null when empty, which keeps the step independent.
            BatchStep step = new BatchStep()
            {
                id = batchId,
                method = isUpdate ? "PATCH" : "POST",
                url = url,
                headers = headers,
                body = emailContact,
                dependsOn = !string.IsNullOrEmpty(dependsOn) ? new[] { dependsOn } : null
            };

            return step;
        }
        #endregion
        #endregion
        #endregion
        #endregion        
    }
}
