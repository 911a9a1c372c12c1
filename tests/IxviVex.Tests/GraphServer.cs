using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace IxviVex.Tests
{
    /// <summary>
    /// A Microsoft Graph stand-in for one test: listens at the app.config address "graphApiUrl" (127.0.0.1),
    /// records each request and answers it with what the test's handler returns (status, JSON).
    /// </summary>
    internal sealed class GraphServer : IDisposable
    {
        public static readonly Uri Address = new Uri(ConfigurationManager.AppSettings["graphApiUrl"]);
        public static string Root => Address.GetLeftPart(UriPartial.Authority);

        public class Request
        {
            public string Method, Path, Authorization, ContentRange, Text;
            public byte[] Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Request, Tuple<int, string>> handler;
        public readonly List<Request> Requests = new List<Request>();

        public GraphServer(Func<Request, Tuple<int, string>> handler)
        {
            this.handler = handler;
            listener.Prefixes.Add(Root + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Method = context.Request.HttpMethod, Path = context.Request.RawUrl, Body = body.ToArray(),
                    Authorization = context.Request.Headers["Authorization"], ContentRange = context.Request.Headers["Content-Range"],
                };
                request.Text = Encoding.UTF8.GetString(request.Body);
                lock (Requests) Requests.Add(request);
                Tuple<int, string> reply;
                try { reply = handler(request); } catch (Exception e) { reply = Reply(599, e.ToString()); }
                var bytes = Encoding.UTF8.GetBytes(reply.Item2 ?? "");
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static Tuple<int, string> Reply(int status, string json = "") => Tuple.Create(status, json);

        public void Dispose() => listener.Close();

        public const string User = "archivist@contoso.example", CachedToken = "cached-access-token";

        /// <summary>
        /// Signs <see cref="User"/> in as the sign-in would: writes the MSAL (v3 JSON) token cache that GraphApp reads
        /// through TokenCacheHelper, with the account, an access token for the scopes asked and a refresh token.
        /// </summary>
        public static void SignIn()
        {
            const string uid = "11111111-1111-1111-1111-111111111111", tid = "22222222-2222-2222-2222-222222222222";
            const string home = uid + "." + tid, env = "login.microsoftonline.com";
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), expires = now + 3600;
            string scopes = "user.read mail.read Mail.ReadBasic Files.ReadAll https://graph.microsoft.com/.default";
            string json = $@"{{
 ""Account"": {{ ""a"": {{ ""home_account_id"": ""{home}"", ""environment"": ""{env}"", ""realm"": ""{tid}"", ""local_account_id"": ""{uid}"", ""username"": ""{User}"", ""authority_type"": ""MSSTS"" }} }},
 ""AccessToken"": {{ ""t"": {{ ""home_account_id"": ""{home}"", ""environment"": ""{env}"", ""client_id"": ""{GraphApp.ClientId}"", ""secret"": ""{CachedToken}"", ""credential_type"": ""AccessToken"", ""realm"": ""{tid}"", ""target"": ""{scopes}"", ""cached_at"": ""{now}"", ""expires_on"": ""{expires}"", ""extended_expires_on"": ""{expires}"" }} }},
 ""RefreshToken"": {{ ""r"": {{ ""home_account_id"": ""{home}"", ""environment"": ""{env}"", ""client_id"": ""{GraphApp.ClientId}"", ""secret"": ""refresh-token"", ""credential_type"": ""RefreshToken"" }} }}
}}";
            File.WriteAllBytes(TokenCacheHelper.CacheFilePath, ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser));
        }
    }
}
