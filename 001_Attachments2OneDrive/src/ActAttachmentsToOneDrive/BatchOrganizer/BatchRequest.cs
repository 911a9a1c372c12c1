/*
 * Plain data shapes for a batch exchange. A request holds a list of steps, each with an id, HTTP
 * method, url, headers, body and the ids of steps it depends on. A response holds results that
 * carry the same ids, and each result body extends the Graph contact with a status and an error
 * code and message.
 */
using System.Collections.Generic;

namespace IxviVex
{
    public class BatchRequest
    {
        public List<BatchStep> requests { get; set; }
    }
    public class BatchResponse
    {
        public List<BatchResult> responses { get; set; }

        public BatchResponse()
        {
            // Starts empty so results can be added without a null check.
            responses = new List<BatchResult>();
        }
    }

    public class BatchStep
    {
        public string id { get; set; }
        public string method { get; set; }
        public string url { get; set; }
        public Dictionary<string, string> headers { get; set; }
        public object body { get; set; }
        public string[] dependsOn { get; set; }

        public BatchStep()
        {
        }
    }

    public class BatchResult
    {
        public string id { get; set; }
        public string status { get; set; }
        public Dictionary<string, string> headers { get; set; }
        /// <summary>
        /// Typed as a contact, so a result body reads as contact fields plus status and error.
        /// </summary>
        public BatchContactResponseBoday body { get; set; }
    }

    public class BatchContactResponseBoday : Microsoft.Graph.Contact
    {
        public string status { get; set; }
        public Error error { get; set; }
    }

    public class BatchError
    {
        public Error error { get; set; }

        public BatchError()
        {
        }
    }

    public class Error
    {
        public string code { get; set; }
        public string message { get; set; }

        public Error()
        {
        }
    }
}
