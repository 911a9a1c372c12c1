/*
 * Sends an email by posting a JSON object with To, Subject and BodyText to a mail API. The API URL
 * comes from the mailApiUrl app setting, or a built-in default when that setting is absent. The
 * request is authorized with a "Token" header holding the Base64 of a product GUID, taken from
 * productId or from getCurrentAssemblyGuid when productId is blank. An empty string is returned on
 * success; on a non-success status the serialized JSON is returned instead.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Configuration;

namespace IxviVex
{
    public class EmailObject
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string BodyText { get; set; }
    }

    class EmailApi
    {
        public static Guid getCurrentAssemblyGuid()
        {
            return new Guid("{00000000-0000-0000-0000-000000000000}");
        }

        public static async Task<string> SendEmail_ViaApi(string _To, string _Subject, string _BodyText, string productId)
        {
            string sResult = "";

            string url = ConfigurationManager.AppSettings["mailApiUrl"] ?? "http://mail.example/api/SendMail";
            // Create a POST http request

            Guid productGuid = string.IsNullOrWhiteSpace(productId) ? EmailApi.getCurrentAssemblyGuid() : new Guid(productId);

            using (HttpClient client = new HttpClient())
            {
                // Guid.ToString gives the 36-character hyphenated form, and its bytes in the
                // system default encoding are Base64-encoded for the token.
                string authValue = Convert.ToBase64String(Encoding.Default.GetBytes(productGuid.ToString()));
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", authValue);

                EmailObject myEmailObject = new EmailObject() { To = _To };
                myEmailObject.Subject = _Subject;
                myEmailObject.BodyText = _BodyText;

                string sJSON = JsonConvert.SerializeObject(myEmailObject);
                HttpResponseMessage response = client.PostAsync(url, new StringContent(sJSON, Encoding.UTF8, "application/json")).Result;
                string responseString = (response.Content.ReadAsStringAsync().Result);
                if (response.IsSuccessStatusCode)
                {
                    sResult = "";
                }
                else
                {
                    sResult = sJSON;
                }
            }

            Debug.WriteLine(sResult);
            return sResult;
        }

    }
}
