namespace IxviVex
{
    using Microsoft.Graph;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public partial class GraphAPI
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatchStep NewBatchStep_DeleteContact(String batchId, Contact emailContact)
        {
            String url = String.Empty;
            Dictionary<String, String> headers;

            url = String.Format
            (
                "{0}{1}{2}{3}",
                "????",
                this.graphAPIEndpoint_Contacts,
                "/",
                emailContact.Id
            );

            headers = new Dictionary<String, String>();
            headers.Add("Content-Type", "application/json");
            headers.Add("Prefer", "IdType=\"ImmutableId\"");

            BatchStep step = new BatchStep();
            step.id = batchId;
            step.method = "DELETE";
            step.url = url;
            step.headers = headers;
            step.body = null;
            step.dependsOn = null;
            return step;
        }
    }
}
