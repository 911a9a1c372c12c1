using System;
using System.Collections.Generic;

namespace IxviVex
{
    /// <summary>What to ask of an Outlook collection (messages, contacts).</summary>
    public class OutlookMessageQuery
    {
        public List<string> SelectFields { get; set; }
        public bool ShowMostRecentOnly { get; set; }
        public int PageSize { get; set; }
        public TimeRange ReceivedSinceTimeRange { get; set; }
    }

    public class TimeRange
    {
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }
    }

    /// <summary>Builds the Graph request addresses (with their OData query) for Outlook queries.</summary>
    public static class QueryHelpers
    {
        /// <summary>The address, relative to the account, of the messages (delta) of a mail folder path.</summary>
        public static string BuildOutlookRequestUrlMessagesFolderDelta(string folderPath, OutlookMessageQuery query, bool useImmutableId, bool plainTextBody = false, bool includeAttachments = false)
        {
            return "mailFolders/" + folderPath + BuildQuery(query, "receivedDateTime", includeAttachments);
        }

        /// <summary>The address of a contacts (people) collection with the query.</summary>
        public static string BuildOutlookRequestUrlPeopleSearch(string url, OutlookMessageQuery query, bool useImmutableId, bool includeAttachments)
        {
            return url + BuildQuery(query, "lastModifiedDateTime", includeAttachments);
        }

        private static string BuildQuery(OutlookMessageQuery query, string dateField, bool includeAttachments)
        {
            var options = new List<string>();
            if (query.SelectFields != null && query.SelectFields.Count > 0)
                options.Add("$select=" + string.Join(",", query.SelectFields));
            if (query.ReceivedSinceTimeRange?.From != null)
                options.Add($"$filter={dateField} ge {query.ReceivedSinceTimeRange.From.Value.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ}"
                    + (query.ReceivedSinceTimeRange.To == null ? "" : $" and {dateField} le {query.ReceivedSinceTimeRange.To.Value.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ}"));
            if (query.ShowMostRecentOnly)
                options.Add("$orderby=" + dateField + " desc");
            if (query.PageSize > 0)
                options.Add("$top=" + query.PageSize);
            if (includeAttachments)
                options.Add("$expand=attachments");
            return options.Count == 0 ? "" : "?" + string.Join("&", options);
        }
    }
}
