/*
 * Holds the service's configuration and moves it to and from a JSON file. Load deserializes the
 * whole file with default options, so JSON keys must match these property names exactly, case
 * included; Save overwrites the file with the current values as indented JSON.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.IO;
 
namespace IxviVex
{
    public class ServiceSettings
    {
        public bool createOnMatch { get; set; }

        public string actDatabase { get; set; }
        public string actHost { get; set; }
        public string actUsername { get; set; }
        public string actPassword { get; set; }
        public string emailAccount { get; set; }
        public string emailPassword { get; set; }
        public string emailFolder { get; set; }
        public bool deleteAfterProcessing { get; set; }
        public string msClientId { get; set; }
        public string msTenentId { get; set; }

        public string supportEmail { get; set; }
        /// <summary>
        /// Stays null when the JSON omits it, because the constructor does not set it.
        /// </summary>
        public List<string> emailSubjects { get; set; }

        public static ServiceSettings Load(string jsonFilename)
        {
            var json = File.ReadAllText(jsonFilename);
            var results = JsonSerializer.Deserialize< ServiceSettings>(json);
            return results;
        }

        public void Save(string jsonFilename) {
            var options = new JsonSerializerOptions();
            options.WriteIndented = true;
            var jsonString = JsonSerializer.Serialize(this, options);
            File.WriteAllText(jsonFilename, jsonString);
        }

        public ServiceSettings()
        {
            // The deserializer runs this constructor before assigning properties, so "Inbox"
            // remains only when the file omits emailFolder.
            emailFolder = "Inbox";
        }
    }
}
