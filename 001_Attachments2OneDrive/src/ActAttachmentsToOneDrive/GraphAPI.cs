/*
 * Refreshes the Graph sign-in when the cached token is within a minute of expiring, passing the
 * cached account's user name and access token back to Authenticate.
 */
using Act.Data;
using Act.Framework;
using Act.Shared.Collections;
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using static Microsoft.Graph.CloudCommunications;

namespace IxviVex
{
    public partial class GraphAPI
    {
        async Task<bool> SignInSilent()
        {
            // Runs only when a result is cached and the time has reached one minute before expiry;
            // with nothing cached, no sign-in is tried.
            if (authResult != null && DateTimeOffset.Now >= authResult.ExpiresOn.AddMinutes(-1))
            {
                if (await Authenticate(authResult.Account.Username, authResult.AccessToken, false, false))
                {
                    Logging.WriteLine("Signed-In again!", null, true, false, false, null);
                }
            }
            // Returns true whether or not re-authentication ran or succeeded.
            return true;
        }
    }
}
