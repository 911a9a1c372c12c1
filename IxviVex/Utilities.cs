using System.Net.Http;
using System.Text.Json;

namespace IxviVex
{
    /// <summary>A Graph response taken in as text.</summary>
    public class UnprocessedMessageRequest
    {
        public string ResponseContent { get; set; }
    }

    public static class Utilities
    {
        public static class ActApplicationConfiguration
        {
            /// <summary>The JSON library that reads Graph responses.</summary>
            public static Act.Framework.Serialization.SerializationFramework Framework_Serialization_Type { get; set; }
        }

        public static UnprocessedMessageRequest ConvertGraphResponse(HttpResponseMessage response)
        {
            return new UnprocessedMessageRequest
            {
                ResponseContent = response.Content.ReadAsStringAsync().Result
            };
        }
    }

    public static class Factories
    {
        public static class AdvancedSerializationOptions
        {
            /// <summary>System.Text.Json options for Graph's camel-case JSON.</summary>
            public static JsonSerializerOptions Create()
            {
                return new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            }
        }
    }
}
