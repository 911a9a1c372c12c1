/*
 * Builds one DELETE step for a Graph JSON batch, addressing a single contact by its Id, with no
 * body and no dependency on other steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Microsoft.Graph;
using System.IO.Compression;
using Microsoft.Identity.Client;

namespace IxviVex
{
    public partial class GraphAPI
    {
        public BatchStep NewBatchStep_DeleteContact(string batchId, Microsoft.Graph.Contact emailContact)
        {
            string url;

            Dictionary<string, string> headers;

            headers = new Dictionary<string, string>();

            headers.Add("Host", "graph.microsoft.com");
            headers.Add("Content-Type", "application/json");

            // A null emailContact throws here; a null Id leaves the URL ending in a bare slash.
            url = graphAPIEndpoint_Contacts + "/" + emailContact.Id;

            // batchId is stored unchanged as the step id.
            BatchStep batchStep = new BatchStep
            {
                id = batchId,
                method = "DELETE",
                url = url,
                headers = headers,
                body = null,
                dependsOn = null
            };

            return batchStep;
        }
    }
}
