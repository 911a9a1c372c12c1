/*
 * Extends the partial GraphAPI class with a category check against the signed-in account's
 * Office365 master categories and a silent token lookup through MSAL. CheckOffice365Category
 * fetches the category list with a token-authorised GET and, if the name is absent, POSTs a JSON
 * body to create it, reporting success only when a created category with an Id comes back.
 * GetTokenSilent builds a public client app with a serialised token cache, finds the cached
 * account by username and stores the silently acquired token in the class's authResult field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Checks the personal Office365 categories configured for this account and creates the category if it is missing.
        /// </summary>
        /// <param name="displayName">Display name of the category to be checked</param>
        /// <param name="colourPreset">colour preset CategoryColor used when the category is created</param>
        /// <returns>True if the category is found or created, otherwise false.</returns>
        public async Task<bool> CheckOffice365Category(string displayName, string colourPreset)
        {
            Logging.Write($"GraphAPI: Checking if Office365 category \"{displayName}\" exists...");
            HttpResponseMessage response = await GetHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_Categories, true), false, false);
            if (response != null)
            {
                var serial = new Serializer();
                var handler = new ResponseHandler(serial);
                var responseData = await handler.HandleResponse<OutlookUserMasterCategoriesCollectionResponse>(response);
                if ((responseData != null) && (responseData.Value != null) && (responseData.Value.Count > 0))
                {
                    Logging.Write($"GraphAPI: Number of stored categories found = {responseData.Value.Count}");

                    // The match uses string.Equals, which is ordinal and case-sensitive, so "Work"
                    // does not match an existing "work" and triggers a create attempt.
                    if (responseData.Value.FirstOrDefault(x => x.DisplayName.Equals(displayName)) is null)
                    {
                        // FAIL here reports the missing category, not an error; creation is
                        // attempted next.
                        Logging.WriteLine($"{ResultFAIL}");
                        Logging.WriteLine($"GraphAPI: Office365 master category \"{displayName}\" does not exist - may give \"not found\" error");

                        try
                        {
                            var category = new OutlookCategory()
                            {
                                DisplayName = displayName,
                                Color = CategoryColor.Preset7
                            };

                            // The JSON body is built by interpolation, with doubled braces giving
                            // literal braces; for displayName "Sync" and colourPreset "preset7" it
                            // reads {"displayName": "Sync", "color": "preset7"}. The values are
                            // inserted as given.
                            response = await PostHttpResponseWithToken( GetEndPointURL( graphAPIEndpoint_Categories, true ), $"{{\"displayName\": \"{displayName}\", \"color\": \"{colourPreset}\"}}" );
                            await response.Content.ReadAsStringAsync();
                            var createdCategory = await handler.HandleResponse<OutlookCategory>(response);
                            // Creation counts as successful only if the response parses to a
                            // category with a non-blank Id.
                            if ((createdCategory == null) || string.IsNullOrWhiteSpace(createdCategory.Id))
                            {
                                Logging.WriteLine("GraphAPI: No data returned");
                                return false;
                            }

                            Logging.WriteLine($"{ResultOK}");
                            return true;
                        }
                        catch (Exception e)
                        {
                            Logging.WriteLine("GraphAPI: Error creating Office365 category");
                            Logging.WriteLine(Logging.InnerExceptionMessage(e, true));
                            return false;
                        }
                    }
                    else
                    {
                        Logging.WriteLine($"{ResultSKIP} - Already exists");
                        return true;
                    }
                }
                else
                {
                    // Reached when parsing gave null or an empty category list; an account with no
                    // categories lands here too, so no creation is attempted and the method
                    // returns false after logging any AdditionalData.
                    var sb = new System.Text.StringBuilder();
                    if (responseData?.AdditionalData != null)
                    foreach (var item in responseData.AdditionalData)
                        sb.Append(string.Format("Category {0} = {1}\n", item.Key, item.Value));
                    Logging.WriteLine(string.Format("Office365 categories: {0}", sb));
                }
            }
            else
            {
                // A null response from the GET helper skips all parsing and falls through to
                // return false.
                Logging.WriteLine("GraphAPI.CheckOffice365Category: No data returned");
            }
            return false;
        }

        /// <summary>
        /// Gets the current token silently, if one exists.
        /// </summary>
        /// <returns>True if the token exists, otherwise false.</returns>
        public async Task<bool> GetTokenSilent(string userAccount, bool sendScope, string currentToken)
        {
            Logging.Write($"Account = {userAccount}");

            try
            {
                GraphApp.ClientId = GraphAPI_ClientId;
                var clientApp = PublicClientApplicationBuilder.Create(GraphAPI_ClientId)
                                                              .WithAuthority(GraphAPI_Authority, true)
                                                              .WithDefaultRedirectUri()
                                                              .Build();
                // Serialising the user token cache lets GetAccountsAsync see accounts cached in
                // earlier sessions.
                TokenCacheHelper.EnableSerialization(clientApp.UserTokenCache);

                var accounts = await clientApp.GetAccountsAsync();
                // The username must match exactly with ==, so a different letter case counts as
                // not found.
                var account = accounts.FirstOrDefault(x => x.Username == userAccount);

                try
                {
                    if (account != null)
                    {
                        Logging.Write($"GetTokenSilent: Account found - Username = {account.Username}, Environment Name = {account.Environment}, HomeAccountId Identifier = {account.HomeAccountId}");

                        // The scopes are sent only when sendScope is true; otherwise null is
                        // passed. The result replaces authResult.
                        authResult = await clientApp.AcquireTokenSilent( sendScope?scopes:null, account).ExecuteAsync();
                        Logging.WriteLine(ResultOK);
                        return true;
                    }
                    else
                    {
						Logging.WriteLine($"GetTokenSilent: Account {userAccount} not found.", false, true, true);

						// Other cached usernames are logged to help spot a mismatch with
						// userAccount.
						if (accounts != null)
						{
							foreach (var acc in accounts)
								Logging.Write($"GetTokenSilent: Alternate found - Username = {acc.Username}");
						}

						return false;
                    }
                }
                catch (MsalUiRequiredException e)
                {
                    // No token
                    Logging.WriteLine($"GraphAPI.GetTokenSilent: No cached Auth Token - {Environment.NewLine}{Logging.InnerExceptionMessage(e, true)}");
                    // MsalUiRequiredException means the cache cannot supply a token without user
                    // interaction, so false is returned and authResult is left as it was.
                    return false;
                }
                catch (Exception e)
                {
                    Logging.WriteLine($"GraphAPI.GetTokenSilent: Error getting the cached Auth Token - {Environment.NewLine}{Logging.InnerExceptionMessage(e, true)}");
                    return false;
                }
            }
            catch (Exception e)
            {
                // This outer handler catches failures while building the client app or reading
                // cached accounts, which occur before any silent acquisition.
                Logging.WriteLine($"GraphAPI.GetTokenSilent: Error getting the cached Auth Token - {Environment.NewLine}{Logging.InnerExceptionMessage(e, true)}");

                // Instead of failing, it wraps currentToken in a new AuthenticationResult with the
                // class's scopes and token type "Bearer", stamped now and now plus one hour, and
                // returns true.
                authResult = new Microsoft.Identity.Client.AuthenticationResult(
                        currentToken,
                        true,
                        null,
                        DateTimeOffset.Now,
                        DateTimeOffset.Now + TimeSpan.FromHours(1),
                        null,
                        null,
                        null,
                        scopes,
                        Guid.Empty,
                        null,
                        "Bearer");
                return true;
            }
        }
    }
}
