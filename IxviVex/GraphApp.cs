using Microsoft.Identity.Client;

namespace IxviVex
{
    /// <summary>
    /// The MSAL public client application of the product, shared by GraphAPI, the document archive and the
    /// settings window. Its token cache is kept in a file (<see cref="TokenCacheHelper"/>), so a signed-in
    /// account survives between runs.
    /// </summary>
    public static class GraphApp
    {
        private static IPublicClientApplication publicClientApp;

        /// <summary>The application (client) id registered with Azure AD.</summary>
        public static string ClientId { get; set; } = GraphAPI.GraphAPI_ClientId;

        public static string Authority { get; set; } = GraphAPI.GraphAPI_Authority;

        /// <summary>The application for the current <see cref="ClientId"/>, built on first use.</summary>
        public static IPublicClientApplication PublicClientApp
        {
            get
            {
                if (publicClientApp == null || publicClientApp.AppConfig.ClientId != ClientId)
                {
                    publicClientApp = PublicClientApplicationBuilder.Create(ClientId)
                                                                    .WithAuthority(Authority, true)
                                                                    .WithDefaultRedirectUri()
                                                                    .Build();
                    TokenCacheHelper.EnableSerialization(publicClientApp.UserTokenCache);
                }
                return publicClientApp;
            }
        }
    }
}
