/*
 * Tries to get a Graph access token for a named user from the MSAL cache without prompting,
 * keeping it in the shared authResult field and returning whether a token is available. It reads
 * the cached accounts, takes the first whose username matches regardless of case, and asks MSAL
 * for a silent token. A missing account or any failure in that step is logged and returns false. A
 * failure before that instead wraps the caller's currentToken as a bearer result and returns true.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace IxviVex
{
    public partial class GraphAPI
    {
        private async Task<bool> AcquireTokenSilentAsync(string userAccount, bool sendScope = false, string currentToken = null)
        {
            Logging.Write("Initiating Acquire Token Silent for: " + userAccount + ".", null, false, false);

            try
            {
                GraphApp.ClientId = "00000000-0000-0000-0000-000000000000";

                IAccount account = null;
                var app = GraphApp.PublicClientApp;
                var accounts = await app.GetAccountsAsync();

                account = accounts.FirstOrDefault(acct => acct.Username.Equals(userAccount, StringComparison.OrdinalIgnoreCase));

                try
                {
                    if (account != null)
                    {
                        Logging.Write(string.Format("Account found: {0} {1} {2}.", account.Username, account.Environment, account.HomeAccountId), false, false, false);
                        // Scopes are passed only when sendScope is true, otherwise null; a
                        // successful call overwrites authResult for later requests.
                        authResult = await app.AcquireTokenSilent(sendScope == true ? scopes : null, account).ExecuteAsync();
                        Logging.WriteLine("Acquired a token from the Graph for the user account.", false, true, false, false, null);
                        return true;
                    }
                    else
                    {
                        Logging.WriteLine("Account not found: " + userAccount, false, true, true, false, null);

                        // Logs every other cached username so a mismatch in the supplied account
                        // name shows up in the log.
                        if (accounts != null)
                        {
                            foreach (var acct in accounts)
                            {
                                Logging.Write("    Other account: " + acct.Username + ".", false, false, false);
                            }
                        }
                        return false;
                    }
                }
                catch (MsalUiRequiredException ex)
                {
                    // MSAL throws this when the token cannot be obtained silently and the user
                    // must sign in interactively.
                    Logging.WriteLine("MsalUiRequiredException in AcquireTokenSilentAsync for: " + Environment.NewLine + Logging.InnerExceptionMessage(ex, true), false, true, false, false, null);
                    return false;
                }
                catch (Exception ex)
                {
                    Logging.WriteLine("Exception in AcquireTokenSilentAsync for: " + Environment.NewLine + Logging.InnerExceptionMessage(ex, true), false, true, false, false, null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteLine("Exception acquiring token for app access." + Environment.NewLine + Logging.InnerExceptionMessage(ex, true), false, true, false, false, null);
                // The caller's currentToken becomes a bearer result whose expiry times are both
                // set to now, and true is returned.
                authResult = new AuthenticationResult(currentToken, true, null, DateTimeOffset.Now, DateTimeOffset.Now, null, null, null, scopes, Guid.NewGuid(), null, "Bearer");
                return true;
            }
        }
    }
}
