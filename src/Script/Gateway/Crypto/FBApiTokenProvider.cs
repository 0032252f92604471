using System;
using System.Collections.Generic;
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
        /// Reads the PEM RSA private key (PKCS#1 "RSA PRIVATE KEY" or PKCS#8 "PRIVATE KEY", not
        /// encrypted) from privateKeyFile. A missing or unreadable file throws here.
        /// </summary>
        public FBApiTokenProvider(string privateKeyFile, string apiKey)
        {
            this.privateKey = ReadPrivateKey(privateKeyFile);
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Adds the X-API-Key header and an Authorization: Bearer header holding a token signed
        /// for this one request. path is the request path with its query, e.g.
        /// "/v1/vault/accounts"; bodyJson is the exact body sent, "" when there is none.
        /// </summary>
        public void AddJwtToRequest(HttpRequestMessage request, string path, string bodyJson)
        {
            request.Headers.Add("X-API-Key", apiKey);
            request.Headers.Add("Authorization", "Bearer " + SignJwt(path, bodyJson));
        }

        /// <summary>
        /// RS256 token valid for 55 seconds. The nonce is new on every call, so two requests never
        /// share a token.
        /// </summary>
        private string SignJwt(string path, string bodyJson)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var payload = new Dictionary<string, object>()
            {
                { "uri", path },
                { "nonce", Guid.NewGuid().ToString() },
                { "iat", now },
                { "exp", now + 55 },
                { "sub", apiKey },
                { "bodyHash", CalculateBodyHash(bodyJson ?? "") }
            };
            return JWT.Encode(payload, privateKey, JwsAlgorithm.RS256);
        }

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

        /// <summary>
        /// Takes the base64 body of the first "PRIVATE KEY" block of the PEM file and loads it
        /// into an RSA key. Encrypted PEM keys are not supported.
        /// </summary>
        private static RSA ReadPrivateKey(string pemFile)
        {
            var body = new StringBuilder();
            bool inKey = false;
            foreach (var rawLine in File.ReadAllLines(pemFile))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("-----BEGIN") && line.Contains("PRIVATE KEY"))
                {
                    inKey = true;
                }
                else if (line.StartsWith("-----END") && inKey)
                {
                    break;
                }
                else if (inKey)
                {
                    if (line.Contains(":"))
                    {
                        throw new CryptographicException("Encrypted PEM keys are not supported");
                    }
                    body.Append(line);
                }
            }
            if (body.Length == 0)
            {
                throw new CryptographicException("No private key in " + pemFile);
            }

            var rsa = RSA.Create();
            rsa.ImportParameters(ParsePrivateKeyDer(Convert.FromBase64String(body.ToString())));
            return rsa;
        }

        /// <summary>
        /// PKCS#8 is SEQUENCE { version, algorithm SEQUENCE, OCTET STRING holding PKCS#1 };
        /// PKCS#1 is SEQUENCE { version, n, e, d, p, q, dp, dq, qi }. The two are told apart by
        /// what follows the version.
        /// </summary>
        private static RSAParameters ParsePrivateKeyDer(byte[] der)
        {
            int pos = 0;
            ReadHeader(der, ref pos, 0x30);
            ReadInteger(der, ref pos);
            if (der[pos] == 0x30)
            {
                int algLength = ReadHeader(der, ref pos, 0x30);
                pos += algLength;
                int keyLength = ReadHeader(der, ref pos, 0x04);
                var inner = new byte[keyLength];
                Buffer.BlockCopy(der, pos, inner, 0, keyLength);
                return ParsePrivateKeyDer(inner);
            }

            var modulus = ReadInteger(der, ref pos);
            var exponent = ReadInteger(der, ref pos);
            var d = ReadInteger(der, ref pos);
            var p = ReadInteger(der, ref pos);
            var q = ReadInteger(der, ref pos);
            var dp = ReadInteger(der, ref pos);
            var dq = ReadInteger(der, ref pos);
            var qi = ReadInteger(der, ref pos);

            // RSAParameters wants D as long as the modulus and the CRT values half as long, so the
            // DER integers (minimal, maybe with a sign byte) are padded or trimmed to that size.
            int size = modulus.Length;
            int half = (size + 1) / 2;
            return new RSAParameters
            {
                Modulus = modulus,
                Exponent = exponent,
                D = ToLength(d, size),
                P = ToLength(p, half),
                Q = ToLength(q, half),
                DP = ToLength(dp, half),
                DQ = ToLength(dq, half),
                InverseQ = ToLength(qi, half)
            };
        }

        /// <summary>
        /// Reads a DER tag, which must be the expected one, and its length; pos is left on the
        /// first content byte.
        /// </summary>
        private static int ReadHeader(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
            {
                throw new CryptographicException("Unexpected DER tag in private key");
            }
            int length = der[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | der[pos++];
                }
            }
            return length;
        }

        /// <summary>
        /// Unsigned big-endian value of a DER INTEGER, without leading zero bytes.
        /// </summary>
        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos, 0x02);
            int start = pos;
            pos += length;
            while (length > 1 && der[start] == 0)
            {
                start++;
                length--;
            }
            var value = new byte[length];
            Buffer.BlockCopy(der, start, value, 0, length);
            return value;
        }

        private static byte[] ToLength(byte[] value, int length)
        {
            if (value.Length == length)
            {
                return value;
            }
            var result = new byte[length];
            if (value.Length < length)
            {
                Buffer.BlockCopy(value, 0, result, length - value.Length, value.Length);
            }
            else
            {
                Buffer.BlockCopy(value, value.Length - length, result, 0, length);
            }
            return result;
        }
    }
}
