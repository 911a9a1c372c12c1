/*
 * Turns a Base64 RSA cipher string into a Token by decrypting it with key parameters read from an
 * XML setting, decoding the bytes as UTF-16 and parsing the text as JSON into a serial number, an
 * email and an optional expiry.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace IxviVex.UI
{
    public class Token
    {
        #region Propeties

        public string serialNumber { get; set; }
        public string emailAddress { get; set; }
        /// <summary>
        /// Nullable, so JSON without an expiry leaves this null.
        /// </summary>
        public DateTime? expiryDate { get; set; }

        #endregion

        #region Methods

        public static Token DecryptToken(string cypherText)
        {
            // Null, empty or whitespace input returns null without attempting decryption.
            if (!string.IsNullOrWhiteSpace(cypherText))
            {
                var plainText = DecryptText(cypherText);
                var decryptedToken = JsonConvert.DeserializeObject<Token>(plainText);
                return decryptedToken;
            }
            return null;
        }

        private static string DecryptText(string cypherText)
        {
            using (var rsa = new RSACryptoServiceProvider(4096))
            {
                using (var sr = new StringReader(Properties.Settings.Default.licensePublicKey))
                {
                    // The setting must hold RSAParameters in XmlSerializer form.
                    var xs = new XmlSerializer(typeof(RSAParameters));
                    var publicKey = (RSAParameters)xs.Deserialize(sr);
                    rsa.ImportParameters(publicKey);
                    var data = Convert.FromBase64String(cypherText);
                    // Passing false selects PKCS#1 v1.5 padding rather than OAEP, and the
                    // decrypted bytes are read as little-endian UTF-16.
                    return Encoding.Unicode.GetString(rsa.Decrypt(data, false));
                }
            }
        }
        #endregion
    }
}
