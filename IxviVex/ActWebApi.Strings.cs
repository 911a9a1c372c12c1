using System.Collections.Generic;

namespace IxviVex
{
    public partial class ActWebApi
    {
        /// <summary>
        /// String table of the obfuscated copy (IxviVex/ActWebApi.cs): each code maps to the text its use implies,
        /// with the paths the readable copies use. The configured Web API address is the API root ("http://server/api/");
        /// for an address without "/api/" the calls that add BaseEndPoint put it in front of the end points.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            // end points (relative to the API root)
            { "RvenTCMSGXAJ4mh0y3N", "api/" },              // BaseEndPoint
            { "pUYsYCM4U0N1GXVdrRx", "/api/" },             // address that already holds BaseEndPoint
            { "ghqiVCMfeaEAVtUKiX3", "authorise" },
            { "ZhQzQiMTYiInnhxhV5K", "attachments/" },
            { "VT7dMiG3nmWoUW9aEfi", "tasks" },
            { "qSgB5CMd8jJTgEue1Kr", "contacts" },
            { "Xp9cQCMndG3vSocSpiV", "notes" },
            { "e7NXCCMvYjaWvWYGbqa", "documents" },
            { "FRkA6CMA0sCLgZRJFpj", "groups" },
            { "n3daXCMhFf988B9uL0C", "customtables" },
            { "mjoFuGMyJQTUx9BV0nG", "/contacts" },         // AssociatedContactsEndPoint, after groups('id')
            { "a6B7WCMxBaPlisKWsFg", "picklists" },
            { "Sg8QTCM8MOyMRRcLqgp", "fields" },
            { "w7kxiCMFs4vhjhy2IQQ", "history" },
            { "eZbuhCMcx7Haeeiz4gl", "historytypes" },
            { "bzFhsCM5pPEFDDgp9Di", "users" },
            { "LbAezCMMtNUyuU7BMin", "myrecord" },
            // filters, query keys, headers
            { "TLX7lGMV2jyPnJ3lrDk", "edited ge {0}" },     // EditSinceFilter
            { "M30dVGMKdktRftohgGh", "sortBy" },
            { "UKGut8MUjrWKbaKbrp7", "ActWebApi" },         // process scope name
            { "RJs4zBYg3", "Bearer" },
            { "QeJqdmxHJbeVbPyvcTs", "application/json" },
            { "vZeLlOjmy5H", "$filter=" },
            { "hZrB8AYxqGr", "$top=" },
            { "CbXvwhIpI9K", "page=" },                     // page index from 0: $top x page records are skipped
            { "SsLC1j1hD0x", "$expand=attachment" },
            { "odjTkD8Z6D7", "$select=" },
            { "Lq0904XjjaA", "pageSize=" },
            { "ZX3Fq3VJo", "startIndex=" },
            { "UIJMuPja4mia9r9BRsH", "[{\"name\":\"" },   // history type search, around the name
            { "w4VXGCPbx1J", "\"}]" },
            // response keys
            { "cx5jWCMAk3lpGCsF89W", "_embedded" },
            { "QziskCME5NWKuVgeaqJ", "items" },
            { "pz8kGIbSkDA", "historyTypes" },
            { "WE5xmtnJpWate6O", "No records were returned" },
        };

        private static string r(string code) => strings[code];
    }
}
