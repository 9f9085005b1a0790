using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    /// <summary>
    /// Encrypts the PINs and passwords kept in the INI. The result is Base64 (the IV, then the AES cipher text under
    /// the SHA-256 of the key), so it holds no ',' or '|' and fits inside the card list.
    /// </summary>
    public static class CryptUtility
    {
        public static string Encrypt(string sText, string sKey)
        {
            using (Aes aes = CreateAes(sKey))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(sText);
                return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }

        /// <summary>
        /// An empty text stays empty; a text that was not encrypted with this key throws.
        /// </summary>
        public static string Decrypt(string sText, string sKey)
        {
            if (sText.Length == 0)
                return "";
            byte[] data = Convert.FromBase64String(sText);
            using (Aes aes = CreateAes(sKey))
            {
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }

        private static Aes CreateAes(string sKey)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(sKey));
            }
            return aes;
        }
    }
}
