/*
 * Holds the string fields of an authorisation reply, a call result and an error as plain objects
 * whose values all start null, and reads one quoted value out of JSON text by plain string search
 * rather than a parser.
 */
using System;

namespace IxviVex
{
    internal class authorisation
    {
        public string access_token { get; set; }
        public string instance_url { get; set; }
        public string id { get; set; }
        public string issued_at { get; set; }
        public string signature { get; set; }

        public authorisation()
        {
            this.access_token = null;
            this.instance_url = null;
            this.id = null;
            this.issued_at = null;
            this.signature = null;
        }
    }

    internal class returned
    {
        public string status { get; set; }
        public string returnvalue { get; set; }
        public string error { get; set; }
        public returned()
        {
            this.status = null;
            this.returnvalue = null;
            this.error = null;
        }
    }
    internal class error
    {
        public string message { get; set; }
        public string errorCode { get; set; }

        public error()
        {
            this.message = null;
            this.errorCode = null;
        }

    }
    internal static class JSON
    {
        /// <summary>
        /// Matches only the exact pattern quote, name, quote, colon, one space, quote, and returns
        /// the text up to the next double quote; for example, for {"id": "abc"} and "id", the
        /// search starts after the key at 'a' and stops before the closing quote, giving abc.
        /// </summary>
        public static string GetJSONValue( string JSON, string variableName )
        {
            string key = string.Format("\"{0}\": \"", variableName);
            int num = JSON.IndexOf(key) + key.Length;
            int num2 = JSON.IndexOf("\"", num);
            return JSON.Substring(num, num2 - num);
        }
    }
}
