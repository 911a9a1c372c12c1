using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace IxviVex.Tests
{
    /// <summary>
    /// A service on 127.0.0.1 for one test: records each request and answers it with what the test's handler
    /// returns (status, JSON text).
    /// </summary>
    internal class TestListener : IDisposable
    {
        public class Request
        {
            /// <summary>The path after the listener's path root, without the query.</summary>
            public string Method, Path, Authorization, ContentRange, Text;
            public NameValueCollection Query;
            public byte[] Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string pathRoot;
        private readonly Func<Request, (int, string)> handler;
        public readonly List<Request> Requests = new List<Request>();

        /// <param name="root">scheme, host and port, e.g. http://127.0.0.1:8080</param>
        /// <param name="pathRoot">the part of each path the test leaves out, e.g. /api/</param>
        public TestListener(string root, string pathRoot, Func<Request, (int, string)> handler)
        {
            this.pathRoot = pathRoot;
            this.handler = handler;
            listener.Prefixes.Add(root + "/");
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
                    Method = context.Request.HttpMethod, Path = context.Request.RawUrl.Split('?')[0].Substring(pathRoot.Length),
                    Query = context.Request.QueryString, Body = body.ToArray(),
                    Authorization = context.Request.Headers["Authorization"], ContentRange = context.Request.Headers["Content-Range"],
                };
                request.Text = Encoding.UTF8.GetString(request.Body);
                lock (Requests) Requests.Add(request);
                (int, string) reply;
                try { reply = handler(request); } catch (Exception e) { reply = (599, e.ToString()); }
                var bytes = Encoding.UTF8.GetBytes(reply.Item2 ?? "");
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public List<Request> Made(string method) { lock (Requests) return Requests.Where(r => r.Method == method).ToList(); }

        public void Dispose() => listener.Close();
    }
}
