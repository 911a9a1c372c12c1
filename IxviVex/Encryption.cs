using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxviVex
{
    /// <summary>
    /// Symmetric encryption of the passwords kept in the settings file.
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("IxviVex.DocArchive");

        public static string Encrypt(string plainText, string key)
        {
            using (var aes = CreateAes(key))
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decrypt(string encryptedText, string key)
        {
            using (var aes = CreateAes(key))
            using (var cs = new CryptoStream(new MemoryStream(Convert.FromBase64String(encryptedText)), aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(cs, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var derived = new Rfc2898DeriveBytes(key, salt, 10000))
            {
                aes.Key = derived.GetBytes(32);
                aes.IV = derived.GetBytes(16);
            }
            return aes;
        }
    }
}
