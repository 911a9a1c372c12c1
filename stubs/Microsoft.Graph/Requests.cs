// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x with Microsoft.Graph.Core 2.x):
// the client, the request chains the project calls, the serializer, the response handler and the service exception.
// The base address is the app.config setting "graphApiUrl" (default https://graph.microsoft.com/v1.0/).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
        {
            AuthenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
        }

        public AuthenticateRequestAsyncDelegate AuthenticateRequestAsyncDelegate { get; set; }

        public Task AuthenticateRequestAsync(HttpRequestMessage request) => AuthenticateRequestAsyncDelegate(request);
    }

    public interface IHttpProvider { }

    public interface ISerializer
    {
        T DeserializeObject<T>(string inputString);
        string SerializeObject(object serializeableObject);
    }

    public class Serializer : ISerializer
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) },
        };

        public T DeserializeObject<T>(string inputString) =>
            string.IsNullOrEmpty(inputString) ? default(T) : JsonConvert.DeserializeObject<T>(inputString, settings);

        public string SerializeObject(object serializeableObject) =>
            serializeableObject as string ?? JsonConvert.SerializeObject(serializeableObject, settings);
    }

    public class ResponseHandler
    {
        private readonly ISerializer serializer;

        public ResponseHandler(ISerializer serializer)
        {
            this.serializer = serializer;
        }

        public async Task<T> HandleResponse<T>(HttpResponseMessage response)
        {
            if (response?.Content == null) return default(T);
            return serializer.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(Error error, HttpResponseHeaders responseHeaders = null, HttpStatusCode statusCode = default(HttpStatusCode), Exception innerException = null)
            : base(error?.ToString(), innerException)
        {
            Error = error;
            ResponseHeaders = responseHeaders;
            StatusCode = statusCode;
        }

        public Error Error { get; }
        public HttpResponseHeaders ResponseHeaders { get; }
        public HttpStatusCode StatusCode { get; }

        public bool IsMatch(string errorCode)
        {
            for (var error = Error; error != null; error = error.InnerError)
                if (string.Equals(error.Code, errorCode, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public override string ToString() => "Status Code: " + StatusCode + Environment.NewLine + base.ToString();

        /// <summary>The exception for a response that failed, from its error body.</summary>
        internal static async Task<ServiceException> FromResponse(HttpResponseMessage response)
        {
            string body = response.Content == null ? null : await response.Content.ReadAsStringAsync();
            Error error = null;
            try { error = new Serializer().DeserializeObject<ErrorResponse>(body)?.Error; } catch (JsonException) { }
            return new ServiceException(error ?? new Error { Code = "generalException", Message = body }, response.Headers, response.StatusCode);
        }
    }

    public class GraphServiceClient
    {
        private static readonly HttpClient httpClient = new HttpClient();

        public GraphServiceClient(IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
            : this(ConfigurationManager.AppSettings["graphApiUrl"] ?? "https://graph.microsoft.com/v1.0/", authenticationProvider, httpProvider)
        {
        }

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; }
        public IAuthenticationProvider AuthenticationProvider { get; }

        public UserRequestBuilder Me => new UserRequestBuilder(BaseUrl + "/me", this);
        public SitesCollectionRequestBuilder Sites => new SitesCollectionRequestBuilder(BaseUrl + "/sites", this);

        /// <summary>Sends an authenticated request; a failed response becomes a <see cref="ServiceException"/>.</summary>
        internal async Task<T> SendAsync<T>(HttpMethod method, string url, object body)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(new Serializer().SerializeObject(body), Encoding.UTF8, "application/json");
            await AuthenticationProvider.AuthenticateRequestAsync(request);
            using (var response = await httpClient.SendAsync(request))
            {
                if (!response.IsSuccessStatusCode) throw await ServiceException.FromResponse(response);
                return await new ResponseHandler(new Serializer()).HandleResponse<T>(response);
            }
        }
    }

    public class BaseRequestBuilder
    {
        public BaseRequestBuilder(string requestUrl, GraphServiceClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        public string RequestUrl { get; }
        public GraphServiceClient Client { get; }

        public string AppendSegmentToRequestUrl(string urlSegment) => RequestUrl + "/" + urlSegment;
    }

    /// <summary>A request that a builder's <c>Request()</c> returns: its method, address and body.</summary>
    public class GraphRequest<T>
    {
        private readonly GraphServiceClient client;
        private readonly object body;

        public GraphRequest(string requestUrl, GraphServiceClient client, object body = null)
        {
            RequestUrl = requestUrl;
            this.client = client;
            this.body = body;
        }

        public string RequestUrl { get; }

        public Task<T> GetAsync() => client.SendAsync<T>(HttpMethod.Get, RequestUrl, null);
        public Task<T> PostAsync() => client.SendAsync<T>(HttpMethod.Post, RequestUrl, body ?? new object());
    }

    public class UserRequestBuilder : BaseRequestBuilder
    {
        public UserRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(AppendSegmentToRequestUrl("drive"), Client);
        public GraphRequest<User> Request() => new GraphRequest<User>(RequestUrl, Client);
    }

    public class SitesCollectionRequestBuilder : BaseRequestBuilder
    {
        public SitesCollectionRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public SiteRequestBuilder this[string id] => new SiteRequestBuilder(AppendSegmentToRequestUrl(id), Client);
    }

    public class SiteRequestBuilder : BaseRequestBuilder
    {
        public SiteRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(AppendSegmentToRequestUrl("drive"), Client);
    }

    public class DriveRequestBuilder : BaseRequestBuilder
    {
        public DriveRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(AppendSegmentToRequestUrl("root"), Client);
        public DriveItemsCollectionRequestBuilder Items => new DriveItemsCollectionRequestBuilder(AppendSegmentToRequestUrl("items"), Client);
    }

    public class DriveItemsCollectionRequestBuilder : BaseRequestBuilder
    {
        public DriveItemsCollectionRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public DriveItemRequestBuilder this[string id] => new DriveItemRequestBuilder(AppendSegmentToRequestUrl(id), Client);
    }

    public class DriveItemRequestBuilder : BaseRequestBuilder
    {
        public DriveItemRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        /// <summary>The item at a path below this one: <c>{item}:/{path}:</c>.</summary>
        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            if (!string.IsNullOrEmpty(path) && !path.StartsWith("/")) path = "/" + path;
            return new DriveItemRequestBuilder(RequestUrl + ":" + path + ":", Client);
        }

        public ActionRequestBuilder<UploadSession> CreateUploadSession(DriveItemUploadableProperties item = null) =>
            new ActionRequestBuilder<UploadSession>(AppendSegmentToRequestUrl("microsoft.graph.createUploadSession"), Client,
                new Dictionary<string, object> { { "item", item } });

        public ActionRequestBuilder<DriveItem> Checkin(string checkInAs = null, string comment = null) =>
            new ActionRequestBuilder<DriveItem>(AppendSegmentToRequestUrl("microsoft.graph.checkin"), Client,
                new Dictionary<string, object> { { "checkInAs", checkInAs }, { "comment", comment } });
    }

    /// <summary>An OData action on an item (createUploadSession, checkin) with its body parameters.</summary>
    public class ActionRequestBuilder<T> : BaseRequestBuilder
    {
        private readonly Dictionary<string, object> parameters;

        public ActionRequestBuilder(string requestUrl, GraphServiceClient client, Dictionary<string, object> parameters) : base(requestUrl, client)
        {
            this.parameters = parameters;
        }

        public GraphRequest<T> Request()
        {
            var body = new Dictionary<string, object>();
            foreach (var parameter in parameters)
                if (parameter.Value != null) body.Add(parameter.Key, parameter.Value);
            return new GraphRequest<T>(RequestUrl, Client, body);
        }
    }
}
