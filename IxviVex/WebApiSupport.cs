using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxviVex
{
    /// <summary>The log that ActWebApi writes to: the program's log.</summary>
    internal static class Log
    {
        public static void Write(string text) => Logging.WriteLine(text);
    }

    /// <summary>Errors that the Act! Web API returned as JSON ({"message": ...} or an array of them).</summary>
    internal static class Errors
    {
        public static List<Error> All { get; private set; } = new List<Error>();

        public static bool LoadFromJson(string json)
        {
            All = new List<Error>();
            try
            {
                var token = JToken.Parse(json);
                foreach (var item in token is JArray ? (IEnumerable<JToken>)token : new[] { token })
                    if (item is JObject && item["message"] != null) All.Add(new Error { Message = item["message"].ToString() });
            }
            catch (JsonException) { }
            return All.Count > 0;
        }

        internal class Error
        {
            public string Message { get; set; }
        }
    }

    /// <summary>Response formats of the Act! Web API searches, as query text.</summary>
    internal static class DataFormat
    {
        public const string Hateoas1 = "format=hateoas1";
    }
}

namespace IxviVex.WebApi
{
    /// <summary>The history type of a history, as the Web API returns it inside the history.</summary>
    public class HistoryTypeSummary
    {
        public int? id { get; set; }
        public string name { get; set; }
    }

    /// <summary>A history type (GetHistoryTypeAsync / GetHistoryTypesAsync).</summary>
    public class HistoryType : HistoryTypeSummary
    {
    }
}
