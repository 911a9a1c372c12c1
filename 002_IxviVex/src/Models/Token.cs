/*
 * Turns a base64 RSA ciphertext back into a Token: DecryptToken builds a 4096-bit RSA provider,
 * loads the key from an XML-serialized RSAParameters resource, decrypts, and parses the UTF-16
 * plaintext as JSON.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IxviVex.Models {
	public class Token {
		public string serialNumber { get; set; }

		public string emailAddress { get; set; }

		public DateTime? expiryDate { get; set; }

		/// <summary>
		/// Decryption uses PKCS#1 v1.5 padding, and malformed base64 or a non-matching key throws
		/// rather than returning null.
		/// </summary>
		public static Token DecryptToken( string cypherText ) {
			System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider( 4096 );

			// The key is read from resources and deserialized again on every call.
			StringReader stringReader = new StringReader( Properties.Resources.privateKey );
			object parameters = new XmlSerializer( typeof( System.Security.Cryptography.RSAParameters ) ).Deserialize( stringReader );
			RSA.ImportParameters( (System.Security.Cryptography.RSAParameters) parameters );

			// Decrypt the string
			return JsonConvert.DeserializeObject<Token>( Encoding.Unicode.GetString( RSA.Decrypt( Convert.FromBase64String( cypherText ), false ) ) );
		}
	}
}
