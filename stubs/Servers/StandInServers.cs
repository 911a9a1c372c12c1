// Stand-in for the outside servers that the product calls (Microsoft Graph, the mail API of EmailApi, the
// licensing server of Registrations, the Act! Web API): one HttpListener on 127.0.0.1, its state in a folder.
// Each service is a method marked [Route("/prefix/")] in a file of its own (partial class StandInServers):
// a new file with such a method adds routes, nothing else needs to change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace Servers
{
    /// <summary>Marks <c>void M(HttpListenerContext context, string path)</c> as the handler of every request
    /// whose path starts with <see cref="Prefix"/> (case-insensitive, longest prefix wins); <c>path</c> is the
    /// unescaped rest after the prefix, without the query string.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public string Prefix { get; }
        public RouteAttribute(string prefix) { Prefix = prefix; }
    }

    public partial class StandInServers : IDisposable
    {
        public string StateFolder { get; }
        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        private readonly HttpListener listener = new HttpListener();
        private readonly List<KeyValuePair<string, MethodInfo>> routes;
        private Thread thread;

        /// <param name="port">0 takes a free port.</param>
        public StandInServers(string stateFolder, int port = 0)
        {
            StateFolder = Path.GetFullPath(stateFolder);
            Port = port != 0 ? port : FreePort();
            routes = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes<RouteAttribute>().Select(r => new KeyValuePair<string, MethodInfo>(r.Prefix, m)))
                .OrderByDescending(r => r.Key.Length).ToList();
            listener.Prefixes.Add(BaseUrl);
        }

        public StandInServers Start()
        {
            Directory.CreateDirectory(StateFolder);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "StandInServers" };
            thread.Start();
            return this;
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Close();
            thread?.Join(5000);
        }

        public void Dispose() => Stop();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono Servers.exe <stateFolder> [port]   (port 18080 when not given)");
                Environment.Exit(2);
            }
            var servers = new StandInServers(args[0], args.Length > 1 ? int.Parse(args[1]) : 18080).Start();
            Console.WriteLine($"Stand-in servers listening on {servers.BaseUrl}, state in {servers.StateFolder}");
            Thread.Sleep(Timeout.Infinite);
        }

        // One request at a time: the state on disk needs no locks.
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }   // closed by Stop
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            try
            {
                var route = routes.FirstOrDefault(r => path.StartsWith(r.Key, StringComparison.OrdinalIgnoreCase));
                if (route.Value == null)
                    Error(context, 404, "notFound", "No stand-in serves " + path);
                else
                    route.Value.Invoke(this, new object[] { context, path.Substring(route.Key.Length) });
            }
            catch (Exception ex)
            {
                ex = (ex as TargetInvocationException)?.InnerException ?? ex;
                try { Error(context, 500, "generalException", ex.Message); } catch (Exception) { }
            }
            finally
            {
                Console.WriteLine($"{context.Request.HttpMethod} {path} -> {context.Response.StatusCode}");
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Helpers for the handlers.

        protected static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>Answers <paramref name="status"/> with <paramref name="body"/> as JSON (a string is sent as it is); null sends no body.</summary>
        protected static void Reply(HttpListenerContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            if (body == null) return;
            var bytes = Encoding.UTF8.GetBytes(body as string ?? JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Answers with the error shape of Microsoft Graph: <c>{"error":{"code":..,"message":..}}</c>.</summary>
        protected static void Error(HttpListenerContext context, int status, string code, string message)
            => Reply(context, status, new { error = new { code, message } });

        /// <summary>Saves <paramref name="text"/> as the next numbered file (0001.json, 0002.json, ...) in the state's sub-folder.</summary>
        protected string SaveNumbered(string folder, string text)
        {
            var dir = Directory.CreateDirectory(Path.Combine(StateFolder, folder)).FullName;
            var file = Path.Combine(dir, $"{Directory.GetFiles(dir).Length + 1:0000}.json");
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>Whether a record meets a $filter: clauses "field op value" joined with "and" (op: eq ne gt ge lt le);
        /// <paramref name="compare"/> gives the record's field against the value, null when the field is missing
        /// (which only "ne" meets).</summary>
        protected static bool FilterMatches(string filter, Func<string, string, int?> compare)
        {
            if (string.IsNullOrWhiteSpace(filter)) return true;
            foreach (var clause in Regex.Split(filter.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                var m = Regex.Match(clause.Trim().TrimStart('(').TrimEnd(')'), @"^(\w+)\s+(eq|ne|gt|ge|lt|le)\s+(.+)$", RegexOptions.IgnoreCase);
                if (!m.Success) throw new FormatException($"'{clause}' is not a clause 'field op value'.");
                var compared = compare(m.Groups[1].Value, m.Groups[3].Value.Trim().Trim('\''));
                var op = m.Groups[2].Value.ToLowerInvariant();
                if (compared == null ? op != "ne"
                    : !(op == "eq" ? compared == 0 : op == "ne" ? compared != 0 : op == "gt" ? compared > 0 : op == "ge" ? compared >= 0 : op == "lt" ? compared < 0 : compared <= 0))
                    return false;
            }
            return true;
        }
    }
}
