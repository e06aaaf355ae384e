/*
 * Encrypts and decrypts text with AES in CBC mode, using the SHA-256 of the UTF-8 key text as the
 * 32-byte key, so a key text of any length works. Encrypt puts the IV in front of the ciphertext.
 * Decrypt splits the decoded bytes back into a 16-byte IV and the ciphertext.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Hyperspectral.Tools
{
    /// <summary>
    /// 文件文本加解密：AES-CBC，密钥为密钥文本的SHA-256，输出为Base64(IV + 密文)
    /// </summary>
    public static class EncryptTool
    {
        public static string Encrypt(string text, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                // Aes.Create generates a random IV, so the same text and key encrypt differently
                // on each call.
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// 使用.briretosifcc文件的密钥解密
        /// </summary>
        public static string Decrypt(string text)
        {
            // Uses a fixed key text built into the code.
            return Decrypt(text, "<ENCRYPTION_KEY>");
        }

        public static string Decrypt(string text, string key)
        {
            var bytes = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                // Input shorter than 16 bytes throws ArgumentOutOfRangeException; a wrong key or
                // altered data usually fails the PKCS7 padding check and throws
                // CryptographicException.
                return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
            }
        }
    }
}
