using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks; 
using Microsoft.Graph;
using Microsoft.Graph.Core;
using Newtonsoft.Json;
using Microsoft.Identity.Client;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;

namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Returns the moved message on success, or null when sending failed or the status was not
        /// a success; {0} in the endpoint is replaced with the message id.
        /// </summary>
        public async Task<Message> PostMessageMove(Message message, string destinationFolderId)
        {
            string jsondata = $@"{{ ""destinationId"":""{destinationFolderId}""}}";
            ResponseHandler responseHandler = new ResponseHandler(new Serializer());
            string endpoint = string.Format(this.GetEndPointURL(this.graphAPIEndpoint_MoveMessageValue, true), message.Id);
            
            // Null here means sending threw, not that the server refused.
            var result = await this.PostHttpResponseWithToken(endpoint, jsondata);
            if (result == null)
                return null;
            
            if (result.IsSuccessStatusCode)
            {
                return await responseHandler.HandleResponse<Message>(result);
            }
            else
            {
                //check for error details
                string resultError = await result.Content.ReadAsStringAsync();
                return null;
            }
        }

        /// <summary>
        /// GetHttpResponseWithToken, not suitable for large result sets
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetHttpResponseWithToken(string url)
        {
            // Checked before every request so authResult carries a usable token for the header
            // below.
            await this.ValidateAccessToken();

            HttpClient client = new HttpClient();
            HttpResponseMessage response;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                //set access token in the request header

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);

                //this one should not need content type, see
                //https://stackoverflow.com/questions/7892938/http-get-with-request-body
                response = await client.SendAsync(request);
            }
            catch (Exception e)
            {
                // Any failure, including network errors, comes back as null instead of an
                // exception, so callers must test for null before reading the status.
                response = null;
            }

            return response;
        }
        /// <summary>
        /// PostHttpResponseWithToken
        /// https://stackoverflow.com/questions/23297108/invoke-httpwebrequest-and-call-out-the-response-with-json-data
        /// https://stackoverflow.com/questions/44225006/set-authorization-header-in-microsoft-graph-request
        /// https://stackoverflow.com/questions/39556083/how-to-post-form-data-with-application-x-www-form-urlencoded-content-type-in-c/39556862
        /// 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param> 
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostHttpResponseWithToken(string url, string json)
        {
            await this.ValidateAccessToken();

            HttpClient client = new HttpClient();
            HttpResponseMessage response;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), url);
                //set access token in the request header

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                response = await client.SendAsync(request);
            }
            catch (Exception e)
            {
                response = null;
            }

            return response;
        }
        /// <summary>
        /// Same as PostHttpResponseWithToken but adds an extra header and sends a different content
        /// type.
        /// </summary>
        public async Task<HttpResponseMessage> PostHttpResponseWithTokenAndHeader(string url, string json)
        {
            await this.ValidateAccessToken();

            HttpClient client = new HttpClient();
            HttpResponseMessage response;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                //set access token in the request header

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.authResult.AccessToken);
                request.Headers.Add("X-Header-Name", "header-value");
                request.Content = new StringContent(json, Encoding.UTF8, "application/x-content-type");
                response = await client.SendAsync(request);
            }
            catch (Exception e)
            {
                response = null;
            }

            return response;
        }

        /// <summary>
        /// Expects a JSON object with a "message" property; that property's fields are copied onto
        /// a new Message.
        /// </summary>
        public Message DeserializeMessageReceived(string message)
        {
            dynamic messageObj = JsonConvert.DeserializeObject(message);
            Message graphMessage = new Message();
            JsonConvert.PopulateObject(Convert.ToString(messageObj["message"]), graphMessage);

            return graphMessage;
        }
        /// <summary>
        /// Construct batch request
        /// https://docs.microsoft.com/en-us/graph/json-batching
        /// depricated
        /// </summary>
        /// <param name="inputMessageIds"></param>
        /// <param name="suffix"></param>
        /// <param name="method"></param>
        /// <param name="extraData"></param>
        /// <returns></returns>
        private BatchRequest ConstructBatchRequest(List<string> inputMessageIds, string suffix, string method, string extraData)
        {
            List<string> messageIds = inputMessageIds;
            // Only DELETE drops ids containing MARK_LARGE_ATTACHMENT; every other method sends all
            // ids.
            bool removeMessageHasLargeAttachment = (method == "DELETE");
            if (removeMessageHasLargeAttachment)
            {
                messageIds = new List<string>();
                for (int i = 0; i < inputMessageIds.Count; i++)
                {
                    string id = inputMessageIds[i];
                    bool hasLargeAttachment = id.Contains(MARK_LARGE_ATTACHMENT);
                    if (hasLargeAttachment)
                        continue;
                    messageIds.Add(id);
                }
            }

            List<string> idList = new List<string>();
            // Batch ids are positions in the filtered list, e.g. DELETE on [a, b+mark, c] gives id
            // "0" for a and "1" for c.
            for (int i = 0; i < messageIds.Count; i++)
            {
                string id = messageIds[i];

                // suffix is appended right after the id, e.g. "/move" targets
                // .../messages/{id}/move.
                string url = $@"url: ""https://graph.microsoft.com/v1.0/users/{AppSettings.EnvironmentEmailAddress}/messages/{id}{suffix}""";
                string request = $@"{{ ""id"": ""{i}"", ""method"": ""{method}"", {url}{extraData} }}";
                idList.Add(request);
            }

            //4 is the max allowed by "batch"
            BatchRequest batchRequest = new BatchRequest(4, AppSettings.EnvironmentEmailAddress)
            {
                TheRequests = idList
            };
            return batchRequest;
        }

        /// <summary>
        /// Reads the whole stream from the start when seekable and restores the original position
        /// afterwards, even if reading throws; a non-seekable stream is read from where it is.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer fills, one probe byte decides whether to grow; if one
                    // exists, the buffer doubles and that byte is kept at the next index.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trimmed to the exact length, e.g. 5000 bytes: 4096, probe, grow to 8192, read
                // 903 more, copy into a 5000-byte array. Exactly 4096 bytes returns the buffer
                // itself; an empty stream returns a zero-length array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
    }
}
