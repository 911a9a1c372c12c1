// Stand-in for Microsoft.Graph.Auth (the preview package, not served): UsernamePasswordProvider.
// Puts on each request a bearer token that the MSAL application gives silently for its first cached account.
// (The real provider falls back to a username/password sign-in, for which the project never gives a password.)
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Microsoft.Graph.Auth
{
    public class UsernamePasswordProvider : IAuthenticationProvider
    {
        public UsernamePasswordProvider(IPublicClientApplication publicClientApplication, IEnumerable<string> scopes = null)
        {
            ClientApplication = publicClientApplication;
            Scopes = scopes ?? new[] { "https://graph.microsoft.com/.default" };
        }

        public IPublicClientApplication ClientApplication { get; }
        public IEnumerable<string> Scopes { get; }

        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            var account = (await ClientApplication.GetAccountsAsync()).FirstOrDefault();
            var result = await ClientApplication.AcquireTokenSilent(Scopes, account).ExecuteAsync();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
        }
    }
}
