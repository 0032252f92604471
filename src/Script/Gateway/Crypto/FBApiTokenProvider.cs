using System;
using System.Net.Http;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using Jose;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace PribeTec.INT.Script.Gateway.Crypto
{
    /// <summary>
    /// Holds the RSA key and API key used for provider requests.
    /// </summary>
    public class FBApiTokenProvider
    {
        private RSA privateKey;
        private string apiKey;

        /// <summary>
        /// Produces a lowercase hex SHA-256 of the UTF-8 body. For example, the 32-byte hash
        /// becomes 64 hex characters with no dashes.
        /// </summary>
        private string CalculateBodyHash(string bodyJson)
        {
            using (var sha256 = SHA256.Create())
            {
                var hashedBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
                var bodyHash = BitConverter.ToString(hashedBytes).Replace("-", "").ToLower();
                return bodyHash;
            }
        }
    }
}
