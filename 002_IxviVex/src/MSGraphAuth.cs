using Console_Interactive_CustomWebUI.CustomWebBrowser;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxviVex
{ 
    class MSGraphAuth
    {
        private static PublicClientApplicationOptions appConfiguration = null;
        private static IConfiguration configuration;
        /// <summary>
        /// Requests go to the beta Graph endpoint, not v1.0.
        /// </summary>
        private static string graphURL = "https://graph.microsoft.com/beta/";
        private static IPublicClientApplication application;
        private const int TimeoutWaitingForBrowserMs = 30000;

        public async static Task<IAccount> getAccount(String emailAddress)
        {
            var accounts = await application.GetAccountsAsync();

            // An empty email returns null without searching. Otherwise the username must match
            // exactly, including case.
            return !string.IsNullOrEmpty(emailAddress) ? accounts.FirstOrDefault(x => x.Username == emailAddress) : null;
        }

        public async static Task removeAccount(IAccount account)
        {
            await application.RemoveAsync(account);
        }
        public async static Task removeAccount(string emailAddress)
        {
            IPublicClientApplication app = application;
            var account = await getAccount(emailAddress);
            await app.RemoveAsync(account);
        }

        public async static Task<AuthenticationResult> AuthoriseAccount(String emailAddress, string[] permissionScope)
        {
            AuthenticationResult authResult = null;

            authResult = await MSGraphAuth.SignInUserAndGetTokenUsingMSAL(appConfiguration, permissionScope, emailAddress); 

            return authResult;
        }


        private async static Task<GraphServiceClient> SignInAndInitializeGraphServiceClient(PublicClientApplicationOptions configuration, string[] scopes, String emailAddress)
        {
            var authResult = await SignInUserAndGetTokenUsingMSAL(configuration, scopes, emailAddress);
           
            // The token from this one sign-in is captured and attached to every request. It is not
            // acquired again when it expires.
            var graphClient = await Task.FromResult(new GraphServiceClient(graphURL, new DelegateAuthenticationProvider(
                async (requestMessage) =>
                {
                    requestMessage.Headers.Authorization =
                        new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                })));

            return graphClient;
        }

        /// <summary>
        /// Tries the silent-then-interactive path first. The custom browser UI is used only if that
        /// path still throws MsalUiRequiredException.
        /// </summary>
        public async static Task<AuthenticationResult> SignInUserAndGetTokenUsingMSAL(PublicClientApplicationOptions configuration, string[] scopes, String emailAddress)
        {

            AuthenticationResult result = null;
            try
            {
                result = await AcquireToken(application, scopes, false, emailAddress);
            }
            catch (MsalUiRequiredException)
            {
                result = await application.AcquireTokenInteractive(scopes).WithCustomWebUi(new CustomBrowserWebUi()).ExecuteAsync();                 
            }
            return result;
        }

        private async static Task<AuthenticationResult> AcquireToken(IPublicClientApplication app, string[] scopes, bool useEmbaddedView, String emailAddress)
        {
            AuthenticationResult result = null;
            try
            {
                var accounts = await app.GetAccountsAsync(); // app is IPublicClientApplication

                // Matches the cached account by username, ignoring case, unlike getAccount, which
                // needs an exact match. An empty email or no match leaves account null, so the
                // silent call fails and the interactive prompt runs.
                var account = !string.IsNullOrEmpty(emailAddress) ? accounts.FirstOrDefault(x => x != null && x.Username.Equals(emailAddress, StringComparison.CurrentCultureIgnoreCase)) : null;
                result = await app.AcquireTokenSilent(scopes, account).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                result = await app.AcquireTokenInteractive(scopes).WithUseEmbeddedWebView(useEmbaddedView).ExecuteAsync();
            }

            return result;
        }


        private async static Task<String> GetAccountDetails(GraphServiceClient graphClient)
        {
            // Returns the user's Mail property, not the sign-in username.
            var me = await graphClient.Me.Request().GetAsync();
            var email = me.Mail;
            return email;
        }
    }




}
