/*
 * Sends single HTTP requests (GET, POST, PATCH, PUT, DELETE) and returns the raw
 * HttpResponseMessage or, in a few helpers, the body as a string. Thin wrappers turn a username
 * and password, an already encoded credential, or a bearer token into an
 * AuthenticationHeaderValue. They then delegate to one core method per verb. Each core sets
 * Accept, Authorization, an optional extra header and, when the body is not blank, a UTF-8
 * StringContent. No status code is checked anywhere, so callers must inspect the response
 * themselves. The two GET cores set the static ServicePointManager.SecurityProtocol, and that
 * value persists for the rest of the process.
 */
using IxviVex.Services;
using Act.Shared;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxviVex
{
    /// <summary>
    /// Holds no fields, so calls are independent of each other apart from the shared static
    /// SecurityProtocol setting written by the GET cores.
    /// </summary>
    class RestAPI
    {
       
        /// <summary>
        /// Plain GET with no Authorization header and no extra headers.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHttpResponse(string url)
        {
            // The null is cast to the dictionary type because a bare null would match both the
            // private string overload and the public dictionary overload, and the call would be
            // ambiguous and not compile.
            var response = await GetHttpResponse(url, null, (Dictionary<string, string>)null);
            return response;
        }

        public static async Task<HttpResponseMessage> GetHttpResponseWithBasicAuth(string url, string username, string password)
        {
            // For username "user" and password "pass", the string "user:pass" goes through
            // Base64.Encode and the result becomes the Basic parameter. A colon inside the
            // username cannot be told apart from the separator.
            var response = await GetHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode($"{username}:{password}")), (Dictionary<string, string>)null);
            return response;
        }

        /// <summary>
        /// Uses credentials already encoded for the Basic scheme verbatim, with no check of their
        /// format.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHttpResponseWithBasicAuth(string url, string encodedCredentials)
        {
            var response = await GetHttpResponse(url, new AuthenticationHeaderValue("Basic", encodedCredentials), (Dictionary<string, string>)null);
            return response;
        }
        public static async Task<HttpResponseMessage> GetHttpResponseWithBearerToken(string url, string token, string additionalHeader = null, string additionalHeaderValue = null)
        {
            // Passing strings rather than a dictionary routes this call to the private
            // single-header GET overload.
            var response = await GetHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), additionalHeader, additionalHeaderValue);
            return response;
        }
        /// <summary>
        /// Single-header GET, used by the bearer wrapper. It matches the dictionary overload except
        /// that it adds at most one extra header, and only when that header's name is not blank.
        /// </summary>
        private static async Task<HttpResponseMessage> GetHttpResponse(
            string url, 
            AuthenticationHeaderValue authHeader, 
            string additionalHeader = null,
            string additionalHeaderValue = null)
        {
            HttpResponseMessage response = null;

            var client = new HttpClient();
            // This is a static, process-wide property rather than a per-request setting, so it is
            // rewritten on every GET and stays in effect for requests made afterwards.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                   | SecurityProtocolType.Tls11
                                                   | SecurityProtocolType.Tls12;

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // The MediaTypeWithQualityHeaderValue constructor throws FormatException if
            // Constants.CONTENTTYPEJSON is not a valid media type.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.CONTENTTYPEJSON));

            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }

            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                // Headers.Add validates the name and throws for invalid names or for content
                // headers such as Content-Type, which belong on request.Content.
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }
            System.Threading.Tasks.Task<HttpResponseMessage> result = client.SendAsync(request);
            result.Wait();
            response = result.Result;

            return response;
        }

        /// <summary>
        /// Public GET core used by the plain and Basic wrappers. Extra headers arrive as name/value
        /// pairs, and a null dictionary simply means none.
        /// </summary>
        public static async Task<HttpResponseMessage> GetHttpResponse(string url, AuthenticationHeaderValue authHeader, Dictionary<string, string> additionalHeaderValues = null)
        {
            HttpResponseMessage response = null;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                   | SecurityProtocolType.Tls11
                                                   | SecurityProtocolType.Tls12;

            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.CONTENTTYPEJSON));

            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }

            if (additionalHeaderValues != null)
            {
                foreach (var key in additionalHeaderValues.Keys)
                {
                    // Entries whose value is null, empty or whitespace are skipped, so callers can
                    // pass optional headers unconditionally. For example, {"X-A": "1", "X-B": ""}
                    // sends only X-A.
                    if (!string.IsNullOrWhiteSpace(additionalHeaderValues[key]))
                    {
                        request.Headers.Add(key, additionalHeaderValues[key]);
                    }
                }
            }

            System.Threading.Tasks.Task<HttpResponseMessage> result = client.SendAsync(request);
            result.Wait();
            response = result.Result;

            return response;
        }


        /// <summary>
        /// Reads the whole body as a string whatever the status code, so an error body is returned
        /// exactly like a success body.
        /// </summary>
        private static async Task<string> GetHttpResponseContent(string url, AuthenticationHeaderValue authHeader)
        {
            string content;

            var response = await GetHttpResponse(url, authHeader, (Dictionary<string, string>)null);
            content = await response.Content.ReadAsStringAsync();

            return content;
        }

        /// <summary>
        /// POST that takes a header dictionary instead of an AuthenticationHeaderValue. The
        /// dictionary must not be null, since it is enumerated without a check, and unlike the GET
        /// dictionary overload, blank values are added rather than skipped.
        /// </summary>
        public static async Task<HttpResponseMessage> PostHttpResponse(string url, Dictionary<string, string> headers, string content, string contentType = Constants.CONTENTTYPEJSON, string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpResponseMessage response = null;

            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            foreach (var key in headers.Keys)
            {
                // An Accept entry here is added before the fixed Accept value, so the request then
                // carries both. A Content-Type entry throws; pass contentType instead.
                request.Headers.Add(key, headers[key]);
            }

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.CONTENTTYPEJSON));

            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }

            // A null, empty or whitespace body sends no content and therefore no Content-Type
            // header.
            if (!string.IsNullOrWhiteSpace(content))
            {
                // The body is encoded as UTF-8, and Content-Type becomes contentType with a
                // charset parameter. For example, "application/json" yields "application/json;
                // charset=utf-8".
                request.Content = new StringContent(content, System.Text.Encoding.UTF8, contentType);
            }

            System.Threading.Tasks.Task<HttpResponseMessage> result = client.SendAsync(request);
            result.Wait();
            response = result.Result;

            return response;

        }

        public static async Task<HttpResponseMessage> PostHttpResponseWithBasicAuth(string url, string username, string password, string content, string contentType = Constants.CONTENTTYPEJSON)
        {
            // Resolves to the AuthenticationHeaderValue POST overload with no extra header; this
            // wrapper offers no way to pass one.
            var response = await PostHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode($"{username}:{password}")), content, contentType);
            return response;
        }

        /// <summary>
        /// POST core shared by the Basic and bearer wrappers and the body-reading helper.
        /// </summary>
        public static async Task<HttpResponseMessage> PostHttpResponse(
            string url, 
            AuthenticationHeaderValue authHeader, 
            string content, 
            string contentType = Constants.CONTENTTYPEJSON,
            string additionalHeader = null,
            string additionalHeaderValue = null)
        {
            HttpResponseMessage response = null;

            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            // Authorization is set only for a non-null header, so passing null gives an
            // unauthenticated POST.
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.CONTENTTYPEJSON));

            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }

            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, System.Text.Encoding.UTF8, contentType);
            }
            System.Threading.Tasks.Task<HttpResponseMessage> result = client.SendAsync(request);
            result.Wait();
            response = result.Result;

            return response;
        }
        public static async Task<HttpResponseMessage> PostHttpResponseWithBearerToken(string url, string token, string content, string contentType = Constants.CONTENTTYPEJSON, string additionalHeader = null, string additionalHeaderValue = null)
        {
            var response = await PostHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
            return response;
        }

        /// <summary>
        /// Like the GET reader, returns the body text for any status code and discards the status
        /// and headers.
        /// </summary>
        private static async Task<string> PostHttpResponseContent(string url, AuthenticationHeaderValue authHeader, string content, string contentType = Constants.CONTENTTYPEJSON, string additionalHeader = null, string additionalHeaderValue = null)
        {
            string content1;

            var response = await PostHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);
            content1 = await response.Content.ReadAsStringAsync();

            return content1;
        }

        public static async Task<HttpResponseMessage> PatchHttpResponseWithBearerToken(string url, string token, string content, string contentType = Constants.CONTENTTYPEJSON, string additionalHeader = null, string additionalHeaderValue = null)
        {
            // A null token still produces an Authorization header carrying only the word "Bearer".
            var response = await PatchHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
            return response;
        }

        public static async Task<HttpResponseMessage> PatchHttpResponse(
            string url,
            AuthenticationHeaderValue authHeader,
            string content,
            string contentType = Constants.CONTENTTYPEJSON,
            string additionalHeader = null,
            string additionalHeaderValue = null)
        {
            HttpResponseMessage response = null;

            var client = new HttpClient();

            // The verb is built from its name rather than taken from a predefined HttpMethod
            // member, which yields a request line starting with PATCH.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), url);


            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.CONTENTTYPEJSON));

            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }

            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, System.Text.Encoding.UTF8, contentType);
            }
            System.Threading.Tasks.Task<HttpResponseMessage> result = client.SendAsync(request);
            result.Wait();
            response = result.Result;

            return response;
        }

        /// <summary>
        /// Private PUT core with the same header and body rules as POST, reached only through the
        /// two public PUT helpers. Here the send is awaited.
        /// </summary>
        private static async Task<HttpResponseMessage> PutHttpResponse(
            string url,
            AuthenticationHeaderValue authHeader,
            string content,
            string contentType = Constants.CONTENTTYPEJSON,
            string additionalHeader = null,
            string additionalHeaderValue = null)
        {
            HttpResponseMessage response = null;

            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Put, url);

            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.CONTENTTYPEJSON));

            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }

            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, System.Text.Encoding.UTF8, contentType);
            }
            response = await client.SendAsync(request);

            return response;
        }

        /// <summary>
        /// Public PUT entry that returns only the body text. The status code and headers are
        /// dropped, so a failed PUT shows up only in the body's contents.
        /// </summary>
        public static async Task<string> PutHttpResponseContent(
            string url,
            AuthenticationHeaderValue authHeader, 
            string content, 
            string contentType = Constants.CONTENTTYPEJSON,
            string additionalHeader = null,
            string additionalHeaderValue = null)
        {
            string content1;

            var response = await PutHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);
            content1 = await response.Content.ReadAsStringAsync();

            return content1;
        }

        public static async Task<HttpResponseMessage> PutHttpResponseWithBearerToken(string url, string token, string content, string contentType = Constants.CONTENTTYPEJSON, string additionalHeader = null, string additionalHeaderValue = null)
        {
            // Returns the full response, so callers can check the status, unlike
            // PutHttpResponseContent.
            var response = await PutHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);

            return response;
        }

        public static async Task<HttpResponseMessage> DeleteHttpResponseWithBasicAuth(string url,
            string username,
            string password,
            string content, 
            string contentType = Constants.CONTENTTYPEJSON)
        {
            // The contentType passed here also decides the Accept header inside
            // DeleteHttpResponse.
            var response = await DeleteHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode($"{username}:{password}")), content, contentType);
            return response;
        }

        public static async Task<HttpResponseMessage> DeleteHttpResponse(
            string url, 
            AuthenticationHeaderValue authHeader, 
            string content, 
            string contentType = Constants.CONTENTTYPEJSON,
            string additionalHeader = null,
            string additionalHeaderValue = null)
        {
            HttpResponseMessage response = null;

            var client = new HttpClient();
            
            var request = new HttpRequestMessage(HttpMethod.Delete, url);
            if (authHeader != null)
            {
                request.Headers.Authorization = authHeader;
            }

            // Accept here follows contentType rather than Constants.CONTENTTYPEJSON and is left
            // out when contentType is blank, unlike the GET, POST, PATCH and PUT cores.
            if (!string.IsNullOrWhiteSpace(contentType))
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(contentType));
            }

            if (!string.IsNullOrWhiteSpace(additionalHeader))
            {
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            }

            // A body on DELETE is attached only when it is not blank, using the same contentType
            // that set Accept.
            if (!string.IsNullOrWhiteSpace(content))
            {
                request.Content = new StringContent(content, System.Text.Encoding.UTF8, contentType);
            }
            System.Threading.Tasks.Task<HttpResponseMessage> result = client.SendAsync(request);
            result.Wait();
            response = result.Result;

            return response;
        }
    }
}
