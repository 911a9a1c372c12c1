/*
 * Wraps HttpClient to send GET, POST, PATCH, PUT and DELETE requests, with Basic or Bearer
 * authorization and optional extra request headers, and returns the raw response or its body as a
 * string. The convenience methods only build an AuthenticationHeaderValue and hand off to one core
 * method per HTTP verb, which creates a fresh HttpClient, fills in the request and sends it. Every
 * core method except PUT starts SendAsync and then blocks on Wait() until the response arrives, so
 * the returned task has already finished when the caller gets it. Only the two GET cores set the
 * TLS 1.2 protocol, and that setting is process-wide, so later requests of every verb inherit it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.Net;

using Act.Framework;
using Act.Framework.ImpersonationLib;
using Act.Framework.Configuration;
using Act.Shared;
using Act.Shared.Configuration;
using Act.Shared.Logging;


using Newtonsoft.Json.Linq;

using Act.Shared.ADAPI;
using SharePointLibrary.Communication;

namespace IxviVex
{
    /// <summary>
    /// Stateless static helpers: no fields, and each call builds its own client and request, so no
    /// connection or header state is carried from one call to the next.
    /// </summary>
    class RestAPI
    {
		/// <summary>
		/// Sends an unauthenticated GET asking for JSON.
		/// </summary>
		public static async Task<HttpResponseMessage> GetHttpResponse(string url)
        {
            // The null has to be cast so the compiler picks the dictionary overload; a bare null
            // would match both the dictionary and the string-header overloads and would not
            // compile.
            return await GetHttpResponse(url, null, (Dictionary<string, string>)null);
		}

		public static async Task<HttpResponseMessage> GetHttpResponseWithBasicAuth(string url, string username, string password)
        {
            // For example, username "a" and password "b" give "a:b", which then goes through
            // Base64.Encode to become the Basic credential.
            var authenticationString = $"{username}:{password}";
            var base64EncodedAuthenticationString = Base64.Encode(authenticationString);

            return await GetHttpResponse(url, new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString), (Dictionary<string, string>)null);
		}

        /// <summary>
        /// Takes credentials that are already encoded and puts them into the Basic header exactly
        /// as given, without checking them.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHttpResponseWithBasicAuth(string url, string encodedCredentials)

        {
            return await GetHttpResponse(url, new AuthenticationHeaderValue("Basic", encodedCredentials), (Dictionary<string, string>)null);
        }


        /// <summary>
        /// The optional extra header is added only when its name is non-blank, so callers can leave
        /// both trailing arguments out.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHttpResponseWithBearerToken(string url, string token, string additionalHeader = null, string additionalHeaderValue = null)
        {
            return await GetHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), additionalHeader, additionalHeaderValue);
		}

		/// <summary>
		/// Private GET core with a single optional extra header; the public wrappers above reach it
		/// through the string-header overload.
		/// </summary>
		static async Task<HttpResponseMessage> GetHttpResponse(string url, AuthenticationHeaderValue authHeader, string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpClient client = new HttpClient();

            // ServicePointManager is static, so this assignment switches TLS 1.2 on for the whole
            // process, not just this request.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            // Every GET asks for JSON; the response content type is not checked afterwards.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }
            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }
            // The method contains no await, so it runs synchronously: Wait() blocks the calling
            // thread, and a failed send surfaces as an AggregateException from Wait() rather than
            // as the inner exception.
            var response = client.SendAsync(request);
            response.Wait();
            return response.Result;
		}

        /// <summary>
        /// Public GET core that accepts any number of extra headers; passing null adds only Accept
        /// and, if present, Authorization.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHttpResponse(string url, AuthenticationHeaderValue authHeader, Dictionary<string, string> additionalHeaderValues = null)
        {
            HttpClient client = new HttpClient();

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }
            if (additionalHeaderValues != null)
            {
                foreach (string key in additionalHeaderValues.Keys)
                {
                    // Entries whose value is null, empty or whitespace are skipped silently, so a
                    // caller can pass optional headers without filtering them first.
                    if (!string.IsNullOrWhiteSpace(additionalHeaderValues[key]))
                    {
                        request.Headers.Add(key, additionalHeaderValues[key]);
                    }
                }
            }
            var response = client.SendAsync(request);
            response.Wait();
            return response.Result;
        }

        /// <summary>
        /// Sends a GET with no extra headers and returns the body as text, whatever the status
        /// code; a 404 still returns its error body.
        /// </summary>
        static async Task<string> GetHttpResponseContent(string url, AuthenticationHeaderValue authHeader)
        {
            HttpResponseMessage response = await GetHttpResponse(url, authHeader, (Dictionary<string, string>)null);
            return await response.Content.ReadAsStringAsync();
		}

    /// <summary>
    /// The headers dictionary must not be null, because the foreach dereferences it. Its entries go
    /// onto the request headers, so a content header such as Content-Type passed here would be
    /// rejected by HttpRequestHeaders.Add.
    /// </summary>
    public static async Task<HttpResponseMessage> PostHttpResponse(string url, Dictionary<string, string> headers, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpClient client = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            foreach (string key in headers.Keys)
            {
                request.Headers.Add(key, headers[key]);
            }
            // Accept is appended after the caller's headers, so a caller-supplied Accept value
            // gains a second entry instead of being replaced.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }
            // Null or whitespace content sends a POST with no body. Otherwise StringContent sets
            // Content-Type to contentType and adds a UTF-8 charset.
            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, Encoding.UTF8, contentType);
            }
            var response = client.SendAsync(request);
            response.Wait();
            return response.Result;
        }

        /// <summary>
        /// Unlike the dictionary overload, this core sets Authorization from a typed header value
        /// and allows at most one extra header.
        /// </summary>
        public static async Task<HttpResponseMessage> PostHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpClient client = new HttpClient(new HttpClientHandler());
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }
            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, Encoding.UTF8, contentType);
            }

            var response = client.SendAsync(request);
            response.Wait();
            return response.Result;
        }

        /// <summary>
        /// The credentials are built the same way as in the Basic GET wrapper; no extra header can
        /// be passed through this path.
        /// </summary>
        public static async Task<HttpResponseMessage> PostHttpResponseWithBasicAuth(string url, string username, string password, string content, string contentType = "application/json")

        {
            return await PostHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode($"{username}:{password}")), content, contentType);
        }


        public static async Task<HttpResponseMessage> PostHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            return await PostHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
		}

		/// <summary>
		/// Returns the body text whatever the status code, so callers must inspect the content
		/// itself to detect errors.
		/// </summary>
		static async Task<string> PostHttpResponseContent(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpResponseMessage response = await PostHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);
            return await response.Content.ReadAsStringAsync();
		}

		public static async Task<HttpResponseMessage> PatchHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            return await PatchHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
		}

        /// <summary>
        /// The PATCH method is built from its name string. The request is assembled the same way as
        /// the authenticated POST, and it is sent without the TLS setting the GET cores apply.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpClient client = new HttpClient();

            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url);
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }
            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, Encoding.UTF8, contentType);
            }

            var response = client.SendAsync(request);
            response.Wait();
            return response.Result;
        }

        /// <summary>
        /// The only core that really awaits SendAsync instead of calling Wait(), so a failure comes
        /// out as the original exception and no thread is blocked while waiting.
        /// </summary>
        static async Task<HttpResponseMessage> PutHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpResponseMessage response;
            HttpClient client = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, url);
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }
            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, Encoding.UTF8, contentType);
            }

            response = await client.SendAsync(request);

            return response;
        }

        /// <summary>
        /// Public entry to the private PUT core that returns only the body string, whatever the
        /// status code.
        /// </summary>
        public static async Task<string> PutHttpResponseContent(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpResponseMessage response = await PutHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);
            return await response.Content.ReadAsStringAsync();
        }

        public static async Task<HttpResponseMessage> PutHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            return await PutHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
        }


        /// <summary>
        /// The Basic credentials are built as in the other Basic wrappers. The contentType default
        /// also becomes the Accept value in the core below.
        /// </summary>
        public static async Task<HttpResponseMessage> DeleteHttpResponseWithBasicAuth(string url, string username, string password, string content, string contentType = "application/json")
		{
			return await DeleteHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode($"{username}:{password}")), content, contentType);
		}

		public static async Task<HttpResponseMessage> DeleteHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
		{
			HttpClient client = new HttpClient();

			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, url);
			if (authHeader != null)
			{
				request.Headers.Authorization = authHeader;
			}
			// Unlike the other verbs, DELETE uses contentType as its Accept value; a blank
			// contentType means no Accept header is sent.
			if (!string.IsNullOrWhiteSpace(contentType))
			{
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(contentType));
			}
			if (!string.IsNullOrWhiteSpace(additionalHeader))
			{
				request.Headers.Add(additionalHeader, additionalHeaderValue);
			}
			if (!string.IsNullOrWhiteSpace(content))
			{
				// A body is attached to the DELETE only when content is non-blank, and it reuses
				// the same contentType that was placed in Accept.
				request.Content = new StringContent(content, Encoding.UTF8, contentType);
			}

			var response = client.SendAsync(request);
			response.Wait();
			return response.Result;
		}
	}
}
