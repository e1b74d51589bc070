/*
 * Encrypts short texts with AES under a key hashed from the EncryptionKey app setting, and
 * reverses them. EncryptToString puts a fresh IV ahead of the ciphertext and URL-token encodes the
 * result, and DecryptString splits those first 16 bytes back off as the IV.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace MELSAVEL.Util
{
    /// <summary>Symmetric encryption of short texts for cookies and links, with the key from Web.config.</summary>
    public class Encryptor
    {
        /// <summary>
        /// SHA-256 turns a setting of any length into the 32 bytes of an AES-256 key, computed once
        /// per process.
        /// </summary>
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["EncryptionKey"]));

        public string EncryptToString(string text)
        {
            using (var aes = Aes.Create())
            using (var stream = new MemoryStream())
            {
                aes.Key = key;
                // Aes.Create picks a random IV each time, so equal texts encrypt differently; the
                // IV is stored in the clear.
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                // Read only after the CryptoStream is disposed, which writes the final padded
                // block.
                return HttpServerUtility.UrlTokenEncode(stream.ToArray());
            }
        }

        public string DecryptString(string text)
        {
            var bytes = HttpServerUtility.UrlTokenDecode(text);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // 16 is the AES block and IV size, matching what EncryptToString wrote first.
                aes.IV = bytes.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
            }
        }
    }
}
