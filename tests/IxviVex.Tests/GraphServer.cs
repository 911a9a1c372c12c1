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

        /// <summary>Signs <see cref="User"/> in through the sign-in stand-in, into the cache GraphApp reads.</summary>
        public static void SignIn() => SignInStandIn.MicrosoftSignIn.Write(TokenCacheHelper.CacheFilePath, User, CachedToken);
    }
}
