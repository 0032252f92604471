using PribeTec.INT.Model;
using System;
using System.Security.Cryptography;
using System.Text;

namespace PribeTec.Sec
{
    /// <summary>
    /// Encoding and encryption helpers. APP values travel between the front ends and this service,
    /// DB values are what the database stores; each side has its own AES key from the settings.
    /// The same input always gives the same output, so stored values can be compared in a query.
    /// </summary>
    public static class Secure
    {
        public static string Base64Encode(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        public static string Base64Decode(string str)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }

        public static string EncryptAPP(string str)
        {
            return encrypt(str, KeyModel.SECURE_APP_KEY);
        }

        public static string DecryptAPP(string str)
        {
            return decrypt(str, KeyModel.SECURE_APP_KEY);
        }

        public static string EncryptDB(string str)
        {
            return encrypt(str, KeyModel.SECURE_DB_KEY);
        }

        public static string DecryptDB(string str)
        {
            return decrypt(str, KeyModel.SECURE_DB_KEY);
        }

        public static string APPtoDB(string str)
        {
            return EncryptDB(DecryptAPP(str));
        }

        public static string DBtoAPP(string str)
        {
            return EncryptAPP(DecryptDB(str));
        }

        private static Aes createAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                byte[] iv = new byte[16];
                Array.Copy(sha.ComputeHash(hash), iv, 16);
                aes.Key = hash;
                aes.IV = iv;
            }
            return aes;
        }

        private static string encrypt(string str, string key)
        {
            using (Aes aes = createAes(key))
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(str);
                return Convert.ToBase64String(t.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        private static string decrypt(string str, string key)
        {
            using (Aes aes = createAes(key))
            using (ICryptoTransform t = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(str);
                return Encoding.UTF8.GetString(t.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
