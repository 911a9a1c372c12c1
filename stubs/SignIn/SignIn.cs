// Stand-in for the Microsoft sign-in (Azure AD, which is not rebuilt): signs a user in on this machine by
// writing the MSAL token cache (v3 JSON, protected for the current user) that the product's GraphApp reads
// through TokenCacheHelper: the account, an access token for the scopes the product asks for, and a
// refresh token. MSAL stays real: it then finds the account and returns the token without a network call.
//   mono SignIn.exe <folder of Archive.exe or Setup.exe> <e-mail> [access token]
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SignInStandIn
{
    public static class MicrosoftSignIn
    {
        /// <summary>The client id and scopes of the product's GraphApp / UsernamePasswordProvider.</summary>
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string Scopes = "user.read mail.read Mail.ReadBasic Files.Read.All https://graph.microsoft.com/.default";

        /// <summary>The cache file TokenCacheHelper uses for a program whose IxviVex.dll is in <paramref name="programFolder"/>.</summary>
        public static string CacheFile(string programFolder) => Path.Combine(Path.GetFullPath(programFolder), ".msalcache.bin2");

        public static void Write(string cacheFile, string user, string accessToken)
        {
            string uid = Guid.NewGuid().ToString(), tid = Guid.NewGuid().ToString();
            string home = uid + "." + tid, env = "login.microsoftonline.com";
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), expires = now + 3600 * 12;
            string json = $@"{{
 ""Account"": {{ ""a"": {{ ""home_account_id"": ""{home}"", ""environment"": ""{env}"", ""realm"": ""{tid}"", ""local_account_id"": ""{uid}"", ""username"": ""{user}"", ""authority_type"": ""MSSTS"" }} }},
 ""AccessToken"": {{ ""t"": {{ ""home_account_id"": ""{home}"", ""environment"": ""{env}"", ""client_id"": ""{ClientId}"", ""secret"": ""{accessToken}"", ""credential_type"": ""AccessToken"", ""realm"": ""{tid}"", ""target"": ""{Scopes}"", ""cached_at"": ""{now}"", ""expires_on"": ""{expires}"", ""extended_expires_on"": ""{expires}"" }} }},
 ""RefreshToken"": {{ ""r"": {{ ""home_account_id"": ""{home}"", ""environment"": ""{env}"", ""client_id"": ""{ClientId}"", ""secret"": ""refresh-token"", ""credential_type"": ""RefreshToken"" }} }}
}}";
            File.WriteAllBytes(cacheFile, ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser));
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: SignIn.exe <program folder> <e-mail> [access token]");
                return 2;
            }
            var cacheFile = CacheFile(args[0]);
            Write(cacheFile, args[1], args.Length > 2 ? args[2] : Guid.NewGuid().ToString("N"));
            Console.WriteLine("Signed in " + args[1] + ": " + cacheFile);
            return 0;
        }
    }
}
