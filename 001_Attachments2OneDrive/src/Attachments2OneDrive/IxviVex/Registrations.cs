/*
 * Sends registration and trial requests to a remote registration service as JSON and turns
 * successful replies back into Registration models. Each request method builds a model holding
 * only the caller's values, serializes it without null properties, posts it through the inherited
 * PostHttpResponse and deserializes the reply only on a success status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace IxviVex
{
    internal class Registrations : RestAPI
    {
        /// <summary>
        /// Each method appends its route name, such as "Registration" or "Trial", to this base.
        /// </summary>
        static string baseUrl = "https://registration-api.example/api/";

        public static async Task<Models.Registration> RegisterSerialNumber(string emailAddress, string serialNumber)
        {
            var apiUrl = baseUrl + "Registration";

            Models.Registration registrationModel = new Models.Registration();
            registrationModel.emailAddress = emailAddress;
            registrationModel.serialNumber = serialNumber;

            // Null values are dropped, so the payload carries only emailAddress and serialNumber
            // instead of every model property set to null.
            var serializerSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            string jsonPayload = JsonConvert.SerializeObject(registrationModel, Formatting.None, serializerSettings);

            var response = await PostHttpResponse(apiUrl, new Dictionary<string, string>(), jsonPayload);
            string responseJson = await response.Content.ReadAsStringAsync();

            Models.Registration result = null;
            // Any non-success status returns null, so callers must check for null before using the
            // result.
            if (response.IsSuccessStatusCode)
            {
                result = JsonConvert.DeserializeObject<Models.Registration>(responseJson);
            }
            
            return result;
        }

        public static async Task<Models.Registration> StartTrial(string emailAddress)
        {
            var apiUrl = baseUrl + "Trial";

            Models.Registration registrationModel = new Models.Registration();
            // Only the email address is set, so the trial payload holds that one field once nulls
            // are skipped.
            registrationModel.emailAddress = emailAddress;

            var serializerSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            string jsonPayload = JsonConvert.SerializeObject(registrationModel, Formatting.None, serializerSettings);

            var response = await PostHttpResponse(apiUrl, new Dictionary<string, string>(), jsonPayload);
            string responseJson = await response.Content.ReadAsStringAsync();

            Models.Registration result = null;
            if (response.IsSuccessStatusCode)
            {
                result = JsonConvert.DeserializeObject<Models.Registration>(responseJson);
            }

            return result;
        }

        public static void ValidateRegistration(string encryptedToken)
        { 

        }

    }
}
