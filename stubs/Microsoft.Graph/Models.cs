// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x with Microsoft.Graph.Core 2.x):
// the model and collection-response types, and the members of them that the project calls.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class Entity
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("@odata.type")] public string ODataType { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class Site : Entity
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("webUrl")] public string WebUrl { get; set; }
    }

    public class Drive : Entity
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
    }

    public class DriveItem : Entity
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("webUrl")] public string WebUrl { get; set; }
    }

    public class MailFolder : Entity
    {
        [JsonProperty("displayName")] public string DisplayName { get; set; }
    }

    public class Message : Entity
    {
        [JsonProperty("categories")] public IEnumerable<string> Categories { get; set; }
    }

    public class Contact : Entity
    {
    }

    public class User : Entity
    {
        [JsonProperty("mail")] public string Mail { get; set; }
    }

    public enum CategoryColor
    {
        None = -1, Preset0, Preset1, Preset2, Preset3, Preset4, Preset5, Preset6, Preset7, Preset8, Preset9, Preset10, Preset11, Preset12,
        Preset13, Preset14, Preset15, Preset16, Preset17, Preset18, Preset19, Preset20, Preset21, Preset22, Preset23, Preset24
    }

    public class OutlookCategory : Entity
    {
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("color")] public CategoryColor? Color { get; set; }
    }

    public class UploadSession
    {
        [JsonProperty("uploadUrl")] public string UploadUrl { get; set; }
        [JsonProperty("expirationDateTime")] public DateTimeOffset? ExpirationDateTime { get; set; }
        [JsonProperty("nextExpectedRanges")] public IEnumerable<string> NextExpectedRanges { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class DriveItemUploadableProperties
    {
        [JsonProperty("@odata.type")] public string ODataType { get; set; } = "microsoft.graph.driveItemUploadableProperties";
        [JsonExtensionData] public IDictionary<string, object> AdditionalData { get; set; }
    }

    /// <summary>A page of a collection: "value", and "@odata.nextLink" (kept in AdditionalData) for the next page.</summary>
    public class CollectionResponse<T>
    {
        [JsonProperty("value")] public List<T> Value { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalData { get; set; }
        [JsonIgnore] public string NextLink => AdditionalData != null && AdditionalData.TryGetValue("@odata.nextLink", out var link) ? link?.ToString() : null;
    }

    public class SiteDrivesCollectionResponse : CollectionResponse<Drive> { }
    public class SiteSitesCollectionResponse : CollectionResponse<Site> { }
    public class MailFolderChildFoldersCollectionResponse : CollectionResponse<MailFolder> { }
    public class MailFolderMessagesCollectionResponse : CollectionResponse<Message> { }
    public class UserContactsCollectionResponse : CollectionResponse<Contact> { }
    public class OutlookUserMasterCategoriesCollectionResponse : CollectionResponse<OutlookCategory> { }

    /// <summary>A Graph error ("error" of an error response body).</summary>
    public class Error
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("innerError")] public Error InnerError { get; set; }

        public override string ToString()
        {
            var text = (string.IsNullOrEmpty(Code) ? "" : "Code: " + Code + Environment.NewLine)
                + (string.IsNullOrEmpty(Message) ? "" : "Message: " + Message + Environment.NewLine);
            return InnerError == null ? text : text + "Inner error:" + Environment.NewLine + InnerError;
        }
    }

    public class ErrorResponse
    {
        [JsonProperty("error")] public Error Error { get; set; }
    }

    /// <summary>Names that the project imports only (<c>using static</c>); it calls nothing of them.</summary>
    public static class CloudCommunications { }
}

namespace Microsoft.Graph.Extensions
{
    public static class DateTimeTimeZoneExtensions { }
}
