/*
 * Sends registration and trial-start requests as JSON to a licensing web API and turns a
 * successful reply into a Registration. Both public calls build a Registration body that leaves
 * out unset fields, post it through the inherited PostHttpResponse with no authentication header,
 * and read the reply body only when the status is a success. Any other outcome yields null. The
 * static constructor sets the shared base address before any member is used.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Act.Framework.Utility;
using IxviVex.Models;

namespace IxviVex
{
    /// <summary>
    /// A simple C# class that WebAPIs can be added to
    /// </summary>
    internal class Registrations : RestAPI
    {
        private static string baseUrl;

        public static async Task<Registration> RegisterSerialNumber(string emailAddress, string serialNumber, string productId = "0AD0C366-568C-4008-AAE9-124BDBC65D03")
        {
            var url = $"{baseUrl}api/register";

            // NullValueHandling.Ignore drops properties left null, so only the assigned fields
            // appear in the body.
            var json = JsonConvert.SerializeObject(new Registration()
            {
                emailAddress = emailAddress,
                serialNumber = serialNumber,
                productId = productId
            }, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            // The null-conditional check below also covers a null response from this call.
            var jsonResponse = await PostHttpResponse(url, (AuthenticationHeaderValue)null, json, "Register.S/N.global", null, null);
            // A missing response and a non-success status both give a null result, so callers must
            // check for null before using the registration.
            if ((jsonResponse?.IsSuccessStatusCode ?? false))
            {
                var contentResponse = await jsonResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Registration>(contentResponse);
            }
            return null;
        }

        public static async Task<Registration> StartTrial(string emailAddress, string productId = "0AD0C366-568C-4008-AAE9-124BDBC65D03")
        {
            var url = $"{baseUrl}api/starttrial";

            // serialNumber is never set here, so the ignore setting leaves it out of the trial
            // request entirely.
            var json = JsonConvert.SerializeObject(new Registration()
            {
                emailAddress = emailAddress,
                productId = productId
            }, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            var jsonResponse = await PostHttpResponse(url, (AuthenticationHeaderValue)null, json, "Register.S/N.global", null, null);
            if ((jsonResponse?.IsSuccessStatusCode ?? false))
            {
                var contentResponse = await jsonResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Registration>(contentResponse);
            }
            return null;
        }

        public static void ValidateRegistration(string encryptedToken)
        {
        }

        static Registrations()
        {
            // Uses the "licensingApiUrl" app setting when present and otherwise the built-in
            // address.
            baseUrl = System.Configuration.ConfigurationManager.AppSettings["licensingApiUrl"] ?? "https://licensing-api.example/";
        }
    }
}
