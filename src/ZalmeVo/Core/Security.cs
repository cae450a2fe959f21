/*
 * Turns UTF-8 text into base64 AES cipher text and back; the key and IV are decoded once, and each
 * call makes and disposes its own Aes object and transform.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZalmeVo.Core
{
    /// <summary>
    /// AES with the key and IV given as base64 text; secrets are kept as base64 cipher text.
    /// </summary>
    public class Security
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public Security(string aesKey, string aesIV)
        {
            // Text that is not valid base64 throws FormatException here, at construction.
            _key = Convert.FromBase64String(aesKey);
            _iv = Convert.FromBase64String(aesIV);
        }

        public string EncryptToBase64String(string plainText)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(_key, _iv))
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public string DecryptFromBase64String(string cipherText)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(_key, _iv))
            {
                var bytes = Convert.FromBase64String(cipherText);
                // Cipher text made with another key or IV usually fails the padding check and
                // throws CryptographicException.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
