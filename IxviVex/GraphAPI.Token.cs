using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace IxviVex
{
    /// <summary>
    /// GraphAPI's token members that its other parts call: the token is taken from the MSAL cache of
    /// <see cref="GraphApp.PublicClientApp"/> (see AcquireTokenSilentAsync).
    /// </summary>
    public partial class GraphAPI
    {
        internal const string GraphAPI_ClientId = "00000000-0000-0000-0000-000000000000";
        internal const string GraphAPI_Authority = "https://login.microsoftonline.com/common";
        private const string ResultOK = "OK";
        private const string ResultFAIL = "FAILED";
        private const string ResultSKIP = "SKIPPED";

        /// <summary>The last address requested with a PATCH (cleared when the token can't be validated).</summary>
        public string LastPageAttemptedURL { get; set; }

        /// <summary>
        /// Renews the token of the account held by the caller: the account's token from the MSAL cache
        /// (which MSAL refreshes when it has expired); the caller's own token when MSAL holds no token for it.
        /// </summary>
        private async Task<AuthenticationResult> RefreshAccessToken(string sid, string user, string token)
        {
            if (!await AcquireTokenSilentAsync(user, true, token))
            {
                authResult = new AuthenticationResult(token, true, null, DateTimeOffset.Now, DateTimeOffset.Now, null, null, null, scopes, Guid.NewGuid(), null, "Bearer");
            }
            return authResult;
        }

        /// <summary>
        /// Gets a token for the account from the MSAL cache; when there is none and a prompt is allowed,
        /// signs the user in interactively.
        /// </summary>
        private async Task<AuthenticationResult> GetAccessToken(string sid, string user, bool prompt, bool sendScope)
        {
            if (!await AcquireTokenSilentAsync(user, sendScope) && prompt)
            {
                authResult = await GraphApp.PublicClientApp.AcquireTokenInteractive(scopes).WithLoginHint(user).ExecuteAsync();
            }
            return authResult;
        }
    }
}
