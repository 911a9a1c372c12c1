using System;
using System.Configuration;

namespace IxviVex.Tests
{
    /// <summary>
    /// A Microsoft Graph stand-in for one test: listens at the app.config address "graphApiUrl" (127.0.0.1).
    /// </summary>
    internal sealed class GraphServer : TestListener
    {
        public static readonly Uri Address = new Uri(ConfigurationManager.AppSettings["graphApiUrl"]);
        public static string Root => Address.GetLeftPart(UriPartial.Authority);

        public GraphServer(Func<Request, (int, string)> handler) : base(Root, "", handler) { }

        public static (int, string) Reply(int status, string json = "") => (status, json);

        public const string User = "archivist@contoso.example", CachedToken = "cached-access-token";

        /// <summary>Signs <see cref="User"/> in through the sign-in stand-in, into the cache GraphApp reads.</summary>
        public static void SignIn() => SignInStandIn.MicrosoftSignIn.Write(TokenCacheHelper.CacheFilePath, User, CachedToken);
    }
}
