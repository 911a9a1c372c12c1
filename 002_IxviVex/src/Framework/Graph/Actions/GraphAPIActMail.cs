using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Core;
using Microsoft.Graph.Extensions;

namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Batch request function for move to make it quicker
        /// </summary>
        /// <param name="messageIds"></param>
        /// <param name="destinationFolderId"></param>
        /// <returns></returns>
        public async Task<BatchResponse> PostMessageBatchMove(List<string> messageIds, string destinationFolderId)
        {
            // extraData starts with ", " because ConstructBatchRequest appends it straight after
            // each request's url field, so every move in the batch carries the same headers and
            // destinationId body.
            var batchRequest = this.ConstructBatchRequest(messageIds, "/move", $@"POST", $@", ""headers"": {{""Content-type"": ""application/json""}}, ""body"" : {{ ""destinationId"":""{destinationFolderId}"" }}");
            var result = await this.PostBatchRequest(batchRequest);
            return result;
        }
    }
}
